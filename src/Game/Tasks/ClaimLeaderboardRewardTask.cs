/*
 * Asks the server to claim the player's leaderboard rewards and, on success, folds the reply into
 * local game state. BeginTask queues one command, and OnMessageResponse handles its reply.
 * OnMessageResponse marks the task finished whatever the outcome. Only a reply whose Result is
 * CommandOK is then deserialized into currency, user state, reward list and stat changes. That
 * path builds the task result, applies the user state and clears the pending flag on the user.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Framework.Utils.Tasks;
using Framework.Network;
using Game.Docs.Shared;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Screens;
using Framework.GUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Game.Network;

namespace Game.Tasks
{
    public class ClaimLeaderboardRewardTask : NetworkTask
    {
        public ClaimLeaderboardRewardTask() { }

        override public void BeginTask()
        {
            Framework.Utils.Patterns.Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandClaimLeaderboardRewardTask(), OnMessageResponse, -1f);
        }

        public override void UpdateTask(float fElapsed) {}

        public override void EndTask(bool bSave = true)
        {
            // The bSave argument is ignored, and the base is asked to save in every case.
            base.EndTask(true);
        }

        protected override System.Type GetResultType()
        {
            return typeof(ClaimLeaderboardRewardTaskResult);
        }

        protected override void OnMessageResponse(Framework.Network.NetworkMessage message)
        {
            // The base handler runs before the task is marked finished. A reply without a
            // response, or with a non-OK result, leaves _result as the base handler left it.
            base.OnMessageResponse(message);
            _bIsFinished = true;
            
            if(message.State == NetworkMessage.MessageState.HasResponse)
            {                
                int Result = message.JSONResponse["Result"].Value<int>();
                if (Result == (int)CommandResult.CommandOK)
                { 
                    // The empty instance is replaced on the next line by the deserialized one,
                    // which is read with the game's serialization settings and a fresh known-types
                    // binder.
                    Currency finalUserCurrency = new Currency();
                    string data = message.JSONResponse["Currency"].Value<string>();
                    finalUserCurrency = (Currency)JsonConvert.DeserializeObject(data, 
                                                                       typeof(Currency),
                                                                       CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));

                    string newServerUserStateDataJson = message.JSONResponse["ServerUserState"].Value<string>();
                    ServerUserState newServerUserState = CommandBuilder.Deserialize<ServerUserState>(newServerUserStateDataJson, null);

                    string rewardsDataJson = message.JSONResponse["LeaderboardRewards"].Value<string>();
                    List<DailyRewardInfo> rewards = CommandBuilder.Deserialize< List<DailyRewardInfo>>(rewardsDataJson, null);

                    string statsDataJson = message.JSONResponse["ZooStats"].Value<string>();
                    ZooStats differentialZooStats = JsonConvert.DeserializeObject<ZooStats>(statsDataJson, 
                                                                      CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                    // The stats are merged through AddDifferential rather than assigned. Pending
                    // stat changes are cleared afterwards, and missions are re-evaluated against
                    // the merged totals.
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(differentialZooStats);
                    Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                    Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions();

                    // The result is built before the new server state is applied, so it holds the
                    // deserialized objects exactly as they were received.
                    _result = new ClaimLeaderboardRewardTaskResult
                    {
                        IsOK = true,
                        reward = finalUserCurrency,
                        Rewards = rewards,
                        NewServerUserState = newServerUserState
                    };

                    Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(newServerUserState);

                    // The flag is cleared only on a successful claim, so a failed or unanswered
                    // request leaves the rewards marked as pending.
                    Singleton<BoardBehaviour>.Instance.User.LeaderboardRewardsPending = false;
                }
            }
        }
    }
}
