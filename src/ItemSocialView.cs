/*
 * Fills one leaderboard row from a UserInfo: avatar, name, level, rank, and a ranked value whose
 * icon, number and optional rank reward depend on the leaderboard type. SetupView writes each
 * optional UI field only when it is assigned, stores the user, and ends with SetVisitButton. That
 * method decides between the visit button and its off variant from the shared visit information
 * and the current user's guid.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.GUI.Controller;
using Framework.Strings;
using Framework.Localize;
using Game.Docs.Shared;
using Framework.Social;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;


public class ItemSocialView : MonoBehaviour
{
	[SerializeField]
	private Image _avatarImage;

	[SerializeField]
	private Text _nameText;

	[SerializeField]
	private Text _levelText;

	[SerializeField]
	private Text _rankingText;

	[SerializeField]
	private Text _experienceText;

	[SerializeField]
	private ControlInput _visitButton;

	[SerializeField]
	private GameObject _visitButtonOff;

	[SerializeField]
	private Image _imageWinner;

	[SerializeField]
	private Image _rankedValue;

	[SerializeField]
	private Sprite _expSprite;

	[SerializeField]
	private Sprite _coinSprite;

	[SerializeField]
	private Sprite _releaseSprite;

	[SerializeField]
	private DailyRewardInfoView _rewardInfoView;

	/// <summary>
	/// Kept from SetupView so SetVisitButton can be rerun later without new data.
	/// </summary>
	private UserInfo _userInfo;

	public ControlInput VisitButton {
		get {
			return _visitButton;
		}
	}

	public void SetupView(UserInfo userInfo, int ranking, LeaderboardRewards.LeaderboardType _leaderboardType = LeaderboardRewards.LeaderboardType.Exp, bool showRankingsItems = false)
	{
		_userInfo = userInfo;
		if (_avatarImage != null) {
			// An empty or null Facebook id resets the avatar to its default graphic instead of
			// loading a picture.
			if (string.IsNullOrEmpty(userInfo.UserFacebookId)) {
				FacebookPictureComponent.ResetToOriginalGraphic(_avatarImage.gameObject);
			}
			else {
				FacebookPictureComponent.SetFacebookPicture(_avatarImage.gameObject, userInfo.UserFacebookId, PictureSize.small, _avatarImage);
			}
		}
		if (_nameText != null) {
			_nameText.text = userInfo.UserName;
		}
		if (_levelText != null) {
			_levelText.text = userInfo.UserLevel.ToString();
		}
		if (_rankingText != null) {
			_rankingText.text = ranking.ToString();
			// Only ranks 1 to 3 show the winner image; 0 or negative ranks hide it.
			if (ranking > 0 && ranking <= 3) {
				_imageWinner.enabled = true;
			}
			else {
				_imageWinner.enabled = false;
			}
		}
		// This whole section is skipped when the text field or UserCurrency is null. Any
		// leaderboard type other than Exp and AnimalsReleased falls through to the coins-generated
		// branch.
		if (_experienceText != null && userInfo.UserCurrency != null) {
			if (_leaderboardType == LeaderboardRewards.LeaderboardType.Exp) {
				_rankedValue.sprite = _expSprite;
				// Experience is truncated to int before formatting.
				_experienceText.text = StringEx.GetCurrencyFormat((int)userInfo.UserCurrency.Experience, 'M');
				if (_rewardInfoView != null) {
					if (showRankingsItems) {
						_rewardInfoView.gameObject.SetActive(true);
						SetReward("ExpLeaderboardRewards", ranking);
					}
					else {
						_rewardInfoView.gameObject.SetActive(false);
					}
				}
			}
			else if (_leaderboardType == LeaderboardRewards.LeaderboardType.AnimalsReleased) {
				_rankedValue.sprite = _releaseSprite;
				_experienceText.text = StringEx.GetCurrencyFormat(userInfo.AnimalsReleased, 'M');
				if (_rewardInfoView != null) {
					if (showRankingsItems) {
						_rewardInfoView.gameObject.SetActive(true);
						SetReward("AnimalsReleasedLeaderboardRewards", ranking);
					}
					else {
						_rewardInfoView.gameObject.SetActive(false);
					}
				}
			}
			else {
				_rankedValue.sprite = _coinSprite;
				_experienceText.text = StringEx.GetCurrencyFormat(userInfo.CoinsGenerated, 'M');
				if (_rewardInfoView != null) {
					if (showRankingsItems) {
						_rewardInfoView.gameObject.SetActive(true);
						SetReward("CoinsGeneratedLeaderboardRewards", ranking);
					}
					else {
						_rewardInfoView.gameObject.SetActive(false);
					}
				}
			}
		}
		SetVisitButton();
	}

	/// <summary>
	/// Loads the reward document for this leaderboard by name, asks it for the reward at this rank,
	/// and passes id, amount and currency with the archetype database to the reward view.
	/// </summary>
	private void SetReward(string documentName, int ranking)
	{
		LeaderboardRewards rewards = Singleton<DocumentService>.Instance.GetDocument<LeaderboardRewards>(documentName);
		ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
		string id;
		Currency reward;
		int amount;
		rewards.GetReward(ranking, out id, out amount, out reward);
		_rewardInfoView.SetupView(id, amount, reward, archetypeDatabase);
	}

	/// <summary>
	/// The user's own row never shows either button; other users show the visit button until
	/// visited and the off marker afterwards.
	/// </summary>
	public void SetVisitButton()
	{
		if (_visitButton != null && _userInfo != null) {
			bool isOwnUser = _userInfo.UserGuid == Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser").UserGuid;
			bool isVisited = Singleton<BoardBehaviour>.Instance.User.VisitInformation.IsUserVisited(_userInfo.UserGuid);
			_visitButton.gameObject.SetActive(!isVisited && !isOwnUser);
			if (_visitButtonOff != null) {
				_visitButtonOff.SetActive(isVisited && !isOwnUser);
			}
		}
	}
}
