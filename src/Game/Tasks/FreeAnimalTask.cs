/*
 * Sends a free-animal command built from the edition-mode send info and, on a zero result, builds
 * a FreeAnimalTaskResult. That result mixes the client's own copies of edited elements with the
 * habitat and decoration lists the server returns. The callback then adds the server's stats
 * differential to the board and refreshes missions. When animals were freed, it also adds the
 * experience gain to the user's released-animal count before applying the server user state. The
 * result can be turned into an edition-mode result or an animal ADN result.
 */
using Game.Docs.Shared;
using Framework.Network;
using Game.Network;
using Newtonsoft.Json.Linq;
using Framework.IO.DocumentService;
using System;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using Game.Docs.Shared.Archetypes;

namespace Game.Tasks
{
    public class FreeAnimalTaskResult : TaskResult
    {
        /// <summary>
        /// ArchetypeInstances, the two inventory lists, deletedHabitats and freedAnimals are filled
        /// from the send info's copies, while createdHabitats and the two modified lists are
        /// deserialized from the server response.
        /// </summary>
        public List<ArchetypeInstance> ArchetypeInstances;
        public List<ArchetypeInstance> elementsToInventory;
        public List<ArchetypeInstance> elementsFromInventory;
        public List<ArchetypeInstance> createdHabitats;
        public List<ArchetypeInstance> modifiedHabitatsInServer;
        public List<ArchetypeInstance> modifiedDecorationsInServer;
        public List<ArchetypeInstance> deletedHabitats;

        public List<ArchetypeInstance> freedAnimals;


        /// <summary>
        /// Deserialized from the response's AllAnimalAdnResponse string, and carried over only by
        /// ToGetAllAnimalAdnTaskResult, not by ToEditionModeResult.
        /// </summary>
        public AllAnimalAdnResponse allAnimalAdnResponse;

        public FreeAnimalTaskResult()
        {
        }

        /// <summary>
        /// Copies the status and each list reference into the edition-mode result type; the lists
        /// are shared rather than cloned, so a change made through one result is seen through the
        /// other.
        /// </summary>
        public UpdateEditionModeTaskResult ToEditionModeResult()
        {
            return new UpdateEditionModeTaskResult()
            {
                IsOK = IsOK,
                ResultCode = ResultCode,
                ArchetypeInstances = ArchetypeInstances,
                elementsToInventory = elementsToInventory,
                elementsFromInventory = elementsFromInventory,
                createdHabitats = createdHabitats,
                modifiedHabitatsInServer = modifiedHabitatsInServer,
                modifiedDecorationsInServer = modifiedDecorationsInServer,
                deletedHabitats = deletedHabitats,
                freedAnimals = freedAnimals
            };
        }

        /// <summary>
        /// Carries over only IsOK, ResultCode and the ADN response; every element list is left
        /// behind.
        /// </summary>
        public GetAllAnimalAdnTaskResult ToGetAllAnimalAdnTaskResult()
        {
            return new GetAllAnimalAdnTaskResult()
            {
                IsOK = IsOK,
                ResultCode = ResultCode,
                _allAnimalAdnResponse = allAnimalAdnResponse
            };
        }
    }

    public class FreeAnimalTask : ZooTask
    {
        /// <summary>
        /// Supplies both the command payload and the client-side copies that OnFreeAnimalResponse
        /// places in the result.
        /// </summary>
        UpdateEditionModeTaskSendInfo _sendInfo;

        public FreeAnimalTask(UpdateEditionModeTaskSendInfo sendInfo)
        {
            _sendInfo = sendInfo;
        }

        public override void BeginTask()
        {
            // The reply is handled asynchronously in OnFreeAnimalResponse, and the task stays
            // unfinished until that callback runs.
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandFreeAnimal(_sendInfo), OnFreeAnimalResponse);
        }

        protected override Type GetResultType()
        {
            return typeof(FreeAnimalTaskResult);
        }

        private void OnFreeAnimalResponse(NetworkMessage message)
        {
            // Shared response handling runs before the reply is inspected, and the task is marked
            // finished whatever the outcome, including non-zero results and missing replies.
            OnMessageResponse(message);
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();
                // Any non-zero result stops here: _result is not replaced and no board, mission or
                // user state is touched.
                if (result != 0)
                    return;

                // Each list and the stats arrive as JSON strings nested inside the response, and
                // each is deserialized with the game's serialization settings and a known-types
                // binder.
                string strHabitatsCreated                                   = message.JSONResponse["ListHabitatsCreated"].Value<string>();
                List<ArchetypeInstance> habitatsCreated                     = JsonConvert.DeserializeObject<List<ArchetypeInstance>>(strHabitatsCreated, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));

                string strHabitatsModified                                  = message.JSONResponse["ListHabitatsModified"].Value<string>();
                List<ArchetypeInstance> habitatsModified                    = JsonConvert.DeserializeObject<List<ArchetypeInstance>>
                                                                                (strHabitatsModified, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));

                string strDecorationsModified                               = message.JSONResponse["ListDecorationsModified"].Value<string>();
                List<ArchetypeInstance> decorationsModified                 = JsonConvert.DeserializeObject<List<ArchetypeInstance>>
                                                                                (strDecorationsModified, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
                
                // Kept as a string until the result is built, where CommandBuilder.Deserialize
                // turns it into an AllAnimalAdnResponse.
                string allAnimalAdnResponseString                           = message.JSONResponse["AllAnimalAdnResponse"].Value<string>();



                string strZooStats = message.JSONResponse["ZooStats"].Value<string>();
                ZooStats zooStats = JsonConvert.DeserializeObject<ZooStats>(strZooStats, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));

                FreeAnimalTaskResult taskResult = new FreeAnimalTaskResult();
                taskResult.ArchetypeInstances = _sendInfo._archetypeInstancesCopy;
                taskResult.elementsToInventory = _sendInfo._elementsToInventoryCopy;
                taskResult.elementsFromInventory = _sendInfo._elementsFromInventoryCopy;
                taskResult.deletedHabitats = _sendInfo._deletedHabitats;
                taskResult.createdHabitats = habitatsCreated;
                taskResult.modifiedHabitatsInServer = habitatsModified;
                taskResult.modifiedDecorationsInServer = decorationsModified;
                taskResult.freedAnimals = _sendInfo._animalsSetFreeCopy;
                taskResult.allAnimalAdnResponse = CommandBuilder.Deserialize<AllAnimalAdnResponse>(allAnimalAdnResponseString);
                _result = taskResult;


                _result.IsOK = true;
                // The stats differential is added to the board's stats and pending stat changes
                // are cleared, so missions and collections are re-evaluated against current stats.
                Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
                Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
                Singleton<BoardBehaviour>.Instance.MissionManager.CheckCollections();
                
                // Experience credit and the server user state are applied only when at least one
                // animal was freed.
                if (_sendInfo._animalsSetFreeCopy != null && _sendInfo._animalsSetFreeCopy.Count > 0)
                {

                    string strServerUserState = message.JSONResponse["ServerUserState"].Value<string>();
                    ServerUserState serverUserState = CommandBuilder.Deserialize<ServerUserState>(strServerUserState);
                    GameUser user = Singleton<BoardBehaviour>.Instance.User;
                    // The gap is measured against local experience before ApplyNewServerUserState
                    // runs; for example, local 120 and server 125 add 5 to AnimalsReleased, while
                    // an equal or lower server value adds nothing.
                    if (user.Currency.Experience < serverUserState.UserCurrency.Experience)
                    {
                        user.AnimalsReleased += (int)(serverUserState.UserCurrency.Experience - user.Currency.Experience);
                    }

                    Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(serverUserState);
                }
            }
        }
    }
}
