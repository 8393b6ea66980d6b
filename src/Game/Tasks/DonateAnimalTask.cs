/*
 * Sends a donate-animal command for one animal in a habitat slot, with a coin amount and the
 * board's genetic reserve id, and turns the reply into a DonateAnimalTaskResult. BeginTask
 * schedules the command. OnDonateAnimalResponse runs when the reply arrives: it applies the
 * returned zoo stat changes to the board, refreshes missions, records the resource sink and sets
 * _result. UpdateTask does nothing, so the task only ends when the response handler sets
 * _bIsFinished.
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
    public class DonateAnimalTask : ZooTask
    {
        #region Constructor
        /// <summary>
        /// Only stores its arguments. No request goes out until BeginTask, and the habitat and
        /// animal ids are read from these objects at that point.
        /// </summary>
        public DonateAnimalTask(HabitatInstance habitat, AnimalInstance animal, int nSlotNumber, int nCoins)
        {
            _habitat = habitat;
            _animal = animal;
            _slot = nSlotNumber;
            _coins = nCoins;
        }
        #endregion
        #region ITask
        public override void BeginTask()
        {
            // The genetic reserve id is read from the board singleton when the message is built,
            // not when the task is constructed.
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandDonateAnimal(Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.Id, _habitat.Id, _animal.Id, _slot, _coins), OnDonateAnimalResponse);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            if (_result.IsOK)
            {
            }
            base.EndTask(bSave);
        }
        #endregion
        #region Handlers
        /// <summary>
        /// A Result of 0 counts as success. NOT_ENOUGH_COINS gives a failed result flagged
        /// NotEnoughCoins, with no habitat, animal or cost. Any other code, or a message without a
        /// response, leaves _result as it was. _bIsFinished is set last, on every path.
        /// </summary>
        void OnDonateAnimalResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);

            // The message is well received
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = Extensions.Value<int>(message.JSONResponse["Result"]);
                if (result == 0)
                {
                    //Get the costs
                    string tmpProcedureCost = Extensions.Value<string>(message.JSONResponse["Currency"]);
                    string tmpExpirationDate = Extensions.Value<string>(message.JSONResponse["ExpirationDate"]);
                    // Currency and ExpirationDate each arrive as a string of JSON. Both are parsed
                    // with the zoo serializer settings and a new KnownTypesBinder.
                    Currency procedureCost = JsonConvert.DeserializeObject<Currency>(tmpProcedureCost, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                    DateTime expirationDate = JsonConvert.DeserializeObject<DateTime>(tmpExpirationDate, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));

                    //Get the stats variations
                    string sZooStats = Extensions.Value<string>(message.JSONResponse["ZooStats"]);
                    ZooStats receivedZooStats = JsonConvert.DeserializeObject<ZooStats>(sZooStats, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                    // The received stats are added to the board's stats as a difference and
                    // pending stat changes are cleared. Only then are missions updated, so they
                    // are checked against the new totals.
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(receivedZooStats);
                    Singleton<BoardBehaviour>.Instance.ClearStatChanges();
                    Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
                    // Hands the caller back the original habitat and animal objects and the slot
                    // index, together with the server's cost and expiration date.
                    _result = new DonateAnimalTaskResult() { IsOK = true, ExpirationDate = expirationDate, ProcedureCost = procedureCost, NotEnoughCoins = false, Habitat = _habitat, Animal = _animal, SlotIndex = _slot };

                    // The sink is recorded with the cost the server returned, not with the coin
                    // amount that was sent in the request.
                    GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.DonateAnimal, _animal, procedureCost);
                }
                else if (result == (int)ServerCommadResults.NOT_ENOUGH_COINS)
                {
                    _result = new DonateAnimalTaskResult() { IsOK = false, NotEnoughCoins = true };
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
			
            _bIsFinished = true;

        }
        #endregion
        #region Properties

        protected override Type GetResultType()
        {
            return typeof(DonateAnimalTaskResult);
        }
        #endregion
        #region Fields
        HabitatInstance _habitat;
        AnimalInstance _animal;
        int _slot;
        int _coins;
        #endregion
    }
}
