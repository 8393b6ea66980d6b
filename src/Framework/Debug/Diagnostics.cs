/*
 * Wraps Unity's logger with assert and log helpers, and every method carries Conditional
 * attributes, so calls are compiled out unless the calling code defines one of the listed symbols.
 * The string-message variants format with string.Format when extra arguments are given, and the
 * Color variants wrap the text in a rich-text color tag. TypeTags holds per-category text markers
 * that GUIConsole searches for in messages to filter them.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace Framework.Debug
{
    public class Diagnostics
    {
        /// <summary>
        /// Its seven members, _Count_ included, match the seven entries of TypeTags in number.
        /// </summary>
        public enum Type
        {
            None,
            General,
            Network,
            Stats,
            Audio,
            User,
            _Count_,
        };

        /// <summary>
        /// Markers searched for by GUIConsole.VisibleString, which scans from index 1 onward and
        /// checks each index against its own filter flag.
        /// </summary>
        public static string[] TypeTags = {
            "(#0):",
            "(#1):",
            "(#2):",
            "(#3):",
            "(#4):",
            "(#5):",
            "(#X)"
        };

        /// <summary>
        /// With Conditional, both the call and the evaluation of its arguments are removed unless
        /// UNITY_EDITOR or WANT_ASSERTS is defined where the call is compiled.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("WANT_ASSERTS")]
        public static void Assert(bool test, string message)
        {
            if (!test)
            {
                // Frame 0 is Assert itself, so frame 1 is the caller; passing true asks for file
                // and line info, which is only filled in when debug symbols are available.
                StackTrace stackTrace = new StackTrace(true);
                StackFrame frame = stackTrace.GetFrame(1);
                
                string text = "Filename: " + frame.GetFileName() + ":" + frame.GetFileLineNumber() + "\nMethod: " + frame.GetMethod();
                UnityEngine.Debug.LogError(message + "\n" + text);
                // Pauses the editor once the error is logged, so play stops at the failed
                // assertion.
                UnityEngine.Debug.Break();
            }
        }

        [Conditional("UNITY_EDITOR"), Conditional("WANT_ASSERTS")]
        public static void Assert(bool test)
        {
        }

        [Conditional("WANT_LOGS"), Conditional("WANT_CONSOLE"), Conditional("UNITY_EDITOR")]
        public static void LogException(System.Exception ex)
        {
            // A null exception is ignored rather than passed to Unity.
            if (ex != null)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        [Conditional("WANT_CONSOLE"), Conditional("WANT_LOGS"), Conditional("UNITY_EDITOR")]
        public static void LogException(System.Exception ex, UnityEngine.Object obj)
        {
            if (ex != null)
            {
                // With a context object the console entry links to it; a null or destroyed object,
                // which UnityEngine.Object's equality treats as null, falls back to the plain
                // overload.
                if (obj != null)
                {
                    UnityEngine.Debug.LogException(ex, obj);
                }
                else
                {
                    UnityEngine.Debug.LogException(ex);
                }
            }
        }

        [Conditional("WANT_LOGS"), Conditional("UNITY_EDITOR"), Conditional("WANT_CONSOLE")]
        public static void MessageTypeIf(bool condition, Type type, object message, params object[] p)
        {
            if (condition)
            {
            }
        }

        [Conditional("WANT_CONSOLE"), Conditional("WANT_LOGS"), Conditional("UNITY_EDITOR")]
        public static void MessageIf(bool condition, object message, params object[] p)
        {
            if (condition)
            {
            }
        }
        
        [Conditional("UNITY_EDITOR"), Conditional("WANT_LOGS"), Conditional("WANT_CONSOLE")]
        public static void LogType(Type type, object message, params object[] p)
        {
        }

        [Conditional("WANT_CONSOLE"), Conditional("WANT_LOGS"), Conditional("UNITY_EDITOR")]
        public static void LogIf(bool condition, object message, params object[] p)
        {
            if (condition)
            {
            }
        }

        [Conditional("UNITY_EDITOR"), Conditional("WANT_CONSOLE"), Conditional("WANT_LOGS")]
        public static void Log(object message, params object[] p)
        {
            // Only a string message is used as a format string, and only when at least one
            // argument is given; e.g. Log("hp {0}/{1}", 3, 10) logs "hp 3/10". With no arguments,
            // braces in the text are logged unchanged, and for a non-string message p is ignored.
            if (message is string)
            {
                if (p != null && p.Length > 0)
                {
                    // string.Format throws FormatException when the text refers to an index beyond
                    // the given arguments, e.g. {2} with only two arguments.
                    string text = string.Format((message as string), p);

                    UnityEngine.Debug.Log(text);
                }
                else
                {
                    UnityEngine.Debug.Log(message);
                }
            }
            else
            {
                UnityEngine.Debug.Log(message);
            }
        }

        [Conditional("WANT_LOGS"), Conditional("WANT_CONSOLE"), Conditional("UNITY_EDITOR")]
        public static void LogColor(string color, object message, params object[] p)
        {
            if (message is string)
            {
                if (p != null && p.Length > 0)
                {
                    string text = string.Format((message as string), p);

                    // Wraps the text in a Unity rich-text tag; e.g. color "red" and message "done"
                    // log "<color=red>done</color>". The color string is inserted as given.
                    UnityEngine.Debug.Log("<color=" + color + '>' + text + "</color>");
                }
                else
                {
                    // Without arguments the message is only concatenated, so any braces stay in
                    // the output as written.
                    UnityEngine.Debug.Log("<color=" + color + '>' + message + "</color>");
                }
            }
            else
            {
                UnityEngine.Debug.Log("<color=" + color + '>' + message + "</color>");
            }
        }

        [Conditional("UNITY_EDITOR"), Conditional("WANT_LOGS"), Conditional("WANT_CONSOLE")]
        public static void LogWarningTypeIf(bool condition, Type type, object message, params object[] p)
        {
            if (condition)
            {
            }
        }

        [Conditional("UNITY_EDITOR"), Conditional("WANT_CONSOLE"), Conditional("WANT_LOGS")]
        public static void LogWarningIf(bool condition, object message, params object[] p)
        {
            if (condition)
            {
            }
        }

        [Conditional("UNITY_EDITOR"), Conditional("WANT_CONSOLE"), Conditional("WANT_LOGS")]
        public static void LogWarningType(Type type, object message, params object[] p)
        {
        }

        /// <summary>
        /// Same formatting rules as Log, sent at warning level.
        /// </summary>
        [Conditional("WANT_CONSOLE"), Conditional("UNITY_EDITOR"), Conditional("WANT_LOGS")]
        public static void LogWarning(object message, params object[] p)
        {
            if (message is string)
            {
                if (p != null && p.Length > 0)
                {
                    string text = string.Format((message as string), p);

                    UnityEngine.Debug.LogWarning(text);
                }
                else
                {
                    UnityEngine.Debug.LogWarning(message);
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning(message);
            }
        }

        [Conditional("WANT_LOGS"), Conditional("WANT_CONSOLE"), Conditional("UNITY_EDITOR")]
        public static void LogWarningColor(string color, object message, params object[] p)
        {
            // Same branches as LogColor, sent at warning level.
            if (message is string)
            {
                if (p != null && p.Length > 0)
                {
                    string text = string.Format((message as string), p);

                    UnityEngine.Debug.LogWarning("<color=" + color + '>' + text + "</color>");
                }
                else
                {
                    UnityEngine.Debug.LogWarning("<color=" + color + '>' + message + "</color>");
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("<color=" + color + '>' + message + "</color>");
            }
        }

        [Conditional("UNITY_EDITOR"), Conditional("WANT_CONSOLE"), Conditional("WANT_LOGS")]
        public static void LogErrorTypeIf(bool condition, Type type, object message, params object[] p)
        {
            if (condition)
            {
            }
        }

        [Conditional("WANT_CONSOLE"), Conditional("UNITY_EDITOR"), Conditional("WANT_LOGS")]
        public static void LogErrorIf(bool condition, object message, params object[] p)
        {
            if (condition)
            {
            }
        }

        [Conditional("WANT_CONSOLE"), Conditional("WANT_LOGS"), Conditional("UNITY_EDITOR")]
        public static void LogErrorType(Type type, object message, params object[] p)
        {
        }

        [Conditional("WANT_LOGS"), Conditional("WANT_CONSOLE"), Conditional("UNITY_EDITOR")]
        public static void LogError(object message, params object[] p)
        {
            // Same formatting rules as Log, sent at error level.
            if (message is string)
            {
                if (p != null && p.Length > 0)
                {
                    string text = string.Format((message as string), p);

                    UnityEngine.Debug.LogError(text);
                }
                else
                {
                    UnityEngine.Debug.LogError(message);
                }
            }
            else
            {
                UnityEngine.Debug.LogError(message);
            }
        }

        [Conditional("WANT_LOGS"), Conditional("UNITY_EDITOR"), Conditional("WANT_CONSOLE")]
        public static void LogErrorColor(string color, object message, params object[] p)
        {
            // Same branches as LogColor, sent at error level.
            if (message is string)
            {
                if (p != null && p.Length > 0)
                {
                    string text = string.Format((message as string), p);

                    UnityEngine.Debug.LogError("<color=" + color + '>' + text + "</color>");
                }
                else
                {
                    UnityEngine.Debug.LogError("<color=" + color + '>' + message + "</color>");
                }
            }
            else
            {
                UnityEngine.Debug.LogError("<color=" + color + '>' + message + "</color>");
            }
        }
    }
}
