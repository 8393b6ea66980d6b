/*
 * Runs a reusable modal popup screen that shows a message with one, two or three buttons and runs
 * a caller-supplied callback when a button is clicked. A caller first gets an instance from
 * GetGlobal, which reuses an inactive popup from a static pool or loads a new screen, then calls
 * one of the Configure methods to store texts, flags and callbacks, and then calls a Show method.
 * When the screen activates, the stored button count and pay flag choose which view layout to
 * build. Click handlers are attached while the screen has focus, and each one closes the popup's
 * channel before running its callback.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Localize;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Tasks;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScreenControllerPopupGeneric : ScreenController
{
    /// <summary>
    /// Parameterless callback that the caller supplies for a button; a null value means the click
    /// only closes the popup.
    /// </summary>
    public delegate void OnButtonClick();

    /// <summary>
    /// Set in OnScreenLoaded; OnScreenActivate and OnFocus use it, so both depend on the screen
    /// having loaded first.
    /// </summary>
    private ScreenViewPopupGeneric _view;

    // Localized strings
    private string _text;
    private string _textButton1;
    private string _textButton2;
    private string _textButton3;

    // Flags
    private bool _hasCloseButton = false;

    // Events
    private OnButtonClick _onButton1Click;
    private OnButtonClick _onButton2Click;
    private OnButtonClick _onButton3Click;
    private OnButtonClick _onCloseClick;

    // Data to check the type of popup
    private int _enabledButtons = 0;
    /// <summary>
    /// Only read when _enabledButtons is 2; it picks between the plain and the pay layout of the
    /// two-button view.
    /// </summary>
    private bool _usePayButton = false;
    private ScreenViewPopupGeneric.CharacterType _characterType = ScreenViewPopupGeneric.CharacterType.Guide;

    /// <summary>
    /// Pool shared by every instance; IsVisible and GetGlobal scan it, and GetGlobal appends each
    /// newly loaded popup.
    /// </summary>
    private static List<ScreenControllerPopupGeneric> _globalPopup = new List<ScreenControllerPopupGeneric>();

    public override string SceneName
    {
        get { return "Scr_GenericPopUp"; }
    }

    public override ScreenManager.PersistenceHint Persistence
    {
        get { return ScreenManager.PersistenceHint.Default;}
    }

    public override string AudioName => string.Empty;
    public override bool AudioOverrides => false;
    public override string WorldCameraName => string.Empty;

    /// <summary>
    /// Check if exists any popup showing in the screen
    /// </summary>
    /// <returns>True if exists any popup, false otherwise</returns>
    public static bool IsVisible()
    {
        foreach (var popup in _globalPopup)
        {
            // The Unity null check also skips entries whose object has been destroyed, so a stale
            // entry never counts as visible.
            if (popup != null && popup.gameObject.activeSelf)
            {
                return true;
            }
        }

        return false;
    }

    public static ScreenControllerPopupGeneric GetGlobal()
    {
        // Walking backwards lets RemoveAt drop destroyed entries without skipping the next one;
        // with [A active, B inactive, C destroyed], C is removed at index 2 and B is returned at
        // index 1.
        for (int i = _globalPopup.Count - 1; i >= 0; i--)
        {
            if (_globalPopup[i] == null)
            {
                _globalPopup.RemoveAt(i);
            }
            else if (!_globalPopup[i].gameObject.activeSelf)
            {
                // A reused popup keeps every field from its last configuration until a Configure
                // call overwrites it.
                return _globalPopup[i];
            }
        }

        // Reached only when no pooled popup is inactive, so every pooled popup is either showing
        // or has been removed.
        ScreenControllerPopupGeneric popup = ScreenManager.Instance.LoadScreen<ScreenControllerPopupGeneric>();
        _globalPopup.Add(popup);
        return popup;
    }

    public override void OnScreenLoaded()
    {
        base.OnScreenLoaded();
        _view = View as ScreenViewPopupGeneric;
    }

    /// <summary>
    /// Builds the view from the fields set by the last Configure call; with a button count of 0 or
    /// above 3, no layout method is called.
    /// </summary>
    public override void OnScreenActivate()
    {
        base.OnScreenActivate();

        // Configure the presentaiton depending on the type of view
        if (_enabledButtons == 1)
        {
            _view.Configure1Button(_text, _textButton1, _hasCloseButton, _characterType);
        }
        else if (_enabledButtons == 2 && _usePayButton == false)
        {
            _view.Configure2Buttons(_text, _textButton1, _textButton2, _hasCloseButton, _characterType, false);

        }
        else if (_enabledButtons == 2 && _usePayButton == true)
        {
            _view.Configure2Buttons(_text, _textButton1, _textButton2, _hasCloseButton, _characterType, true);

        }
        else if (_enabledButtons == 3)
        {
            _view.Configure3Buttons(_text, _textButton1, _textButton2, _textButton3, _hasCloseButton, _characterType);
        }
    }

    /// <summary>
    /// Handlers are attached only while focused, so clicks on a popup covered by another screen do
    /// nothing.
    /// </summary>
    public override void OnFocus(bool bEnable)
    {
        base.OnFocus(bEnable);

        // Check the status of the focus
        if (bEnable)
        {
            //subscribe on the interface events
            _view.Button1.OnInputClickEvent -= new OnInputClickDelegate(OnButton1Click);
            // Removing before adding keeps a single subscription when focus is gained more than
            // once; delegates built from the same method and target compare equal, so the removal
            // finds the earlier one.
            _view.Button1.OnInputClickEvent += new OnInputClickDelegate(OnButton1Click);

            _view.Button2.OnInputClickEvent -= new OnInputClickDelegate(OnButton2Click);
            _view.Button2.OnInputClickEvent += new OnInputClickDelegate(OnButton2Click);

            _view.Button3.OnInputClickEvent -= new OnInputClickDelegate(OnButton3Click);
            _view.Button3.OnInputClickEvent += new OnInputClickDelegate(OnButton3Click);

            // PayButton shares the third-button handler, so the second callback of
            // ConfigurePaymentPop runs from it.
            _view.PayButton.OnInputClickEvent -= new OnInputClickDelegate(OnButton3Click);
            _view.PayButton.OnInputClickEvent += new OnInputClickDelegate(OnButton3Click);
        }
        else
        {
            //unsubscribe from the input events
            _view.Button1.OnInputClickEvent -= new OnInputClickDelegate(OnButton1Click);

            // Each removal matches the delegate added on focus, so all four handlers are detached.
            _view.Button2.OnInputClickEvent -= new OnInputClickDelegate(OnButton2Click);

            _view.Button3.OnInputClickEvent -= new OnInputClickDelegate(OnButton3Click);

            _view.PayButton.OnInputClickEvent -= new OnInputClickDelegate(OnButton3Click);
        }
    }

    #region Setup

    /// <summary>
    /// The message is used as given and only the button label is localized; no close button is
    /// shown, and the second-button and close callbacks are cleared.
    /// </summary>
    public void ConfigureError(string text, string buttonLabel, ScreenViewPopupGeneric.CharacterType characterType = ScreenViewPopupGeneric.CharacterType.Guide)
    {
        _enabledButtons = 1;

        // Asign the text and the localized button label
        _text = text;
        _textButton1 = LocalizeManager.Instance.GetText(buttonLabel);
        _hasCloseButton = false;

        _onButton2Click = null;
        _onCloseClick = null;

        _characterType = characterType;
    }

    /// <summary>
    /// Same as the overload above, but the callback is stored in the second-button slot, so it runs
    /// from a Button2 click.
    /// </summary>
    public void ConfigureError(string text, string buttonLabel, OnButtonClick onButtonClick, ScreenViewPopupGeneric.CharacterType characterType = ScreenViewPopupGeneric.CharacterType.Guide)
    {
        _enabledButtons = 1;

        // Asign the text and the localized button label
        _text = text;
        _textButton1 = LocalizeManager.Instance.GetText(buttonLabel);
        _hasCloseButton = false;

        _onButton2Click = onButtonClick;
        _onCloseClick = null;

        _characterType = characterType;
    }

    /// <summary>
    /// Sets the same state as the first ConfigureError overload, leaving the message text
    /// unlocalized.
    /// </summary>
    public void ConfigureNotification(string text, string buttonLabel, ScreenViewPopupGeneric.CharacterType characterType = ScreenViewPopupGeneric.CharacterType.Guide)
    {
        _enabledButtons = 1;

        // Asign the text and the localized button label
        _text = text;
        _textButton1 = LocalizeManager.Instance.GetText(buttonLabel);
        _hasCloseButton = false;

        _onButton2Click = null;
        _onCloseClick = null;

        _characterType = characterType;
    }
    
    /// <summary>
    /// Passes localization keys, which Configure3Buttons turns into text: the first button only
    /// closes the popup, the second opens an email with localized feedback subject and body, the
    /// third queues a RateTask.
    /// </summary>
    public void ConfigureRateButtons(ScreenViewPopupGeneric.CharacterType characterType = ScreenViewPopupGeneric.CharacterType.Guide)
    {
        Configure3Buttons("_ASK_RATE", "_NOT_YET", "_NO_WITH_REASONS", "_OF_COURSE", false, null,
            delegate ()
            {
                 // Opción de enviar feedback negativo
                 string mailSubject = LocalizeManager.Instance.GetText("_FEEDBACK");
                 string mailBody = LocalizeManager.Instance.GetText("_FEEDBACK_BODY");
                 Utils.SendEmail("support@studio.example", mailSubject, mailBody);
            }, delegate ()
            {
                // The task goes to TaskManager and runs after the popup's channel has been closed.
                RateTask raterTask = new RateTask();
                TaskManager.Instance.AddTask(raterTask);
            }, null, characterType);
    }

    /// <summary>
    /// Unlike ConfigureError, both the message and the button label are looked up as localization
    /// keys.
    /// </summary>
    public void Configure1Button(string text, string textButton, bool hasCloseButton = false, OnButtonClick onButtonClick = null, OnButtonClick onCloseClick = null, ScreenViewPopupGeneric.CharacterType characterType = ScreenViewPopupGeneric.CharacterType.Guide)
    {
        _enabledButtons = 1;

        // Localize the strings and asign them
        _text = LocalizeManager.Instance.GetText(text);
        _textButton1 = LocalizeManager.Instance.GetText(textButton);
        _hasCloseButton = hasCloseButton;

        // The single callback goes into the second-button slot and runs from a Button2 click.
        _onButton2Click = onButtonClick;
        _onCloseClick = onCloseClick;

        _characterType = characterType;
    }

    /// <summary>
    /// Also resets the pay flag, so a reused popup that last showed a payment layout gets the plain
    /// two-button one.
    /// </summary>
    public void Configure2Buttons(string text, string textButton1, string textButton2, bool hasCloseButton, OnButtonClick onButton1Click, OnButtonClick onButton2Click, OnButtonClick onCloseClick = null, ScreenViewPopupGeneric.CharacterType characterType = ScreenViewPopupGeneric.CharacterType.Guide)
    {
        _enabledButtons = 2;

        // Localize the strings and asign them
        _text = LocalizeManager.Instance.GetText(text);
        _textButton1 = LocalizeManager.Instance.GetText(textButton1);
        _textButton2 = LocalizeManager.Instance.GetText(textButton2);
        _hasCloseButton = hasCloseButton;

        _onButton1Click = onButton1Click;
        // The second callback is kept in the third-button slot, so it runs when Button3 or
        // PayButton is clicked.
        _onButton3Click = onButton2Click;
        _onCloseClick = onCloseClick;

        _usePayButton = false;
        _characterType = characterType;
    }

    /// <summary>
    /// Matches Configure2Buttons except that it sets the pay flag, which makes OnScreenActivate
    /// build the pay layout.
    /// </summary>
    public void ConfigurePaymentPop(string text, string textButton1, string textButton2, bool hasCloseButton, OnButtonClick onButton1Click, OnButtonClick onButton2Click, OnButtonClick onCloseClick = null, ScreenViewPopupGeneric.CharacterType characterType = ScreenViewPopupGeneric.CharacterType.Guide)
    {
        _enabledButtons = 2;

        // Localize the strings and asign them
        _text = LocalizeManager.Instance.GetText(text);
        _textButton1 = LocalizeManager.Instance.GetText(textButton1);
        _textButton2 = LocalizeManager.Instance.GetText(textButton2);
        _hasCloseButton = hasCloseButton;

        _onButton1Click = onButton1Click;
        _onButton3Click = onButton2Click;
        _onCloseClick = onCloseClick;

        _usePayButton = true;
        _characterType = characterType;
    }


    /// <summary>
    /// Every callback and text is overwritten, so nothing from an earlier configuration is left in
    /// the button slots; the pay flag is left as it was, since the three-button layout does not
    /// read it.
    /// </summary>
    public void Configure3Buttons(string text, string textButton1, string textButton2, string textButton3, bool hasCloseButton, OnButtonClick onButton1Click, OnButtonClick onButton2Click, OnButtonClick onButton3Click, OnButtonClick onCloseClick, ScreenViewPopupGeneric.CharacterType characterType = ScreenViewPopupGeneric.CharacterType.Guide)
    {
        _enabledButtons = 3;

        // Localize the strings and asign them
        _text = LocalizeManager.Instance.GetText(text);
        _textButton1 = LocalizeManager.Instance.GetText(textButton1);
        _textButton2 = LocalizeManager.Instance.GetText(textButton2);
        _textButton3 = LocalizeManager.Instance.GetText(textButton3);
        _hasCloseButton = hasCloseButton;

        _onButton1Click = onButton1Click;
        _onButton2Click = onButton2Click;
        _onButton3Click = onButton3Click;
        _onCloseClick = onCloseClick;

        _characterType = characterType;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Pushes the popup onto the given channel with a fast horizontal slide that starts one screen
    /// width to the left.
    /// </summary>
    public void ShowWithHorizontalTransition(int channel)
    {
        ScreenManager.Instance.ShowScreen(
            this, new ScreenManager.ShowParameters(channel,
            0f,
            0f,
            false,
            ScreenManager.ShowMode.Push,
            Game.Screens.ScreenTransitions.HorizontalDurationFast,
            new ScreenTransitionHorizontal(-Screen.width)));
    }

    /// <summary>
    /// Pushes the popup onto the given channel with an alpha fade that uses the popup fade
    /// duration.
    /// </summary>
    public void ShowWithAlphaTransition(int channel)
    {
        ScreenManager.Instance.ShowScreen(
            this, new ScreenManager.ShowParameters(channel,
            0f,
            0f,
            false,
            ScreenManager.ShowMode.Push,
            Game.Screens.ScreenTransitions.AlphaPopupDuration,
            new ScreenTransitionAlpha()));
    }

    /// <summary>
    /// Pushes the popup with a zero duration and no transition object, so it appears at once.
    /// </summary>
    public void ShowWithoutTransition(int channel)
    {
        ScreenManager.Instance.ShowScreen(
            this, new ScreenManager.ShowParameters(channel,
            0f,
            0f,
            false,
            ScreenManager.ShowMode.Push,
            0f));
    }

    #endregion

    #region Private methods

    private void OnButton1Click(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Closing comes first, so the callback runs after this popup's channel has been asked to
        // close and can safely show another screen.
        ScreenManager.Instance.CloseScreen(
            ScreenManager.Instance.GetScreenChannel(this));

        // Invoke the OnButton1Click
        if (_onButton1Click != null)
        {
            _onButton1Click();
        }
    }

    private void OnButton2Click(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
    {
        ScreenManager.Instance.CloseScreen(
            ScreenManager.Instance.GetScreenChannel(this));

        // Invoke the OnButtonClick2
        if (_onButton2Click != null)
        {
            _onButton2Click();
        }
    }

    /// <summary>
    /// Handles both Button3 and PayButton, so both run the same callback.
    /// </summary>
    private void OnButton3Click(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
    {
        ScreenManager.Instance.CloseScreen(
            ScreenManager.Instance.GetScreenChannel(this));

        // Invoke the OnButtonClick3
        if (_onButton3Click != null)
        {
            _onButton3Click();
        }
    }

    /// <summary>
    /// Closes the popup's channel, then runs the close callback if one was set.
    /// </summary>
    private void OnButtonCloseClick(Framework.GUI.Controller.IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
    {
        ScreenManager.Instance.CloseScreen(
            ScreenManager.Instance.GetScreenChannel(this));

        // Invoke the OnCloseClick
        if (_onCloseClick != null)
        {
            _onCloseClick();
        }
    }
    
    #endregion
}
