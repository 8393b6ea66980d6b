/*
 * Requests general social information from the server with no parameters. The private handler runs
 * the base handler and marks the task finished. It then reads the Result code from the JSON and,
 * on success, replaces _result with a new GetSocialGeneralTaskResult carrying the parsed
 * FriendsInformationResponse.
 */
using Newtonsoft.Json.Linq;
using System;
using Framework.Network;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;

namespace Game.Tasks
{
    // -----------------------------------------------------------------
    // Task result
    // -----------------------------------------------------------------
    public class GetSocialGeneralTaskResult : TaskResult
    {
        /// <summary>
        /// Null unless the command succeeded.
        /// </summary>
        public FriendsInformationResponse FriendsInformationResponse;
    }


    // -----------------------------------------------------------------
    // Task
    // -----------------------------------------------------------------
    public class GetSocialGeneralTask : NetworkTask
    {
        public GetSocialGeneralTask() { }

        #region ITask class

        public override void BeginTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetSocialGeneral(), OnRequestGetSocialGeneralResponse);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            // bSave is not forwarded; the base EndTask runs with its default argument.
            base.EndTask();
        }

        protected override Type GetResultType()
        {
            return typeof(GetSocialGeneralTaskResult);
        }

        private void OnRequestGetSocialGeneralResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                // The code comes from the reply's Result field rather than from _result.
                if (Extensions.Value<int>(message.JSONResponse["Result"]) == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    // A new object replaces _result on success, so values the base handler set on
                    // _result are not kept.
                    GetSocialGeneralTaskResult result = new GetSocialGeneralTaskResult();

                    string friendsInformationResponse = Extensions.Value<string>(message.JSONResponse["FriendsInformationResponse"]);
                    result.FriendsInformationResponse = Game.Network.CommandBuilder.Deserialize<Game.Docs.Shared.FriendsInformationResponse>(friendsInformationResponse);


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
