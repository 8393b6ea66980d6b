/*
 * Buys one of the headquarters offers by index and applies the server's reply to the board.
 * BeginTask sends the headquarters id, the rescue team id and the offer index in one command.
 * OnUpdateHeadquarters marks the task finished on every reply. On a received response with result
 * code zero it parses the user state, zoo stats and offer response, stores the offer response in
 * the result, updates the board and flags the offer as consumed.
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
	public class BuyHOfferResult : Framework.Utils.Tasks.TaskResult
	{
		public Game.Docs.Shared.HeadquartersBuyOfferResponse response;
	}
	public class BuyHeadquartersOfferTask : ZooTask
	{
		/// <summary>
		/// Index into ZooBoard.Headquarters.Offers; the same value is sent to the server and used
		/// to mark the local offer consumed, so both sides are addressed by the same position.
		/// </summary>
		private int _offer;
		public BuyHeadquartersOfferTask(int offer)
		{
			this._offer = offer;
		}
		public override void BeginTask()
		{
			string headquartersInstanceId = Singleton<BoardBehaviour>.Instance.ZooBoard.Headquarters.Id.ToString();
			string rescueTeamId = Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Id.ToString();
			var networkMessage = CommandBuilder.BuildCommandBuyHeadquartersOffer(headquartersInstanceId, rescueTeamId, this._offer);
			Singleton<NetworkScheduler>.Instance.ScheduleMessage(networkMessage, new NetworkScheduler.MessageResponseHandler(this.OnUpdateHeadquarters), -1f);
		}
		public override void EndTask(bool bSave = true)
		{
			base.EndTask(bSave);
		}
		protected override Type GetResultType()
		{
			return typeof(BuyHOfferResult);
		}
		private void OnUpdateHeadquarters(NetworkMessage message)
		{
			this._bIsFinished = true;
			if (message.State == NetworkMessage.MessageState.HasResponse && this._result.ResultCode == 0)
			{
				string serverUserStateJson = message.JSONResponse["ServerUserState"].Value<string>();
				string zooStatsJson = message.JSONResponse["ZooStats"].Value<string>();
				// Offer is a nested JSON string, deserialized separately into a
				// HeadquartersBuyOfferResponse with the same settings as the other two fields.
				string offerJson = message.JSONResponse["Offer"].Value<string>();
				Game.Docs.Shared.ServerUserState serverUserState = JsonConvert.DeserializeObject<Game.Docs.Shared.ServerUserState>(serverUserStateJson, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
				Game.Docs.Shared.ZooStats zooStats = JsonConvert.DeserializeObject<Game.Docs.Shared.ZooStats>(zooStatsJson, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
				Game.Docs.Shared.HeadquartersBuyOfferResponse headquartersBuyOfferResponse = JsonConvert.DeserializeObject<Game.Docs.Shared.HeadquartersBuyOfferResponse>(offerJson, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
				BuyHOfferResult buyHOfferResult = this._result as BuyHOfferResult;
				buyHOfferResult.IsOK = true;
				buyHOfferResult.response = headquartersBuyOfferResponse;
				Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(serverUserState);
				Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
				Singleton<BoardBehaviour>.Instance.ClearStatChanges();
				Singleton<BoardBehaviour>.Instance.MissionManager.CheckCollections();
				// Consumed is set locally only after the server accepted the buy, so a failed or
				// rejected request leaves the offer as it was.
				Singleton<BoardBehaviour>.Instance.ZooBoard.Headquarters.Offers[this._offer].consumed = true;
				return;
			}
		}
	}
}
