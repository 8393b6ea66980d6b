/*
 * Asks the server to reclaim a map item, identified by a foreigner guid, the item's archetype
 * instance and a slot id. It records the reward and the reclaimed item ids in a
 * ReclaimMapItemTaskResult. On a zero result the callback applies the stats differential,
 * refreshes missions and reports the reward to the stats proxy. The new user state is only stored
 * in the result. EndTask then runs a one-level level-up check and refreshes missions again.
 */
using UnityEngine;
using System.Collections.Generic;
using Framework.Network;
using Game.Docs.Shared;
using Game.Screens;
using Framework.Utils.Patterns;
using Framework.Network.Terminals;
using Game.Network;
using Framework.IO.DocumentService;
using Framework.Utils;
using System;
using Framework.Utils.Tasks;
using Newtonsoft.Json.Linq;
using Game.Docs.Shared.Archetypes.Missions;
using Newtonsoft.Json;

namespace Game.Tasks
{
    public class ReclaimMapItemTaskResult : TaskResult
    {
        public Currency Reward;
        /// <summary>
        /// Starts as an empty list, and a successful reply replaces it with the deserialized
        /// ClaimedItems list.
        /// </summary>
        public List<Guid> ReclaimedItems = new List<Guid>();
        public ServerUserState NewServerUserState;
    }
    
    public class ReclaimMapItemTask : ZooTask
    {
        private Guid _foreignerGuid;
        private ArchetypeInstance _archetypeInstance;
        /// <summary>
        /// Passed through to the command; it is Guid.Empty only until the constructor assigns it.
        /// </summary>
        private Guid _slotId = Guid.Empty;

        public ReclaimMapItemTask(Guid foreignerGuid, ArchetypeInstance archetypeInstance, Guid slotId)
        {
            _foreignerGuid = foreignerGuid;
            _archetypeInstance = archetypeInstance;
            _slotId = slotId;
        }

        public override void BeginTask()
        {
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandReclaimMapItem(_foreignerGuid, _archetypeInstance, _slotId), OnRequestReclaimMapItemResponse);
        }

        public override void UpdateTask(float fElapsed)
        {

        }

        public override void EndTask(bool bSave = true)
        {	
            ZooDatabase DB = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
            // XP must strictly exceed the next level's threshold, and Level rises by at most one
            // per EndTask, as in mission completion.
            if (Singleton<BoardBehaviour>.Instance.User.XP > DB.GetExperiencePerLevel(Singleton<BoardBehaviour>.Instance.User.Level + 1))
            {
                Singleton<BoardBehaviour>.Instance.User.Level++;
                Singleton<BoardBehaviour>.Instance.MissionManager.ZooLevelUp();
            }

            // Missions are refreshed here whether or not the reply succeeded.
            Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
            
            base.EndTask(bSave);
        }

        void OnRequestReclaimMapItemResponse(NetworkMessage message)
        {
            OnMessageResponse(message);
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int iResultCode = message.JSONResponse["Result"].Value<int>();
                if (iResultCode == 0)
                {
                    bool bDeserializeResult = false;
                    try
                    {
                        string strReward        = message.JSONResponse["Currency"].Value<string>();
                        Currency reward         = JsonConvert.DeserializeObject<Currency>(strReward, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));

                        string strClaimed       = message.JSONResponse["ClaimedItems"].Value<string>();                        
                        List<System.Guid> claimedItems   = JsonConvert.DeserializeObject<List<Guid>>(strClaimed, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));

                        // Set once reward and claimed items have parsed, so every later read sees
                        // true and the stats report fires whenever the block finishes without
                        // throwing.
                        bDeserializeResult      = true;

                        string strZooStats      = message.JSONResponse["ZooStats"].Value<string>();
                        ZooStats zooStats       = JsonConvert.DeserializeObject<ZooStats>(strZooStats, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
                        // Stats are added to the board before the user state is parsed, so a throw
                        // after this point leaves the stats already applied.
                        Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
                        Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                        string strServerUserState = message.JSONResponse["ServerUserState"].Value<string>();
                        ServerUserState resultsServerUserState = CommandBuilder.Deserialize<ServerUserState>(strServerUserState);

                        // When any step in this block throws, control goes to the catch, which
                        // writes nothing, so _result keeps what it held before.
                        _result = new ReclaimMapItemTaskResult() { IsOK = bDeserializeResult, Reward = reward, ReclaimedItems = claimedItems, NewServerUserState = resultsServerUserState };
                        
                        Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);

                        if (bDeserializeResult)
                        {
                            GameAppStatsProxy.AddSourceActionResource(GameAppStatsProxy.Action.ReclaimMapItem, _archetypeInstance, reward);
                        }
                    }
                    catch (Exception)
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

        protected override Type GetResultType()
        {
            return typeof(ReclaimMapItemTaskResult);
        }
    }
}
