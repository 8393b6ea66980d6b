/*
 * Buys a mail box of a given type and cost through the server. BeginTask sends the type, the cost
 * and the daily-reward flag. OnRequestBuyMailBoxResponse marks the task finished. For result zero
 * it parses the reward, next timer, cost and user state, adds the zoo stats differential to the
 * board and records the purchase for stats. Not-enough-coins and not-enough-premium-coins results
 * open the no-resources screen for the matching currency; other results do nothing more.
 */
using Framework.IO.DocumentService;
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Network;
using Game.Screens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
namespace Game.Tasks
{
	/// <summary>
	/// NewServerUserState is only carried here; this task does not apply it to the board.
	/// </summary>
	public class BuyMailBoxTaskResult : Framework.Utils.Tasks.TaskResult
	{
		public Game.Docs.Shared.ZooReward reward;
		public DateTime NewTimer;
		public Game.Docs.Shared.eMailBoxType type;
		public Game.Docs.Shared.ServerUserState NewServerUserState;
		public Game.Docs.Shared.Currency Cost;
	}
	public class BuyMailBoxTask : ZooTask
	{
		private Game.Docs.Shared.eMailBoxType _type;
		/// <summary>
		/// Cost chosen by the caller and sent to the server; the Cost in the result is what the
		/// server reports back.
		/// </summary>
		private int _cost;
		private bool _viaDailyReward;
		public BuyMailBoxTask(Game.Docs.Shared.eMailBoxType type, int cost, bool viaDailyReward = false)
		{
			this._type = type;
			this._cost = cost;
			this._viaDailyReward = viaDailyReward;
		}
		public override void BeginTask()
		{
			var networkMessage = CommandBuilder.BuildCommandBuyMailBox(this._type, this._cost, this._viaDailyReward);
			Singleton<NetworkScheduler>.Instance.ScheduleMessage(networkMessage, new NetworkScheduler.MessageResponseHandler(this.OnRequestBuyMailBoxResponse), -1f);
		}
		public override void UpdateTask(float fElapsed)
		{
		}
		public override void EndTask(bool bSave = true)
		{
			base.EndTask(bSave);
		}
		private void OnRequestBuyMailBoxResponse(NetworkMessage message)
		{
			base.OnMessageResponse(message);
			this._bIsFinished = true;
			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				int result = message.JSONResponse["Result"].Value<int>();
				if (result == 0)
				{
					string rewardJson = message.JSONResponse["MailBoxReward"].Value<string>();
					Game.Docs.Shared.ZooReward reward = (Game.Docs.Shared.ZooReward)JsonConvert.DeserializeObject(rewardJson, typeof(Game.Docs.Shared.ZooReward), CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
					// DateToCollect arrives as a JSON string and is deserialized to a DateTime
					// with the shared settings, becoming the result's NewTimer.
					string dateToCollectJson = message.JSONResponse["DateToCollect"].Value<string>();
					DateTime newTimer = (DateTime)JsonConvert.DeserializeObject(dateToCollectJson, typeof(DateTime), CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
					string costJson = message.JSONResponse["Cost"].Value<string>();
					Game.Docs.Shared.Currency cost = CommandBuilder.Deserialize<Game.Docs.Shared.Currency>(costJson, null);
					string serverUserStateJson = message.JSONResponse["ServerUserState"].Value<string>();
					Game.Docs.Shared.ServerUserState newServerUserState = CommandBuilder.Deserialize<Game.Docs.Shared.ServerUserState>(serverUserStateJson, null);
					string zooStatsJson = message.JSONResponse["ZooStats"].Value<string>();
					Game.Docs.Shared.ZooStats zooStats = JsonConvert.DeserializeObject<Game.Docs.Shared.ZooStats>(zooStatsJson, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
					// Only the zoo stats are applied locally; the reward and user state go into
					// the result for the caller.
					Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
					Singleton<BoardBehaviour>.Instance.ClearStatChanges();
					this._result = new BuyMailBoxTaskResult
					{
						IsOK = true,
						reward = reward,
						NewTimer = newTimer,
						type = this._type,
						NewServerUserState = newServerUserState,
						Cost = cost
					};
					GameAppStatsProxy.AddBuyMailBox(reward, this._type, cost);
					return;
				}
				// On these failures the result stays as it was and only a screen is shown.
				if (result == NetworkConstantsZoo.k_Result_NotEnoughCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.Coins);
					return;
				}
				if (result == NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins)
				{
					ScreenControllerNoResources.Show(ScreenControllerNoResources.ResourceType.PremiumCoins);
				}
			}
		}
		protected override Type GetResultType()
		{
			return typeof(BuyMailBoxTaskResult);
		}
	}
}
