/*
 * Screen view for a pop-up with a header object and its text, a large image, content and button
 * texts, and a single button, all set in the inspector and returned through read-only getters. A
 * controller fills the texts and the image sprite; the view stores nothing else.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewServerPopupPromotion : ScreenView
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
        private Image _bigImage;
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

        public Image BigImage
        {
            get { return _bigImage; }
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
