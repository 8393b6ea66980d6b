/*
 * Holds the serialized UI references of one reward slot: a range text, a reward view, a cup image
 * and a cup range text. All of them can be read, and every one except the cup can be replaced.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardSlotInfo : MonoBehaviour 
{
    [SerializeField] 
    private Text _range;

    [SerializeField] 
    private DailyRewardInfoView _reward;
	
    [SerializeField] 
    private Image _cup;
	
    [SerializeField] 
    private Text _cupRange;

    public Text Range
    {
        get { return _range; }
        set { _range = value; }
    }

    public DailyRewardInfoView Reward
    {
        get { return _reward; }
        set { _reward = value; }
    }

    public Image Cup
    {
        get { return _cup; }
    }

    public Text CupRange
    {
        get { return _cupRange; }
        set { _cupRange = value; }
    }
	
}
