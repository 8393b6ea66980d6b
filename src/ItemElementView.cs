/*
 * Fills one element tile with an archetype's sprite and localized name, tints every listed graphic
 * with the given colour, and activates the tile.
 */
using Framework.Localize;
using Framework.Utils.Patterns;
using Game.Docs.Shared.Archetypes;
using UnityEngine;
using UnityEngine.UI;

public class ItemElementView : MonoBehaviour
{
	[SerializeField]
	private Image _image;
	[SerializeField]
	private Text _nameText;
	[SerializeField]
	private Graphic[] _graphicsToTint;

	private GameObject _gameObject;

	public GameObject GameObject
	{
		get
		{
			// Looked up on first access and cached, so later reads return the stored reference.
			if (_gameObject == null)
			{
				_gameObject = base.gameObject;
			}
			return _gameObject;
		}
	}

	public void SetupView(Archetype archetype, Color colorToTint)
	{
		GameObject.SetActive(true);
		if (_image != null)
		{
			_image.sprite = ResourceManager.GetSprite(archetype);
		}
		if (_nameText != null)
		{
			_nameText.text = Singleton<LocalizeManager>.Instance.GetText("_" + archetype.Id.ToUpper());
		}
		if (_graphicsToTint != null)
		{
			foreach (Graphic graphic in _graphicsToTint)
			{
				graphic.color = colorToTint;
			}
		}
	}
}
