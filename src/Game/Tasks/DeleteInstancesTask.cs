/*
 * Sends a list of instance id strings to the server for deletion and reports whether the request
 * succeeded. BeginTask schedules one command with the list as given. The reply marks the task
 * finished and sets IsOK when the result code is zero. Nothing on the local board is changed here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Framework.Utils.Tasks;
using Framework.Network;
using Game.Docs.Shared;
using Framework.IO.DocumentService;
using Game.Screens;
using Framework.GUI;
using Framework.Utils.Patterns;
using Newtonsoft.Json.Linq;
using Game.Network;

namespace Game.Tasks
{
    public class DeleteInstancesTask : NetworkTask
    {
        /// <summary>
        /// The list is held by reference, so changes the caller makes to it before BeginTask runs
        /// are included in the command.
        /// </summary>
        private List<string> guidsToDelete;
        
        public DeleteInstancesTask(List<string> guidsToDelete)
        {
            this.guidsToDelete = guidsToDelete;
        }

        override public void BeginTask()
        {
            Framework.Utils.Patterns.Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandDeleteInstances(guidsToDelete), OnMessageResponse);
        }

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }

        protected override System.Type GetResultType()
        {
            return typeof(Framework.Utils.Tasks.TaskResult);
        }

        protected override void OnMessageResponse(Framework.Network.NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;

            if(message.State == NetworkMessage.MessageState.HasResponse)
            {
                if (_result.ResultCode == 0)
                {
                    _result.IsOK = true;
                }
            }
        }
    }

}
