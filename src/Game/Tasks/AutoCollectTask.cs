/*
 * Sends an auto-collect request to the server and applies the reply to the board. BeginTask sends
 * the caller's request with OnAutoCollectResponse as its callback. On result 0 the handler
 * deserializes the AutoCollectResponse and adds stat deltas only for a DoAutoCollect request. It
 * then stores the result and, when the response carries a cost, applies the new user state and the
 * start and stop dates.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Game.Docs.Shared;
using Framework.IO.DocumentService;
using UnityEngine;

namespace Game.Tasks
{
    /// <summary>
    /// Passes the server's deserialized auto-collect reply to whoever reads the task result.
    /// </summary>
    public class AutoCollectTaskResult : TaskResult
    {
        public AutoCollectResponse Response;
    }

    public class AutoCollectTask : ZooTask
    {
        /// <summary>
        /// The request decides which command is built and whether stat deltas are read from the
        /// reply.
        /// </summary>
        private AutoCollectRequest _request;

        public AutoCollectTask(AutoCollectRequest request)
        {
            _request = request;
        }

        public override void BeginTask()
        {
            var command = CommandBuilder.BuildCommandAutoCollect(_request);
            NetworkScheduler.MessageResponseHandler delCall = new NetworkScheduler.MessageResponseHandler(this.OnAutoCollectResponse);
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(command, delCall);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }


        void OnAutoCollectResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);

            // The task is marked finished on every reply. _result is set only when the code is 0
            // and the response deserializes.
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();
                
                if (result == 0)
                {
                    try
                    {
                        // The response object arrives as a JSON string inside the message and is
                        // deserialized separately.
                        string data = message.JSONResponse["AutoCollectResponse"].Value<string>();
                        AutoCollectResponse response = CommandBuilder.Deserialize<AutoCollectResponse>(data);

                        // Apply Stats
                        if (_request.Request == AutoCollectRequest.RequestType.DoAutoCollect)
                        {
                            // Only a DoAutoCollect request reads ZooStats here; other request
                            // types skip the stat update entirely.
                            string statsChanged = message.JSONResponse["ZooStats"].Value<string>();
                            ZooStats stats = JsonConvert.DeserializeObject<ZooStats>(statsChanged, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                            Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(stats);
                            Singleton<BoardBehaviour>.Instance.ClearStatChanges();
                        }

                        // Apply the success piece
                        _result = new AutoCollectTaskResult { IsOK = true, ResultCode = result, Response = response };

                        // A cost in the response marks a purchase. Only then are the user state
                        // and the auto-collect dates updated.
                        if (response.Cost != null)
                        {
                            if (response.NewServerUserState != null)
                            {
                                Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(response.NewServerUserState);
                            }

                            Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollect.AutoCollectStartDate = response.DateStartAutoCollect;
                            Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollect.AutoCollectStopDate = response.DateStopAutoCollect;

                            // A start date within ten seconds of the game clock, either side, is
                            // replaced by the clock's current time. For example, a start 4 seconds
                            // away gives 4 < 10 and is snapped to now; one 15 seconds away is
                            // kept.
                            if (Mathf.Abs(TimeSpanGame.SecondsLeft(Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollect.AutoCollectStartDate)) < 10)
                            {
                                Singleton<BoardBehaviour>.Instance.ZooBoard.AutoCollect.AutoCollectStartDate = TimeSpanGame.Now();
                            }
                            // Logs the purchase to analytics as a resource sink with the returned
                            // cost.
                            GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.AutoCollectBuy, "AutoCollect", response.Cost);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
                else
                {
                }
            }
            else
            {
            }
        }

        /// <summary>
        /// Tells the base task which result type this task produces.
        /// </summary>
        protected override Type GetResultType()
        {
            return typeof(AutoCollectTaskResult);
        }
    }
}
