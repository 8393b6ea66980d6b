/*
 * Screen view holding a close button, a scroll panel object and a title text, all set in the
 * inspector and returned through read-only getters for a controller to fill and wire.
 */
using Framework.GUI;
using Framework.GUI.Controller;

using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewServices : ScreenView
    {
        [SerializeField]
        private ControlInput _closeButton;
        [SerializeField]
        private GameObject _panelScroll;
        [SerializeField]
        private Text _titleLabel;


        public ControlInput CloseButton
        {
            get { return _closeButton; }
        }

        public GameObject PanelScroll { get { return _panelScroll; } }

        public Text TitleLabel { get { return _titleLabel; } }

    }
}
