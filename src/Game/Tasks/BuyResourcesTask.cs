/*
 * Asks the server to buy resources for a given currency amount and number of levels to add, then
 * applies the returned stats and user state to the board. BeginTask schedules the command.
 * OnRequestBuyResourcesResponse parses the reply, updates stats and missions, stores a
 * BuyResourcesTaskResult and applies the new user state. EndTask expects that result to be in
 * place.
 */
using Framework.Network;
using Framework.Utils.Logging;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;
using Game.Network;

namespace Game.Tasks
{
    public class BuyResourcesTaskResult : TaskResult
    {
        public ServerUserState NewServerUserState = null;
    }

    public class BuyResourcesTask : ZooTask
    {
        private Currency _currency;
        /// <summary>
        /// Levels to add are sent in the command alongside the currency; the constructor default of
        /// 0 sends none.
        /// </summary>
        private int _iLevelsToAdd;

        public BuyResourcesTask(Currency currencyResult, int iLevelsToAdd = 0)
        {
            _currency = currencyResult;
            _iLevelsToAdd = iLevelsToAdd;
        }

        public override void BeginTask()
        {
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandBuyResources(_currency, _iLevelsToAdd), OnRequestBuyResourcesResponse);
        }

        public override void UpdateTask(float fElapsed)
        {

        }

        public override void EndTask(bool bSave = true)
        {
            // The as-cast gives null unless _result is a BuyResourcesTaskResult. EndTask therefore
            // depends on the handler having stored one before it runs.
            BuyResourcesTaskResult result = this._result as BuyResourcesTaskResult;

            if (result.IsOK)
            {
            }

            base.EndTask(bSave);
        }

        private void OnRequestBuyResourcesResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            // Set before the reply is inspected, so the task ends on success, server error or
            // timeout.
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();
                if (result == 0) // OK
                {
                    try
                    {
                        // Becomes true only after the stats and missions have been applied without
                        // throwing. An exception before that point skips the result assignment
                        // entirely.
                        bool bIsResultOk = false;

                        //server user state
                        string sServerUserState = message.JSONResponse["ServerUserState"].Value<string>();
                        // The user state is parsed first but applied last, after the result has
                        // been stored.
                        ServerUserState newServerUserState = CommandBuilder.Deserialize<ServerUserState>(sServerUserState);

                        //statistics
                        string sZooStats = message.JSONResponse["ZooStats"].Value<string>();
                        ZooStats statsDiff = JsonConvert.DeserializeObject<ZooStats>(sZooStats, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                        Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(statsDiff);
                        // ClearStatChanges follows AddDifferential so the board's pending stat
                        // changes are reset once the server's differential is in.
                        Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                        // Mission check
                        Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);

                        bIsResultOk = true;

                        _result = new BuyResourcesTaskResult { NewServerUserState = newServerUserState, IsOK = bIsResultOk };

                        Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(newServerUserState);
                    }
                    catch (Exception e)
                    {
                        Log.Error(Name, "Response error", e);
                    }
                }
                else
                {
                    // Server errors and timeouts only log, and this handler assigns no result on
                    // those paths.
                    Log.Error(Name, string.Format("[SERVER {0}] Request response failed. Error Code: {1}", ApplicationVersion.Instance.GetEnvironment().ServerVersion.ToString(), result));
                }
            }
            else
            {
                Log.Info(Name, "Request timed out");
            }
        }

        protected override Type GetResultType()
        {
            return typeof(BuyResourcesTaskResult);
        }
    }
}
