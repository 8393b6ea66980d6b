namespace Game.Screens
{
	using Framework.GUI;
	using Framework.GUI.Controller;

	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// No resources Screen View.
	/// </summary>
	public class ScreenViewNoResources : ScreenView
	{
		/// <summary>
		/// The exit button.
		/// </summary>
		[SerializeField]
		private ControlInput _exitButton;

		/// <summary>
		/// The got to shop button.
		/// </summary>
		[SerializeField]
		private ControlInput _goToShopButton;

		/// <summary>
		/// The image icon.
		/// </summary>
		[SerializeField]
		private Image _imageIcon;

		/// <summary>
		/// The sprite food.
		/// </summary>
		[SerializeField]
		private Sprite _spriteFood;

		/// <summary>
		/// The sprite coins.
		/// </summary>
		[SerializeField]
		private Sprite _spriteCoins;

		/// <summary>
		/// The sprite premium coins.
		/// </summary>
		[SerializeField]
		private Sprite _spritePremiumCoins;

		/// <summary>
		/// The text error.
		/// </summary>
		[SerializeField]
		private Text _textError;

		/// <summary>
		/// Gets the exit button.
		/// </summary>
		/// <value>The exit button.</value>
		public ControlInput ExitButton
		{
			get
			{
				return _exitButton;
			}
		}

		/// <summary>
		/// Gets the got to shop button.
		/// </summary>
		/// <value>The got to shop button.</value>
		public ControlInput GoToShopButton
		{
			get
			{
				return _goToShopButton;
			}
		}

		/// <summary>
		/// Gets the image icon.
		/// </summary>
		/// <value>The image icon.</value>
		public Image ImageIcon
		{
			get
			{
				return _imageIcon;
			}
		}

		/// <summary>
		/// Gets the text error.
		/// </summary>
		/// <value>The text error.</value>
		public Text TextError
		{
			get
			{
				return _textError;
			}
		}

		/// <summary>
		/// Gets the sprite food.
		/// </summary>
		/// <value>The sprite food.</value>
		public Sprite SpriteFood
		{
			get
			{
				return _spriteFood;
			}
		}

		/// <summary>
		/// Gets the sprite coins.
		/// </summary>
		/// <value>The sprite coins.</value>
		public Sprite SpriteCoins
		{
			get
			{
				return _spriteCoins;
			}
		}

		/// <summary>
		/// Gets the sprite premium coins.
		/// </summary>
		/// <value>The sprite premium coins.</value>
		public Sprite SpritePremiumCoins
		{
			get
			{
				return _spritePremiumCoins;
			}
		}
	}
}
