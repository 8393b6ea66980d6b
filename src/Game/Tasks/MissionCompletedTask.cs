/*
 * Reports a finished or declined mission, with its score, to the server. When the reply confirms
 * the same mission, it applies the stats differential, refreshes missions and applies the new user
 * state. It then picks a completion path by the mission's kind. Events are declined, with the
 * event watcher ended, when the task was created as declined; otherwise they are completed.
 * Achievements are reported to the achievement service before completing. EndTask then checks
 * whether the user's experience crossed the next level's threshold.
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
using Framework.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Framework.GameServices.Achievement;

namespace Game.Tasks
{
    public class MissionCompletedTaskResult : TaskResult
    {
        /// <summary>
        /// Stays Guid.Empty unless a successful, matching reply sets it to the mission instance's
        /// Id.
        /// </summary>
        public Guid missionInstanceGuid = Guid.Empty;
        public Currency reward;
        public ServerUserState NewServerUserState;
    }

    public class MissionCompletedTask : ZooTask
    {
        MissionInstance _missionInstance = null;
        MissionArchetype _missionArchetype = null;


        int _iScore = 0;
        /// <summary>
        /// Sent with the command and, for event missions, chooses declining over completing.
        /// </summary>
        bool _bIsDeclined        = false;

        public MissionCompletedTask( MissionInstance missionInstance,  MissionArchetype missionArchetype, int iScore, bool bIsDeclined = false)
        {
            _missionInstance = missionInstance;
            _missionArchetype = missionArchetype;
            _iScore = iScore;
            _bIsDeclined = bIsDeclined;
        }


        public override void BeginTask()
        {
            // The archetype passed here supplies only its Id to the command; the response branch
            // reads the archetype from the mission instance instead.
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandMissionCompleted(_missionInstance.Id, _missionArchetype.Id, _iScore, _bIsDeclined), OnRequestMissionCompletedResponse);
        }

        public override void UpdateTask(float fElapsed)
        {

        }

        public override void EndTask(bool bSave = true)
        {
            ZooDatabase DB = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");
            // Advances at most one level per call: with Level 3, XP 500 and a level-4 threshold of
            // 400, Level becomes 4 and ZooLevelUp runs once even if XP also passes the level-5
            // threshold; XP equal to the threshold does not level up.
            if (Singleton<BoardBehaviour>.Instance.User.XP > DB.GetExperiencePerLevel(Singleton<BoardBehaviour>.Instance.User.Level + 1))
            {
                Singleton<BoardBehaviour>.Instance.User.Level++;
                Singleton<BoardBehaviour>.Instance.MissionManager.ZooLevelUp();
            }
            
            base.EndTask(bSave);
        }

        void OnRequestMissionCompletedResponse(NetworkMessage message)
        {
            OnMessageResponse(message);
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int iResultCode = message.JSONResponse["Result"].Value<int>();
                if (iResultCode == 0)
                {
                    string strMissionInstanceID = message.JSONResponse["MissionInstanceID"].Value<string>();
                    // The reply's MissionInstanceID string must match this task's mission Id; on a
                    // mismatch nothing is applied and _result is not replaced.
                    if (strMissionInstanceID == _missionInstance.Id.ToString())
                    {
                        Currency MissionReward = new Currency();
                        string strReward = message.JSONResponse["MissionReward"].Value<string>();
                        // The reward is deserialized with the same settings and known-types binder
                        // as the other nested JSON strings.
                        MissionReward = (Currency)JsonConvert.DeserializeObject(strReward, typeof(Currency), CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));

                        string strServerUserState = message.JSONResponse["ServerUserState"].Value<string>();
                        ServerUserState resultsServerUserState = CommandBuilder.Deserialize<ServerUserState>(strServerUserState);

                        string strZooStats = message.JSONResponse["ZooStats"].Value<string>();
                        ZooStats zooStats = JsonConvert.DeserializeObject<ZooStats>(strZooStats, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
                        Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
                        Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                        // Missions are refreshed after the stats are applied and before this
                        // mission is completed or declined below.
                        Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
                        
                        _result = new MissionCompletedTaskResult()  {   IsOK                    = true, 
                                                                        reward                  = MissionReward,
                                                                        NewServerUserState      = resultsServerUserState,
                                                                        missionInstanceGuid     = _missionInstance.Id
                                    };

                        // The user state is applied before the mission-kind branch, so completing
                        // or declining runs after the user state is updated.
                        Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(resultsServerUserState);

                        //check if it was an event and stop the corespondent event watcher
                        MissionArchetype missionArchetype = _missionInstance.Archetype as MissionArchetype;

                        if(missionArchetype.IsEvent)
                        {
                            // A declined event ends the event watcher and is recorded as declined;
                            // an accepted event is completed like any other mission.
                            if (_bIsDeclined)
                            {
                                Singleton<ZooEventWatcher>.Instance.EndEvent();
                                Singleton<BoardBehaviour>.Instance.MissionManager.DeclineEvent(_missionInstance.Id);
                            }
                            else 
                                Singleton<BoardBehaviour>.Instance.MissionManager.CompleteMission(_missionInstance.Id);
                        } 
                        else if (missionArchetype.IsAchievement) 
                        {
                            // The mission is looked up through the manager before CompleteMission
                            // is called, and its ArchetypeID is what the achievement service
                            // receives.
                            MissionInstance mission = Singleton<BoardBehaviour>.Instance.MissionManager.GetMission(_missionInstance.Id);
                            Singleton<AchievementProxy>.Instance.AchievementCompleted(mission.ArchetypeID);
                            Singleton<BoardBehaviour>.Instance.MissionManager.CompleteMission(_missionInstance.Id);
                        }
                        else
                        {
                            Singleton<BoardBehaviour>.Instance.MissionManager.CompleteMission(_missionInstance.Id);
                        }

                        // The reward is reported to the stats proxy for every confirmed mission,
                        // whatever its kind.
                        GameAppStatsProxy.AddSourceActionResource(GameAppStatsProxy.Action.MissionReward, _missionInstance, MissionReward);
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
            return typeof(MissionCompletedTaskResult);
        }
    }
}
