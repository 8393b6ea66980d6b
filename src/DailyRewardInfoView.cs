/*
 * Fills one daily reward cell. The archetype string picks the icon: a currency sprite when it is
 * empty, fixed sprites for random or special animals, or else the archetype's own sprite. The
 * label shows the quantity, or the reward's currency amount when the quantity is zero.
 */
using UnityEngine;
using Framework.GUI.Controller;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using UnityEngine.UI;
using Framework.Strings;

public class DailyRewardInfoView : MonoBehaviour {


    [SerializeField]
    private Text _textMultiplier;

    [SerializeField]
    private Image _imageReward;

    [SerializeField]
    private Image _imageRewardBackground;

    [SerializeField]
    private GameObject _imageWhiteGO;

    public GameObject GameObject;

    [SerializeField]
    private Sprite _spriteRandom;

    [SerializeField]
    private Sprite _spriteSpecial;
    

    public void SetupView(string strArchetype, int quantity, Game.Docs.Shared.Currency reward, ArchetypeDatabase database)
    {
        bool bPicture = false;

        Sprite sprite = null;

        if (string.IsNullOrEmpty(strArchetype))
        {
            sprite = ResourceManager.GetCurrencySprite(reward.DefaultCurrencyType);
        }
        else if (string.Equals(strArchetype, "AnimalRandom"))
        {
            sprite = _spriteRandom;
        }
        else if (string.Equals(strArchetype, "SpecialAnimal"))
        {
            sprite = _spriteSpecial;
            bPicture = true;
        }
        else
        {
            // An archetype name missing from the database leaves sprite null.
            if (database.Archetypes.ContainsKey(strArchetype))
            {
                Archetype archetype = database.Archetypes[strArchetype];
                sprite = ResourceManager.GetSprite(archetype);
            }
        }
        // Special rewards show the sprite as the background and hide the white image.
        if (bPicture)
        {
            _imageRewardBackground.overrideSprite = sprite;
            _imageWhiteGO.SetActive(false);
        }

        // Random rewards hide the amount behind question marks; otherwise quantity 0 with a reward
        // value of 250.9 shows "x" plus 250 formatted.
        string multiplier = sprite == _spriteRandom ? "???" : "x" + (quantity != 0 ? quantity.GetCurrencyFormat() : ((int)reward.DefaultValue).GetCurrencyFormat()); 

        _imageReward.overrideSprite = sprite;
        _textMultiplier.text = multiplier;
    }
}
