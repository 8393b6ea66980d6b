/*
 * Stores a player's settings document: a language and four on/off switches for music, sound,
 * notifications and visitors. Field initializers give only the visitors switch a default of true.
 * The other switches start false and the language starts null until SetDefaults runs.
 */
using UnityEngine;
using Framework.IO.DocumentService;

namespace Game.Docs.Shared
{
    [System.Serializable]
    public class PlayerOptions : Document
    {    
        private string _language;    
        private bool _music;
        private bool _sound;
        private bool _notification;
        private bool _visitors = true;
        
        public PlayerOptions()
        {
        }

        /// <summary>
        /// Player language.
        /// </summary>
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        /// <summary>
        /// Player music on/off.
        /// </summary>
        public bool Music
        {
            get { return _music; }
            set { _music = value; }
        }

        /// <summary>
        /// Player sound on/off.
        /// </summary>
        public bool Sound
        {
            get { return _sound; }
            set { _sound = value; }
        }

        /// <summary>
        /// Player notification on/off.
        /// </summary>
        public bool Notification
        {
            get { return _notification; }
            set { _notification = value; }
        }

        /// <summary>
        /// Player visitors on/off.
        /// </summary>
        public bool Visitors
        {
            get { return _visitors; }
            set { _visitors = value; }
        }
       
        /// <summary>
        /// Puts every switch on and sets the language to empty. It must be called explicitly,
        /// because the constructor leaves music, sound and notification false.
        /// </summary>
        public void SetDefaults()
        {
            _language = string.Empty;
            _music = true;
            _sound = true;
            _notification = true;
            _visitors = true;
        }

    }
}
