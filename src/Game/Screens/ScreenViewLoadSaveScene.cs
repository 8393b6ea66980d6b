using UnityEngine;
using Framework.GUI;
using Framework.GUI.Controller;

namespace Game.Screens
{
	/// <summary>
	/// Screen view load save scene.
	/// </summary>
	public class ScreenViewLoadSaveScene : ScreenView
	{
		/// <summary>
		/// The exit button.
		/// </summary>
		[SerializeField] private ControlInput _exitButton;
		/// <summary>
		/// The button save scene.
		/// </summary>
		[SerializeField] private ControlInput _buttonSaveScene;
		/// <summary>
		/// The button refresh.
		/// </summary>
		[SerializeField] private ControlInput _buttonRefresh;

		/// <summary>
		/// The scene name input field.
		/// </summary>
		[SerializeField] private ControlInput _sceneNameInputField;
		/// <summary>
		/// The scroll scenes.
		/// </summary>
		[SerializeField] private UnityEngine.UI.ScrollRect _scrollScenes;

		/// <summary>
		/// Gets the exit button.
		/// </summary>
		/// <value>The exit button.</value>
		public ControlInput ExitButton {get{ return _exitButton; } }
		/// <summary>
		/// Gets the button save scene.
		/// </summary>
		/// <value>The button save scene.</value>
		public ControlInput ButtonSaveScene {get{ return _buttonSaveScene; } }
		/// <summary>
		/// Gets the button refresh.
		/// </summary>
		/// <value>The button refresh.</value>
		public ControlInput ButtonRefresh {get{ return _buttonRefresh; } }
		/// <summary>
		/// Gets the scene name input field.
		/// </summary>
		/// <value>The scene name input field.</value>
		public ControlInput SceneNameInputField {get{ return _sceneNameInputField; } }
		/// <summary>
		/// Gets the scroll scenes.
		/// </summary>
		/// <value>The scroll scenes.</value>
		public UnityEngine.UI.ScrollRect ScrollScenes {get{ return _scrollScenes; } }
	}
}
