/*
 * Holds an on-screen console's state: a capped list of time-stamped log lines and per-tag flags
 * that decide whether a message is shown. HandleLog takes the same arguments as a Unity
 * log-message callback, and VisibleString checks a message against Diagnostics.TypeTags.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

namespace Framework.Debug
{
    public class GUIConsole : MonoBehaviour
    {
        /// <summary>
        /// Show flags indexed like Diagnostics.TypeTags; VisibleString never reads index 0.
        /// </summary>
        private bool[] filterMessageByTag = { true, true, true, true, true, true };

        [SerializeField]
        private List<string> _containsBlackList = new List<string>();
        private Rect area;
        GUIStyle _styleLabel;

        private static float _updateInterval = 0.5f;
        private int _hideStatus = 0;
        [SerializeField]
        private static bool _active = true;

        //Data for log intercepting
        [SerializeField]
        private int numMaxLines = 500;
        private List<string> debugtext = new List<string>();
        Vector2 scroll = Vector2.zero;

        //Data for FPS display
        private float accum = 0.0f; // FPS accumulated over the interval
        private int frames = 0; // Frames drawn over the interval
        private float timeleft; // Left time for current interval
        private string _fps = string.Empty;

        public static bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        private bool _setGUISkin = false;

        void Awake()
        {
        }

        void OnEnable()
        {
        }

        void OnDisable()
        { 
        }


        void HandleLog(string logString, string stackTrace, LogType type)
        {
            // The prefix is hours.minutes.seconds of Time.fixedTime, with hours not wrapped; e.g.
            // 3725 s gives "01.02.05 " before the message.
            debugtext.Add(string.Format("{0:00}.{1:00}.{2:00} {3}", (int)Time.fixedTime / (3600), ((int)Time.fixedTime / 60) % 60, (int)Time.fixedTime % 60, logString));
            // Drops the oldest line once the list passes numMaxLines, so after each add it holds
            // at most numMaxLines entries.
            if (debugtext.Count > numMaxLines)
            {
                debugtext.RemoveAt(0);
            }
        }

        void OnGUI()
        {
            
        }

        /// <summary>
        /// Returns false only when the message contains "(#)" followed later by a tag whose flag is
        /// off, and true in every other case. When the tag's flag is on, messageNoTag has the text
        /// from "(#)" through the end of that tag cut out.
        /// </summary>
        bool VisibleString(string message,out string messageNoTag)
        {
            messageNoTag = message;
            int tagWildcard = message.IndexOf("(#)");
            if (tagWildcard != -1)
            {
                // Tags are tried in array order, so the lowest-numbered tag present after the
                // wildcard decides, not the one nearest to it.
                for (int i = 1; i < Diagnostics.TypeTags.Length;++i )
                {
                    string check = Diagnostics.TypeTags[i];
                    int tagstart = message.IndexOf(check, tagWildcard);
                    if(tagstart != -1)
                    {
                        if( filterMessageByTag[i] )
                        {
                            messageNoTag = message.Substring(0,tagWildcard) + message.Substring(tagstart + check.Length);
                            return true;
                        }
                        else
                        {
                            messageNoTag = message;
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        void Update()
        {

        }
    }
}
