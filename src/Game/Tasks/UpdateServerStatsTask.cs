/*
 * Pushes a set of zoo stats to the server, along with which of them are absolute, and reports the
 * server's Result code. The handler builds a MissionCompletedTaskResult whose IsOK is true only
 * for Result 0. No board state changes either way.
 */
using UnityEngine;
using Game.Network;
using Game.Docs.Shared;
using Framework.Utils;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Game.Tasks
{	
	public class UpdateServerStatsTaskResult : Framework.Utils.Tasks.TaskResult
	{
	}
	
	public class UpdateServerStatsTask : ZooTask
	{
		ZooStats _zooStats;
		List<ZooStats.eStat> _absoluteStats;
		
		public UpdateServerStatsTask(ZooStats stats, List<ZooStats.eStat> absoluteStats)
		{
			_zooStats = stats;
			// The list is copied so later changes to the caller's list do not alter what BeginTask
			// sends; a null list throws here.
			_absoluteStats=new List<ZooStats.eStat>(absoluteStats);
		}

		public override void BeginTask()
		{
			Framework.Utils.Patterns.Singleton<Framework.Network.NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandUpdateServerStats(_zooStats, _absoluteStats), new Framework.Network.NetworkScheduler.MessageResponseHandler(OnRequestUpdatServerStats), -1.0f);
		}

		public override void UpdateTask(float fElapsed) {}

		public override void EndTask(bool bSave = true)
		{
			// This always passes false, so ZooTask.EndTask never saves the map after this task.
			base.EndTask(false);
		}

		private void OnRequestUpdatServerStats(Framework.Network.NetworkMessage message)
		{
			base.OnMessageResponse(message);
			this._bIsFinished = true;

			if (message.State == Framework.Network.NetworkMessage.MessageState.HasResponse)
			{
				int iResult = message.JSONResponse["Result"].Value<int>();
				this._result = new MissionCompletedTaskResult()
				{
                    ResultCode = iResult,
					IsOK = (iResult == 0)
				};

				if(iResult != 0 )
				{
				}
			}
			else
			{
				// No hay respuesta				
			}
		}

		protected override System.Type GetResultType()
		{
			return typeof(UpdateServerStatsTaskResult);
		}
	}
}
