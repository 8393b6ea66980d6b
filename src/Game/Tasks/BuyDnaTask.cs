/*
 * Buys DNA points for one archetype through the server and mirrors the outcome on the local board.
 * BeginTask schedules a single buy command with OnBuyDnaEnd as its response handler. That handler
 * marks the task finished whatever the outcome. Only on a received response with result code zero
 * does it parse the returned user state, zoo stats and new DNA total, fill the BuyDnaResult, push
 * them into the BoardBehaviour singleton and then refresh missions and collections.
 */
using Framework.IO.DocumentService;
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
namespace Game.Tasks
{
	public class BuyDnaTask : ZooTask
	{
		/// <summary>
		/// Amount requested, sent unchanged to the server; the local DNA total comes from the
		/// server's AdnPoints reply, not from adding this value.
		/// </summary>
		private int _dnaToBuy;
		private string _archetypeID;
		public BuyDnaTask(string archertpeID, int amount)
		{
			this._archetypeID = archertpeID;
			this._dnaToBuy = amount;
		}
		public override void BeginTask()
		{
			var networkMessage = CommandBuilder.BuildCOmmandBuyDna(this._archetypeID, this._dnaToBuy);
			Singleton<NetworkScheduler>.Instance.ScheduleMessage(networkMessage, new NetworkScheduler.MessageResponseHandler(this.OnBuyDnaEnd), -1f);
		}
		public override void EndTask(bool bSave = true)
		{
			base.EndTask(bSave);
		}
		protected override Type GetResultType()
		{
			return typeof(BuyDnaResult);
		}
		private void OnBuyDnaEnd(NetworkMessage message)
		{
			this._bIsFinished = true;
			if (message.State == NetworkMessage.MessageState.HasResponse && this._result.ResultCode == 0)
			{
				string serverUserStateJson = message.JSONResponse["ServerUserState"].Value<string>();
				string zooStatsJson = message.JSONResponse["ZooStats"].Value<string>();
				// AdnPoints is the archetype's new total as the server sees it, so below it
				// overwrites the local value rather than being added to it.
				float adnPoints = message.JSONResponse["AdnPoints"].Value<float>();
				Game.Docs.Shared.ServerUserState serverUserState = JsonConvert.DeserializeObject<Game.Docs.Shared.ServerUserState>(serverUserStateJson, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
				Game.Docs.Shared.ZooStats zooStats = JsonConvert.DeserializeObject<Game.Docs.Shared.ZooStats>(zooStatsJson, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
				BuyDnaResult buyDnaResult = this._result as BuyDnaResult;
				buyDnaResult.IsOK = true;
				buyDnaResult.userState = serverUserState;
				Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(serverUserState);
				// An archetype with no entry yet gets a fresh AnimalAdn holding only its ID and
				// the server's points.
				if (Singleton<BoardBehaviour>.Instance.ZooBoard.AdnInfo.ContainsKey(this._archetypeID))
				{
					Singleton<BoardBehaviour>.Instance.ZooBoard.AdnInfo[this._archetypeID].AdnPoints = adnPoints;
				}
				else
				{
					Game.Docs.Shared.Archetypes.AnimalAdn animalAdn = new Game.Docs.Shared.Archetypes.AnimalAdn();
					animalAdn.AdnPoints = adnPoints;
					animalAdn.ArchetypeID = this._archetypeID;
					Singleton<BoardBehaviour>.Instance.ZooBoard.AdnInfo[this._archetypeID] = animalAdn;
				}
				// The server's ZooStats is a differential added onto the current stats;
				// ClearStatChanges and the mission refresh run after the new values are in.
				Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
				Singleton<BoardBehaviour>.Instance.ClearStatChanges();
				Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
				Singleton<BoardBehaviour>.Instance.MissionManager.CheckCollections();
			}
		}
	}
}
