/*
 * Dialog view that places one, two or three buttons, or one button plus a pay button, under a
 * message text, and shows one of six character portraits. Each Configure method first calls
 * SetCharacter, then writes the message. It then sets which buttons and labels are active and what
 * the labels say, so one instance can switch layouts between calls. Button presses are not handled
 * here; callers take Button1, Button2, Button3 or PayButton and wire them.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

public class ScreenViewPopupGeneric : ScreenView
{
    public delegate void OnButtonClick();

    /// <summary>
    /// Portrait choices for SetCharacter. None matches no portrait, so all six are hidden.
    /// </summary>
    public enum CharacterType
    {
        None,
        Guide,
        Manager,
        Maintenance,
        Carer,
        Security,
        Scientist
    }

    [SerializeField]
    private ControlInput _button1;
    [SerializeField]
    private ControlInput _button2;    
    [SerializeField]
    private ControlInput _button3;
    [SerializeField]
    private ControlInput _payButton;

    [SerializeField]
    private Text _textButton1;
    [SerializeField]
    private Text _textButton2;
    [SerializeField]
    private Text _textButton3;
    /// <summary>
    /// Label for the pay button. Configure2Buttons writes its second label string here when
    /// useButtonTicket is true.
    /// </summary>
    [SerializeField]
    private Text _payButtonAmount;
    [SerializeField]
    private Text _text;

    [SerializeField]
    private GameObject _characterGuide;
    [SerializeField]
    private GameObject _characterManager;
    [SerializeField]
    private GameObject _characterMaintenance;
    [SerializeField]
    private GameObject _characterCarer;
    [SerializeField]
    private GameObject _characterSecurity;
    [SerializeField]
    private GameObject _characterScientist;

    public ControlInput Button1
    {
        get { return _button1; }        
    }

    public ControlInput Button2
    {
        get { return _button2; }
    }

    public ControlInput Button3
    {
        get { return _button3; }
    }

    public ControlInput PayButton { get { return _payButton; } }


    public GameObject CharacterGuide
    {
        get { return _characterGuide; }
    }

    public GameObject CharacterManager
    {
        get { return _characterManager; }
    }

    public GameObject CharacterMaintenance
    {
        get { return _characterMaintenance; }
    }

    public GameObject CharacterCarer
    {
        get { return _characterCarer; }
    }

    public GameObject CharacterSecurity
    {
        get { return _characterSecurity; }
    }

    public GameObject CharacterScientist
    {
        get { return _characterScientist; }
    }

    /// <summary>
    /// The one-button layout uses button 2 as the only button and hides buttons 1 and 3, their
    /// labels and the pay button. textButton becomes the label of button 2.
    /// </summary>
    public void Configure1Button(string text, string textButton, bool hasCloseButton, CharacterType characterType)
    {
        SetCharacter(characterType);

        _text.text = text;
        
        _button1.gameObject.SetActive(false);
        _textButton1.gameObject.SetActive(false);

        _button2.gameObject.SetActive(true);
        _textButton2.text = textButton;
        _textButton2.gameObject.SetActive(true);

        _button3.gameObject.SetActive(false);
        _textButton3.gameObject.SetActive(false);

        _payButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Two-button layout: button 1 carries textButton1, button 2 is hidden, and the second choice
    /// goes to either the pay button or button 3. With useButtonTicket true, textButton2 is written
    /// as the pay amount and button 3 is hidden. Otherwise button 3 shows textButton2 and the pay
    /// button is hidden.
    /// </summary>
    public void Configure2Buttons(string text, string textButton1, string textButton2, bool hasCloseButton, CharacterType characterType, bool useButtonTicket = false)
    {
        SetCharacter(characterType);

        _text.text = text;
        
        // _textButton1 is re-enabled here, since a previous Configure1Button may have hidden the label.
        _button1.gameObject.SetActive(true);
        _textButton1.text = textButton1;
        _textButton1.gameObject.SetActive(true);

        _button2.gameObject.SetActive(false);

        if (useButtonTicket)
        {
            _button3.gameObject.SetActive(false);
            _payButton.gameObject.SetActive(true);
            _payButtonAmount.text = textButton2;
        }
        else
        {
            _payButton.gameObject.SetActive(false);
            _button3.gameObject.SetActive(true);
            _textButton3.text = textButton2;
            _textButton3.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Three-button layout: all three buttons and labels are shown with the given strings in order,
    /// and the pay button is hidden.
    /// </summary>
    public void Configure3Buttons(string text, string textButton1, string textButton2, string textButton3, bool hasCloseButton, CharacterType characterType)
    {
        SetCharacter(characterType);

        _text.text = text;

        _button1.gameObject.SetActive(true);
        _textButton1.text = textButton1;
        _textButton1.gameObject.SetActive(true);

        _button2.gameObject.SetActive(true);
        _textButton2.text = textButton2;
        _textButton2.gameObject.SetActive(true);

        _button3.gameObject.SetActive(true);
        _textButton3.text = textButton3;
        _textButton3.gameObject.SetActive(true);

        _payButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows only the portrait matching characterType and hides the other five. For example, Carer
    /// leaves just the carer object active, and None hides all six. Every Configure method calls
    /// this first, so the portrait is reset on each layout change.
    /// </summary>
    private void SetCharacter(CharacterType characterType)
    {
        _characterGuide.SetActive(characterType == CharacterType.Guide);
        _characterManager.SetActive(characterType == CharacterType.Manager);
        _characterMaintenance.SetActive(characterType == CharacterType.Maintenance);
        _characterCarer.SetActive(characterType == CharacterType.Carer);
        _characterSecurity.SetActive(characterType == CharacterType.Security);
        _characterScientist.SetActive(characterType == CharacterType.Scientist);
    }
}
