/*
 * Starts an investigation archetype in a collector building through the server. BeginTask sends
 * the archetype id and the building instance id. OnRequestBuyInvestigationResponse marks the task
 * finished, applies the returned zoo stats and refreshes missions right away. It then builds a
 * result with the new user state, collect date and investigation instance. The user state itself
 * is applied only later in EndTask, and only when the result is OK.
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
	public class BuyInvestigationTaskResult : Framework.Utils.Tasks.TaskResult
	{
		public string ArchetypeID;
		public Game.Docs.Shared.ServerUserState UserState;
		public DateTime DateToCollect;
		public Game.Docs.Shared.InvestigationInstance TheInvestigationInstance;
	}
	public class BuyInvestigationTask : ZooTask
	{
		private Game.Docs.Shared.Archetypes.InvestigationArchetype _archetype;
		private CollectorBehaviour _collectorBehaviour;
		public BuyInvestigationTask(Game.Docs.Shared.Archetypes.InvestigationArchetype archetype, CollectorBehaviour collectorBehaviour)
		{
			this._archetype = archetype;
			this._collectorBehaviour = collectorBehaviour;
		}
		public override void BeginTask()
		{
			var networkMessage = CommandBuilder.BuildCommandBuyInvestigation(this._archetype.Id, this._collectorBehaviour.BuildingInstance.Id);
			Singleton<NetworkScheduler>.Instance.ScheduleMessage(networkMessage, new NetworkScheduler.MessageResponseHandler(this.OnRequestBuyInvestigationResponse), -1f);
		}
		public override void UpdateTask(float fElapsed)
		{
		}
		public override void EndTask(bool bSave = true)
		{
			// The server user state is applied here rather than in the response handler, so it
			// reaches the board when the task ends, and only if IsOK.
			BuyInvestigationTaskResult buyInvestigationTaskResult = this._result as BuyInvestigationTaskResult;
			if (buyInvestigationTaskResult.IsOK)
			{
				Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(buyInvestigationTaskResult.UserState);
			}
			base.EndTask(bSave);
		}
		private void OnRequestBuyInvestigationResponse(NetworkMessage message)
		{
			base.OnMessageResponse(message);
			this._bIsFinished = true;
			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				if (message.JSONResponse["Result"].Value<int>() == 0)
				{
					Game.Docs.Shared.ServerUserState userState = JsonConvert.DeserializeObject<Game.Docs.Shared.ServerUserState>(message.JSONResponse["ServerUserState"].Value<string>(), CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
					DateTime dateToCollect = message.JSONResponse["DateToCollect"].Value<DateTime>();
					string investigationJson = message.JSONResponse["ArchetypeInstance"].Value<string>();
					Game.Docs.Shared.InvestigationInstance theInvestigationInstance = JsonConvert.DeserializeObject<Game.Docs.Shared.InvestigationInstance>(investigationJson, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
					string zooStatsJson = message.JSONResponse["ZooStats"].Value<string>();
					// ZooStats here goes through CommandBuilder.Deserialize, not the
					// KnownTypesBinder settings used for the other two documents.
					Game.Docs.Shared.ZooStats zooStats = CommandBuilder.Deserialize<Game.Docs.Shared.ZooStats>(zooStatsJson, null);
					Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
					Singleton<BoardBehaviour>.Instance.ClearStatChanges();
					Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
					// A new result object replaces _result; it stays not OK until the collect date
					// check below.
					this._result = new BuyInvestigationTaskResult
					{
						ArchetypeID = this._archetype.Id,
						UserState = userState,
						DateToCollect = dateToCollect,
						TheInvestigationInstance = theInvestigationInstance
					};
					// A collect date of DateTime.MinValue leaves IsOK false even though stats and
					// missions were already updated above, so EndTask then skips the user state.
					if (dateToCollect != DateTime.MinValue)
					{
						this._result.IsOK = true;
					}
					if (this._result.IsOK)
					{
						// The archetype's cost is recorded as a resource sink only for OK results.
						GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.BuyInvestigation, theInvestigationInstance, this._archetype.Cost);
					}
				}
			}
		}
		protected override Type GetResultType()
		{
			return typeof(BuyInvestigationTaskResult);
		}
	}
}
