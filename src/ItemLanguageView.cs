/*
 * Shows one language choice: its flag, its localized name on both the selected and unselected
 * labels, and a toggle. Turning the toggle on switches the LocalizeManager language and stores the
 * choice in Registry.UserLanguage.
 */
using Game;
using Game.UserPrefs;
using Framework.Localize;
using Framework.Utils.Patterns;
using UnityEngine;
using UnityEngine.UI;

public class ItemLanguageView : MonoBehaviour
{
	[SerializeField]
	Image _flagImage;

	[SerializeField]
	Toggle _toggle;

	[SerializeField]
	Text _textSelect;

	[SerializeField]
	Text _textNoSelect;

	string _language;

	public Image FlagImage
	{
        get 
		{ 
			return _flagImage; 
		}
    }

	public Toggle Toggle
	{
		get 
		{ 
			return _toggle; 
		}
	}

	public void SetupView(string language, ToggleGroup toggleGroup)
	{
		SetupView(language);
		SetToggleGroup(toggleGroup);
	}

	public void SetupView(string language)
	{
		_language = language;

		if (_flagImage != null)
		{
			_flagImage.sprite = ResourceManager.GetLanguageSprite(language);
		}

		if (_textSelect != null)
		{
			_textSelect.text = LocalizeManager.Instance.GetText("_LANGUAGE_" + language);
		}

		if (_textNoSelect != null)
		{
			_textNoSelect.text = LocalizeManager.Instance.GetText("_LANGUAGE_" + language);
		}

		if (_toggle != null)
		{
			// Removing the listener before adding it keeps a single subscription when SetupView
			// runs again on the same item.
			_toggle.onValueChanged.RemoveListener(OnToggleValueChangedCallback);
			_toggle.onValueChanged.AddListener(OnToggleValueChangedCallback);
		}
	}

	public void SetToggleGroup(ToggleGroup toggleGroup)
	{
		if(_toggle != null)
		{
			_toggle.group = toggleGroup;
		}
	}

	public void SetFlag(Sprite sprite)
	{
		if (_flagImage != null && sprite != null)
		{
			_flagImage.sprite = sprite;
		}
	}

	void OnToggleValueChangedCallback(bool value)
	{
		// Only the on state acts; a toggle turned off, for example by its ToggleGroup when another
		// language is picked, changes nothing.
		if (value)
		{
			LocalizeManager.Instance.SetLanguage(_language);
			Registry.UserLanguage = _language;
		}
	}
}
