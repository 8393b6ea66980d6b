/*
 * Buys a crop for a collector building through the server, then fills the hothouse and starts
 * collecting. BeginTask sends the archetype id and the collector's building id.
 * OnRequestBuyCropResponse parses the coin cost, crop instance and stat deltas, then recomputes
 * the collect date from the game clock and stores the result. When the cost is positive and a
 * hothouse was given, it adds the crop and starts collecting. EndTask deducts the coin cost from
 * the user's local coins for a successful purchase before the base task ends.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Game.Network;
using Game.Screens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Framework.IO.DocumentService;
using UnityEngine;

namespace Game.Tasks
{
    /// <summary>
    /// ArchetypeID echoes the request; the other fields come from the server reply, with the date
    /// recomputed locally.
    /// </summary>
    public class BuyCropTaskResult : TaskResult
    {
        public string ArchetypeID;
        public float CoinCost;
        public System.DateTime DateToCollect;
        public CropInstance TheCropInstance;
    }

    public class BuyCropTask : ZooTask
    {
        private CropsArchetype _archetype;
        private CollectorBehaviour _collectorBehaviour;
        /// <summary>
        /// May be null. In that case the purchase is still charged and logged, but no crop is added
        /// locally.
        /// </summary>
        private HothouseInstance _hotHouseInstance;

        public BuyCropTask(CropsArchetype archetype, CollectorBehaviour collectorBehaviour, HothouseInstance hotHouseInstance)
        {
            _archetype = archetype;
            _collectorBehaviour = collectorBehaviour;
            _hotHouseInstance = hotHouseInstance;
        }

        public override void BeginTask()
        {
            // The crop is bought against the collector's building id; the hothouse instance is
            // only used later, to hold the crop.
            var command = CommandBuilder.BuildCommandBuyCrop(_archetype.Id, _collectorBehaviour.BuildingInstance.Id);
            NetworkScheduler.MessageResponseHandler delCall = new NetworkScheduler.MessageResponseHandler(this.OnRequestBuyCropResponse);
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(command, delCall);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            // Coins are deducted locally only at task end and only on success. For example, 100
            // coins and a cost of 30 leave 70.
            BuyCropTaskResult taskResult = this._result as BuyCropTaskResult;
            if (taskResult.IsOK)
            {
                Singleton<BoardBehaviour>.Instance.User.Currency.Coins -= taskResult.CoinCost;
            }

            base.EndTask(bSave);
        }


        private void OnRequestBuyCropResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);

            // Finished on every reply; _result is set only when the result code is 0.
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();

                if (result == 0)
                {
                    // Cost and date are read directly as typed values, while the crop instance and
                    // stats come as nested JSON strings.
                    float coin = message.JSONResponse["Coin"].Value<float>();
                    System.DateTime dateToCollect = message.JSONResponse["DateToCollect"].Value<System.DateTime>();

                    string objectDataStr = message.JSONResponse["ArchetypeInstance"].Value<string>();
                    CropInstance theCropInstance = JsonConvert.DeserializeObject<CropInstance>(objectDataStr, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
    
                    // Date To Collect
                    dateToCollect = TimeSpanGame.Now().AddSeconds((theCropInstance.Archetype as Docs.Shared.Archetypes.CropsArchetype).Time);
                    // The server's DateToCollect is replaced by the game clock's now plus the
                    // archetype's Time in seconds. For example, Time 120 means two minutes from
                    // now.
                    theCropInstance.DateToCollect = dateToCollect;

                    // ZooStats
                    string statsChanged = message.JSONResponse["ZooStats"].Value<string>();
                    // Stat deltas are applied whenever the code is 0, before it is known whether
                    // the purchase counts as OK. Pending changes are then cleared and missions
                    // updated.
                    ZooStats stats = JsonConvert.DeserializeObject<ZooStats>(statsChanged, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(stats);
                    Singleton<BoardBehaviour>.Instance.ClearStatChanges();
                    Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions();

                    // IsOK keeps its default value until the checks below set it.
                    BuyCropTaskResult taskResult = new BuyCropTaskResult { ArchetypeID = _archetype.Id
                                                                           , CoinCost = coin
                                                                           , DateToCollect = dateToCollect
                                                                           , TheCropInstance = theCropInstance };

                    _result = taskResult;

                    // Success needs a positive coin cost and a set date. Since the date was just
                    // recomputed from the current time, the cost is what usually decides.
                    if (coin > 0.0f && dateToCollect != System.DateTime.MinValue)
                    {
                        _result.IsOK = true;

                        // The crop goes into the hothouse and onto the board before collecting
                        // starts, so StartCollecting sees it.
                        if (_hotHouseInstance != null && taskResult.TheCropInstance != null)
                        {
                            _hotHouseInstance.AddCrop(taskResult.TheCropInstance);
                            Singleton<BoardBehaviour>.Instance.ZooBoard.AddInstance(taskResult.TheCropInstance);
                            _collectorBehaviour.StartCollecting();
                        }
                    }

                    // Analytics record the coin cost alone as the resource sink.
                    if (_result.IsOK)
                    {
                        Currency currency = new Currency { Coins = coin };
                        GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.BuyCrop, theCropInstance, currency);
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
            return typeof(BuyCropTaskResult);
        }
    }
}
