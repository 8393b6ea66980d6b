/*
 * Tracks which habitat tab is selected from eight toggles and reports changes to one registered
 * callback. Setup stores the callback and the starting tab and reports it at once. OnFocus
 * attaches a shared handler to every toggle on focus and detaches it otherwise, so toggle changes
 * are only heard while focused. On any change the handler picks the first toggle that is on, in a
 * fixed order, and notifies only if the tab differs. IsAnimalInFilter and
 * GetHabitatTypeByCurrentTab turn the current tab into an animal test and a habitat value.
 */
using Game.Docs.Shared.Archetypes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TabsFilterHabitatBehaviour : MonoBehaviour
{
	#region Public Delegates

	public delegate void OnActiveTabDelegate(Tabs currentTab);

	#endregion

	#region Enums

	/// <summary>
	/// All means no habitat filter, and each other value maps to the HabitatType of the same name.
	/// </summary>
	public enum Tabs
	{
		All,
		Forest,
		Polar,
		Jungle,
		Desert,
		Mountain,
		Savannah,
		Aquatic,
	}

	#endregion

	#region Inspector Variables

	[SerializeField] private Toggle _allToggle;

	[SerializeField] private Toggle _forestToggle;

	[SerializeField] private Toggle _polarToggle;

	[SerializeField] private Toggle _jungleToggle;

	[SerializeField] private Toggle _desertToggle;

	[SerializeField] private Toggle _mountainToggle;

	[SerializeField] private Toggle _savannahToggle;

	[SerializeField] private Toggle _aquaticToggle;

	#endregion

	#region Private Variables

	/// <summary>
	/// Only one callback is kept, and Setup replaces any earlier one.
	/// </summary>
	private OnActiveTabDelegate _onActiveTabCallback = null;

	private Tabs _currentTab = Tabs.All;

	#endregion

	#region Public Properties

	public Tabs CurrentTab
	{
		get
		{
			return _currentTab;
		}
	}

	#endregion

	#region Public Methods

	public void Setup(OnActiveTabDelegate onActiveTabCallback, Tabs startTab)
	{
		_onActiveTabCallback = onActiveTabCallback;
		// Setup does not touch the toggles' isOn states, so the starting tab and the visible
		// toggles can disagree until a toggle changes.
		_currentTab = startTab;

		// Fires even when startTab equals the previous tab, unlike the toggle handler.
		InvokeActiveTab();
	}

	public void OnFocus(bool focus)
	{
		if (focus == true)
		{
			// Removing before adding keeps repeated focus calls from stacking duplicate listeners.
			_allToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_allToggle.onValueChanged.AddListener(OnToggleValueChangedCallback);

			_aquaticToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_aquaticToggle.onValueChanged.AddListener(OnToggleValueChangedCallback);

			_desertToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_desertToggle.onValueChanged.AddListener(OnToggleValueChangedCallback);

			_forestToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_forestToggle.onValueChanged.AddListener(OnToggleValueChangedCallback);

			_jungleToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_jungleToggle.onValueChanged.AddListener(OnToggleValueChangedCallback);

			_mountainToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_mountainToggle.onValueChanged.AddListener(OnToggleValueChangedCallback);

			_polarToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_polarToggle.onValueChanged.AddListener(OnToggleValueChangedCallback);

			_savannahToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_savannahToggle.onValueChanged.AddListener(OnToggleValueChangedCallback);
		}
		else
		{
			_allToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_aquaticToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_desertToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_forestToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_jungleToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_mountainToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_polarToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_savannahToggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
		}
	}

	/// <summary>
	/// Determines if animal is in filter.
	/// </summary>
	/// <returns> <c>true</c> if animal is in filter; otherwise, <c>false</c>.</returns>
	public bool IsAnimalInFilter(Game.Docs.Shared.AnimalInstance animal)
	{
		// A null animal never passes, even on the All tab.
		if (animal == null)
		{
			return false;
		}

		// For any tab other than All, the archetype must be an AnimalArchetype, because the
		// as-cast yields null otherwise.
		AnimalArchetype animalArchetype = animal.Archetype as AnimalArchetype;

		switch (_currentTab)
		{
			case Tabs.All:
				return true;
			case Tabs.Forest:
				if (animalArchetype.IsHabitatType(HabitatType.Forest) == true)
				{
					return true;
				}
				// Breaking out of the switch leads to the false return below.
				break;
			case Tabs.Polar:
				if (animalArchetype.IsHabitatType(HabitatType.Polar) == true)
				{
					return true;
				}
				break;
			case Tabs.Jungle:
				if (animalArchetype.IsHabitatType(HabitatType.Jungle) == true)
				{
					return true;
				}
				break;
			case Tabs.Desert:
				if (animalArchetype.IsHabitatType(HabitatType.Desert) == true)
				{
					return true;
				}
				break;
			case Tabs.Mountain:
				if (animalArchetype.IsHabitatType(HabitatType.Mountain) == true)
				{
					return true;
				}
				break;
			case Tabs.Savannah:
				if (animalArchetype.IsHabitatType(HabitatType.Savannah) == true)
				{
					return true;
				}
				break;
			case Tabs.Aquatic:
				if (animalArchetype.IsHabitatType(HabitatType.Aquatic) == true)
				{
					return true;
				}
				break;
		}

		return false;
	}

	/// <summary>
	/// Returns null for All, meaning no habitat filter.
	/// </summary>
	public HabitatType? GetHabitatTypeByCurrentTab()
	{
		switch (_currentTab)
		{
			case Tabs.Aquatic:
				return HabitatType.Aquatic;
			case Tabs.Desert:
				return HabitatType.Desert;
			case Tabs.Forest:
				return HabitatType.Forest;
			case Tabs.Jungle:
				return HabitatType.Jungle;
			case Tabs.Mountain:
				return HabitatType.Mountain;
			case Tabs.Polar:
				return HabitatType.Polar;
			case Tabs.Savannah:
				return HabitatType.Savannah;
		}

		return null;
	}
	#endregion

	#region Private Methods

	/// <summary>
	/// isOn is ignored and every toggle is re-read instead, so the result is the same whichever
	/// toggle fired.
	/// </summary>
	private void OnToggleValueChangedCallback(bool isOn)
	{
		// If no toggle is on, the current tab is kept.
		Tabs auxTab = _currentTab;

		// When several toggles are on, the check order decides the winner; for example, All and
		// Polar both on gives All.
		if (_allToggle.isOn == true)
		{
			auxTab = Tabs.All;
		}
		else if (_aquaticToggle.isOn == true)
		{
			auxTab = Tabs.Aquatic;
		}
		else if (_desertToggle.isOn == true)
		{
			auxTab = Tabs.Desert;
		}
		else if (_forestToggle.isOn == true)
		{
			auxTab = Tabs.Forest;
		}
		else if (_jungleToggle.isOn == true)
		{
			auxTab = Tabs.Jungle;
		}
		else if (_mountainToggle.isOn == true)
		{
			auxTab = Tabs.Mountain;
		}
		else if (_polarToggle.isOn == true)
		{
			auxTab = Tabs.Polar;
		}
		else if (_savannahToggle.isOn == true)
		{
			auxTab = Tabs.Savannah;
		}

		// Events that leave the selection unchanged do not notify again.
		if (_currentTab != auxTab)
		{
			_currentTab = auxTab;

			InvokeActiveTab();
		}
	}

	private void InvokeActiveTab()
	{
		if (_onActiveTabCallback != null)
		{
			_onActiveTabCallback(_currentTab);
		}
	}

	#endregion
}
