/*
 * Same layout as the generic one-button pop-up view, with an added icon image. It holds a header
 * object, header and content texts, the icon, the button and its text, all inspector references
 * returned unchanged by read-only getters. Filling the texts and choosing the icon sprite is left
 * to the caller.
 */
using Framework.GUI;
using Framework.GUI.Controller;

using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewServerPopupGenericIcon : ScreenView
    {
        [SerializeField]
        private GameObject _header;
        [SerializeField]
        private Text _headerText;
        [SerializeField]
        private Text _contentText;
        [SerializeField]
        private Text _buttonText;
        [SerializeField]
        private Image _iconImage;
        [SerializeField]
        private ControlInput _button;

        public GameObject Header
        {
            get { return _header; }
        }

        public Text HeaderText
        {
            get { return _headerText; }
        }

        public Image IconImage
        {
            get { return _iconImage; }
        }

        public Text ContentText
        {
            get { return _contentText; }
        }

        public ControlInput Button
        {
            get { return _button; }
        }

        public Text ButtonText
        {
            get { return _buttonText; }
        }
    }
}
