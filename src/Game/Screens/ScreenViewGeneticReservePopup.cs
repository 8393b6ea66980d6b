/*
 * Holds the references for a popup with confirm and exit buttons, an animal image, a money input
 * and two price texts. Each is returned through a getter-only property, and the class sets none of
 * them itself.
 */
using UnityEngine;
using UnityEngine.UI;

using Framework.GUI;
using Framework.GUI.Controller;

namespace Game.Screens
{
public class ScreenViewGeneticReservePopup : ScreenView 
{
	[SerializeField]	
	private ControlInput _buttonConfirm; 
	
	[SerializeField]	
	private ControlInput _buttonExit; 
	
	[SerializeField]
	private Image _imageAnimal;
	
	[SerializeField]
	private ControlInput _inputMoney;
	
	/// <summary>
	/// The donate price and the procedure cost are shown in two separate texts, and this class
	/// computes neither value.
	/// </summary>
	[SerializeField]
	private Text _textDonatePrice;
	
	[SerializeField]
	private Text _textDonateProcedureCost;

	public ControlInput ButtonConfirm
	{
		get 
		{ 
			return _buttonConfirm;
		}
	}
	
	public ControlInput ButtonExit
	{
		get 
		{ 
			return _buttonExit;
		}
	}
	
	public Image ImageAnimal
	{
		get 
		{ 
			return _imageAnimal;
		}
	}

	public ControlInput InputMoney
	{
		get 
		{ 
			return _inputMoney;
		}
	}
	
	public Text TextDonatePrice
	{
		get 
		{ 
			return _textDonatePrice;
		}
	}
	
	public Text TextDonateProcedureCost
	{
		get 
		{ 
			return _textDonateProcedureCost;
		}
	}
}
}
