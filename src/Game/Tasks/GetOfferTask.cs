/*
 * Fetches an offer from the server as an OfferInstance. As in GetAllAnimalAdnTask, constructing
 * the task schedules the request and BeginTask is empty. OnMessageResponse marks the task finished
 * whatever the outcome, and parses the Offer string only when the result code is a success.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Game.Tasks
{
    public class GetOfferTaskResult : TaskResult
    {
        /// <summary>
        /// Null unless the command succeeded.
        /// </summary>
        public OfferInstance _OfferInstance;
    }

    class GetOfferTask : NetworkTask
    {
        public GetOfferTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetOffer(), OnMessageResponse);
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
            return typeof(GetOfferTaskResult);
        }
        #endregion
        #region Handlers

        protected override void OnMessageResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {

                if (_result.ResultCode == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    // The as-cast yields null unless _result is a GetOfferTaskResult, the type
                    // GetResultType reports.
                    GetOfferTaskResult result = this._result as GetOfferTaskResult;

                    string Offer = Extensions.Value<string>(message.JSONResponse["Offer"]);
                    // Offer arrives as a string of JSON and is parsed by
                    // CommandBuilder.Deserialize.
                    result._OfferInstance = Game.Network.CommandBuilder.Deserialize<OfferInstance>(Offer);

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
