/*
 * Writes tagged lines to the engine's console at info or error level, the tag in square brackets
 * first, e.g. tag "Net" and "timeout" give "[Net] timeout"; warnings carry no tag.
 */
using System;

namespace Framework.Utils.Logging
{
    /// <summary>
    /// Tagged log lines through the engine's log.
    /// </summary>
    public static class Log
    {
        public static void Info(string tag, string message)
        {
            UnityEngine.Debug.Log("[" + tag + "] " + message);
        }

        public static void Warning(string message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        public static void Error(string tag, string message)
        {
            UnityEngine.Debug.LogError("[" + tag + "] " + message);
        }

        public static void Error(string tag, string message, Exception exception)
        {
            // The exception's string form, with its type, message and stack trace, follows on a
            // new line.
            UnityEngine.Debug.LogError("[" + tag + "] " + message + "\n" + exception);
        }
    }
}
