/*
 * Asks the server to buy fuel for the board's rescue team and, on success, refills the team and
 * replaces the user's currency with the server's copy. BeginTask reads the rescue team id and
 * schedules the command. OnRequestUpdate lets the base class process the response first, then
 * marks the task finished and applies changes only when there is a response with result code zero.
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
	public class BuyFuelResult : Framework.Utils.Tasks.TaskResult
	{
		public Game.Docs.Shared.Currency finalUserCurrency;
	}
	public class BuyFuelTask : ZooTask
	{
		public BuyFuelTask()
		{
		}
		public override void BeginTask()
		{
			string rescueTeamId = Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Id.ToString();
			var networkMessage = CommandBuilder.BuildCommandBuyFuel(rescueTeamId);
			Singleton<NetworkScheduler>.Instance.ScheduleMessage(networkMessage, new NetworkScheduler.MessageResponseHandler(this.OnRequestUpdate), -1f);
		}
		public override void UpdateTask(float fElapsed)
		{
		}
		public override void EndTask(bool bSave = true)
		{
			base.EndTask(bSave);
		}
		protected override Type GetResultType()
		{
			return typeof(BuyFuelResult);
		}
		protected void OnRequestUpdate(NetworkMessage message)
		{
			base.OnMessageResponse(message);
			this._bIsFinished = true;
			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				if (this._result.ResultCode == 0)
				{
					JToken receivedJSON;
					Game.Docs.Shared.Currency currency = null;
					// Currency is optional in the reply; when it is absent, currency stays null
					// and both the result and the user's Currency are set to null.
					if (message.JSONResponse.TryGetValue("Currency", out receivedJSON))
					{
						string json = receivedJSON.Value<string>();
						currency = JsonConvert.DeserializeObject<Game.Docs.Shared.Currency>(json, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
					}
					BuyFuelResult buyFuelResult = this._result as BuyFuelResult;
					buyFuelResult.IsOK = true;
					buyFuelResult.finalUserCurrency = currency;
					// Fuel is set to the fixed value 6, not incremented by any amount from the
					// reply.
					Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Fuel = 6;
					Singleton<BoardBehaviour>.Instance.User.Currency = currency;
				}
			}
		}
	}
}
