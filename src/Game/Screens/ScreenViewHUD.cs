/*
 * Holds the Inspector-assigned buttons, texts and images of the top HUD plus a speed value, each
 * returned by a getter-only property. The class itself updates no text or fill amount.
 */
using Framework.GUI;
using UnityEngine;
using Framework.GUI.Controller;
using UnityEngine.UI;

namespace Game.Screens
{
/// <summary>
/// This class is the ui displayed on the top of screen in HUD (Level, Coins, XP, Food)
/// </summary>
public class ScreenViewHUD : ScreenView 
{
	[SerializeField]
	private ControlInput _experienceButton;

	/// <summary>
	/// The fremium and premium entries are separate button and text pairs, exposed under the names
	/// FremiumButton and FremiumCoinText as they stand.
	/// </summary>
	[SerializeField]
	private ControlInput _fremiumButton;
	
	[SerializeField]
	private ControlInput _premiumButton;

	[SerializeField]
	private ControlInput _foodButton;
	
	[SerializeField]
	private Text _levelText;
	
	[SerializeField]
	private Text _fremiumCoinText;

	[SerializeField]
	private Text _premiumCoinText;	
	
	[SerializeField]
	private Text _foodCoinText;
	
	/// <summary>
	/// The class does not set the fill of this image, so any fraction it shows comes from code that
	/// reads ExperienceFilledImage.
	/// </summary>
	[SerializeField]
	private Image _experienceFilledImage;

	[SerializeField]
	private GameObject _rootObject;
	
	[SerializeField]
	private Image _foodAddImage;
	
	/// <summary>
	/// This value defaults to 1.0 in code, and the Inspector's saved value overrides it. The class
	/// never uses the value itself; it only returns it through SpeedHUD.
	/// </summary>
	[SerializeField]
	private float _speedHUD = 1.0f;

	public ControlInput ExperienceButton
	{
		get
		{
			return _experienceButton;
		}
	}

	public ControlInput FremiumButton
	{
		get
		{
			return _fremiumButton;
		}		
	}

	public ControlInput PremiumButton
	{
		get
		{
			return _premiumButton;
		}		
	}

	public ControlInput FoodButton
	{
		get
		{
			return _foodButton;
		}		
	}

	public Text LevelText
	{
		get
		{
			return _levelText;
		}		
	}

	public Text FremiumCoinText
	{
		get
		{
			return _fremiumCoinText;
		}		
	}

	public Text PremiumCoinText
	{
		get
		{
			return _premiumCoinText;
		}		
	}

	public Text FoodCoinText
	{
		get
		{
			return _foodCoinText;
		}		
	}
	
	public Image ExperienceFilledImage
	{
		get
		{
			return _experienceFilledImage;
		}		
	}
	
	public float SpeedHUD
	{
		get
		{
			return _speedHUD;
		}		
	}

	public GameObject RootObject
	{
		get
		{
			return _rootObject;
		}
	}

	public Image FoodAddImage
	{
		get
		{
			return _foodAddImage;
		}
	}
}
}
