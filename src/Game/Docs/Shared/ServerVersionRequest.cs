/*
 * Describes the client for a version check: its operating system, language setting, an integer
 * client-server version and a text client version. All four values come in through the constructor
 * and are stored as given.
 */
using UnityEngine;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class ServerVersionRequest
    {
        private string _strOS;
        private string _strLanguageSetting;
        /// <summary>
        /// An integer kept apart from the text client version below.
        /// </summary>
        private int _clientServerVersion;
        private string _clientVersion;

        public ServerVersionRequest(string strOS, string strLanguage, int nClientServerVersion, string nClientVersion)
        {
            _strOS = strOS;
            _strLanguageSetting = strLanguage;
            _clientServerVersion = nClientServerVersion;
            _clientVersion = nClientVersion;
        }

        public string OS
        {
            get { return _strOS; }
            set { _strOS = value; }
        }

        public string LanguageSetting
        {
            get { return _strLanguageSetting; }
            set { _strLanguageSetting = value; }
        }
        
        public int ClientServerVersion 
        {
            get { return _clientServerVersion; }
            set { _clientServerVersion = value; }
        }

        public string ClientVersion
        {
            get { return _clientVersion; }
            set { _clientVersion = value; }
        }
    }
}
