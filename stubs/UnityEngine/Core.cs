// Stand-in for Unity's Time, Input, Screen, Application, Debug, PlayerPrefs and JsonUtility, written
// from the project's callers. Input is the state the host sets between frames (EngineHost).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; } = 1f / 60f;
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
        internal static void Reset() { time = 0; frameCount = 0; deltaTime = 1f / 60f; }
    }

    public enum KeyCode { None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127, LeftShift = 304, LeftControl = 306, Z = 122, Y = 121 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
    }

    public static class Input
    {
        internal static Vector3 s_HostMouse;
        internal static readonly bool[] s_HostButtons = new bool[3];
        internal static readonly HashSet<KeyCode> s_HostKeys = new HashSet<KeyCode>();
        internal static float s_HostScroll;
        internal static Touch[] s_HostTouches = new Touch[0];
        static bool[] s_Buttons = new bool[3], s_PrevButtons = new bool[3];
        static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_PrevKeys = new HashSet<KeyCode>();
        static Vector3 s_Mouse, s_PrevMouse;
        static float s_Scroll;

        internal static void BeginFrame()
        {
            s_PrevButtons = s_Buttons; s_Buttons = (bool[])s_HostButtons.Clone();
            s_PrevKeys = s_Keys; s_Keys = new HashSet<KeyCode>(s_HostKeys);
            s_PrevMouse = s_Mouse; s_Mouse = s_HostMouse;
            s_Scroll = s_HostScroll; s_HostScroll = 0;
        }

        internal static void Reset()
        {
            Array.Clear(s_HostButtons, 0, 3); s_HostKeys.Clear(); s_HostScroll = 0; s_HostTouches = new Touch[0];
            s_HostMouse = Vector3.zero;
            s_Buttons = new bool[3]; s_PrevButtons = new bool[3]; s_Keys.Clear(); s_PrevKeys.Clear(); s_Mouse = s_PrevMouse = Vector3.zero;
        }

        public static Vector3 mousePosition => s_Mouse;
        public static bool GetMouseButton(int b) => s_Buttons[b];
        public static bool GetMouseButtonDown(int b) => s_Buttons[b] && !s_PrevButtons[b];
        public static bool GetMouseButtonUp(int b) => !s_Buttons[b] && s_PrevButtons[b];
        public static bool GetKey(KeyCode k) => s_Keys.Contains(k);
        public static bool GetKeyDown(KeyCode k) => s_Keys.Contains(k) && !s_PrevKeys.Contains(k);
        public static int touchCount => s_HostTouches.Length;
        public static Touch GetTouch(int i) => s_HostTouches[i];

        /// <summary>"Mouse ScrollWheel" is the host's scroll this frame; "Mouse X"/"Mouse Y" the pointer's movement.</summary>
        public static float GetAxis(string axis)
        {
            switch (axis)
            {
                case "Mouse ScrollWheel": return s_Scroll;
                case "Mouse X": return (s_Mouse.x - s_PrevMouse.x) * 0.1f;
                case "Mouse Y": return (s_Mouse.y - s_PrevMouse.y) * 0.1f;
                // Any other axis name gives 0 in this stub, unlike Unity, which throws an
                // ArgumentException for an axis that is not set up in the Input Manager.
                default: return 0f;
            }
        }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Landscape;
        /// <summary>Host side: the window size.</summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public enum SystemLanguage { English = 10, Spanish = 34 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "planner-data");
        public static string version { get; set; } = "1.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>No browser here: the URL is recorded for the host and logged.</summary>
        public static void OpenURL(string url)
        {
            EngineHost.OpenedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        /// <summary>
        /// Only a flag is set here for the host, and the program keeps running; Unity's Quit shuts
        /// down the running player.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; Debug.Log("Application.Quit"); }

        internal static void RaiseLog(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
    }

    public static class Debug
    {
        static void Write(LogType type, object message, string stack = "")
        {
            var text = message?.ToString() ?? "Null";
            if (EngineHost.LogToConsole) Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.RaiseLog(text, stack, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");
    }

    /// <summary>Kept in a JSON file under persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Load()
        {
            s_Values = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }

        /// <summary>
        /// Every set writes the whole file at once in this stub, whereas Unity keeps changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { s_Values[key] = value; Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Values));
        }
        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static void SetFloat(string key, float value) => Set(key, (double)value);
        public static string GetString(string key, string defaultValue = "") => s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => s_Values.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            s_Values.TryGetValue(key, out var v) && (v is double || v is long) ? Convert.ToSingle(v) : defaultValue;
    }

    /// <summary>Unity's rules over Newtonsoft.Json: public fields (and [SerializeField] ones) of [Serializable] types, no properties, no dictionaries, engine objects not followed.</summary>
    public static class JsonUtility
    {
        class UnityContract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t) =>
                Serialization.SerializedFields(t, false).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization ms)
            {
                var p = base.CreateProperty(m, ms);
                p.Readable = p.Writable = true;
                if (typeof(Object).IsAssignableFrom(p.PropertyType)) p.Ignored = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContract(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, s_Settings);
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, s_Settings);
    }
}
