/*
 * Two screen controllers live here. The first is an options screen that shows four stored on/off
 * player options as sliders and applies each one as soon as its slider is released. The second is
 * a popup where the player picks how many of an inventory item to delete. Both use the base
 * controller lifecycle: OnScreenLoaded caches the typed view, and OnFocus(true) and OnFocus(false)
 * attach and detach the input handlers, so the handlers run only while the screen has focus. The
 * options screen edits the player options document in place and queues a task with it on close.
 * The popup needs Setup before it gains focus, and it reports the outcome of the delete task back
 * to its caller.
 */
namespace Game.Screens
{
    /// <summary>
    /// Options screen controller. OnScreenActivate fills the view from the PlayerOptions document,
    /// the slider handlers write changes back into that same document and apply them at once, and
    /// the close handler queues the save.
    /// </summary>
    public class ScreenControllerOptions : Framework.GUI.ScreenController
    {
        public override string SceneName
        {
            get
            {
                return "Scr_Options";
            }
        }
        public override Framework.GUI.ScreenManager.PersistenceHint Persistence
        {
            get
            {
                return Framework.GUI.ScreenManager.PersistenceHint.UnloadAlways;
            }
        }
        public override string AudioName
        {
            get
            {
                return "Assets/Game/Audio/Music/Zoo_Store_theme.wav";
            }
        }
        public override bool AudioOverrides
        {
            get
            {
                return false;
            }
        }
        public override string WorldCameraName
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Looked up from the screen manager on each access instead of being stored in a static
        /// field.
        /// </summary>
        public static ScreenControllerOptions Controller
        {
            get
            {
                return Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.GetScreen<ScreenControllerOptions>();
            }
        }
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            // The as-cast gives null if the loaded view is of another type, and every handler
            // below uses _view without a null check.
            this._view = (base.View as ScreenViewOptions);
        }
        public override void OnScreenActivate()
        {
            base.OnScreenActivate();
            // The document is fetched again on each activation, and every slider handler writes
            // straight into this instance until the close handler saves it.
            this._playerOptionDocument = Framework.Utils.Patterns.Singleton<Framework.IO.DocumentService.DocumentService>.Instance.GetDocument<Game.Docs.Shared.PlayerOptions>("PlayerOptions");
            // Each boolean sets its slider to one end: false gives 0 and true gives 1. The
            // input-up handlers reverse this mapping.
            this._view.MusicSlider.value = ((!this._playerOptionDocument.Music) ? 0f : 1f);
            this._view.SoundSlider.value = ((!this._playerOptionDocument.Sound) ? 0f : 1f);
            this._view.NotificationSlider.value = ((!this._playerOptionDocument.Notification) ? 0f : 1f);
            this._view.VisitorsSlider.value = ((!this._playerOptionDocument.Visitors) ? 0f : 1f);
            // Shows the language the localization manager holds now, because the document's
            // Language field is only written back on close.
            this._view.ItemLanguageView.SetupView(Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance.CurrentLanguage);
        }
        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);
            if (bEnable)
            {
                // Only the localization manager is tested before use here; the view controls are
                // assumed to exist once the screen has loaded.
                if (Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance)
                {
                    // Removing each handler before adding it keeps a single subscription if
                    // OnFocus(true) runs twice in a row. With ordinary delegate events, removing a
                    // handler that is not attached does nothing.
                    Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance.OnLanguageChangedEvent -= new Framework.Localize.LocalizeManager.OnLanguageChangedDelegate(this.OnLanguageChangedCallback);
                    Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance.OnLanguageChangedEvent += new Framework.Localize.LocalizeManager.OnLanguageChangedDelegate(this.OnLanguageChangedCallback);
                }
                this._view.CloseButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnCloseButtonClickCallback);
                this._view.CloseButton.OnInputClickEvent += new Framework.GUI.Controller.OnInputClickDelegate(this.OnCloseButtonClickCallback);
                this._view.MusicControlInput.OnInputUpEvent -= new Framework.GUI.Controller.OnInputUpDelegate(this.OnMusicInputUpCallback);
                this._view.MusicControlInput.OnInputUpEvent += new Framework.GUI.Controller.OnInputUpDelegate(this.OnMusicInputUpCallback);
                this._view.SoundControlInput.OnInputUpEvent -= new Framework.GUI.Controller.OnInputUpDelegate(this.OnSoundInputUpCallback);
                this._view.SoundControlInput.OnInputUpEvent += new Framework.GUI.Controller.OnInputUpDelegate(this.OnSoundInputUpCallback);
                this._view.NotificationControlInput.OnInputUpEvent -= new Framework.GUI.Controller.OnInputUpDelegate(this.OnNotificationInputUpCallback);
                this._view.NotificationControlInput.OnInputUpEvent += new Framework.GUI.Controller.OnInputUpDelegate(this.OnNotificationInputUpCallback);
                this._view.VisitorsControlInput.OnInputUpEvent -= new Framework.GUI.Controller.OnInputUpDelegate(this.OnVisitorsInputUpCallback);
                this._view.VisitorsControlInput.OnInputUpEvent += new Framework.GUI.Controller.OnInputUpDelegate(this.OnVisitorsInputUpCallback);
                this._view.HelpButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnHelpButtonClickCallback);
                this._view.HelpButton.OnInputClickEvent += new Framework.GUI.Controller.OnInputClickDelegate(this.OnHelpButtonClickCallback);
                this._view.PrivacyPolicyButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnPrivacyPolicyButtonClickCallback);
                this._view.PrivacyPolicyButton.OnInputClickEvent += new Framework.GUI.Controller.OnInputClickDelegate(this.OnPrivacyPolicyButtonClickCallback);
                this._view.LanguagesButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnLanguagesButtonClickCallback);
                this._view.LanguagesButton.OnInputClickEvent += new Framework.GUI.Controller.OnInputClickDelegate(this.OnLanguagesButtonClickCallback);
                this._view.CreditsButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnCreditsButtonClickCallback);
                this._view.CreditsButton.OnInputClickEvent += new Framework.GUI.Controller.OnInputClickDelegate(this.OnCreditsButtonClickCallback);
            }
            else
            {
                // Unsubscribing from the manager's event stops the manager from calling into this
                // controller while it lacks focus.
                if (Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance)
                {
                    Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance.OnLanguageChangedEvent -= new Framework.Localize.LocalizeManager.OnLanguageChangedDelegate(this.OnLanguageChangedCallback);
                }
                this._view.CloseButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnCloseButtonClickCallback);
                this._view.MusicControlInput.OnInputUpEvent -= new Framework.GUI.Controller.OnInputUpDelegate(this.OnMusicInputUpCallback);
                this._view.SoundControlInput.OnInputUpEvent -= new Framework.GUI.Controller.OnInputUpDelegate(this.OnSoundInputUpCallback);
                this._view.NotificationControlInput.OnInputUpEvent -= new Framework.GUI.Controller.OnInputUpDelegate(this.OnNotificationInputUpCallback);
                this._view.VisitorsControlInput.OnInputUpEvent -= new Framework.GUI.Controller.OnInputUpDelegate(this.OnVisitorsInputUpCallback);
                this._view.HelpButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnHelpButtonClickCallback);
                this._view.PrivacyPolicyButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnPrivacyPolicyButtonClickCallback);
                this._view.LanguagesButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnLanguagesButtonClickCallback);
                this._view.CreditsButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnCreditsButtonClickCallback);
            }
        }
        /// <summary>
        /// Keeps the language item in sync when the language changes elsewhere, for example in the
        /// languages popup that OnLanguagesButtonClickCallback pushes.
        /// </summary>
        private void OnLanguageChangedCallback()
        {
            this._view.ItemLanguageView.SetupView(Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance.CurrentLanguage);
        }
        private void OnCloseButtonClickCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Clicks are ignored while the screen manager is mid-transition or loading, which
            // keeps a double tap from closing screens twice.
            if (Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }
            // After the screen is closed, the current language is copied into the document,
            // because language changes are made on the localization manager and not on the
            // document. The whole document then goes to the task queue.
            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.CloseScreen(ScreenChannels.MENUS, null, 0f);
            this._playerOptionDocument.Language = Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance.CurrentLanguage;
            Game.Tasks.SetPlayerOptionsTask task = new Game.Tasks.SetPlayerOptionsTask(this._playerOptionDocument);
            Framework.Utils.Patterns.Singleton<Framework.Utils.Tasks.TaskManager>.Instance.AddTask(task);
        }
        private void OnMusicInputUpCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Rounding snaps a released slider to one end. A value of 0.6 becomes 1, which turns
            // music on, while 0.4 becomes 0. Mathf.Round sends .5 to the even number, so 0.5
            // becomes 0, which turns it off.
            this._view.MusicSlider.value = UnityEngine.Mathf.Round(this._view.MusicSlider.value);
            this._playerOptionDocument.Music = (this._view.MusicSlider.value == 1f);
            // A channel is muted when its option is off, so the mute flag is always the inverse of
            // the stored value.
            Framework.Utils.Patterns.Singleton<Framework.Audio.AudioManager>.Instance.SetChannelMute(Framework.Audio.AudioChannels.MUSIC, !this._playerOptionDocument.Music);
        }
        private void OnSoundInputUpCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            this._view.SoundSlider.value = UnityEngine.Mathf.Round(this._view.SoundSlider.value);
            // One Sound option controls two audio channels, the effects channel and the UI
            // channel, which are muted or unmuted together.
            this._playerOptionDocument.Sound = (this._view.SoundSlider.value == 1f);
            Framework.Utils.Patterns.Singleton<Framework.Audio.AudioManager>.Instance.SetChannelMute(Framework.Audio.AudioChannels.SOUNDFX, !this._playerOptionDocument.Sound);
            Framework.Utils.Patterns.Singleton<Framework.Audio.AudioManager>.Instance.SetChannelMute(Framework.Audio.AudioChannels.SOUNDUI, !this._playerOptionDocument.Sound);
        }
        private void OnNotificationInputUpCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            this._view.NotificationSlider.value = UnityEngine.Mathf.Round(this._view.NotificationSlider.value);
            this._playerOptionDocument.Notification = (this._view.NotificationSlider.value == 1f);
            // The notification setting takes effect at once, but it is only saved when the screen
            // is closed.
            Framework.Utils.Patterns.Singleton<Framework.Utils.PushNotificationsProxy>.Instance.SetNotifications(this._playerOptionDocument.Notification);
        }
        private void OnVisitorsInputUpCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            this._view.VisitorsSlider.value = UnityEngine.Mathf.Round(this._view.VisitorsSlider.value);
            this._playerOptionDocument.Visitors = (this._view.VisitorsSlider.value == 1f);
            // Turns the board's people on or off right away from the new option value.
            Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.People.SetEnabledFromOptions(this._playerOptionDocument.Visitors);
        }
        private void OnHelpButtonClickCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The subject and body are localized text looked up by key, so the email follows the
            // current language.
            string subject = Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance.GetText("_HELP");
            string body = Framework.Utils.Patterns.Singleton<Framework.Localize.LocalizeManager>.Instance.GetText("_NEED_HELP");
            Utils.SendEmail("support@studio.example", subject, body);
        }

        private void OnPrivacyPolicyButtonClickCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Opens the policy page in the external browser. Unlike the screen-changing buttons,
            // this one has no transition check.
            UnityEngine.Application.OpenURL("http://www.studio.example/privacy-policy/");
        }
        private void OnLanguagesButtonClickCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }
            // The languages screen is pushed on the MENUSPOPUP channel, so this screen stays
            // underneath it. Any language chosen there comes back through OnLanguageChangedEvent.
            Game.Screens.ScreenControllerLanguages screenController = Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.LoadOrGetScreen<Game.Screens.ScreenControllerLanguages>(false);
            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.ShowScreen(screenController, new Framework.GUI.ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0f, 0f, false, Framework.GUI.ScreenManager.ShowMode.Push, Game.Screens.ScreenTransitions.AlphaPopupDuration, new Framework.GUI.ScreenTransitionAlpha(), null));
        }
        private void OnCreditsButtonClickCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }
            Game.Screens.ScreenControllerCredits screenController = Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.LoadOrGetScreen<Game.Screens.ScreenControllerCredits>(false);
            // Credits are pushed on the MENUS channel, the same channel this screen closes on,
            // with the same alpha transition the languages popup uses.
            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.ShowScreen(screenController, new Framework.GUI.ScreenManager.ShowParameters(ScreenChannels.MENUS, 0f, 0f, false, Framework.GUI.ScreenManager.ShowMode.Push, Game.Screens.ScreenTransitions.AlphaPopupDuration, new Framework.GUI.ScreenTransitionAlpha(), null));
        }
        /// <summary>
        /// Typed view cached in OnScreenLoaded and used by every handler.
        /// </summary>
        private ScreenViewOptions _view;
        /// <summary>
        /// Player options loaded on activation. The slider handlers edit it and the close handler
        /// saves it.
        /// </summary>
        private Game.Docs.Shared.PlayerOptions _playerOptionDocument;
    }


    /// <summary>
    /// Confirmation popup for deleting some of a decoration stack. The caller provides the stack
    /// size, the archetype and a result callback through Setup. The player then picks an amount
    /// from 1 up to that size and confirms, which runs a delete task behind the loading screen.
    /// </summary>
    public class ScreenControllerPopupDeleteInventoryItem : Framework.GUI.ScreenController
    {
        public override string SceneName
        {
            get
            {
                return "Scr_DeleteInventoryItemPopUp";
            }
        }
        public override Framework.GUI.ScreenManager.PersistenceHint Persistence
        {
            get
            {
                return Framework.GUI.ScreenManager.PersistenceHint.UnloadAlways;
            }
        }
        public override string AudioName
        {
            get
            {
                return "Assets/Game/Audio/Music/Zoo_Store_theme.wav";
            }
        }
        public override bool AudioOverrides
        {
            get
            {
                return false;
            }
        }
        public override string WorldCameraName
        {
            get
            {
                return string.Empty;
            }
        }
        public static ScreenControllerPopupDeleteInventoryItem Controller
        {
            get
            {
                return Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.GetScreen<ScreenControllerPopupDeleteInventoryItem>();
            }
        }
        /// <summary>
        /// Loads or reuses the popup and pushes it on the POPUPMESSAGES channel with a zero
        /// duration and no transition object. OnFocus(true) reads _amount, so Setup must have run
        /// by the time the popup gains focus.
        /// </summary>
        public static void Show()
        {
            ScreenControllerPopupDeleteInventoryItem screenController = Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerPopupDeleteInventoryItem>(false);
            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.ShowScreen(screenController, new Framework.GUI.ScreenManager.ShowParameters(ScreenChannels.POPUPMESSAGES, 0f, 0f, false, Framework.GUI.ScreenManager.ShowMode.Push, 0f, null, null));
        }
        public override void OnScreenLoaded()
        {
            base.OnScreenLoaded();
            this._view = (base.View as ScreenViewPopupDeleteInventoryItem);
        }
        public override void OnFocus(bool bEnable)
        {
            base.OnFocus(bEnable);
            if (bEnable)
            {
                this._view.ConfirmButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnConfirmButtonClickCallback);
                this._view.ConfirmButton.OnInputClickEvent += new Framework.GUI.Controller.OnInputClickDelegate(this.OnConfirmButtonClickCallback);
                this._view.CancelButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnCancelButtonClickCallback);
                this._view.CancelButton.OnInputClickEvent += new Framework.GUI.Controller.OnInputClickDelegate(this.OnCancelButtonClickCallback);
                // The update handler is detached while the slider range and value are reset, and
                // attached again afterwards. The label is set to "1" by hand so it matches the
                // reset value.
                this._view.AmountSliderControlInput.OnUpdateSelectedEvent -= new Framework.GUI.Controller.OnUpdateSelectedDelegate(this.OnUpdateSlider);
                this._view.AmountSlider.minValue = 1f;
                // The range is 1 up to the stack size. With _amount 5, the player can delete from
                // 1 to 5 items.
                this._view.AmountSlider.maxValue = (float)this._amount;
                this._view.AmountSlider.value = 1f;
                this._view.SliderText.text = "1";
                this._view.AmountSliderControlInput.OnUpdateSelectedEvent += new Framework.GUI.Controller.OnUpdateSelectedDelegate(this.OnUpdateSlider);
            }
            else
            {
                this._view.ConfirmButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnConfirmButtonClickCallback);
                this._view.CancelButton.OnInputClickEvent -= new Framework.GUI.Controller.OnInputClickDelegate(this.OnCancelButtonClickCallback);
                this._view.AmountSliderControlInput.OnUpdateSelectedEvent -= new Framework.GUI.Controller.OnUpdateSelectedDelegate(this.OnUpdateSlider);
            }
        }
        /// <summary>
        /// Only stores the values. They are read later, when the popup gains focus and when the
        /// player confirms.
        /// </summary>
        public void Setup(int amount, string archetypeID, System.Action<bool> onDeleteCallback)
        {
            this._amount = amount;
            this._decorationArchetype = archetypeID;
            this._onDeleteCallback = onDeleteCallback;
        }
        private void OnConfirmButtonClickCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The float slider value is cast to int, which drops any fraction, so 3.7 is sent as
            // 3. The end handler is attached before AddTask so it is in place whenever the task
            // finishes.
            Game.Tasks.DeleteDecorationFromInventoryTask task = new Game.Tasks.DeleteDecorationFromInventoryTask(this._decorationArchetype, (int)this._view.AmountSlider.value);
            task.OnTaskEnded += new Framework.Utils.Tasks.ITask.OnTaskEndedDelegate(this.OnDeleteTaskCallback);
            Framework.Utils.Patterns.Singleton<Framework.Utils.Tasks.TaskManager>.Instance.AddTask(task);
            // The loading screen covers the popup while the task runs, and OnDeleteTaskCallback
            // hides it again.
            ScreenControllerServerLoading.Show();
        }
        private void OnCancelButtonClickCallback(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.IsInTransitionOrLoadingState())
            {
                return;
            }
            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES, null, 0f);
        }
        private void OnUpdateSlider(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.BaseEventData eventData)
        {
            // Guards against an update arriving when no view is cached.
            if (this._view != null)
            {
                // Uses the same int truncation as the confirm handler, so the label always matches
                // the amount that would be sent.
                this._view.SliderText.text = ((int)this._view.AmountSlider.value).ToString();
            }
        }
        private void OnDeleteTaskCallback(Framework.Utils.Tasks.TaskResult result)
        {
            // Runs whether the task succeeded or failed: it hides the loading screen, closes the
            // popup and then passes result.IsOK to the caller, if one was supplied.
            ScreenControllerServerLoading.Hide();
            Framework.Utils.Patterns.Singleton<Framework.GUI.ScreenManager>.Instance.CloseScreen(ScreenChannels.POPUPMESSAGES, null, 0f);
            if (this._onDeleteCallback != null)
            {
                this._onDeleteCallback(result.IsOK);
            }
        }
        /// <summary>
        /// Typed view cached in OnScreenLoaded.
        /// </summary>
        private ScreenViewPopupDeleteInventoryItem _view;
        /// <summary>
        /// Stack size from Setup, used as the slider's maximum.
        /// </summary>
        private int _amount;
        /// <summary>
        /// Archetype from Setup, passed to the delete task. It starts empty until Setup runs.
        /// </summary>
        private string _decorationArchetype = string.Empty;
        /// <summary>
        /// Optional caller callback. It receives true when the delete task ends OK and false
        /// otherwise.
        /// </summary>
        private System.Action<bool> _onDeleteCallback;
    }
}
