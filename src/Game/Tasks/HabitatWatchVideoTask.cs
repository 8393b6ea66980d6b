/*
 * Tells the server a video was watched for the habitat with the given id and returns the habitat
 * the server sends back. BeginTask sends the id. On a success code, OnMessageResponse parses the
 * HabitatVideo string into a HabitatInstance held in a new result object. UpdateTask is not
 * overridden in this class.
 */
using Framework.Network;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Game.Tasks
{
    public class HabitatWatchVideoTaskResult : TaskResult
    {
        /// <summary>
        /// Null unless the command succeeded.
        /// </summary>
        public HabitatInstance habitatInstance;
    }

    public class HabitatWatchVideoTask : NetworkTask
    {
        public HabitatWatchVideoTask(string habitatId)
        {
            _habitatId = habitatId;
        }

        #region ITask

        public override void BeginTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandHabitatWatchVideoTask(_habitatId), OnMessageResponse);
        }

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }

        protected override Type GetResultType()
        {
            return typeof(HabitatWatchVideoTaskResult);
        }
        #endregion
        #region Handlers

        protected override void OnMessageResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            // Marked finished before any check, so failures and missing responses also end the
            // task.
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                if (_result.ResultCode == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    // The new result replaces _result only after parsing completes, so a parse
                    // exception leaves the earlier _result in place.
                    HabitatWatchVideoTaskResult result = new HabitatWatchVideoTaskResult();
                    result.IsOK = true;

                    string habitatInstance = Extensions.Value<string>(message.JSONResponse["HabitatVideo"]);
                    result.habitatInstance = CommandBuilder.Deserialize<HabitatInstance>(habitatInstance);

                    _result = result;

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
        #region Fields
        string _habitatId;
        #endregion
    }
}
