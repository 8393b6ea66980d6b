/*
 * Holds the load button, delete button, name label and Guid of one scene row.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
#pragma warning disable 109

public class ButtonLoadDeleteScene : MonoBehaviour {

	public Framework.GUI.Controller.ControlInput ButtonLoad;
	public Framework.GUI.Controller.ControlInput ButtonDelete;
	public Text SceneName;
	public Guid SceneGuid;
}
