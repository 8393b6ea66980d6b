/*
 * Asks the server for its current time. The request goes out from the constructor, and BeginTask
 * and UpdateTask do nothing. On success, OnMessageResponse copies the ServerTime token as text
 * into the result.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Game.Tasks
{
    public class GetServerTimeTaskResult : TaskResult
    {
        /// <summary>
        /// Kept as the text of the reply's ServerTime token. It is not parsed into a DateTime here,
        /// so callers must parse it themselves.
        /// </summary>
        public string DateTimeServer;
    }

    public class GetServerTimeTask : NetworkTask
    {
        public GetServerTimeTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetServerTime(), OnMessageResponse);
        }

        #region ITask

        public override void BeginTask()
        {
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }
        #endregion

        #region Properties

        protected override Type GetResultType()
        {
            return typeof(GetServerTimeTaskResult);
        }
        #endregion
        #region Handlers

        protected override void OnMessageResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            // The finished flag is set before the checks, so any reply ends the task.
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {

                if (_result.ResultCode == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    // The as-cast yields null unless _result is a GetServerTimeTaskResult, the
                    // type GetResultType reports.
                    GetServerTimeTaskResult result = this._result as GetServerTimeTaskResult;

                    result.DateTimeServer = message.JSONResponse["ServerTime"].ToString();
                   
                    _result = result;
                    _result.IsOK = true;
                }
                else
                {
                    //COMMAND FAILED
                }
            }
            else
            {
                //COMMAND FAILED
            }
        }
        #endregion
        
    }

}
