/*
 * Turns the 0 to 1 value of the Scrollbar on this object into a step index and calls
 * OnIndexChangedEvent only when that index changes. The listener is added on enable and removed on
 * disable. Enabling also runs the callback once, so subscribers hear the current index.
 */
namespace Framework.GUI.Controller
{
	using UnityEngine;
	using UnityEngine.UI;

	[RequireComponent(typeof(Scrollbar))]
	public class ScrollBarCenterControl : MonoBehaviour
	{
		public OnIndexChangedDelegate OnIndexChangedEvent;

		private Scrollbar _scrollBar;
		/// <summary>
		/// Starts at -1 so that the first computed index of 0 or more counts as a change.
		/// </summary>
		private int _lastIndex = -1;

		public delegate void OnIndexChangedDelegate(int index);

		private void Awake()
		{
			_scrollBar = GetComponent<Scrollbar>();
		}

		private void OnEnable()
		{
			_scrollBar.onValueChanged.AddListener(OnValueChangedCallback);
			OnValueChangedCallback(_scrollBar.value);
		}

		private void OnDisable()
		{
			_scrollBar.onValueChanged.RemoveListener(OnValueChangedCallback);
		}

		public int GetIndex()
		{
			if (_scrollBar.value == 1)
				return _scrollBar.numberOfSteps-1;

			// The result is truncated: with 5 steps and value 0.6, Lerp gives 2.4, so the index is
			// 2; value 1 is handled above and gives 4.
			return (int)Mathf.Lerp(0,_scrollBar.numberOfSteps-1,_scrollBar.value);
		}

		public void NextIndex()
		{
			SetScrollBarValue(GetIndex() + 1);
		}

		public void PreviousIndex()
		{
			SetScrollBarValue(GetIndex()-1);
		}

		private void SetScrollBarValue(int index)
		{
			_scrollBar.value = Mathf.InverseLerp(0, _scrollBar.numberOfSteps - 1, index);
		}

		private void OnValueChangedCallback(float value)
		{
			int index = GetIndex();

			if (_lastIndex != index)
			{
				_lastIndex = index;

				if (OnIndexChangedEvent != null)
				{
					OnIndexChangedEvent(index);
	            }
			}
		}
	}
}
