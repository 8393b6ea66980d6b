/*
 * Fills one achievement row from a MissionArchetype: localized title and description, XP, coin and
 * food rewards, an image, and which claim-state button shows. SetupView stores the archetype so
 * Achievement can tell a caller which row's ClaimButton was pressed. The state comes from the
 * board singleton. A recorded MissionAccomplished stat shows the claimed button, a pending reward
 * shows the claim button, and otherwise all three buttons are hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Framework.GUI.Controller;
using Framework.Localize;
using Game.Docs.Shared;
using Framework.Utils.Patterns;
using Framework.Strings;
using Game.Docs.Shared.Archetypes.Missions;
using Framework.IO.DocumentService;

public class ItemAchievementView : MonoBehaviour
{
    [SerializeField]
    private ControlInput _claimButton;

    [SerializeField]
    private GameObject _claimButtonOff;

    [SerializeField]
    private GameObject _claimedButton;

    [SerializeField]
    private Text _achievementTitle;

    [SerializeField]
    private Text _achievementDesc;

    [SerializeField]
    private Text _achievementXP;

    [SerializeField]
    private Text _achievementCoins;

    [SerializeField]
    private Text _achievementFood;

    [SerializeField]
    private Image _achievementImage;

    private MissionArchetype _achievement;

    [SerializeField]
    private List<Image> _characterList = new List<Image>();

    public ControlInput ClaimButton
    {
        get { return _claimButton; }
    }

    public MissionArchetype Achievement
    {
        get { return _achievement; }
    }

    public void SetupView(MissionArchetype archetype)
    {
        this._achievement = archetype;
        
        var missions = Singleton<BoardBehaviour>.Instance.MissionManager;
        
        // The title key is the upper-cased Id with a leading underscore; for example, Id
        // "feed_ten" looks up "_FEED_TEN".
        _achievementTitle.text = Singleton<LocalizeManager>.Instance.GetText("_" + archetype.Id.ToUpper());
        _achievementDesc.text = Singleton<LocalizeManager>.Instance.GetText(archetype.MissionDescription);
        // Only the first objective's value replaces {Quantity}. With no objectives, the
        // placeholder text stays as it is.
        if (archetype.Objectives.Count > 0)
        {
            _achievementDesc.text = _achievementDesc.text.Replace("{Quantity}", archetype.Objectives[0].Value.ToString());
        }
        
        // The rewards are cast to int before formatting, so any fractional part is dropped.
        _achievementXP.text = StringEx.GetCurrencyFormat((int)archetype.MissionReward.Experience);
        _achievementCoins.text = StringEx.GetCurrencyFormat((int)archetype.MissionReward.Coins);
        _achievementFood.text = StringEx.GetCurrencyFormat((int)archetype.MissionReward.Food);
        
        // Checked first, so an accomplished achievement shows as claimed even if it is also listed
        // as pending.
        if (Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.MissionAccomplished, _achievement.Id) > 0)
        {
            _claimButton.gameObject.SetActive(false);
            _claimButtonOff.gameObject.SetActive(false);
            _claimedButton.gameObject.SetActive(true);
        }
        else if (missions.PendingRewardMissions.Contains(Singleton<BoardBehaviour>.Instance.MissionManager.GetMissionInstanceByArchetype(archetype)))
        {
            _claimButton.gameObject.SetActive(true);
            _claimButtonOff.gameObject.SetActive(false);
            _claimedButton.gameObject.SetActive(false);
        }
        else
        {
            _claimButton.gameObject.SetActive(false);
            _claimButtonOff.gameObject.SetActive(false);
            _claimedButton.gameObject.SetActive(false);
        }
        
        _achievementImage.sprite = ResourceManager.GetSprite(_achievement);  
    }
}
