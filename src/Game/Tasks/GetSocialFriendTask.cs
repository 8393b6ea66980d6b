/*
 * Requests social information about the player's friends, given as three lists of friend ids, one
 * per social platform. BeginTask sends them with the social-friends command. The private handler
 * reads the Result code straight from the JSON rather than from _result. On success it replaces
 * _result with a new GetSocialFriendTaskResult holding the parsed FriendsInformationResponse; on
 * failure _result is left untouched.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Framework.Network;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;

namespace Game.Tasks
{
    // -----------------------------------------------------------------
    // Task result
    // -----------------------------------------------------------------
    public class GetSocialFriendTaskResult : TaskResult
    {
        public FriendsInformationResponse FriendsInformationResponse;
    }


    // -----------------------------------------------------------------
    // Task
    // -----------------------------------------------------------------
    public class GetSocialFriendTask : NetworkTask
    {
        /// <summary>
        /// The lists are kept by reference, so changes the caller makes before BeginTask runs end
        /// up in the request.
        /// </summary>
        public GetSocialFriendTask(List<string> facebookFriendIds, List<string> googlePlayFriendIds, List<string> gamecenterFriendIds)
        {
            _facebookFriendIds = facebookFriendIds;
            _googlePlayFriendIds = googlePlayFriendIds;
            _gamecenterFriendIds = gamecenterFriendIds;
        }

        #region ITask class

        public override void BeginTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetSocialFriends(_facebookFriendIds, _googlePlayFriendIds, _gamecenterFriendIds), OnRequestGetSocialFriendResponse);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            // bSave is not forwarded; the base EndTask runs with its default argument.
            base.EndTask();
        }

        protected override Type GetResultType()
        {
            return typeof(GetSocialFriendTaskResult);
        }

        /// <summary>
        /// The base handler runs first, then the task is marked finished before any check, so every
        /// reply ends it.
        /// </summary>
        private void OnRequestGetSocialFriendResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                // The code comes from the reply's Result field, so this check does not depend on
                // what the base handler stored in _result.
                if (Extensions.Value<int>(message.JSONResponse["Result"]) == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    // A new result object is built instead of reusing _result, so anything the
                    // base handler set on _result is dropped on success.
                    GetSocialFriendTaskResult result = new GetSocialFriendTaskResult();

                    string friendsInformationResponse = Extensions.Value<string>(message.JSONResponse["FriendsInformationResponse"]);
                    result.FriendsInformationResponse = Game.Network.CommandBuilder.Deserialize<Game.Docs.Shared.FriendsInformationResponse>(friendsInformationResponse);
                    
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
