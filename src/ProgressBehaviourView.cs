/*
 * Shows a countdown as a fill bar plus localized time text, and can hide itself.
 */
using Framework.Localize;
using Framework.Utils.Patterns;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBehaviourView : MonoBehaviour
{
	[SerializeField]
	private Image _filledBarImage;
	[SerializeField]
	private Text _durationText;

	public void UpdateView(float duration, float secondsLeft)
	{
		// The bar shows the elapsed fraction, clamped to 0..1. For example, a duration of 60 with
		// 15 s left gives 0.75, and 0 s left gives a full bar.
		_filledBarImage.fillAmount = Mathf.InverseLerp(duration, 0.0f, secondsLeft);
		_durationText.text = Singleton<LocalizeManager>.Instance.GetTimeFormat(secondsLeft);
		
	}

	public void SetActive(bool active)
	{
		gameObject.SetActive(active);
	}
}
