/*
 * Holds the reply to a friends lookup: a list of user info records and a ranking number.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class FriendsInformationResponse
    {
        private List<UserInfo> _friendsInformation;
        private int _ranking;

        public FriendsInformationResponse()
        {
            // Starting with an empty list lets a response built without data still be iterated,
            // though the setter can later replace it with null.
            _friendsInformation = new List<UserInfo>();
        }

        public List<UserInfo> FriendsInformation
        {
            get { return _friendsInformation; }
            set { _friendsInformation = value; }
        }

        public int Ranking
        {
            get { return _ranking; }
            set { _ranking = value; }
        }
    }
}
