namespace Game.Screens
{
	using Framework.GUI;
	using Framework.GUI.Controller;

	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Settings view that exposes the sliders, their control inputs and the option buttons.
	/// </summary>
	public class ScreenViewOptions : ScreenView
	{
		/// <summary>
		/// The close button.
		/// </summary>
		[SerializeField]
		private ControlInput _closeButton;

		/// <summary>
		/// The music slider.
		/// </summary>
		[SerializeField]
		private Slider _musicSlider;

		/// <summary>
		/// The sound slider.
		/// </summary>
		[SerializeField]
		private Slider _soundSlider;

		/// <summary>
		/// The notification slider.
		/// </summary>
		[SerializeField]
		private Slider _notificationSlider;

		/// <summary>
		/// The visitors slider.
		/// </summary>
		[SerializeField]
		private Slider _visitorsSlider;

		/// <summary>
		/// The music control input.
		/// </summary>
		[SerializeField]
		private ControlInput _musicControlInput;

		/// <summary>
		/// The sound control input.
		/// </summary>
		[SerializeField]
		private ControlInput _soundControlInput;

		/// <summary>
		/// The notification control input.
		/// </summary>
		[SerializeField]
		private ControlInput _notificationControlInput;

		/// <summary>
		/// The visitors control input.
		/// </summary>
		[SerializeField]
		private ControlInput _visitorsControlInput;

		/// <summary>
		/// The help button.
		/// </summary>
		[SerializeField]
		private ControlInput _helpButton;

		/// <summary>
		/// The privacy policy button.
		/// </summary>
		[SerializeField]
		private ControlInput _privacyPolicyButton;

		/// <summary>
		/// The languate button.
		/// </summary>
		[SerializeField]
		private ControlInput _languageButton;

		/// <summary>
		/// The credits button.
		/// </summary>
		[SerializeField]
		private ControlInput _creditsButton;

		/// <summary>
		/// This view is only exposed through the ItemLanguageView property and is not used anywhere
		/// in this class.
		/// </summary>
		[SerializeField]
		private ItemLanguageView _itemLanguageView;

		/// <summary>
		/// Gets the close button.
		/// </summary>
		/// <value>The close button.</value>
		public ControlInput CloseButton
		{
			get
			{
				return _closeButton;
			}
		}

		/// <summary>
		/// Gets the music slider.
		/// </summary>
		/// <value>The music slider.</value>
		public Slider MusicSlider
		{
			get
			{
				return _musicSlider;
			}
		}

		/// <summary>
		/// Gets the music control input.
		/// </summary>
		/// <value>The music control input.</value>
		public ControlInput MusicControlInput
		{
			get
			{
				return _musicControlInput;
			}
		}

		/// <summary>
		/// Gets the sound slider.
		/// </summary>
		/// <value>The sound slider.</value>
		public Slider SoundSlider
		{
			get
			{
				return _soundSlider;
			}
		}

		/// <summary>
		/// Gets the sound control input.
		/// </summary>
		/// <value>The sound control input.</value>
		public ControlInput SoundControlInput
		{
			get
			{
				return _soundControlInput;
			}
		}

		/// <summary>
		/// Gets the notification slider.
		/// </summary>
		/// <value>The notification slider.</value>
		public Slider NotificationSlider
		{
			get
			{
				return _notificationSlider;
			}
		}

		/// <summary>
		/// Gets the notification control input.
		/// </summary>
		/// <value>The notification control input.</value>
		public ControlInput NotificationControlInput
		{
			get
			{
				return _notificationControlInput;
			}
		}

		/// <summary>
		/// Gets the visitors slider.
		/// </summary>
		/// <value>The visitors slider.</value>
		public Slider VisitorsSlider
		{
			get
			{
				return _visitorsSlider;
			}
		}

		/// <summary>
		/// Gets the visitors control input.
		/// </summary>
		/// <value>The visitors control input.</value>
		public ControlInput VisitorsControlInput
		{
			get
			{
				return _visitorsControlInput;
			}
		}

		/// <summary>
		/// Gets the help button.
		/// </summary>
		/// <value>The help button.</value>
		public ControlInput HelpButton
		{
			get
			{
				return _helpButton;
			}
		}

		/// <summary>
		/// Gets the privacy policy button.
		/// </summary>
		/// <value>The privacy policy button.</value>
		public ControlInput PrivacyPolicyButton
		{
			get
			{
				return _privacyPolicyButton;
			}
		}

		/// <summary>
		/// Gets the languages button.
		/// </summary>
		/// <value>The languages button.</value>
		public ControlInput LanguagesButton
		{
			get
			{
				return _languageButton;
			}
		}

		/// <summary>
		/// Gets the credits button.
		/// </summary>
		/// <value>The credits button.</value>
		public ControlInput CreditsButton
		{
			get
			{
				return _creditsButton;
			}
		}

		/// <summary>
		/// Gets the item language view.
		/// </summary>
		/// <value>The item language view.</value>
		public ItemLanguageView ItemLanguageView
		{
			get
			{
				return _itemLanguageView;
			}
		}
	}
}
