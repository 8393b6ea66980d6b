/*
 * Starts a rescue mission of a given archetype with the board's rescue team and records the new
 * mission on the board. BeginTask sends the archetype id and the rescue team Id. On an Ok result
 * code, the handler reads the team's remaining fuel and the created RescueMissionInstance. It
 * stores both in StartRescueMissionResponse and sets them as the team's fuel, the team's current
 * mission id and the board's current rescue mission.
 */
using System;
using Framework.Utils.Tasks;
using Newtonsoft.Json.Linq;
using Game.Docs.Shared;
using Game.Network;
using Framework.Network;
using Framework.Utils.Patterns;
using Newtonsoft.Json;
using Framework.IO.DocumentService;

namespace Game.Tasks
{
	public class StartRescueMissionResponse	: TaskResult
	{
		public RescueMissionInstance instance;
		/// <summary>
		/// Rescue team fuel as returned by the server after the mission started.
		/// </summary>
		public int	fuel;
	}
	
	public class StartRescueMissionTask : ZooTask
	{
		private string _missionArchetypeID;
		
		public StartRescueMissionTask ( string missionArchetypeID )
		{
			_missionArchetypeID = missionArchetypeID;
		}

		public override void BeginTask()
		{
			var rescueTeamID = Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Id.ToString();
            var command = CommandBuilder.BuildCommandStartRescueMission(_missionArchetypeID, rescueTeamID);
			Singleton<NetworkScheduler>.Instance.ScheduleMessage( command, OnRequestUpdate, 600000 );
		}

		public override void UpdateTask( float fElapsed )
		{

		}

		public override void EndTask( bool bSave = true )
		{
			base.EndTask( bSave );
		}
		
		protected override Type GetResultType( )
		{
			return typeof(StartRescueMissionResponse);
		}
		
		protected void OnRequestUpdate ( NetworkMessage message )
		{
			base.OnMessageResponse( message );
			_bIsFinished = true;

			if( message.State == NetworkMessage.MessageState.HasResponse )
			{
				if ( _result.ResultCode == (int)ProcesingExceptionReason.Reason.Ok )
				{
					int rescueTeamFuel = message.JSONResponse["Fuel"].Value<int>();

                    string instanceJSON = message.JSONResponse["RescueMissionInstance"].Value<string>();
                    RescueMissionInstance rescueMissionInstance = JsonConvert.DeserializeObject<RescueMissionInstance>( instanceJSON, CommandProcessorZoo.GetSerializationSettings( new KnownTypesBinder() ) );


                    // The as-cast gives null unless _result was created as a
                    // StartRescueMissionResponse, so the assignments below depend on that.
                    var result = _result as StartRescueMissionResponse;
                    result.IsOK 		= true;
                    result.fuel 		= rescueTeamFuel;
                    result.instance 	= rescueMissionInstance;

					Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Fuel = rescueTeamFuel;
					// The team keeps the mission Id as a string, while the board keeps the full
					// instance.
					Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.CurrentMissionId = rescueMissionInstance.Id.ToString();
					Singleton<BoardBehaviour>.Instance.ZooBoard.CurrentRescueMission = rescueMissionInstance;
				}
			}
		}
	}
}
