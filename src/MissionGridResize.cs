/*
 * Sets this RectTransform's height to 130 units per direct child of the layout group.
 */
using UnityEngine;

/// <summary>
/// Mission grid resize.
/// </summary>
[ExecuteInEditMode]
public class MissionGridResize : MonoBehaviour {

	/// <summary>
	/// The layout group.
	/// </summary>
	[SerializeField]
	private GameObject _LayoutGroup;

	private RectTransform _rectTransform;

	private Transform[] _childs;

	private int missionNumber;

	[ContextMenu ("CheckMission")]
	public void ResizeMissionGrid() {
		_rectTransform = GetComponent<RectTransform> ();

		if (_LayoutGroup != null) {
			_childs = _LayoutGroup.GetComponentsInChildren<Transform> ();
		}

		missionNumber = 0;
		for (int i = 0; i < _childs.Length; i++) {
			// GetComponentsInChildren also returns the group itself and deeper descendants; only
			// direct children count, e.g. three missions give a height of 390.
			if (_childs [i].parent.gameObject == _LayoutGroup.gameObject) {
				missionNumber++;
			}
		}

		_rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,(float)(130*missionNumber));
	}

}
