/*
 * Cancels an animal's donation in a genetic reserve slot. BeginTask sends the board's genetic
 * reserve id along with the animal and slot given to the constructor. The response handler stores
 * a CancelAnimalDonationTaskResult echoing that animal and slot only when the server returns code
 * 0.
 */
using Framework.Network;
using Framework.Utils.Logging;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Newtonsoft.Json.Linq;
using System;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;
using Game.Network;

namespace Game.Tasks
{
    public class CancelAnimalDonationTaskResult : TaskResult
    {
        public Guid animalGuid;
        public int slot;
    }

    public class CancelAnimalDonationTask : ZooTask
    {
        private Guid _animal;
        private int _slot;

        public CancelAnimalDonationTask(Guid animalInstanceGuid, int nSlotNumber)
        {
            _animal = animalInstanceGuid;
            _slot = nSlotNumber;
        }

        public override void BeginTask()
        {
            // The genetic reserve id is read from the board when the task begins, not when it is
            // constructed.
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandCancelAnimalDonation(
                                                                        Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.Id,
                                                                        _animal,
                                                                        _slot),
                                                                        OnCancelAnimalDonationResponse);
        }

        public override void UpdateTask(float fElapsed)
        {}

        public override void EndTask(bool bSave = true)
        {
            // The handler assigns a result only on code 0. On other paths this read relies on
            // _result already holding a value.
            if (_result.IsOK)
            {
            }

            // Always passes true to the base, whatever bSave the caller gave.
            base.EndTask(true);
        }

      
        private void OnCancelAnimalDonationResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();
                if (result == 0) // OK
                {
                    _result = new CancelAnimalDonationTaskResult { IsOK = true, animalGuid = _animal, slot = _slot};
                }
                else
                {
                    Log.Error(Name, string.Format("[SERVER {0}] Request response failed. Error Code: {1}", ApplicationVersion.Instance.GetEnvironment().ServerVersion.ToString(), result));
                }
            }
            else
            {
                Log.Info(Name, "Request timed out");
            }
        }

        protected override Type GetResultType()
        {
            return typeof(CancelAnimalDonationTaskResult);
       }
    }
}
