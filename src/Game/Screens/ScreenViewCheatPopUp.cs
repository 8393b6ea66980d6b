/*
 * Holds a popup's exit and submit controls, a text input field and an error object, each exposed
 * read-only.
 */
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewCheatPopUp : Framework.GUI.ScreenView
    {
        [SerializeField]    private ControlInput _exitButton;
        [SerializeField]    private ControlInput _cheatButton;
        /// <summary>
        /// The error entry is held as a GameObject, not a Text, so the property gives back the
        /// object rather than its text component.
        /// </summary>
        [SerializeField]    private GameObject _errorCodeText;
        [SerializeField]    private InputField _cheatInputField;


        public ControlInput ExitButton { get { return _exitButton; } }
        public ControlInput CheatButton { get { return _cheatButton; } }
        public InputField CheatInputField { get { return _cheatInputField; } }
        public GameObject ErrorCodeText { get { return _errorCodeText; } }
    }
}
