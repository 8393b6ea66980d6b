/*
 * Asks for one piece of social account information to be set. The enum picks the kind: the zoo
 * name, or a Facebook ID with override and revert variants. A value and an optional name carry the
 * data.
 */
using UnityEngine;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class SocialSetInfoRequest 
    {
        public enum RequestType
        {
            None,
            ZooName,
            FacebookID,
            FacebookID_Override,
            FacebookID_Revert
        }

        private RequestType _type;
        private string      _value;
        private string      _name;

        public SocialSetInfoRequest()
        {
            // The default request has type None, and its value and name are null.
            _type = RequestType.None;
        }

        public SocialSetInfoRequest(RequestType type, string value)
        {
            _type = type;
            _value = value;
        }
        
        /// <summary>
        /// Only this constructor sets the name; the two-argument one leaves it null.
        /// </summary>
        public SocialSetInfoRequest(RequestType type, string value, string strName)
        {
            _type = type;
            _value = value;
            _name = strName;
        }

        public RequestType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
