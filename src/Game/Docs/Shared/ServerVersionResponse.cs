/*
 * Carries the result of a version check: whether access is allowed, and whether the client is
 * outdated and should go to the market. It also holds the title, message, button text, button link
 * and two PNG images for a notice.
 */
using UnityEngine;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class ServerVersionResponse
    {
        /// <summary>
        /// The two flags are separate fields, and nothing here ties one to the other.
        /// </summary>
        private bool _bAllowAccess;
        private bool _bClientOutdatedGoToMarket;
        private string _strTitle;
        private string _strMessage;
        private string _strButtonText;
        private string _strButtonURL;
        /// <summary>
        /// The byte arrays are stored as references, so the arrays given to the constructor or a
        /// setter are the ones kept, and later edits to them show through.
        /// </summary>
        private byte[] _smallPNG;
        private byte[] _bigPNG;        

        /// <summary>
        /// Has no parameterless constructor, so every value must be supplied when the object is
        /// built.
        /// </summary>
        public ServerVersionResponse(bool bAllowAccess, bool bClientOutdatedGoToMarket, 
                                     string strTitle, string strMessage, string strButtonText, string strButtonURL, 
                                     byte[] smallPNG, byte[] bigPNG)
        {
            _bAllowAccess = bAllowAccess;
            _bClientOutdatedGoToMarket = bClientOutdatedGoToMarket;
            _strTitle = strTitle;
            _strMessage = strMessage;
            _strButtonText = strButtonText;
            _strButtonURL = strButtonURL;
            _smallPNG = smallPNG;
            _bigPNG = bigPNG;            
        }

        public bool AllowAccess
        {
            get { return _bAllowAccess; }
            set { _bAllowAccess = value; }
        }

        public bool ClientOutdatedGoToMarket
        {
            get { return _bClientOutdatedGoToMarket; }
            set { _bClientOutdatedGoToMarket = value; }
        }
        
        public string Message 
        {
            get { return _strMessage; }
            set { _strMessage = value; }
        }

        public string Title
        {
            get { return _strTitle; }
            set { _strTitle = value; }
        }

        public string ButtonText 
        {
            get { return _strButtonText; }
            set { _strButtonText = value; }
        }

        public string ButtonURL 
        {
            get { return _strButtonURL; }
            set { _strButtonURL = value; }
        }

        public byte[] SmallPNG 
        {
            get { return _smallPNG; }
            set { _smallPNG = value; }
        }

        public byte[] BigPNG
        {
            get { return _bigPNG; }
            set { _bigPNG = value; }
        }
    }
}
