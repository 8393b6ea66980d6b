/*
 * Reports whether a social info change succeeded. When the social account already has progress, it
 * also carries that existing user.
 */
using UnityEngine;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class SocialSetInfoResponse
    {
        /// <summary>
        /// The command's result codes: Restore when the social id already has progress to offer.
        /// </summary>
        public enum Result
        {
            Success = 0,
            /// <summary>
            /// Restore takes its number from the network constants' social-account-exists code.
            /// </summary>
            Restore = Game.Network.NetworkConstantsZoo.k_Result_SocialAccountAlreadyExists
        }

        private bool _bOK;
        private GameUser _alreadyExistingProgress;

        public SocialSetInfoResponse()
        {
            // Starts as not OK, so a response that is never filled in reads as a failure.
            _bOK = false;
        }
        
        public bool IsOK
        {
            get { return _bOK; }
            set { _bOK = value; }
        }

        public GameUser AlreadyExistingProgress
        {
            get { return _alreadyExistingProgress; }
            set { _alreadyExistingProgress = value; }
        }
    }
}
