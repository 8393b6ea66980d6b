/*
 * Sends one server command that removes the users named in a list, and marks the task successful
 * when the response's result code is Ok. The message is scheduled as soon as the task is
 * constructed rather than in BeginTask.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Game.Docs.Shared;
using Game.Network;
using Framework.Network;
using Framework.Utils.Tasks;
using Framework.Utils.Patterns;

namespace Game.Tasks
{
	/// <summary>
	/// Carries no fields beyond the base TaskResult, so callers read only IsOK and the result code.
	/// </summary>
	public class RemoveUsersByListResult : TaskResult
	{
	}
	
	internal class RemoveUsersByListTask : NetworkTask
	{
		public RemoveUsersByListTask ( List<string> users )
		{
			var msg = CommandBuilder.BuildCommandRemoveUsersByList( users );
			
			Singleton<NetworkScheduler>.Instance.ScheduleMessage( msg, OnMessageResponse, -1 );
		}
		
		public override void BeginTask()
		{
		}
		
		public override void UpdateTask( float fElapsed )
		{
		}

		public override void EndTask( bool bSave = true )
		{
			base.EndTask( bSave );
		}

		protected override Type GetResultType()
		{
			return typeof( RemoveUsersByListResult );
		}
			
		protected override void OnMessageResponse( NetworkMessage message )
		{
			base.OnMessageResponse( message );
			_bIsFinished = true;
				
			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				if (_result.ResultCode == (int)ProcesingExceptionReason.Reason.Ok)
				{
					_result.IsOK = true;
					
					 repeatCall();
				}
				else
				{
					
				}
			}
			else
			{
			}
		}
			
		private void repeatCall()
		{

		}
	}
}
