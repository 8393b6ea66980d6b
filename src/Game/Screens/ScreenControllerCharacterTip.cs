/*
 * Shows a mission's tutorial dialogue lines one at a time in a tip popup, next to a character
 * portrait. MissionArchetype must be set before the screen activates, because activation resets
 * the dialogue index and shows the first line straight away. Each click on either continue button
 * shows the next line. Once the last line is on screen, the next click closes the POPUPTIPS
 * channel. The view is cached when the screen loads, and the click handlers are attached only
 * while the screen has focus.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework;
using Framework.IO.DocumentService;
using Framework.Containers;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Utils;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;

using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Tasks;
using Game.UserPrefs;

namespace Game.Screens
{
    public class ScreenControllerCharacterTip : ScreenController
    {
        private ScreenViewCharacterTip _view = null;

        /// <summary>
        /// Supplies both the dialogue keys and the start character id; it is read as soon as the
        /// screen activates.
        /// </summary>
        private MissionArchetype _missionArchetype = null;
        /// <summary>
        /// Index of the next dialogue to show, not of the one on screen: after each
        /// ShowNextDialogue it points one past the displayed line.
        /// </summary>
        private int _iCurrentDialogue = 0;


        public override string SceneName { get { return "Scr_CharacterTip"; } }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.Default; } }

        public override string AudioName { get { return string.Empty; } }
        public override bool AudioOverrides { get { return false; } }

        public override string WorldCameraName { get { return string.Empty; } }

        public static ScreenControllerCharacterTip Controller { get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerCharacterTip>(); } }

        public MissionArchetype MissionArchetype { get { return _missionArchetype; } set { _missionArchetype = value; } }

        public override void Update()
        {
            base.Update();
        }

        //--------------------------------------------------------------------------------------------------------------

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewCharacterTip;
        }

        //--------------------------------------------------------------------------------------------------------------

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable)
            {
                // Removing before adding keeps repeated focus gains from stacking subscriptions,
                // which would advance several lines per click.
                _view.ContinueButton.OnInputClickEvent -= ContinueButton_OnInputClickEvent;
                _view.ContinueButton.OnInputClickEvent += ContinueButton_OnInputClickEvent;

                // The outside button shares the same handler, so tapping either one advances the
                // dialogue the same way.
                _view.ContinueButtonOutside.OnInputClickEvent -= ContinueButton_OnInputClickEvent;
                _view.ContinueButtonOutside.OnInputClickEvent += ContinueButton_OnInputClickEvent;
            }
            else
            {
                _view.ContinueButton.OnInputClickEvent -= ContinueButton_OnInputClickEvent;
                _view.ContinueButtonOutside.OnInputClickEvent -= ContinueButton_OnInputClickEvent;
            }
        }

        //--------------------------------------------------------------------------------------------------------------

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            SetUpScreen();
        }

        #region Callbacks
        private void ContinueButton_OnInputClickEvent(IControlInput controlInput, PointerEventData eventData)
        {
            // Clicks during a screen transition or load are dropped, so the index cannot move
            // while the popup is closing or opening.
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
                return;

            // Because the index already points past the shown line, reaching Count means the last
            // line is visible. For example, with 3 dialogues, after the third is shown the index
            // is 3, so the next click closes the popup.
            if (_iCurrentDialogue >= _missionArchetype.TutorialDialogues.Count)
            {
                Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPTIPS, null);
                return;
            }

            ShowNextDialogue();
        }
        #endregion Callbacks

        #region Private Methods

        private void SetUpScreen()
        {
            // Reset on every activation so a reopened popup starts again from the first line.
            _iCurrentDialogue = 0;
            ShowNextDialogue();
        }

        private void ShowNextDialogue()
        {
            // Each TutorialDialogues entry is passed through LocalizeManager.GetText before being
            // shown.
            _view.Message.text = Singleton<LocalizeManager>.Instance.GetText(_missionArchetype.TutorialDialogues[_iCurrentDialogue]);

            // Sprite 0 is the default portrait; the id match below runs only when that default
            // exists.
            if (_view.CharacterSprites != null && _view.CharacterSprites[0] != null)
            {
                _view.Image.sprite = _view.CharacterSprites[0];

                // CharacterIds and CharacterSprites are used as parallel lists. With ids [a, b]
                // and StartCharacterId b, the loop picks sprite 1; an empty or unmatched id keeps
                // sprite 0.
                if (_missionArchetype.StartCharacterId != string.Empty && _view.CharacterIds.Contains(_missionArchetype.StartCharacterId))
                {
                    for (int i = 0; i < _view.CharacterIds.Count; i++)
                    {
                        if (_missionArchetype.StartCharacterId == _view.CharacterIds[i])
                        {
                            _view.Image.sprite = _view.CharacterSprites[i];
                            break;
                        }
                    }
                }
            }

            // Advanced after display, so the index equals the number of lines shown so far.
            _iCurrentDialogue++;
        }

        #endregion
    }
}
