/*
 * Asks the server to fuse two animals that share a habitat and, on a successful reply, puts the
 * fused values into the first animal and takes the second off the board. BeginTask schedules the
 * fusion command with OnAnimalFusionResponse as its callback. That callback marks the task
 * finished and parses the reply, then updates the surviving animal, the habitat, the stats and the
 * missions. It also shows the new-animal screen and applies the returned user state. The task's
 * result is set only on the success path, and GetResultType reports it as AnimalFusionTaskResult.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Game.Screens;
using Newtonsoft.Json.Linq;
using System;
using Framework.GUI;

namespace Game.Tasks
{
    /// <summary>
    /// Keeps both fusion partners, their habitat and the behaviours that draw them. The first
    /// animal survives and takes the fused values; the second is removed.
    /// </summary>
    public class AnimalFusionTask : ZooTask
    {
        private AnimalInstance _animal1;
        private AnimalInstance _animal2;
        private HabitatInstance _habitat;
        private HabitatBehaviour _habitatBehaviour;
        private AnimalBehaviour _animalBehaviour;

        /// <summary>
        /// Only stores references; nothing is sent until BeginTask runs.
        /// </summary>
        public AnimalFusionTask(AnimalInstance animal1, AnimalInstance animal2, HabitatInstance habitat, HabitatBehaviour habitatBehaviour, AnimalBehaviour animalBehaviour)
        {
            _animal1 = animal1;
            _animal2 = animal2;
            _habitat = habitat;
            _habitatBehaviour = habitatBehaviour;
            _animalBehaviour = animalBehaviour;
        }

        public override void BeginTask()
        {
            // Arguments go in the order habitat, surviving animal, consumed animal. The response
            // handler treats _animal1 as the survivor.
            var command = CommandBuilder.BuildCommandAnimalsFusion(_habitat.Id, _animal1.Id, _animal2.Id);
            NetworkScheduler.MessageResponseHandler delCall = new NetworkScheduler.MessageResponseHandler(this.OnAnimalFusionResponse);
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(command, delCall);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }


        void OnAnimalFusionResponse(NetworkMessage message)
        {
            // Base handling runs before the task is flagged finished, so it still sees the task as
            // in progress.
            base.OnMessageResponse(message);

            // The task finishes on every reply, including failed message states and non-zero
            // result codes. A caller must inspect the result rather than assume the fusion
            // happened.
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                // A result of 0 means success; any other code leaves _result as it was.
                int result = message.JSONResponse["Result"].Value<int>();
                
                if (result == 0)
                {
                    try
                    {
                        // Each of these three fields holds its object as a JSON string nested
                        // inside the response, so it is read as a string and deserialized on its
                        // own.
                        string strAnimal = message.JSONResponse["AnimalInstance"].Value<string>();
                        string userStateJson = message.JSONResponse["ServerUserState"].Value<string>();
                        string statsChanged = message.JSONResponse["ZooStats"].Value<string>();

                        ServerUserState serverUserState = CommandBuilder.Deserialize<ServerUserState>(userStateJson);
                        AnimalInstance fusionInstance = CommandBuilder.Deserialize<AnimalInstance>(strAnimal);
                        ZooStats stats = CommandBuilder.Deserialize<ZooStats>(statsChanged);

                        AnimalFusionTaskResult taskResult = new AnimalFusionTaskResult { IsOK = true
                                                                                      , ResultCode = result
                                                                                      , animalInstance1Override = fusionInstance
                                                                                      , NewServerUserState = serverUserState };

                        _result = taskResult;

                        // Update animals in HabitatBehaviour
                        _animal1.Food = taskResult.animalInstance1Override.Food;
                        // The existing instance is overwritten field by field rather than
                        // replaced. Anything already holding _animal1 therefore sees the fused
                        // values, while its Id stays the same.
                        _animal1.Level = taskResult.animalInstance1Override.Level;
                        _animal1.Nick = taskResult.animalInstance1Override.Nick;
                        _animal1.Stats = taskResult.animalInstance1Override.Stats;
                        _animal1.IsSpecialAnimalGetByShop = taskResult.animalInstance1Override.IsSpecialAnimalGetByShop;
                        
                        // RemoveAnimal takes a slot position rather than an id, so the second
                        // animal's position in the habitat's list is looked up first. It must be
                        // looked up before that animal is removed from the board.
                        int index2 = ((HabitatInstance)(_habitatBehaviour.BuildingInstance)).ListAnimalIds.IndexOf(_animal2.Id);
                        Singleton<BoardBehaviour>.Instance.RemoveAnimal(_habitatBehaviour, index2);
                        Singleton<BoardBehaviour>.Instance.ZooBoard.RemoveInstance(_animal2);

                        // Read only after the second animal has been removed, so the position
                        // passed on reflects the list at that moment.
                        int index = ((HabitatInstance)(_habitatBehaviour.BuildingInstance)).ListAnimalIds.IndexOf(_animal1.Id);
                        _animalBehaviour.CheckAnimalRarity(_animal1, index);

                        //Update Stats
                        Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(stats);
                        // Server stat deltas are first added to the board totals. Pending local
                        // stat changes are then cleared, and missions are re-evaluated against the
                        // new totals.
                        Singleton<BoardBehaviour>.Instance.ClearStatChanges();
                        Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions();

                        // The result screen is loaded or reused, given the updated survivor, and
                        // pushed onto the popup channel.
                        ScreenControllerBreedingNewAnimal screen = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerBreedingNewAnimal>();
                        screen.SetAnimalInstance(_animal1);
                        ScreenManager.ShowParameters showParams = new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0.0f, 0.0f, false, ScreenManager.ShowMode.Push);
                        Singleton<ScreenManager>.Instance.ShowScreen(screen, showParams);


                        // The user state returned by the server is applied last, after the board
                        // and screen updates.
                        Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(taskResult.NewServerUserState);

                        // Analytics receive both originals plus the fused instance. By this point
                        // _animal1 already carries the fused values.
                        GameAppStatsProxy.AddFusionAnimal(_animal1, _animal2, fusionInstance, _habitat);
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
            return typeof(AnimalFusionTaskResult);
        }
    }
}
