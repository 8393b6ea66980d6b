using UnityEngine;
using UnityEngine.UI;
using Framework.GUI;
using Framework.GUI.Controller;
using Game.Screens;

namespace Game.Screens
{
	/// <summary>
	/// Screen view leaderboard rewards pop up.
	/// </summary>
	public class ScreenViewLeaderboardRewardsPopUp : ScreenView
	{
		/// <summary>
		/// The button claim.
		/// </summary>
		public ControlInput ButtonClaim;
		/// <summary>
		/// The button share.
		/// </summary>
		public ControlInput ButtonShare;
		/// <summary>
		/// The exp reward.
		/// </summary>
		public DailyRewardInfoView ExpReward;
		/// <summary>
		/// The animals released reward.
		/// </summary>
		public DailyRewardInfoView AnimalsReleasedReward;
		/// <summary>
		/// The coins generated reward.
		/// </summary>
		public DailyRewardInfoView CoinsGeneratedReward;

		/// <summary>
		/// The exp reward position.
		/// </summary>
		public Text ExpRewardPosition;
		/// <summary>
		/// The animals released position.
		/// </summary>
		public Text AnimalsReleasedPosition;
		/// <summary>
		/// The coins generated position.
		/// </summary>
		public Text CoinsGeneratedPosition;
	}
}
