/*
 * Asks the server to start a breed between two animals in a breeding-center slot and, on success,
 * reflects it on the board and opens the breeding popup. The constructor stores the center,
 * habitat, both animals, the building behaviour, slot number and crossing flag, and BeginTask
 * sends their ids in one command. For a CommandOK reply, the handler builds a result and treats it
 * as OK only when the returned breed instance has a collection date. An OK result flags both
 * animals as breeding, fills the slot if it is still free, applies the new user state and records
 * a stats event.
 */
using System;
using Framework.GUI;
using Framework.IO.DocumentService;
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Network;
using Game.Screens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Game.Tasks
{
    /// <summary>
    /// This is handed to the breeding popup as its TaskResult. It combines the request's animal
    /// ids, slot and crossing flag with the server's breed instance and user state.
    /// </summary>
    public class CrossBreeAnimalTaskResult : Framework.Utils.Tasks.TaskResult
    {
        public bool bIsCrossing;
        public Guid Animal1Id;
        public Guid Animal2Id;
        public BreedInstance breedInstance;
        public int SlotNumber;
        public ServerUserState NewServerUserState;
    }

    public class CrossBreedAnimalTask : ZooTask
    {
        private bool _bIsCrossing = false;
        private HabitatInstance _habitat = null;
        private AnimalInstance _animal1 = null;
        private AnimalInstance _animal2 = null;
        /// <summary>
        /// Its BuildingInstance id is sent as the building in the command. It is also tested as a
        /// BreedingCenterBehaviour before the popup is shown.
        /// </summary>
        private PlaceableBehaviour _placeableBehaviour = null;
        private BreedingCenterInstance _breedingCenterInstance = null;
        /// <summary>
        /// Must be a valid index into the center's BreedSlots, because the response handler indexes
        /// that array with it directly.
        /// </summary>
        private int _iSlotNumber = 0;
        
        public CrossBreedAnimalTask(BreedingCenterInstance breedingCenterInstance,
                                    HabitatInstance habitat,
                                    AnimalInstance animal1, 
                                    AnimalInstance animal2, 
                                    bool bIsCrossing, 
                                    PlaceableBehaviour placeableBehaviour, 
                                    int iSlotNumber)
        {
            _habitat = habitat;
            _bIsCrossing = bIsCrossing;
            _animal1 = animal1;
            _animal2 = animal2;
            _placeableBehaviour = placeableBehaviour;
            _iSlotNumber = iSlotNumber;
            _breedingCenterInstance = breedingCenterInstance;
        }

        public override void BeginTask()
        {
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandCrossBreedAnimal(_habitat.Id, 
                                                                                                              _animal1.Id, 
                                                                                                              _animal2.Id, 
                                                                                                              _bIsCrossing, 
                                                                                                              _placeableBehaviour.BuildingInstance.Id, _iSlotNumber), OnRequestCrossBreedAnimalResponse);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }

        void OnRequestCrossBreedAnimalResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int Result = message.JSONResponse["Result"].Value<int>();
                if (Result == (int)CommandResult.CommandOK)
                {
                    string data = message.JSONResponse["BreedInstance"].Value<string>();
                    BreedInstance breedInstance = CommandBuilder.Deserialize<BreedInstance>(data, null);

                    string serverUserStateData = message.JSONResponse["ServerUserState"].Value<string>();
                    ServerUserState newServerUserState = CommandBuilder.Deserialize<ServerUserState>(serverUserStateData, null);

                    CrossBreeAnimalTaskResult result = new CrossBreeAnimalTaskResult
                    {
                        bIsCrossing = _bIsCrossing,
                        Animal1Id = _animal1.Id,
                        Animal2Id = _animal2.Id,
                        breedInstance = breedInstance,
                        SlotNumber = _iSlotNumber,
                        NewServerUserState = newServerUserState
                    };
                    // _result is assigned even when the breed is not accepted below, so callers
                    // still receive the echoed ids and slot.
                    _result = result;

                    // A breed instance whose DateToCollect is DateTime.MinValue counts as not
                    // started. In that case the request is not marked OK, even though the server
                    // returned CommandOK.
                    if (breedInstance != null && breedInstance.DateToCollect != DateTime.MinValue)
                    {
                        _result.IsOK = true;

                        AnimalInstance animal1 = null;
                        AnimalInstance animal2 = null;
                        // Both animals must still be found on the board. If either lookup fails,
                        // neither animal is flagged as breeding.
                        if (Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(result.Animal1Id, out animal1) && Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances.TryGetValue(result.Animal2Id, out animal2))
                        {
                            animal1.IsBreeding = true;
                            animal2.IsBreeding = true;
                        }

                        BreedingCenterBehaviour breedingPlaceable = _placeableBehaviour as BreedingCenterBehaviour;
                        // The slot is filled only when the building is a breeding center and the
                        // slot is unlocked and still holds Guid.Empty. This keeps an occupied slot
                        // from being overwritten. Otherwise no instance is added and no popup
                        // appears.
                        if (breedingPlaceable != null
                            && _breedingCenterInstance != null
                            && _breedingCenterInstance.BreedSlots [result.SlotNumber].bUnlocked
                            && _breedingCenterInstance.BreedSlots [result.SlotNumber].BreedInstanceId == Guid.Empty)
                        {
                            Singleton<BoardBehaviour>.Instance.ZooBoard.AddInstance(result.breedInstance);
                            _breedingCenterInstance.BreedSlots [result.SlotNumber].BreedInstanceId = result.breedInstance.Id;


                            // The popup is pushed on the menus popup channel only after the slot
                            // already references the new breed instance.
                            ScreenControllerBreedingPopup popup = Singleton<ScreenManager>.Instance.LoadOrGetScreen<ScreenControllerBreedingPopup>();
                            popup.SetPlaceableBehaviour(_placeableBehaviour);
                            popup.TaskResult = result;
                            Singleton<ScreenManager>.Instance.ShowScreen(popup, new ScreenManager.ShowParameters(ScreenChannels.MENUSPOPUP, 0, 0, false, ScreenManager.ShowMode.Push, 0));
                        }


                         // The new user state is applied for every accepted breed, whether or not
                         // the slot was filled.
                         Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(result.NewServerUserState);
                    }
                    // IsOK is set only in the accepted branch above, so the stats event is
                    // recorded only for accepted breeds.
                    if (result.IsOK)
                    {
                        GameAppStatsProxy.AddBreedAnimal(breedInstance);
                    }

                }
            }
        }

        protected override System.Type GetResultType()
        {
            return typeof(CrossBreeAnimalTaskResult);
        }
    }
}
