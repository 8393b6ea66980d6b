/*
 * Holds one roulette tile's RectTransform and lets the roulette change its reward sprite and
 * background colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class RouletteReward : MonoBehaviour
{
    public RectTransform Transform;

    [SerializeField]
    private Image RewardImage;
    [SerializeField]
    private Image Background;

    public void ChangeBackgroundColor(Color color)
    {
        Background.color = color;
    }

    public void ChangeReward(Sprite sprite)
    {
        RewardImage.sprite = sprite;
    }
}
