/*
 * Sends a cheat code to the server and applies what it grants: a currency reward, optional animal
 * and building rewards added to the inventory, and a new server user state. BeginTask schedules
 * the command with an extra argument of 45 that the other tasks here leave out.
 * OnRequestCheatCodeResponse fills a CheatCodeTaskResult on code 0. EndTask then compares the
 * user's XP with the next level's threshold and levels up at most once before ending.
 */
using Framework.Network;
using Framework.Utils.Logging;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;
using Game.Network;
using DocumentService = Framework.IO.DocumentService.DocumentService;

namespace Game.Tasks
{
    public class CheatCodeTaskResult : TaskResult
    {
        public Currency reward;
        public AnimalInstance animalInstance;
        public BuildingInstance buildingInstance;
        public ServerUserState NewServerUserState;
    }

    public class CheatCodeTask : ZooTask
    {
        private string _cheatCode;

        public CheatCodeTask(string cheatCode)
        {
            _cheatCode = cheatCode;
        }

        public override void BeginTask()
        {
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandCheatCoded(_cheatCode), OnRequestCheatCodeResponse, 45f);
        }

        public override void UpdateTask(float fElapsed)
        {}

        public override void EndTask(bool bSave = true)
        {
            ZooDatabase zooDatabase = Singleton<DocumentService>.Instance.GetDocument<ZooDatabase>("ZooDB");

            // XP must be strictly greater than the threshold. With level 4 and a level-5 threshold
            // of 1000, XP 1000 does nothing and XP 1001 raises the level to 5. Only one level is
            // gained per call even if XP also passes later thresholds, and the check runs whether
            // or not the cheat succeeded.
            if (Singleton<BoardBehaviour>.Instance.User.XP > zooDatabase.GetExperiencePerLevel(Singleton<BoardBehaviour>.Instance.User.Level + 1))
            {
                Singleton<BoardBehaviour>.Instance.User.Level += 1;
                Singleton<BoardBehaviour>.Instance.MissionManager.ZooLevelUp();
            }

            base.EndTask(bSave);
        }

        private void OnRequestCheatCodeResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();

                if (result == 0) // OK
                {
                    Currency cheatReward = new Currency();
                    var sCheatReward = message.JSONResponse["CheatReward"].Value<string>();
                    // The as-cast turns a non-Currency result into null, so the reward may be
                    // null. The Currency created just above is always replaced.
                    cheatReward = JsonConvert.DeserializeObject(sCheatReward, typeof(Currency), CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder())) as Currency;

                    var sServerUserState = message.JSONResponse["ServerUserState"].Value<string>();
                    ServerUserState newServerUserState = CommandBuilder.Deserialize<ServerUserState>(sServerUserState);

                    // mail box reward
                    var sMailBoxReward = message.JSONResponse["MailBoxReward"].Value<string>();
                    var mailboxResult = CommandBuilder.Deserialize<ZooReward>(sMailBoxReward);

                    AnimalInstance animalInstance = null;
                    BuildingInstance buildingInstance = null;

                    // The mailbox reward may be absent, or may carry an animal, a building or
                    // both. Each one present is added to the inventory and placed in the result.
                    if (mailboxResult != null)
                    {
                        if (mailboxResult.AnimalRewarded != null)
                        {
                            animalInstance = mailboxResult.AnimalRewarded;
                            Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(animalInstance);
                        }

                        if (mailboxResult.BuildingRewarded != null)
                        {
                            buildingInstance = mailboxResult.BuildingRewarded;
                            Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(buildingInstance);
                        }
                    }

                    _result = new CheatCodeTaskResult { IsOK = true, reward = cheatReward, animalInstance = animalInstance, buildingInstance = buildingInstance, NewServerUserState = newServerUserState };

                    // The user state is applied after the result is stored. The reward is then
                    // reported as a resource source with no archetype.
                    Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(newServerUserState);
                    GameAppStatsProxy.AddSourceActionResource(GameAppStatsProxy.Action.CodeReward, null, cheatReward);
                }
                else
                {
                    // Server errors and timeouts only log; no result is assigned here.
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
            return typeof(CheatCodeTaskResult);
        }
    }
}
