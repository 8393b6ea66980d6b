/*
 * Screen view that exposes only one inspector-set button through a read-only getter and has no
 * text fields.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using UnityEngine;

namespace Game.Screens
{
    public class ScreenViewServerPopupUpdate : ScreenView
    {
        [SerializeField]
        private ControlInput _button;

        public ControlInput Button
        {
            get { return _button; }
        }
    }
}
