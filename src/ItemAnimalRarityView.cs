/*
 * Shows rarity as one of three star objects: Exotic lights the first, Fantastic the second and
 * Legendary the third. Any other rarity hides all three, and unassigned stars are skipped.
 */
using UnityEngine;
using Game.Docs.Shared;
using Framework.Utils.Patterns;

public class ItemAnimalRarityView : MonoBehaviour
{
    [SerializeField]
    private GameObject _star1;

    [SerializeField]
    private GameObject _star2;

    [SerializeField]
    private GameObject _star3;

    public void SetupView(AnimalInstance.Rarity rarity)
    {
        if(_star1 != null)
        {
            _star1.SetActive(rarity == AnimalInstance.Rarity.Exotic);
        }

        if(_star2 != null)
        {
            _star2.SetActive(rarity == AnimalInstance.Rarity.Fantastic);
        }

        if(_star3 != null)
        {
            _star3.SetActive(rarity == AnimalInstance.Rarity.Legendary);
        }
    }
}
