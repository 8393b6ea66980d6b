/*
 * Fetches the full set of animal Adn data into a GetAllAnimalAdnTaskResult. The request is
 * scheduled in the constructor, so creating the object sends it, and BeginTask does nothing.
 * OnMessageResponse parses the AllAnimalAdnResponse string when the result code is a success.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared.Archetypes;
using Game.Network;
using Newtonsoft.Json.Linq;
using System;

namespace Game.Tasks
{
    /// <summary>
    /// Stays null unless the command succeeded.
    /// </summary>
    public class GetAllAnimalAdnTaskResult : TaskResult
    {
        public AllAnimalAdnResponse _allAnimalAdnResponse;
    }

    class GetAllAnimalAdnTask : NetworkTask
    {
        public GetAllAnimalAdnTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetAllAnimalAdn(), OnMessageResponse);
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
            return typeof(GetAllAnimalAdnTaskResult);
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Every reply marks the task finished, including failures and missing responses; only a
        /// success fills the result.
        /// </summary>
        protected override void OnMessageResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {

                if (_result.ResultCode == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    // The as-cast yields null unless _result is a GetAllAnimalAdnTaskResult, the
                    // type GetResultType reports.
                    GetAllAnimalAdnTaskResult result = this._result as GetAllAnimalAdnTaskResult;

                    string allAnimalAdnResponse = Extensions.Value<string>(message.JSONResponse["AllAnimalAdnResponse"]);
                    result._allAnimalAdnResponse = CommandBuilder.Deserialize<AllAnimalAdnResponse>(allAnimalAdnResponse);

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
