/*
 * Screen view for a one-button pop-up: a header object, header, content and button texts, and the
 * button, each returned through a read-only getter. The header object is exposed separately from
 * its text, so a controller can hide the whole header.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewServerPopupGeneric : ScreenView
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
        private ControlInput _button;

        public GameObject Header
        {
            get { return _header; }
        }

        public Text HeaderText
        {
            get { return _headerText; }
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
