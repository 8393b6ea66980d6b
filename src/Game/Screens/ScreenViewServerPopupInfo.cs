/*
 * Screen view for an information pop-up with title, content and button texts, a button and a
 * scroll area, all set in the inspector.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewServerPopupInfo : ScreenView
    {
        [SerializeField]
        private Text _titleText;
        [SerializeField]
        private Text _contentText;
        [SerializeField]
        private Text _buttonText;
        [SerializeField]
        private ControlInput _button;
        [SerializeField]
        private ScrollRect _scrollRect;

        public Text TitleText
        {
            get { return _titleText; }
            // This setter swaps which Text component the view points to; it does not change the
            // shown title, which is set through TitleText.text. The ContentText and ScrollRect
            // setters work the same way.
            set { _titleText = value; }
        }
        public Text ContentText
        {
            get { return _contentText; }
            set { _contentText = value; }
        }

        public ControlInput Button
        {
            get { return _button; }
        }

        public Text ButtonText
        {
            get { return _buttonText; }
        }

        public ScrollRect ScrollRect
        {
            get { return _scrollRect; }
            set { _scrollRect = value; }
        }
    }
}
