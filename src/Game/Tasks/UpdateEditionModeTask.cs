/*
 * Sends the map edits collected in an UpdateEditionModeTaskSendInfo to the server and builds an
 * UpdateEditionModeTaskResult from the reply. BeginTask schedules the command, and
 * OnRequestUpdateMapItemsPositionResponse marks the task finished. Only on Result 0 does the
 * handler decode the habitats the server created or modified and the modified decorations, apply
 * the returned ZooStats differential to the board, and refresh missions. The result pairs these
 * server lists with the copies held in the send info. When animals were set free, the returned
 * user state is applied as well.
 */
using UnityEngine;
using Game.Network;
using Game.Docs.Shared;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Tasks
{
    /// <summary>
    /// createdHabitats and the lists ending in InServer come from the server reply. The rest are
    /// the client's own lists, passed through from the send info.
    /// </summary>
    public class UpdateEditionModeTaskResult : Framework.Utils.Tasks.TaskResult
    {
        public List<ArchetypeInstance> ArchetypeInstances;
        public List<ArchetypeInstance> elementsToInventory;
        public List<ArchetypeInstance> elementsFromInventory;
        public List<ArchetypeInstance> createdHabitats;
        public List<ArchetypeInstance> modifiedHabitatsInServer;
        public List<ArchetypeInstance> modifiedDecorationsInServer;
        public List<ArchetypeInstance> deletedHabitats;
        public List<ArchetypeInstance> freedAnimals;
    }

    public class UpdateEditionModeTask : ZooTask
    {
        private UpdateEditionModeTaskSendInfo _sendInfo = new UpdateEditionModeTaskSendInfo();
        
        public UpdateEditionModeTask(UpdateEditionModeTaskSendInfo sendInfo)
        {
            // The send info is kept by reference, so its lists are read when the response arrives,
            // not when the task is created.
            _sendInfo = sendInfo;
        }
        public override void BeginTask()
        {
            Framework.Utils.Patterns.Singleton<Framework.Network.NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandUpdateMapItemsPosition(_sendInfo), new Framework.Network.NetworkScheduler.MessageResponseHandler(OnRequestUpdateMapItemsPositionResponse), -1.0f);
        }

        public override void UpdateTask(float fElapsed) {}

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }

        private void OnRequestUpdateMapItemsPositionResponse(Framework.Network.NetworkMessage message)
        {
            base.OnMessageResponse(message);
            this._bIsFinished = true;

            if (message.State == Framework.Network.NetworkMessage.MessageState.HasResponse)
            {
                // A non-zero Result returns before any result is built, so _result and IsOK keep
                // whatever they held and the board is not touched.
                if (message.JSONResponse["Result"].Value<int>() != 0)
                {
                    return;
                }

                string strListHabitatsCreated = message.JSONResponse["ListHabitatsCreated"].Value<string>();
                // Each list arrives as a JSON string inside the response and is deserialized with
                // the shared known-types settings.
                List<ArchetypeInstance> listHabitatsCreated = JsonConvert.DeserializeObject<List<ArchetypeInstance>>(strListHabitatsCreated, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));

                string strListHabitatsModified = message.JSONResponse["ListHabitatsModified"].Value<string>();
                List<ArchetypeInstance> listHabitatsModified = JsonConvert.DeserializeObject<List<ArchetypeInstance>>(strListHabitatsModified, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));

                string strListDecorationsModified = message.JSONResponse["ListDecorationsModified"].Value<string>();
                List<ArchetypeInstance> listDecorationsModified = JsonConvert.DeserializeObject<List<ArchetypeInstance>>(strListDecorationsModified, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                
				string strZooStats = message.JSONResponse["ZooStats"].Value<string>();
				ZooStats zooStats= JsonConvert.DeserializeObject<ZooStats>(strZooStats, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                // The stats are merged as a differential. Pending stat changes are then cleared
                // before missions are re-evaluated against the new totals.
                Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
                Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);

                this._result = new UpdateEditionModeTaskResult()
                {
                    ArchetypeInstances = _sendInfo._archetypeInstancesCopy,
                    elementsToInventory = _sendInfo._elementsToInventoryCopy,
                    elementsFromInventory = _sendInfo._elementsFromInventoryCopy,
                    deletedHabitats = _sendInfo._deletedHabitats,
                    createdHabitats = listHabitatsCreated,
                    modifiedHabitatsInServer = listHabitatsModified,
                    modifiedDecorationsInServer = listDecorationsModified,
                    freedAnimals = _sendInfo._animalsSetFreeCopy
                };

                this._result.IsOK = true;

                // The user state is read only when the send info lists freed animals; other edits
                // never touch the user's currency here.
                if (_sendInfo._animalsSetFreeCopy != null && _sendInfo._animalsSetFreeCopy.Count > 0)
                {
                    // update user experience
                    string strServerUserState = message.JSONResponse["ServerUserState"].Value<string>();  
                    ServerUserState userState = CommandBuilder.Deserialize<ServerUserState>(strServerUserState, null);
                    
                    GameUser user = BoardBehaviour.Instance.User;
                    
                    // Experience gained on the server is counted as released animals, one per
                    // point, and is compared before the new server state is applied. Example: a
                    // local 120 and a server 150 add 30. If the server value is not higher,
                    // nothing is added.
                    if (user.Currency.Experience < userState.UserCurrency.Experience)
                        user.AnimalsReleased += (int)(userState.UserCurrency.Experience - user.Currency.Experience);
                    
                    BoardBehaviour.Instance.ApplyNewServerUserState(userState);
                }                
            }
        }

        protected override System.Type GetResultType()
		{
			return typeof(UpdateEditionModeTaskResult);
		}
    }
}
