/*
 * Removes a quantity of one decoration archetype from the player's inventory, first on the server
 * and then locally. BeginTask calls the base and sends the command. The response handler finishes
 * the task and, on a zero result, builds a result carrying the archetype id and removes the same
 * amount from the local inventory.
 */
using System;
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Game.Tasks
{
    public class OnDeleteDecorationResult : Framework.Utils.Tasks.TaskResult
    {
        public string archetypeID;
    }

    public class DeleteDecorationFromInventoryTask : ZooTask
    {
        private string _archetypeID;
        private int _amount;

        public DeleteDecorationFromInventoryTask(string archetypeID, int amount)
        {
            _archetypeID = archetypeID;
            _amount = amount;
        }
        
        public override void BeginTask()
        {
            base.BeginTask();
            Framework.Utils.Patterns.Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandDeleteDecorationInventory(_archetypeID, _amount), OnDeleteDecorationResponse);
        }
        
        public override void UpdateTask(float fElapsed)
        {
        }
        
        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }
        
        protected override Type GetResultType()
        {
            return typeof(OnDeleteDecorationResult);
        }

        void OnDeleteDecorationResponse(Framework.Network.NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int Result = message.JSONResponse["Result"].Value<int>();
                // Any non-zero result returns before _result is replaced and before the local
                // inventory changes, so the decorations stay in place.
                if (Result != 0)
                {
                    return;
                }

                OnDeleteDecorationResult result = new OnDeleteDecorationResult();
                result.archetypeID = _archetypeID;
                result.IsOK = true;
                _result = result;

                // The local removal uses the amount that was sent, not a count read from the
                // reply.
                Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.RemoveDecoration(_archetypeID, _amount);
            }
        }
    }
}
