/*
 * Carries three lists of platform account identifiers, one per social platform, so friends'
 * information can be requested for each platform. The constructor stores the given lists and the
 * properties read or replace them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class FriendsInformationRequest
    {    
        private List<string> _facebookIDs;
        private List<string> _googlePlayIDs;
        private List<string> _gameCenterIDs;

        /// <summary>
        /// Stores the caller's list objects rather than copies, so later edits to those lists show
        /// up here. Null is accepted for any platform because nothing checks the arguments.
        /// </summary>
        public FriendsInformationRequest(List<string> facebookIDs, List<string> googlePlayIDs, List<string> gameCenterIDs)
        {
            _facebookIDs = facebookIDs;
            _googlePlayIDs = googlePlayIDs;
            _gameCenterIDs = gameCenterIDs;
        }

        public List<string> FacebookIDs
        {
            get { return _facebookIDs; }
            set { _facebookIDs = value; }
        }

        public List<string> GooglePlayIDs
        {
            get { return _googlePlayIDs; }
            set { _googlePlayIDs = value; }
        }

        public List<string> GameCenterIDs
        {
            get { return _gameCenterIDs; }
            set { _gameCenterIDs = value; }
        }
    }
}
