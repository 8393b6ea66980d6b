/*
 * Holds a popup's wait and accelerate controls and three Text slots, exposing each through a
 * get-only property, so callers can read the references but not reassign them.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI.Controller;
using Framework;

namespace Game.Screens
{
    public class ScreenViewAlreadyBuildingPopUp : Framework.GUI.ScreenView
    {
		[SerializeField] 	private ControlInput _waitButton;
		[SerializeField] 	private ControlInput _accelerateButton;
		[SerializeField] 	private Text _tickets;
        [SerializeField]    private Text _bodyText;
        [SerializeField]    private Text _waitText;

        public ControlInput WaitButton { get { return _waitButton; } }
		public ControlInput AccelerateButton { get { return _accelerateButton; } }
		public Text BodyText{ get { return _bodyText; } }
		public Text Tickets { get { return _tickets; } }
        public Text WaitText { get { return _waitText; } }
    }
}
