/*
 * Holds the widgets of a profile screen, assigned in the inspector, and exposes each one through a
 * read-only property. A controller can then write the level text, profile image and experience
 * fill, and attach handlers to the buttons. The properties return the same objects that are on
 * screen, so changing them changes the display directly. The one method, EnableTextNameEditor,
 * turns the name field and its pencil icon on or off together. The view keeps no other state and
 * does no other work.
 */
using Framework.Analytics;
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewProfile : ScreenView
    {
        [SerializeField]
        private Text _textLevel;
        [SerializeField]
        private Image _imageProfile;
        [SerializeField]
        private Image _imageExperienceFilled;        
        [SerializeField]
        private ScrollRect _scrollUnlocks;
        [SerializeField]
        private LevelUpRenderTextureController _levelUpRenderTextureController;
        [SerializeField]
        private ControlInput _exitButton;

        [SerializeField]
        private ControlInput _facebookLinkButton;
        [SerializeField]
        private ControlInput _rateUsButton;
        [SerializeField]
        private ControlInput _socialButton;
        [SerializeField]
        private ControlInput _changeBiomeButton;
        [SerializeField]
        private ControlInput _collectionsButton;
        [SerializeField]
        private ControlInput _leaderboardButton;

        [SerializeField]
        private Text _facebookLinkButtonText;

        [SerializeField]
        private InputField _zooNameInputField;

        /// <summary>
        /// Visual cue for the editable name field. EnableTextNameEditor keeps it in step with that
        /// field.
        /// </summary>
        [SerializeField]
        private GameObject _pencil;

        [SerializeField]
        private ControlInput _cheatButton;        

        [SerializeField]
        private Image _exclamationMark;
        

        public ControlInput ExitButton { get { return _exitButton; } }

        public ScrollRect ScrollUnlocks { get { return _scrollUnlocks; } }        

        public LevelUpRenderTextureController LevelUpRenderTextureController { get { return _levelUpRenderTextureController; } }

        public Image ImageProfile { get { return _imageProfile; } }

        public Text TextLevel { get { return _textLevel; } }

        public Image ImageExperienceFilled { get { return _imageExperienceFilled; } }

        public ControlInput FacebookLinkButton { get { return _facebookLinkButton; } }

        public ControlInput RateUsButton { get { return _rateUsButton; } }

        public Text FacebookLinkButtonText { get { return _facebookLinkButtonText; } }

        public ControlInput SocialButton { get { return _socialButton; } }

        public ControlInput ChangeBiomeButton { get { return _changeBiomeButton; } }

        public ControlInput LeaderboardButton { get { return _leaderboardButton; } }

        public ControlInput CollectionsButton { get { return _collectionsButton; } }

        public InputField ZooNameInputField { get { return _zooNameInputField; } }

        public ControlInput CheatButton { get { return _cheatButton; } }

        public Image ExclamationMark { get { return _exclamationMark; } }

        /// <summary>
        /// Turns name editing on or off. It enables or disables the InputField component itself,
        /// not its GameObject, so the field object stays active in the hierarchy. The pencil is
        /// shown or hidden with the same flag, so after any call the two always match.
        /// </summary>
        public void EnableTextNameEditor(bool enabled)
        {
            _zooNameInputField.enabled = enabled;
            _pencil.SetActive(enabled);
        }
    }
}
