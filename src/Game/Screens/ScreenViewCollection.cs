/*
 * Exposes a screen's exit control and collection scroll view as read-only properties.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI.Controller;

namespace Game.Screens
{
    public class ScreenViewCollection : Framework.GUI.ScreenView
    {
		[SerializeField] 	private ControlInput _exitButton;
		[SerializeField]	private ScrollRect _collectionScroll;

		public ControlInput ExitButton{ get { return _exitButton; } }
		public ScrollRect CollectionScroll { get { return _collectionScroll; } }
	}
}
