/*
 * Asks the server to feed an animal in a habitat a given amount of food and turns the reply into a
 * FeedAnimalTaskResult. BeginTask builds the command from the habitat, the animal, the food amount
 * and the times-fed count. OnRequestFeedAnimalResponse reads the animal's food and level from the
 * reply, applies the stat difference to the board, works out the currency spent and records it as
 * a resource sink. Not enough inventory items and already at max capacity each give a failed
 * result; other failures leave _result unchanged.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Game.Tasks
{
    /// <summary>
    /// On failure, NotEnoughFood separates the missing-items case from the capacity case.
    /// ResultCode holds the server code on success and on both handled failures.
    /// </summary>
    public class FeedAnimalTaskResult : TaskResult
    {
        /// <summary>
        /// Set only on success, so it is null on both handled failures.
        /// </summary>
        public ServerUserState NewUserState = null;
        public bool NotEnoughFood;
        public AnimalInstance Animal; // animal from which the feed button was clicked.
        public int AnimalLevelResult;       
        public float AnimalFoodResult;
    }

    public class FeedAnimalTask : ZooTask
    {
        public FeedAnimalTask(HabitatInstance habitatInstance, AnimalInstance animalInstance, float fFoodAmount, int timesFed)
        {
            _habitatInstance = habitatInstance;
            _animalInstance = animalInstance;
            _timesFed = timesFed;
            _fFoodAmount = fFoodAmount;
        }


        #region Handlers
        public override void BeginTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandFeedAnimal(_habitatInstance, _animalInstance, _fFoodAmount, _timesFed), OnRequestFeedAnimalResponse);
        }

        public override void UpdateTask(float fElapsed)
        {

        }
        /// <summary>
        /// Always passes true to the base, whatever bSave the caller gave.
        /// </summary>
        public override void EndTask(bool bSave = true)
        {
            base.EndTask(true);
        }

        /// <summary>
        /// _bIsFinished is set right after the base handler, so every path ends the task, including
        /// a message with no response.
        /// </summary>
        private void OnRequestFeedAnimalResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = Extensions.Value<int>(message.JSONResponse["Result"]);
                if (result == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    // The user's currency is captured before the new state is parsed. It is the
                    // starting point for the spending figure below.
                    Currency currencyBefore = Singleton<BoardBehaviour>.Instance.User.Currency;
                    //Get the new server user state
                    string sServerUserState = Extensions.Value<string>(message.JSONResponse["ServerUserState"]);


                    //Get the animal result
                    float animalFoodResult = Extensions.Value<float>(message.JSONResponse["AnimalFood"]);
                    int animalLevelResult = Extensions.Value<int>(message.JSONResponse["AnimalLevel"]);

                    //Get the stats variations
                    string sZooStats = Extensions.Value<string>(message.JSONResponse["ZooStats"]);
                    ZooStats receivedZooStats = JsonConvert.DeserializeObject<ZooStats>(sZooStats, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(receivedZooStats);
                    Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                    // The new user state is not written back to the board here; it is only handed
                    // to the caller in the result.
                    ServerUserState newState = CommandBuilder.Deserialize<ServerUserState>(sServerUserState);

                    // The amount spent is the user's currency before the request minus the
                    // currency in the server's new state.
                    Currency spentInFood = currencyBefore - newState.UserCurrency;
                    // Unlike the donate and end-visit tasks, this path does not update missions
                    // after the stats change.
                    _result = new FeedAnimalTaskResult() { ResultCode = result, NewUserState = newState, NotEnoughFood = false, IsOK = true, Animal = _animalInstance, AnimalFoodResult = animalFoodResult, AnimalLevelResult = animalLevelResult };
                    GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.FeedAnimal, _animalInstance, spentInFood);

                }
                else if (Extensions.Value<int>(message.JSONResponse["Result"]) == (int)ServerCommadResults.NOT_ENOUGH_INVENTORY_ITEMS)
                {
                    
                    // The not-enough-items code is reported as NotEnoughFood, and the animal is
                    // included so the caller can tell which feed attempt failed.
                    _result = new FeedAnimalTaskResult() { ResultCode = result, NotEnoughFood = true, IsOK = false, Animal = _animalInstance };
                }
                else if (Extensions.Value<int>(message.JSONResponse["Result"]) == (int)ServerCommadResults.ALREADY_MAX_CAPACITY)
                {
                    
                    // The at-capacity case is a failure with NotEnoughFood false; only ResultCode
                    // tells it apart from a missing-items failure.
                    _result = new FeedAnimalTaskResult() { ResultCode = result, NotEnoughFood = false, IsOK = false, Animal = _animalInstance };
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

        #region Properties

        protected override Type GetResultType()
        {
            return typeof(FeedAnimalTaskResult);
        }
        #endregion
        
        #region Fields

        
        // Instances used to call the server.
        HabitatInstance _habitatInstance;

        AnimalInstance _animalInstance;
                
        float _fFoodAmount;

        int _timesFed;

        #endregion

    }
}
