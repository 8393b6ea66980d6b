/*
 * Buys a service item tied to a building archetype and to lists of affected buildings and
 * habitats, then records the server's stats and the currency spent. BeginTask schedules the
 * command. OnRequestBuyServiceItemResponse stores a failed BuyServiceItemTaskResult up front and
 * replaces it with a successful one when the server returns code 0. The new server user state is
 * handed back in the result rather than applied to the board here.
 */
using Framework.Network;
using Framework.Utils.Logging;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;
using Game.Network;

namespace Game.Tasks
{
    public class BuyServiceItemTaskResult : TaskResult
    {
        public String ArchetypeID;
        public ServerUserState NewServerUserState = null;
    }

    public class BuyServiceItemTask : ZooTask
    {
        private List<Guid> _affectedBuildings;
        private List<Guid> _affectedHabitats;

        private string _archetypeId;
        private string _buildingArchetype;

        public BuyServiceItemTask(string archetypeId, string buildingArchetype, List<Guid> affectedBuildings, List<Guid> affectedHabitats)
        {
            _archetypeId = archetypeId;
            // Both lists are copied, so later changes to the caller's lists do not alter what is
            // sent. A null list makes the List constructor throw ArgumentNullException.
            _affectedBuildings = new List<Guid>(affectedBuildings);
            _affectedHabitats = new List<Guid>(affectedHabitats);
            _buildingArchetype = buildingArchetype;
        }

        public override void BeginTask()
        {
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandBuyServiceItem(_archetypeId, _buildingArchetype, _affectedBuildings, _affectedHabitats), OnRequestBuyServiceItemResponse);
        }

        public override void UpdateTask(float fElapsed)
        {

        }

        public override void EndTask(bool bSave = true)
        {
            // The response handler stores a BuyServiceItemTaskResult on every path, and this cast
            // relies on that.
            BuyServiceItemTaskResult result = this._result as BuyServiceItemTaskResult;

            if (result.IsOK)
            {
            }

            base.EndTask(bSave);
        }

        private void OnRequestBuyServiceItemResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;

            // A default failed result is stored first, so server errors and timeouts still leave a
            // result with IsOK false and no archetype id.
            _result = new BuyServiceItemTaskResult { IsOK = false };

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();
                // There is no try/catch on this path. A missing key or bad JSON in the reply
                // throws out of the callback, after the default failed result is already set.
                if (result == 0) // OK
                {
                    // server user state
                    string sServerUserState = message.JSONResponse["ServerUserState"].Value<string>();
                    ServerUserState newServerUserState = CommandBuilder.Deserialize<ServerUserState>(sServerUserState);

                    // statistics
                    string sZooStats = message.JSONResponse["ZooStats"].Value<string>();
                    ZooStats statsDiff = JsonConvert.DeserializeObject<ZooStats>(sZooStats, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(statsDiff);
                    Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                    // Mission check
                    Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);

                    _result = new BuyServiceItemTaskResult { IsOK = true, ArchetypeID = _archetypeId, NewServerUserState = newServerUserState };

                    Currency oldCurrency = Singleton<BoardBehaviour>.Instance.User.Currency;
                    // The spent amount is the board user's currency minus the server's new
                    // currency; for example, 500 coins read here and 350 from the server report
                    // 150 spent. The board currency is not updated anywhere in this handler.
                    Currency spentCurrency = oldCurrency - newServerUserState.UserCurrency;
                    GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.BuyService, _archetypeId, spentCurrency);
                }
                else
                {
                    Framework.Utils.Logging.Log.Error(Name, string.Format("[SERVER {0}] Request response failed. Error Code: {1}", ApplicationVersion.Instance.GetEnvironment().ServerVersion.ToString(), result));
                }
            }
            else
            {
                Framework.Utils.Logging.Log.Info(Name, "Request timed out");
            }
        }

        protected override Type GetResultType()
        {
            return typeof(BuyServiceItemTaskResult);
        }
    }
}
