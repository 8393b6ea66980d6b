/*
 * Screen view for a notice with header, content and button texts and one button, each returned
 * through a read-only getter. Unlike the generic pop-up views, it has no header object to hide.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewServerPopupMaintenance : ScreenView
    {
        [SerializeField]
        private Text _headerText;
        [SerializeField]
        private Text _contentText;
        [SerializeField]
        private Text _buttonText;
        [SerializeField]
        private ControlInput _button;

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
