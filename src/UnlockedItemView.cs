/*
 * Fills an unlocked-item row with a sprite and a localized name for an archetype. Animals hide the
 * image, building elements use the building sprite lookup, and any other archetype uses the
 * general sprite lookup.
 */
using Framework.Localize;
using Framework.Utils;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using UnityEngine;
using UnityEngine.UI;

public class UnlockedItemView : MonoBehaviour
{
    #region Inspector Variables

    [SerializeField]
    private Image _unlockedItemImage = null;

    [SerializeField]
    private Text _nameItem = null;

    #endregion

    #region Public methods
    
    public void SetupView(Archetype archetype)
    {
        if (archetype is AnimalArchetype)
        {
            _unlockedItemImage.gameObject.SetActive(false);
        }
        else
        {
            _unlockedItemImage.gameObject.SetActive(true);

            if (archetype is BuildingElementArchetype)
            {
                _unlockedItemImage.sprite = ResourceManager.GetBuildingSprite(archetype);
            }
            else
            {
                _unlockedItemImage.sprite = ResourceManager.GetSprite(archetype);
            }
        }

        // The localization key is the archetype id upper-cased with a leading underscore; for
        // example, id "zebra" is looked up as "_ZEBRA".
        _nameItem.text = LocalizeManager.Instance.GetText("_" + archetype.Id.ToUpper());        
    }

    #endregion
}
