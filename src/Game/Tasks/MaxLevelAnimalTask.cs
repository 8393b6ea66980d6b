/*
 * Sends a request to raise one animal in a habitat to its maximum level and maps the server's
 * reply to a MaxLevelAnimalTaskResult. On success the stats differential is applied to the board
 * at once. The new user state, food amount and level are only returned in the result and are not
 * applied here. A not-enough-currency reply sets NotEnoughTickets, and a view-not-found reply
 * becomes a plain failure; both still carry the animal.
 */
using System;
using Framework.Network;
using Game.Docs.Shared;
using Game.Screens;
using Framework.Utils.Patterns;
using Framework.Network.Terminals;
using Game.Network;
using Framework.IO.DocumentService;
using Framework.Utils;
using Game.Docs.Shared.Archetypes.Missions;
using Framework.Utils.Tasks;
using Game.Docs.Shared.Archetypes;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Framework.IO;

namespace Game.Tasks
{
    /// <summary>
    /// NotEnoughTickets is true only for the NotEnoughCurrency reply; AnimalLevelResult and
    /// AnimalFoodResult are set only on success and otherwise stay at 0.
    /// </summary>
    public class MaxLevelAnimalTaskResult : TaskResult
    {
        public ServerUserState NewUserState;
        public bool NotEnoughTickets;
        public AnimalInstance Animal;
        public int AnimalLevelResult;
        public float AnimalFoodResult;
    }
    public class MaxLevelAnimalTask : ZooTask
    {
        private HabitatInstance _habitatInstance     = null;
        private AnimalInstance _animalInstance       = null;
        float _fFoodAmount = 0;

        public MaxLevelAnimalTask(HabitatInstance habitatInstance, AnimalInstance animalInstance)
        {
            _habitatInstance = habitatInstance;
            _animalInstance = animalInstance;
        }

        public override void BeginTask()
        {
            // Both the habitat and the animal instance go to the command builder, and the reply is
            // routed to OnRequestMaxLevelAnimalResponse.
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandMaxLevelAnimal(_habitatInstance, _animalInstance), OnRequestMaxLevelAnimalResponse);
        }

        public override void UpdateTask(float fElapsed)
        {

        }

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(true);
        }

        void OnRequestMaxLevelAnimalResponse(NetworkMessage message)
        {
            OnMessageResponse(message);
            // Marked finished on every reply, including failures.
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                // Only three codes are handled here, 0, NotEnoughCurrency and
                // ResponseViewNotFound; any other code leaves _result unreplaced, and the branches
                // below re-read Result, which equals iResultCode.
                int iResultCode = message.JSONResponse["Result"].Value<int>();
                if (iResultCode == 0)
                {
                    Currency OldCurrency = Singleton<BoardBehaviour>.Instance.User.Currency;

                    string strServerUserState       = message.JSONResponse["ServerUserState"].Value<string>();                    
                    // Food and level are plain values in the response, read directly rather than
                    // from nested JSON strings like the stats and the user state.
                    float foodAmount                = message.JSONResponse["AnimalFood"].Value<float>();
                    int animalLevel                 = message.JSONResponse["AnimalLevel"].Value<int>();
                                        
                    string strZooStats = message.JSONResponse["ZooStats"].Value<string>();
                    ZooStats zooStats = JsonConvert.DeserializeObject<ZooStats>(strZooStats, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
                    // Stats are added to the board and pending changes cleared before the result
                    // is built, while the deserialized user state is only stored in the result.
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
                    Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                    ServerUserState resultsServerUserState		= CommandBuilder.Deserialize<ServerUserState>(strServerUserState);

                    Currency CurrencyDiff = OldCurrency - resultsServerUserState.UserCurrency;

                    // Animal is the same instance the task was created with, not a server copy;
                    // the new level and food come separately in AnimalLevelResult and
                    // AnimalFoodResult.
                    _result						                = new MaxLevelAnimalTaskResult()        {   ResultCode              = iResultCode,
                                                                                                            NewUserState            = resultsServerUserState,
                                                                                                            NotEnoughTickets        = false,
                                                                                                            IsOK                    = true,
                                                                                                            Animal                  = _animalInstance,
                                                                                                            AnimalFoodResult        = foodAmount,
                                                                                                            AnimalLevelResult       = animalLevel
                                                                                };
                }
                else if (message.JSONResponse["Result"].Value<int>() == ((int)ECommandResult.NotEnoughCurrency))
                {
                    _result = new MaxLevelAnimalTaskResult()    { ResultCode           = iResultCode,
                                                                  NotEnoughTickets     = true,
                                                                  IsOK                 = false,
                                                                  Animal               = _animalInstance
                                                                };
                }
                else if( message.JSONResponse["Result"].Value<int>() == ((int)ECommandResult.ResponseViewNotFound))
                {
                    // Same failure shape as the currency case except that NotEnoughTickets stays
                    // false, which is what tells the two failures apart.
                    _result = new MaxLevelAnimalTaskResult() { ResultCode = iResultCode,
                                                               NotEnoughTickets = false,
                                                               IsOK = false,
                                                               Animal = _animalInstance
                                                             };
                }
            }
            else
            {
                              
            }
        }

        protected override Type GetResultType()
        {
            return typeof(MaxLevelAnimalTaskResult);
        }        
    }
}
