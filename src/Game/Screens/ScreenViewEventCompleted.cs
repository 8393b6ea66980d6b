/*
 * Gathers the text, image, list and button references of the event-completed screen, which are
 * assigned in the Inspector, and exposes each one through a getter-only property. The class sets
 * no text, fill or visibility itself, so every displayed value comes from whatever code reads
 * these properties.
 */
using Framework.GUI;
using UnityEngine;
using System.Collections.Generic;
using Framework.GUI.Controller;
using UnityEngine.UI;

namespace Game.Screens
{
/// <summary>
/// This screen shows when a special event finishes.
/// </summary>
public class ScreenViewEventCompleted : ScreenView
{
	[SerializeField]
	private Text _eventTitle;
	
	[SerializeField]
	private Text _eventText;
	
	[SerializeField]
	private Image _progressBar;
	
	[SerializeField]
	private Image _progressBarBonus;
	
	[SerializeField]
	private Text _eventTimer;
	
	/// <summary>
	/// The list starts empty in code, and Unity's serialized data replaces it on load. StarsOff
	/// returns this same list, not a copy, so any entries a caller adds or removes change what
	/// every other reader sees. StarsOn and CharacterList behave the same way.
	/// </summary>
	[SerializeField]
	private List<GameObject> _starsOff = new List<GameObject>();
	
	[SerializeField]
	private List<GameObject> _starsOn = new List<GameObject>();
	
	[SerializeField]
	private List<GameObject> _characterList = new List<GameObject>();
	
	[SerializeField]
	private Text _eventXp;
	
	[SerializeField]
	private Text _eventCoins;
	
	[SerializeField]
	private Text _eventPremiumCoins;
	
	[SerializeField]
	private ControlInput _claimButton;
	
	[SerializeField]
	private ControlInput _shareButton;
	
	[SerializeField]
	private ControlInput _okButton;
	
	/// <summary>
	/// Every property has only a getter, so these references change only through Unity
	/// serialization or through code inside this class.
	/// </summary>
	public Text EventTitle
	{
		get
		{
			return _eventTitle;
		}
	}
	
	public Text EventText
	{
		get
		{
			return _eventText;
		}
	}
	
	public Image ProgressBar
	{
		get
		{
			return _progressBar;
		}
	}
	
	public Image ProgressBarBonus
	{
		get
		{
			return _progressBarBonus;
		}
	}
	
	public List<GameObject> StarsOff
	{
		get
		{
			return _starsOff;
		}
	}
	
	public List<GameObject> StarsOn
	{
		get
		{
			return _starsOn;
		}	
	}
	
	public List<GameObject> CharacterList
	{
		get
		{
			return _characterList;
		}
	}
	
	public Text EventTimer
	{
		get
		{
			return _eventTimer;
		}
	}
	
	public Text EventXp
	{
		get
		{
			return _eventXp;
		}
	}
	
	public Text EventCoins
	{
		get
		{
			return _eventCoins;
		}
	}
	
	public Text EventPremiumCoins
	{
		get
		{
			return _eventPremiumCoins;
		}
	}
	
	public ControlInput ClaimButton
	{
		get
		{
			return _claimButton;
		}
	}
	
	public ControlInput ShareButton
	{
		get
		{
			return _shareButton;
		}
	}
	
	public ControlInput OkButton
	{
		get
		{
			return _okButton;
		}
	}
}
}
