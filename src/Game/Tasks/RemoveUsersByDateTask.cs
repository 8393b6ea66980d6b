/*
 * Asks the server to remove users by a cutoff date and an optional level, and keeps asking. Every
 * successful response queues a fresh, identical task with the same date and level, so the chain
 * stops only at the first non-Ok or missing response. The request is scheduled in the constructor,
 * so BeginTask and UpdateTask have nothing to do.
 */
using System;
using Newtonsoft.Json.Linq;
using Game.Docs.Shared;
using Game.Network;
using Framework.Network;
using Framework.Utils.Tasks;
using Framework.Utils.Patterns;

namespace Game.Tasks
{
	internal class RemoveUsersByDateTask : NetworkTask
	{
		/// <summary>
		/// Kept only so that repeatCall can build the next task with the same arguments.
		/// </summary>
		private DateTime _limitDate ;
		private int _limitLevel ;
		
		public RemoveUsersByDateTask( DateTime limitDate, int level = -1 )
		{
			_limitDate  = limitDate  ;
			_limitLevel = level ;
			
			var msg = CommandBuilder.BuildCommandRemoveUsersByDate( limitDate, level );
			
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
            return typeof(RemoveUsersByDateResult);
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
			var task = new RemoveUsersByDateTask(_limitDate, _limitLevel);
			
			Singleton<Framework.Utils.Tasks.TaskManager>.Instance.AddTask( task );
		}
	}
}
