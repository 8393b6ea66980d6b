/*
 * Asks the server to reset the board's headquarters for a given cost, then applies the server user
 * state and last-reset time it returns. BeginTask sends the headquarters Id with the cost.
 * OnUpdateHeadquarters runs once on the response and, only on an Ok result code, fills
 * ResetHeadquartersTaskResult and pushes both values into the board.
 */
using System;
using Framework.Utils.Tasks;
using Newtonsoft.Json.Linq;
using Game.Docs.Shared;
using Game.Network;
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.IO.DocumentService;
using Newtonsoft.Json;
using System.Globalization;

namespace Game.Tasks
{
	public class ResetHeadquartersTaskResult : TaskResult
	{
		public ServerUserState userState;
	}

	public class ResetHeadquartersTask : ZooTask
	{
        /// <summary>
        /// Passed unchanged into the reset command; this class does not check its value.
        /// </summary>
        private int _cost;
        
		public ResetHeadquartersTask( int cost) : base( )
		{
            _cost = cost;
		}

		public override void BeginTask()
		{
			var instanceID = Singleton<BoardBehaviour>.Instance.ZooBoard.Headquarters.Id.ToString();
			var msg = CommandBuilder.BuildCommandResetHeadquarters(instanceID, _cost );
			
			Singleton<NetworkScheduler>.Instance.ScheduleMessage( msg, OnUpdateHeadquarters, -1 );
		}
	
		public override void EndTask( bool bSave = true )
		{
			base.EndTask(bSave);
		}

		protected override Type GetResultType()
		{
			return typeof( ResetHeadquartersTaskResult );
		}
		
		void OnUpdateHeadquarters ( NetworkMessage message )
		{
			// Like the other handlers, this one calls base.OnMessageResponse so that ResultCode
			// reflects this response.
			base.OnMessageResponse( message );
			this._bIsFinished = true;
			
			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				if (_result.ResultCode == (int)ProcesingExceptionReason.Reason.Ok)
				{
                    string userState = message.JSONResponse["ServerUserState"].Value<string>();
                    string lastOfferRefresh = message.JSONResponse["LastReset"].Value<string>();

                    ServerUserState serverUser = JsonConvert.DeserializeObject<ServerUserState>(userState, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
					// Parsed with the invariant culture so the server's date text reads the same
					// whatever the device locale.
					DateTime lastOfferRefershTime = DateTime.Parse(lastOfferRefresh, System.Globalization.CultureInfo.InvariantCulture);

                    // The as-cast gives null unless _result was created as a
                    // ResetHeadquartersTaskResult, so the next line depends on that.
                    ResetHeadquartersTaskResult result = this._result as ResetHeadquartersTaskResult;
					result.userState = serverUser;
					result.IsOK = true;

					// Apply new ServerUserState
					Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState( serverUser );
					Singleton<BoardBehaviour>.Instance.ZooBoard.Headquarters.LastOfferRefresh = lastOfferRefershTime; 
				}
			}
		}
    }
}
