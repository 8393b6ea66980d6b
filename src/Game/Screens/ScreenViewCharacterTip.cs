/*
 * Holds a tip dialog's two continue controls, its message Text and Image, and two serialized lists
 * of character sprites and character ids.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI.Controller;
using System.Collections.Generic;

namespace Game.Screens
{
    public class ScreenViewCharacterTip : Framework.GUI.ScreenView
    {
	    [SerializeField]	private ControlInput _continueButton;
	    [SerializeField] 	private ControlInput _continueButtonOutside;
	    [SerializeField] 	private Text _message;
	    [SerializeField] 	private Image _image;
	    /// <summary>
	    /// The two lists are stored separately, and this class never checks that their lengths
	    /// match. Any pairing of an id with a sprite by index has to be kept by whoever fills them.
	    /// </summary>
	    [SerializeField]    private List<Sprite> _characterSprites = new List<Sprite>();
	    [SerializeField]    private List<string> _characterIds = new List<string>();

	    public ControlInput ContinueButton { get { return _continueButton; } }
	    public ControlInput ContinueButtonOutside { get { return _continueButtonOutside; } }
	    public Text Message { get { return _message; } }
	    public Image Image { get { return _image; } }
	    public List<Sprite> CharacterSprites { get { return _characterSprites; } }
	    public List<string> CharacterIds { get { return _characterIds; } }
    }
}
