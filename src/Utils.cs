/*
 * Small static helpers for opening a prefilled support email, logging through Unity's Debug.Log,
 * and percent-escaping text for URLs.
 */
using Framework.Localize;
using Game;
using System;
using UnityEngine;

public static class Utils
{
    public static void SendEmail(string email = "support@zoostudio.example", string subject = "Help Zoo Evolution", string body = "I need help with ...")
    {
        // The app version and the user's GUID are appended to the subject before it is escaped.
        string subjectEscaped = EscapeURL(subject + " v " + CurrentVersion.version + " from " + Game.UserPrefs.Registry.UserGuid);
        string bodyEscaped = EscapeURL(body);
        Application.OpenURL("mailto:" + email + "?subject=" + subjectEscaped + "&body=" + bodyEscaped);
    }

    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static string EscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
