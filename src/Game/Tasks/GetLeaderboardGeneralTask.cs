/*
 * Requests a general leaderboard of one type. Besides the entries, it reads whether rewards are
 * waiting to be claimed and the NextFinishLeaderboards value. BeginTask sends the type, and
 * OnMessageResponse fills the existing GetLeaderboardGeneralTaskResult on a success code. No board
 * state is changed.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json.Linq;
using System;

namespace Game.Tasks
{
    // -----------------------------------------------------------------
    // Task result
    // -----------------------------------------------------------------
    public class GetLeaderboardGeneralTaskResult : TaskResult
    {
        /// <summary>
        /// All three fields are filled only when the command succeeded. Otherwise they keep their
        /// defaults: null, false and 0.
        /// </summary>
        public FriendsInformationResponse FriendsInformationResponse;

        public bool HasRewardsUnclaimed;

        public int NextFinishLeaderboards;
    }


    // -----------------------------------------------------------------
    // Task
    // -----------------------------------------------------------------
    public class GetLeaderboardGeneralTask : NetworkTask
    {
        /// <summary>
        /// Only the type is stored here; the request is sent in BeginTask.
        /// </summary>
        public GetLeaderboardGeneralTask(LeaderboardRewards.LeaderboardType leaderboardType)
        {
            _leaderboardType = leaderboardType;            
        }

        #region ITask

        public override void BeginTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetLeaderboardGeneral(_leaderboardType), OnMessageResponse);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {            
            // bSave is not forwarded; the base EndTask runs with its default argument.
            base.EndTask();
        }
        #endregion

        #region Properties

        protected override Type GetResultType()
        {
            return typeof(GetLeaderboardGeneralTaskResult);
        }
        #endregion
        #region Handlers

        /// <summary>
        /// The finished flag is set before any check, so every reply ends the task, whether or not
        /// the result is filled.
        /// </summary>
        protected override void OnMessageResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                if (_result.ResultCode == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    // The as-cast yields null unless _result is a GetLeaderboardGeneralTaskResult,
                    // the type GetResultType reports.
                    GetLeaderboardGeneralTaskResult result = _result as GetLeaderboardGeneralTaskResult;

                    // Response Variable
                    string friendsInformationResponse = Extensions.Value<string>(message.JSONResponse["FriendsInformationResponse"]);
                    result.FriendsInformationResponse = Game.Network.CommandBuilder.Deserialize<Game.Docs.Shared.FriendsInformationResponse>(friendsInformationResponse);

                    // Has rewards Unclaimed
                    result.HasRewardsUnclaimed = Extensions.Value<bool>(message.JSONResponse["HasRewardsUnclaimed"]);

                    // Time to finish leaderboards
                    result.NextFinishLeaderboards = Extensions.Value<int>(message.JSONResponse["NextFinishLeaderboards"]);

                    // Assign the result
                    _result = result;
                    _result.IsOK = true;
                }
                else
                {
                    //COMMAND FAILED
                }
            }
            else
            {
                //COMMAND FAILED
            }
        }

        #endregion
        #region Fields        

        // Parameters
        LeaderboardRewards.LeaderboardType _leaderboardType;

        #endregion
    }
}
