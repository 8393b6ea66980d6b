/*
 * Lists the game's collections in a scrolling grid opened on the MENUSPOPUP channel. Each time the
 * screen activates, it reads the collection data from the "ZooDB" document and sizes the grid to
 * match. It then fills each grid child's ItemCollectionView with the entry at the same index and
 * resets the scroll position. The exit button closes the MENUSPOPUP channel; its handler is
 * attached only while the screen has focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using Framework.Containers;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Sound;
using Framework.Utils;
using Framework.Utils.Patterns;

using Game.Docs.Shared;

namespace Game.Screens
{
    public class ScreenControllerCollection : ScreenController
    {
        private ScreenViewCollection _view = null;


        public override string SceneName { get { return "Scr_Collection"; } }
        public override ScreenManager.PersistenceHint Persistence { get { return ScreenManager.PersistenceHint.UnloadAlways; } }

        public override string AudioName { get { return "Assets/Game/Audio/Music/Zoo_Store_theme.wav"; } }
        public override bool AudioOverrides { get { return false; } }

        public override string WorldCameraName { get { return string.Empty; } }

        public static ScreenControllerCollection Controller { get { return Singleton<ScreenManager>.Instance.GetScreen<ScreenControllerCollection>(); } }

        //--------------------------------------------------------------------------------------------------------------

        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();

            _view = View as ScreenViewCollection;
        }

        //--------------------------------------------------------------------------------------------------------------

        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);

            if (bEnable)
            {
                // Removing before adding keeps repeated focus gains from registering the exit
                // handler more than once.
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
                _view.ExitButton.OnInputClickEvent += OnExitButtonClickCallback;
            }
            else
            {
                _view.ExitButton.OnInputClickEvent -= OnExitButtonClickCallback;
            }
        }

        //--------------------------------------------------------------------------------------------------------------

        public override void OnScreenActivate()
        {
            base.OnScreenActivate();

            // Rebuilt on every activation, so the grid reflects the database contents each time
            // the popup opens.
            SetupScreen();
        }

        public override void OnScreenDeactivate()
        {
            base.OnScreenDeactivate();
        }

        #region Callbacks

        private void OnExitButtonClickCallback(IControlInput controlInput, PointerEventData eventData)
        {
            // Exit clicks during a transition or load are ignored.
            if (Singleton<ScreenManager>.Instance.IsInTransitionOrLoadingState())
                return;

            Singleton<ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUSPOPUP, null);
        }

        #endregion Callbacks

        #region Private Methods

        private void SetupScreen()
        {
            CreateCollectionScrollItems();
        }
        private void CreateCollectionScrollItems()
        {
            // The collection entries come from the document registered under the "ZooDB" key in
            // DocumentService.
            ZooDatabase db = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
            var listData = db.CollectionData.CollectionsData;

            // The loop below reads child i for every data index, so the grid content is resized to
            // listData.Count first; an empty list leaves nothing to set up.
            Scene.ResizeGridItems(_view.CollectionScroll.content.gameObject, listData.Count);

            for (int i = 0; i < listData.Count; i++)
            {
                // Each grid child must carry an ItemCollectionView, and child i shows listData[i].
                _view.CollectionScroll.content.GetChild(i).GetComponent<ItemCollectionView>().SetupView(listData[i]);
            }

            // Resetting the normalized position to (0, 0) makes each opening start from the same
            // scroll place rather than where the last visit ended.
            _view.CollectionScroll.normalizedPosition = Vector2.zero;
        }
        #endregion Private Methods
    }
}
