/*
 * Claims coins for an animal placed in the genetic reserve and removes that animal from the zoo.
 * BeginTask sends the animal's id and archetype id. On code 0 the handler applies stats, runs the
 * mission updates and applies the server user state. It then drops any pending claim for the
 * animal held by GeneticReserveWatcher, empties every donate slot holding it and removes its board
 * instance. A non-zero code yields a failed result; when no response arrives, the handler does
 * nothing.
 */
using Framework.Network;
using Framework.Utils.Logging;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;
using Game.Network;

namespace Game.Tasks
{

    public class ClaimGeneticReserveCoinsTaskResult : TaskResult
    {
        public Guid animalGuid;
        public ServerUserState userState;
    }

    public class ClaimGeneticReserveCoinsTask : ZooTask
    {
        AnimalInstance _animalInstance;

        public ClaimGeneticReserveCoinsTask(AnimalInstance animalInstance)
        {
            _animalInstance = animalInstance;
        }

        public override void BeginTask()
        {
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandGeneticReserveClaim(_animalInstance.Id, _animalInstance.ArchetypeID), OnGeneticReserveClaimResponse);
        }

        public override void UpdateTask(float fElapsed)
        {
        }


        public override void EndTask(bool bSave = true)
        {
            // The handler does not set _result when no response arrives, so in that case this read
            // relies on _result already holding a value.
            if (_result.IsOK)
            {
            }

            base.EndTask(bSave);
        }

        private void OnGeneticReserveClaimResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();
                if (result == 0) // OK
                {
                    var sServerUserState = message.JSONResponse["ServerUserState"].Value<string>();
                    ServerUserState newServerUserState = CommandBuilder.Deserialize<ServerUserState>(sServerUserState);

                    // Statistics
                    var sZooStats = message.JSONResponse["ZooStats"].Value<string>();
                    ZooStats statsDiff = CommandBuilder.Deserialize<ZooStats>(sZooStats);
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(statsDiff);
                 
                    Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                    // Mission check
                    Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
                    Singleton<BoardBehaviour>.Instance.MissionManager.CheckCollections();
                 
                    ClaimGeneticReserveCoinsTaskResult pendingClaimResult = new ClaimGeneticReserveCoinsTaskResult { IsOK= true, ResultCode = result, animalGuid = _animalInstance.Id, userState = newServerUserState };
                    _result = pendingClaimResult;

                    Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(pendingClaimResult.userState);

                    // Clean up already sent pending claims
                    if (Singleton<GeneticReserveWatcher>.Instance.PendingClaims.ContainsKey(pendingClaimResult.animalGuid))
                    {
                        Singleton<GeneticReserveWatcher>.Instance.PendingClaims.Remove(pendingClaimResult.animalGuid);
                    }

                    // Remove the animal from the slot
                    foreach (DonateSlot slot in Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.DonateSlots)
                    {
                        if (slot.AnimalInstanceId == pendingClaimResult.animalGuid)
                        {
                            slot.AnimalInstanceId = Guid.Empty;
                        }
                    }

                    ArchetypeInstance reservedInstance;
                    // The board instance is removed only if it is present; an id that is already
                    // gone is skipped.
                    if (Singleton<BoardBehaviour>.Instance.ZooBoard.Instances.TryGetValue(pendingClaimResult.animalGuid, out reservedInstance))
                    {
                        Singleton<BoardBehaviour>.Instance.ZooBoard.RemoveInstance(reservedInstance);
                    }

                    Currency oldCurrency = Singleton<BoardBehaviour>.Instance.User.Currency;
                    // The gain is the server's new currency minus the board user's currency as
                    // read at this point.
                    Currency gainedCurrency = newServerUserState.UserCurrency - oldCurrency;
                    GameAppStatsProxy.AddSourceActionResource(GameAppStatsProxy.Action.ClaimGenetic, _animalInstance, gainedCurrency);
                }
                else
                {
                    // On failure the result keeps the server code and the animal id, with no user
                    // state, and nothing on the board changes.
                    _result = new ClaimGeneticReserveCoinsTaskResult { IsOK = false, ResultCode = result, animalGuid = _animalInstance.Id, userState = null};
                }
            }
        }

        protected override Type GetResultType()
        {
            return typeof(ClaimGeneticReserveCoinsTaskResult);
        }
    }



}
