/*
 * Shows one currency reward as its sprite and a formatted amount.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Docs.Shared;
using Framework.Strings;


public class RewardItemView : MonoBehaviour
{
	[SerializeField]
	private Image _rewardImage;
	[SerializeField]
	private Text _rewardText;

	public void SetupView(eCurrencyType currencyType, float quantity)
	{
		_rewardImage.sprite = ResourceManager.GetCurrencySprite(currencyType);
        // The quantity is truncated toward zero before formatting, so 2.9 shows as 2.
        _rewardText.text = StringEx.GetCurrencyFormat((int)quantity);
	}
}
