/*
 * Buys a shop item for a map tile by sending a buy command and folding the server's reply into the
 * board. BeginTask collects the board's breeding center id and whether the archetype is a hybrid,
 * then schedules the command with OnRequestBuyMapItemShopResponse as the callback. On a success
 * code, the callback parses the cost, the bought instance, an optional extra instance, the stats
 * and the server user state from the reply. It applies the stats and the mission check whenever
 * parsing gets that far, but applies the user state only when the purchase is judged valid. The
 * outcome is left in a BuyMapItemShopTaskResult.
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
    public class BuyMapItemShopTask : ZooTask
    {
        private Archetype _archetype;
        private int _tileX;
        private int _tileY;
        /// <summary>
        /// A value other than the empty Guid's string marks a purchase that comes from
        /// cross-breeding. It is sent to the server and also lets a reply with zero cost count as
        /// valid.
        /// </summary>
        private string _strFromCrossBreedId;
        private string _strFromGeneticCenterId;
        /// <summary>
        /// Road data passed unchanged into the buy command.
        /// </summary>
        private List<int> _roads;

        /// <summary>
        /// The cross-breed center id is not taken here; it is read from the board when the task begins.
        /// </summary>
        public BuyMapItemShopTask(Archetype archetype, int tileX, int tileY, List<int> roads, string strFromCrossBreedId)
        {
            _archetype = archetype;
            _tileX = tileX;
            _tileY = tileY;
            _strFromCrossBreedId = strFromCrossBreedId;
            _roads = roads;
        }

        public override void BeginTask()
        {
            string sCrossBreedCenterId;
            // When the board has no breeding center, this falls back to the empty Guid's string,
            // so the command always gets a center id.
            if (Singleton<BoardBehaviour>.Instance.ZooBoard.BreedingCenter != null)
            {
                sCrossBreedCenterId = Singleton<BoardBehaviour>.Instance.ZooBoard.BreedingCenter.Id.ToString();
            }
            else
            {
                sCrossBreedCenterId = Guid.Empty.ToString();
            }

            // The item counts as a hybrid only when its archetype id is a key in the animal
            // document's children.
            bool bIsHybrid = Singleton<BoardBehaviour>.Instance.AnimalDoc.ChildrenData.ContainsKey(_archetype.Id);
            // The reply arrives later through OnRequestBuyMapItemShopResponse; nothing else
            // happens here.
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandBuyMapItemShop(_archetype.Id, _tileX, _tileY, _strFromCrossBreedId, sCrossBreedCenterId, _roads, bIsHybrid), OnRequestBuyMapItemShopResponse);
        }

        public override void UpdateTask(float fElapsed)
        {}

        public override void EndTask(bool bSave = true)
        {
           base.EndTask(bSave);
        }
        private void OnRequestBuyMapItemShopResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            // The task is marked finished before the reply is examined, so it finishes on success,
            // on server error and on timeout alike.
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();
                if (result == 0) // OK
                {
                    // Starts false and becomes true only through the cost check below. A null
                    // bought instance, or an extra instance that fails to parse, turns it back to
                    // false afterwards.
                    bool bIsResultOk = false;
                    try
                    {
                        //cost calculation
                        string sCurrency = message.JSONResponse["Currency"].Value<string>();
                        Currency costResult = JsonConvert.DeserializeObject<Currency>(sCurrency, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                        // The purchase is valid when the item came from cross-breeding (any id
                        // other than the empty Guid's string), or when the cost is non-null with
                        // positive coins or premium coins. For example, a buy costing 0 coins and
                        // 0 premium coins with no cross-breed id is logged and stays invalid.
                        if (_strFromCrossBreedId != Guid.Empty.ToString() || (costResult != null && (costResult.Coins > 0f || costResult.PremiumCoins > 0f)))
                        {
                            bIsResultOk = true;
                        }
                        else
                        {
                            Framework.Utils.Logging.Log.Error(Name, "costResult is null or values are ignored!");
                        }

                        string sArchInstance = message.JSONResponse["ArchetypeInstance"].Value<string>();
                        var archInstanceResult = JsonConvert.DeserializeObject<ArchetypeInstance>(sArchInstance, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                        if (archInstanceResult == null)
                        {
                            bIsResultOk = false;
                        }

                        JToken jToken;
                        string sExtraInstance = null;
                        // ExtraInstance is optional. When the key is absent or its string is
                        // empty, extraInstanceResult stays null and validity is not affected.
                        if (message.JSONResponse.TryGetValue(@"ExtraInstance", out jToken))
                        {
                            sExtraInstance = jToken.Value<string>();
                        }
                        ArchetypeInstance extraInstanceResult = null;
                        if (!string.IsNullOrEmpty(sExtraInstance))
                        {
                            extraInstanceResult = JsonConvert.DeserializeObject<ArchetypeInstance>(sExtraInstance, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                            if (extraInstanceResult == null)
                            {
                                bIsResultOk = false;
                            }
                        }

                        //statistics
                        string sZooStats = message.JSONResponse["ZooStats"].Value<string>();
                        ZooStats statsDiff = JsonConvert.DeserializeObject<ZooStats>(sZooStats, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                        // The stats differential and the mission check run even when the purchase
                        // was judged invalid, as long as parsing got this far. ClearStatChanges
                        // follows so pending stat changes are reset once the differential is in.
                        Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(statsDiff);
                        Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                        // Mission check
                        Singleton<BoardBehaviour>.Instance.MissionManager.CheckCollections();

                        //server user state
                        string sServerUserState = message.JSONResponse["ServerUserState"].Value<string>();
                        ServerUserState newServerUserState = CommandBuilder.Deserialize<ServerUserState>(sServerUserState);

                        // The result is built on every path that reaches here, with IsOK carrying
                        // the validity decision, so the caller sees the cost and instances even
                        // when IsOK is false.
                        _result = new BuyMapItemShopTaskResult { IsOK = bIsResultOk, Cost = costResult, ArchetypeInstance = archInstanceResult, ExtraInstance = extraInstanceResult, FromCrossBreedId = _strFromCrossBreedId, NewServerUserState = newServerUserState};

                        if (bIsResultOk)
                        {
                            GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.BuyMapItem, archInstanceResult, costResult);
                            // Only a valid purchase reports the spend to stats and replaces the
                            // local user state with the server's.
                            Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(newServerUserState);
                        }
                    }
                    catch (Exception e)
                    {
                        Framework.Utils.Logging.Log.Error(Name, "Response error", e);
                    }
                }
                else
                {
                    // A non-zero server code and a timeout both only log; neither path assigns a
                    // result here.
                    Framework.Utils.Logging.Log.Error(Name, string.Format("[SERVER {0}] Request response failed. Error Code: {1}", ApplicationVersion.Instance.GetEnvironment().ServerVersion.ToString(), result));
                }
            }else
            {
                Framework.Utils.Logging.Log.Info(Name, "Request timed out");
            }
        }

        protected override Type GetResultType()
        {
            return typeof(BuyMapItemShopTaskResult);
        }

    }
}
