/*
 * Hands out pooled Text elements and takes them back. BonusInfos holds the free ones and
 * _usedBonusInfos those handed out; an element is shown while out and hidden once returned.
 */
using System.Collections.Generic;
using Framework.Utils.Patterns;
using UnityEngine.UI;

public class BonusInfoManager : Singleton<BonusInfoManager>
{
    public List<Text> BonusInfos = new List<Text>();
    private List<Text> _usedBonusInfos = new List<Text>();

    public BonusInfoManager()
    {

    }

    public override void Awake()
    {
        base.Awake();
        SetAllVisible(false);
    }

    private void Start()
    {
        SetAllVisible(false);
    }

    public void HideAll()
    {
        SetAllVisible(false);
    }

    /// <summary>
    /// Takes the first free element, or returns null when the pool is empty, so callers have to
    /// check the result.
    /// </summary>
    public Text GetBonusInfoHelper()
    {
        if (BonusInfos.Count > 0)
        {
            Text helper = BonusInfos[0];
            BonusInfos.RemoveAt(0);
            helper.gameObject.SetActive(true);
            _usedBonusInfos.Add(helper);
            return helper;
        }
        return null;
    }

    /// <summary>
    /// Elements this pool never handed out are ignored, and one already in the free list is not
    /// added twice.
    /// </summary>
    public void ReleaseBonusInfoHelper(Text helper)
    {
        if (_usedBonusInfos.Contains(helper))
        {
            _usedBonusInfos.Remove(helper);
            if (!BonusInfos.Contains(helper))
            {
                BonusInfos.Add(helper);
                helper.gameObject.SetActive(false);
            }
        }
    }

    private void SetAllVisible(bool bVisible)
    {
        foreach (Text helper in BonusInfos)
        {
            helper.gameObject.SetActive(bVisible);
        }
    }
}
