/*
 * Reads and writes two PlayerPrefs strings, the user guid and the language, and saves to storage
 * on each set.
 */
using System;
using UnityEngine;

namespace Game.UserPrefs
{
    /// <summary>
    /// The user's settings kept on the device in PlayerPrefs. An unset guid reads as Guid.Empty.
    /// </summary>
    public static class Registry
    {
        private const string UserGuidKey = "UserGuid";
        private const string UserLanguageKey = "UserLanguage";

        public static Guid UserGuid
        {
            get
            {
                Guid guid;
                // An unset key, or a stored value that TryParse cannot read, returns Guid.Empty.
                return Guid.TryParse(PlayerPrefs.GetString(UserGuidKey, string.Empty), out guid) ? guid : Guid.Empty;
            }
            set
            {
                // The guid is stored in the hyphenated form that ToString gives, which TryParse
                // reads back.
                PlayerPrefs.SetString(UserGuidKey, value.ToString());
                // Save writes at once, so the value persists even if the app is killed before
                // quitting.
                PlayerPrefs.Save();
            }
        }

        public static string UserLanguage
        {
            get { return PlayerPrefs.GetString(UserLanguageKey, string.Empty); }
            set
            {
                PlayerPrefs.SetString(UserLanguageKey, value);
                PlayerPrefs.Save();
            }
        }
    }
}
