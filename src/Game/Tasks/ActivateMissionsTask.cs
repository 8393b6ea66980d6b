/*
 * Activates missions for a list of archetypes through the server. BeginTask sends the request. The
 * response handler marks the task finished, applies the returned zoo stats to the board and builds
 * a result. EndTask then pushes each returned mission instance into the MissionManager when the
 * result is OK. UpdateTask is empty because completion comes only from the network callback.
 */
namespace Game.Tasks
{
    using System;
    using System.Collections.Generic;
    using Framework.Network;
    using Framework.Utils.Patterns;
    using Framework.Utils.Tasks;
    using Game.Docs.Shared;
    using Game.Network;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class ActivateMissionsTaskResult : TaskResult
    {
        public List<MissionInstance> MissionInstances;
    }

    public class ActivateMissionsTask : ZooTask
    {
        private List<string> _archetypes;

        public ActivateMissionsTask(List<string> archetypes)
        {
            _archetypes = archetypes;
        }

        public override void BeginTask()
        {
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandActivateMissions(_archetypes), OnRequestActivateMissionsResponse, -1f);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            ActivateMissionsTaskResult taskResult = _result as ActivateMissionsTaskResult;
            if (taskResult.IsOK)
            {
                foreach (MissionInstance missionInstance in taskResult.MissionInstances)
                {
                    Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissionInstance(missionInstance);
                }
            }

            base.EndTask(bSave);
        }

        private void OnRequestActivateMissionsResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            // Finished is set before the response is checked, so the task ends even on a failed or
            // non-zero response.
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                if ((int)message.JSONResponse["Result"] == 0)
                {
                    bool isOk = false;
                    // Any exception while parsing or applying is swallowed. In that case this
                    // handler never assigns _result, and any stats applied before the failure stay
                    // applied.
                    try
                    {
                        string missionsJson = (string)message.JSONResponse["MissionInstanceList"];
                        List<MissionInstance> missionInstances = JsonConvert.DeserializeObject<List<MissionInstance>>(missionsJson, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));

                        // The stats are applied and the missions refreshed whenever parsing
                        // succeeds, even if no mission instance came back.
                        string zooStatsJson = (string)message.JSONResponse["ZooStats"];
                        ZooStats zooStats = JsonConvert.DeserializeObject<ZooStats>(zooStatsJson, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));

                        Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
                        Singleton<BoardBehaviour>.Instance.ClearStatChanges();
                        Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);

                        // IsOK is true only with at least one mission. An empty list still records
                        // a result, but with IsOK false, so EndTask updates nothing.
                        if (missionInstances.Count > 0)
                        {
                            isOk = true;
                        }

                        _result = new ActivateMissionsTaskResult() { IsOK = isOk, MissionInstances = missionInstances };
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        protected override Type GetResultType()
        {
            return typeof(ActivateMissionsTaskResult);
        }
    }
}
