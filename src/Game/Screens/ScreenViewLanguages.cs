using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Framework.GUI;
using Framework.GUI.Controller;

namespace Game.Screens
{
	/// <summary>
	/// Screen view languages.
	/// </summary>
	public class ScreenViewLanguages : ScreenView
	{
		/// <summary>
		/// The close button.
		/// </summary>
		[SerializeField] private ControlInput _closeButton;
		/// <summary>
		/// The scroll object.
		/// </summary>
		[SerializeField] private GameObject _scrollObject;
		/// <summary>
		/// The toggle group.
		/// </summary>
		[SerializeField] private ToggleGroup _toggleGroup;
		/// <summary>
		/// The languages.
		/// </summary>
		[SerializeField] private List<GameObject> _languages;

		/// <summary>
		/// Gets the close button.
		/// </summary>
		/// <value>The close button.</value>
		public ControlInput CloseButton { get { return _closeButton; } }
		/// <summary>
		/// Gets the scroll object.
		/// </summary>
		/// <value>The scroll object.</value>
		public GameObject ScrollObject { get { return _scrollObject; } }
		/// <summary>
		/// Gets the toggle group.
		/// </summary>
		/// <value>The toggle group.</value>
		public ToggleGroup ToggleGroup { get { return _toggleGroup; } }
		/// <summary>
		/// Gets the languages.
		/// </summary>
		/// <value>The languages.</value>
		public List<GameObject> Languages { get { return _languages; } }
	}
}
