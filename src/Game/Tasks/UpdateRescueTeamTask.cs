/*
 * Asks the server for the rescue team's current fuel and the time its fuel was last reset. Both
 * values are written to the board and into a fresh result. The instance id is read from the board
 * when BeginTask runs, so the board must already hold a rescue team at that point.
 */
using UnityEngine;
using Framework.Utils.Tasks;
using Game.Network;
using Game.Docs.Shared;
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Game.Tasks{
	public class UpdadateRescueTeamResponse: Framework.Utils.Tasks.TaskResult{
		public int fuel;
		public DateTime lastReset;
	}
	
	public class UpdateRescueTeamTask : ZooTask {

		public UpdateRescueTeamTask()
			: base() {
		}

		/// <summary>
		/// Comienzo de todo
		/// </summary>
		public override void BeginTask()
		{
			string instanceID=BoardBehaviour.Instance.ZooBoard.RescueTeam.Id.ToString();
			Framework.Utils.Patterns.Singleton<Framework.Network.NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandUpdateRescueTeam(instanceID), new Framework.Network.NetworkScheduler.MessageResponseHandler(OnRequestUpdate), -1.0f);
		}
		
		public override void UpdateTask(float fElapsed) {}

		public override void EndTask(bool bSave = true) {
			base.EndTask(bSave);
		}

		protected override System.Type GetResultType () {
			return typeof(UpdadateRescueTeamResponse);
		}
		
		protected void OnRequestUpdate(Framework.Network.NetworkMessage message)
		{
			base.OnMessageResponse(message);
			this._bIsFinished = true;
			
			// Unlike the headquarters tasks, this checks only that a response arrived, not the
			// Result code. With no response, _result is left as it was.
			if(message.State == Framework.Network.NetworkMessage.MessageState.HasResponse)
			{
				//Recogemos el fuel
				int fuel=message.JSONResponse["Fuel"].Value<int>();
				//Recogemos el lastFuelReset
				string lastResetString=message.JSONResponse["FuelReset"].Value<string>();
				// The invariant culture keeps the parse independent of the device locale.
				DateTime lastReset=DateTime.Parse(lastResetString,System.Globalization.CultureInfo.InvariantCulture);


				this._result = new UpdadateRescueTeamResponse(){
					IsOK=true,
					fuel=fuel,
					lastReset=lastReset
				};
				
				//Actualizamos BoardBehaviour.Instance.ZooBoard.RescueTeam.
				BoardBehaviour.Instance.ZooBoard.RescueTeam.Fuel=fuel;
				BoardBehaviour.Instance.ZooBoard.RescueTeam.LastReset=lastReset;
				
			}
			else
			{
			}
		}
	}
}
