/*
 * Requests leaderboard entries for the player's friends, given as three lists of friend ids, one
 * per social platform. BeginTask passes the lists to the leaderboard-friends command. On a success
 * code in _result, OnMessageResponse parses the FriendsInformationResponse string and stores it on
 * the existing GetLeaderboardFriendTaskResult. No board state is changed.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Game.Tasks
{
    // -----------------------------------------------------------------
    // Task result
    // -----------------------------------------------------------------
    public class GetLeaderboardFriendTaskResult : TaskResult
    {
        /// <summary>
        /// Null unless the command succeeded.
        /// </summary>
        public FriendsInformationResponse FriendsInformationResponse;
    }


    // -----------------------------------------------------------------
    // Task
    // -----------------------------------------------------------------
    public class GetLeaderboardFriendTask : NetworkTask
    {
        /// <summary>
        /// The lists are kept by reference, so changes the caller makes before BeginTask runs end
        /// up in the request.
        /// </summary>
        public GetLeaderboardFriendTask(List<string> facebookFriendIds, List<string> googlePlayFriendIds, List<string> gamecenterFriendIds)
        {
            _facebookFriendIds = facebookFriendIds;
            _googlePlayFriendIds = googlePlayFriendIds;
            _gamecenterFriendIds = gamecenterFriendIds;
        }

        #region ITask

        public override void BeginTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetLeaderboardFriends(_facebookFriendIds, _googlePlayFriendIds, _gamecenterFriendIds), OnMessageResponse);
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
            return typeof(GetLeaderboardFriendTaskResult);
        }
        #endregion
        #region Handlers

        /// <summary>
        /// The task is marked finished before the response state is checked, so a failed or missing
        /// response still ends it with the result unfilled.
        /// </summary>
        protected override void OnMessageResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                if (_result.ResultCode == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    // The as-cast yields null unless _result is a GetLeaderboardFriendTaskResult,
                    // the type GetResultType reports.
                    GetLeaderboardFriendTaskResult result = _result as GetLeaderboardFriendTaskResult;

                    // Response Variable
                    string friendsInformationResponse = Extensions.Value<string>(message.JSONResponse["FriendsInformationResponse"]);
                    result.FriendsInformationResponse = Game.Network.CommandBuilder.Deserialize<Game.Docs.Shared.FriendsInformationResponse>(friendsInformationResponse);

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
        List<string> _facebookFriendIds;
        List<string> _googlePlayFriendIds;
        List<string> _gamecenterFriendIds;

        #endregion
    }
}
