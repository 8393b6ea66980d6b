// Stand-in for the Unity engine: Time, Random, Application, PlayerPrefs (a JSON file under
// persistentDataPath), Debug (standard error), SystemInfo, Screen, Input (only a press the host holds) and the enums
// that go with them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float time { get; private set; }
        /// <summary>
        /// fixedTime follows time here, while in Unity it is the time at which the latest
        /// fixed-step update began.
        /// </summary>
        public static float fixedTime { get { return time; } }
        public static int frameCount { get; private set; }
        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = Math.Max(0f, value); }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * s_TimeScale;
            time += deltaTime;
            smoothDeltaTime = frameCount <= 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }

        internal static void Reset()
        {
            s_TimeScale = 1f; deltaTime = unscaledDeltaTime = smoothDeltaTime = time = 0f; frameCount = 0;
        }
    }

    public static class Random
    {
        private static System.Random s_Rng = new System.Random();


        public static int Range(int min, int max)
        {
            if (max == min) return min;
            if (max < min) return max + 1 + s_Rng.Next(min - max);
            return s_Rng.Next(min, max);
        }

        /// <summary>
        /// NextDouble stays below 1, so max itself never comes back, while Unity's float Range can
        /// return max; value below likewise never gives 1.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)s_Rng.NextDouble() * (max - min); }

        public static float value { get { return (float)s_Rng.NextDouble(); } }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage { English = 10 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // The folder comes from this environment variable or a temp subfolder and is
                // created on each read, unlike Unity's fixed path for each platform.
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "zoo-persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// These are fixed values here, whatever the host; OpenURL only logs the link and opens
        /// nothing.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static bool isPlaying { get { return true; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;
        private static string s_File;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        private static Dictionary<string, object> Values
        {
            get
            {
                string file = FilePath;
                if (s_Values != null && s_File == file) return s_Values;
                s_File = file;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(file))
                {
                    try
                    {
                        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
                            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                            {
                                JsonElement v = p.Value;
                                string kind = v.GetProperty("t").GetString();
                                JsonElement val = v.GetProperty("v");
                                if (kind == "i") s_Values[p.Name] = val.GetInt32();
                                else if (kind == "f") s_Values[p.Name] = val.GetSingle();
                                else s_Values[p.Name] = val.GetString();
                            }
                    }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + file + ": " + e.Message); }
                }
                return s_Values;
            }
        }

        /// <summary>
        /// Every set writes the whole file at once, while Unity keeps changes in memory until Save
        /// or quit.
        /// </summary>
        private static void Set(string key, object value) { Values[key] = value; Save(); }

        private static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is T t ? t : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void Save()
        {
            Dictionary<string, object> values = Values;
            using (MemoryStream ms = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();
                    foreach (KeyValuePair<string, object> pair in values)
                    {
                        w.WriteStartObject(pair.Key);
                        if (pair.Value is int i) { w.WriteString("t", "i"); w.WriteNumber("v", i); }
                        else if (pair.Value is float f) { w.WriteString("t", "f"); w.WriteNumber("v", f); }
                        else { w.WriteString("t", "s"); w.WriteString("v", (string)pair.Value); }
                        w.WriteEndObject();
                    }
                    w.WriteEndObject();
                }
                string tmp = s_File + ".tmp";
                File.WriteAllBytes(tmp, ms.ToArray());
                File.Move(tmp, s_File, true);
            }
        }

        internal static void DropCache() { s_Values = null; s_File = null; }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        private static readonly object s_Lock = new object();

        private static void Write(LogType type, object message)
        {
            // All levels go to standard error as text; the drawing calls and Break below do
            // nothing, whereas in Unity Break pauses the editor.
            lock (s_Lock) Console.Error.WriteLine("[" + type + "] " + message);
        }

        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void Break() { }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                // The id is a hash of the machine name, so it is the same for every run on one
                // host, unlike the device id that Unity reads.
                byte[] hash = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here and does not follow a real window.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static int sleepTimeout { get; set; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public enum KeyCode { Escape = 27, D = 100 }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; }
        /// <summary>
        /// No touches and no key, axis or button-edge input exist here; only the held left button
        /// below ever reads true.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        // A press the host holds for one frame (Host.Press): the left button down at a point.
        internal static bool s_Pressed;
        internal static Vector3 s_MousePosition;

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static bool GetMouseButton(int button) { return button == 0 && s_Pressed; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
        public static bool GetKeyDown(KeyCode key) { return false; }
    }
}
