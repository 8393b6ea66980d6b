/*
 * Tracks how many reward ads the player has watched, caps that count by the user's level, picks
 * the reward for the next ad and saves itself as JSON in PlayerPrefs. CanShowAds resets the count
 * once more than a day has passed since DateWatched, and LoadFromPlayerPrefs returns a fresh
 * instance when nothing is saved.
 */
using System;
using UnityEngine;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Newtonsoft.Json;

[Serializable]
public class DailyAdsData {  
	public const int k_maxAds = 10; 
	private const string keyStr = "dailyAdsData";
	private const float k_ResetAfterDays = 1;

	private int _adsWatched;
	private DateTime? _dateWatched;
	private DateTime? _dateFreeCoinsWatched;

	public DailyAdsData() {
		_adsWatched = 0;
	}
	
	public DateTime? DateWatched {
		get { 
			return _dateWatched; 
		}
		set { 
			_dateWatched = value; 
		}
	}
	
	public DateTime? DateFreeCoinsWatched {
		get { 
			return _dateFreeCoinsWatched; 
		}
		set { 
			_dateFreeCoinsWatched = value; 
		}
	}

	public int AdsWatched {
		get { 
			return _adsWatched; 
		}
		set { 
			_adsWatched = value; 
		}
	}

	/// <summary>
	/// Scans down from k_maxAds and returns the largest count whose unlock level the user has
	/// reached; at user level 45, counts 10 (needs 100) and 9 (needs 70) fail, and 8 (needs 40)
	/// passes, so the result is 8.
	/// </summary>
	public int MaxVideosToWatch {
		get {
			for (int i = k_maxAds; i > 0; i--)
			{
				if(Singleton<BoardBehaviour>.Instance.User.Level >= GetUnlockLevel(i)) {
					return i;
				}
			}
			return 0;
		}
	}

	public int UnlockLevel {
		get { return GetUnlockLevel(AdsWatched + 1); }
	}

	/// <summary>
	/// Counts 1 to 5 fall to the default and need level 0; count 6 returns k_maxAds, so it needs
	/// level 10.
	/// </summary>
	public int GetUnlockLevel(int adCount) {
		switch (adCount) {
		case k_maxAds:
			return 100;
		case 9:
			return 70;
		case 8:
			return 40;
		case 7:
			return 20;
		case 6:
			return k_maxAds;
		default:
			return 0;
		}
	}

	public void SaveToPlayerPrefs() {
		var str = JsonConvert.SerializeObject(this);
		PlayerPrefs.SetString(keyStr, str);
	}
	
	public bool CanShowAds() {
		// Elapsed time is checked only when the cap is reached and a watch date exists; the reset
		// to zero happens as a side effect of this query.
		if (_adsWatched >= MaxVideosToWatch && _dateWatched.HasValue)  {
			TimeSpan t = System.DateTime.Now - _dateWatched.Value;
			bool canShow = t.TotalDays > k_ResetAfterDays;
			if (canShow) {
				AdsWatched = 0;
			}
			return canShow;
		}
		
		return true;
	}

	public Currency GetReward(int adCount) {
		var reward = new Currency();

		switch (adCount) {
		case 0:
			reward.Coins = 500;
			break;
		case 1:
			reward.Coins = 1250;
			break;
		case 2:
			reward.Coins = 1875;
			break;
		case 3:
			reward.Coins = 3125;
			break;
		case 4:
			reward.Coins = 4883;
			break;
		case 5:
			reward.Coins = 9155;
			break;
		case 6:
			reward.PremiumCoins = 1;
			break;
		case 7:
			reward.PremiumCoins = 2;
			break;
		case 8:
			reward.PremiumCoins = 3;
			break;
		case 9:
			reward.PremiumCoins = 4;
			break;
		}
		
		return reward; 
	}

	public Currency GetReward() {
		return GetReward(_adsWatched);
	}
	
	public static DailyAdsData LoadFromPlayerPrefs() {
		if (PlayerPrefs.HasKey(keyStr)) {
			var str = PlayerPrefs.GetString(keyStr);
			return JsonConvert.DeserializeObject<DailyAdsData>(str);
		}
		return new DailyAdsData();
	}
}
