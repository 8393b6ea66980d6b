/*
 * Spawns the visual marker for a mission event type through ObjectFactory, parents it at this
 * object's origin and keeps the ControlInput that will receive input for it. Carer and shop events
 * also place this object at a fixed pose, add a BoxCollider when a neighbouring building sprite is
 * found and attach the ControlInput to this object; entertainer, maintenance and security events
 * instead take the ControlInput from the spawned element. Types without a case return null and
 * leave the stored input untouched.
 */
using UnityEngine;
using Framework.GUI.Controller;
using Game.Docs.Shared.Archetypes.Missions;

/// <summary>
/// Event input element.
/// </summary>
[ExecuteInEditMode]
public class EventInputElement : MonoBehaviour
{
	/// <summary>
	/// The event type.
	/// </summary>
	[SerializeField]
	private MissionArchetype.eEventType _eventType;

	private ControlInput _controlInput;

	private GameObject _owner;

	/// <summary>
	/// Gets or sets the owner.
	/// </summary>
	/// <value>The owner.</value>
	public GameObject Owner {
		get {
			return _owner;
		}
		set {
			_owner = value;
		}
	}

	/// <summary>
	/// Gets or sets the control input.
	/// </summary>
	/// <value>The control input.</value>
	public ControlInput ControlInput {
		get {
			return _controlInput;
		}
		set {
			_controlInput = value;
		}
	}

	/// <summary>
	/// Launchs the event.
	/// </summary>
	[ContextMenu ("LaunchEvent")]
	public void LaunchEvent ()
	{
		// Uses the inspector-set type, so the context menu can spawn a marker from the editor.
		SetNewEventElement (_eventType);
	}

	/// <summary>
	/// Sets the new event element.
	/// </summary>
	/// <returns>The new event element.</returns>
	/// <param name="_evType">Event type.</param>
	public GameObject SetNewEventElement (MissionArchetype.eEventType _evType)
	{
		// Stays null for any event type not listed below, and that null is what callers receive.
		GameObject eventElement = null;

		switch (_evType) {
		case MissionArchetype.eEventType.Ev_Carer:
			eventElement = CreateCarerEvent ();
			break;
		case MissionArchetype.eEventType.Ev_Entertainer:
			// Only the entertainer case recentres this object before spawning.
			transform.localPosition = Vector3.zero;
			eventElement = ObjectFactory.CreateVisualEventElement (_evType);
			// Here the tap target is the spawned element itself, not this object.
			_controlInput = eventElement.GetComponent<ControlInput> ();
			eventElement.gameObject.transform.parent = transform;
			eventElement.gameObject.transform.localPosition = Vector3.zero;
			eventElement.gameObject.transform.localEulerAngles = Vector3.zero;
			break;
		case MissionArchetype.eEventType.Ev_Shops:
			eventElement = CreateShopEvent ();
			break;
		case MissionArchetype.eEventType.Ev_Maintenance:
			eventElement = ObjectFactory.CreateVisualEventElement (_evType);
			_controlInput = eventElement.GetComponent<ControlInput> ();
			eventElement.gameObject.transform.parent = transform;
			eventElement.gameObject.transform.localPosition = Vector3.zero;
			eventElement.gameObject.transform.localEulerAngles = Vector3.zero;
			break;
		case MissionArchetype.eEventType.Ev_Security:
			eventElement = ObjectFactory.CreateVisualEventElement (_evType);
			_controlInput = eventElement.GetComponent<ControlInput> ();
			eventElement.gameObject.transform.parent = transform;
			eventElement.gameObject.transform.localPosition = Vector3.zero;
			eventElement.gameObject.transform.localEulerAngles = Vector3.zero;
			break;
		}
		return eventElement;
	}

	/// <summary>
	/// Creates the shop event.
	/// </summary>
	/// <returns>The shop event.</returns>
	private GameObject CreateShopEvent ()
	{
		GameObject eventElement = null;
		Transform building = null;
		SpriteRenderer buildingRenderer = null;

		// Scans siblings in order and stops at the first one with a direct child named
		// Sprite_Building, since Find with a plain name looks one level down only.
		for (int i = 0; i < transform.parent.childCount && building == null; i++) {
			Transform child = transform.parent.GetChild (i);
			building = child.Find ("Sprite_Building");
		}

		if (building != null) {
			buildingRenderer = building.GetComponent<SpriteRenderer> ();
		}

		// Fixed local pose, tilted 30 degrees and turned 315 around Y, shared with
		// CreateCarerEvent.
		transform.localScale = new Vector3 (1f, 1f, 1f);
		transform.localRotation = Quaternion.Euler (30f, 315f, 0f);
		transform.localPosition = new Vector3 (1.8f, 0.63f, -1.8f);

		eventElement = ObjectFactory.CreateVisualEventElement (MissionArchetype.eEventType.Ev_Shops);

		if (building != null && buildingRenderer.sprite.texture.width >= 0) {
			// The collider goes on this object, centred 4.1 units above its origin; each call adds
			// another collider.
			BoxCollider boxCollider = gameObject.AddComponent<BoxCollider> ();
			boxCollider.size = new Vector3 (2f, 2f, 2f);
			boxCollider.center = new Vector3 (0f, 4.1f, 0f);
		}

		// Input is attached to this object rather than the spawned element, and repeated calls add
		// further ControlInput components.
		_controlInput = gameObject.AddComponent<ControlInput> ();
		eventElement.gameObject.transform.parent = transform;
		// Shrinks the marker to 0.6 of this object's scale.
		eventElement.gameObject.transform.localScale = new Vector3 (0.6f, 0.6f, 0.6f);
		eventElement.gameObject.transform.localPosition = Vector3.zero;
		eventElement.gameObject.transform.localEulerAngles = Vector3.zero;
		return eventElement;
	}

	/// <summary>
	/// Creates the carer event.
	/// </summary>
	/// <returns>The carer event.</returns>
	private GameObject CreateCarerEvent ()
	{
		GameObject eventElement = null;
		Transform building = null;
		SpriteRenderer buildingRenderer = null;

		for (int i = 0; i < transform.parent.childCount && building == null; i++) {
			building = transform.parent.GetChild (i).Find ("Sprite_Building");
		}

		if (building != null) {
			buildingRenderer = building.GetComponent<SpriteRenderer> ();
		}

		transform.localScale = new Vector3 (1f, 1f, 1f);
		transform.localRotation = Quaternion.Euler (30f, 315f, 0f);
		transform.localPosition = new Vector3 (1.8f, 0.63f, -1.8f);

		eventElement = ObjectFactory.CreateVisualEventElement (MissionArchetype.eEventType.Ev_Carer);

		if (building != null && buildingRenderer.sprite.texture.width >= 0) {
			BoxCollider boxCollider = gameObject.AddComponent<BoxCollider> ();
			// Same layout as the shop event, except the collider is 1.2 units across instead of 2.
			boxCollider.size = new Vector3 (1.2f, 1.2f, 1.2f);
			boxCollider.center = new Vector3 (0f, 4.1f, 0f);
		}

		_controlInput = gameObject.AddComponent<ControlInput> ();
		eventElement.gameObject.transform.parent = transform;
		eventElement.gameObject.transform.localScale = new Vector3 (0.6f, 0.6f, 0.6f);
		eventElement.gameObject.transform.localPosition = Vector3.zero;
		eventElement.gameObject.transform.localEulerAngles = Vector3.zero;
		return eventElement;
	}
}
