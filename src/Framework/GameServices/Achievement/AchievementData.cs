/*
 * Holds serializable settings for each achievement and a read-only progress record.
 * AchievementData keeps a lookup key, per-platform ids, a reward list and the progress needed to
 * finish it. AchievementProgress fixes a percent into the 0 to 100 range and decides completion
 * from it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Framework.GameServices.Achievement {

	[Serializable]
	public class AchievementData {
		[SerializeField] private string _key = string.Empty;
		[SerializeField] private string _androidId = string.Empty;
		[SerializeField] private string _iOS_Id = string.Empty;

		[Serializable]
		public class Reward {
			[SerializeField] public string Type;
			[SerializeField] public int Quantity;
		}
		[SerializeField] private List<Reward> _rewardList = new List<Reward>();

		[SerializeField] private int _totalProgress;

		public AchievementData(string key, string androidId, string iOS_id, List<Reward> rewardList, int totalProgress) {
			_key = key;
			_androidId = androidId;
			_iOS_Id = iOS_id;
			// Keeps the caller's list itself, so later changes to that list show through
			// RewardList.
			_rewardList = rewardList;
			_totalProgress = totalProgress;
		}

		public string Key {
			get { return _key; }
		}

		/// <summary>
		/// Returns the Android id field.
		/// </summary>
		public string Id {
			get { return _androidId; }
		}
		public System.Collections.ObjectModel.ReadOnlyCollection<Reward> RewardList {
			// AsReadOnly wraps the list without copying it, so callers can read the rewards but
			// cannot add or remove them.
			get { return _rewardList.AsReadOnly(); }
		}

		public int TotalProgress {
			get { return _totalProgress; }
		}
	}

	/// <summary>
	/// Info publica de achievement
	/// </summary>
	public class AchievementProgress {
		public AchievementProgress(int progress, float percent) {
			_progress = progress;
			// A percent of 150 is stored as 100 and counts as completed, while -5 is stored as 0.
			_percent = Mathf.Clamp(percent, 0, 100);
			_isCompleted = _percent >= 100f;
		}
		private int _progress = 0;
		private float _percent = 100.0f;
		private bool _isCompleted = false;

		public int Progress {
			get { return _progress; }
		}
		public float Percent {
			get { return _percent; }
		}
		public bool IsCompleted {
			get { return _isCompleted; }
		}

		
	}
}
