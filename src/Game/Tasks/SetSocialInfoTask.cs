/*
 * Sends a social info change to the server and reports the server's answer in a
 * SetSocialInfoTaskResult. Whenever a response arrives, the handler decodes its
 * SetSocialInfoResponse payload, so callers get it on both success and failure along with the raw
 * result code. On success, a zoo name change is also written to the local user's name.
 */
using System;
using Framework.Utils.Tasks;
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Network;
using Framework.IO.DocumentService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Tasks
{
	public class SetSocialInfoTaskResult : TaskResult
	{
		public SocialSetInfoResponse Response;
	}

	public class SetSocialInfoTask : NetworkTask
	{
		private SocialSetInfoRequest _request;
		
		public SetSocialInfoTask ( SocialSetInfoRequest request )
		{
			_request = request;
		}

		public override void BeginTask()
		{
			Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandSetSocialInfo( _request ), OnRequestSetSocialInfoResponse );
		}
		
		public override void UpdateTask( float fElapsed )
		{
		}

		public override void EndTask( bool bSave = true )
		{
			// Always passes false to the base EndTask, whatever bSave the caller gives.
			base.EndTask( false );
		}

		protected override Type GetResultType()
		{
			return typeof( SetSocialInfoTaskResult );
		}
		
		private void OnRequestSetSocialInfoResponse ( NetworkMessage message )
		{
			base.OnMessageResponse( message );
			_bIsFinished = true;
				
			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				int ret = message.JSONResponse[ "Result" ].Value<int>();
	            var serverResponse = message.JSONResponse["SetSocialInfoResponse"].Value<string>();
				// An empty or null payload gives a null Response instead of a deserialization
				// attempt.
				var response = string.IsNullOrEmpty(serverResponse)? null : CommandBuilder.Deserialize<SocialSetInfoResponse>( serverResponse ) ;
				if (ret == (int)ProcesingExceptionReason.Reason.Ok)
				{
					_result = new SetSocialInfoTaskResult();
					
					var  setInfoResult = _result as SetSocialInfoTaskResult;
					setInfoResult.Response 	= response ;
					_result.IsOK 		= true ;
					_result.ResultCode 	= ret;
					
					// Apply the change
					if( _request.Type == SocialSetInfoRequest.RequestType.ZooName )
					{
						Singleton<BoardBehaviour>.Instance.User.UserName = _request.Name;
					}
				}
				else
				{
					_result = new SetSocialInfoTaskResult();
					
					var  setInfoResult = _result as SetSocialInfoTaskResult;
					setInfoResult.Response 	= response ;
					_result.IsOK 		= false ;
					_result.ResultCode 	= ret;
				}
			}
		}
	}
}
