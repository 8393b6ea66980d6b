/*
 * At start, resizes and moves its RectTransform to match the referenced canvas so it covers it;
 * with no canvas assigned it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class FullScreenComponent : MonoBehaviour {

	[SerializeField]
	private Canvas _canvasReferenceForFullScreen;

	private RectTransform _rectTransform;

	void Awake()
	{
		_rectTransform = transform as RectTransform;
	}

	void Start ()
	{
		if (_canvasReferenceForFullScreen != null)
		{
			_rectTransform.sizeDelta = (_canvasReferenceForFullScreen.transform as RectTransform).sizeDelta;
			_rectTransform.position = _canvasReferenceForFullScreen.transform.position;
		}
	}
}
