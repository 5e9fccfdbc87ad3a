// A plain stand-in for the Unity engine: the player's services (Time, Application, Screen, Input, PlayerPrefs, SystemInfo, Resources, JsonUtility, WWW)
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1;
        /// <summary>One frame of the host's clock: 60 frames a second.</summary>
        public static float deltaTime => timeScale / 60f;
    }

    public enum RuntimePlatform { LinuxPlayer = 13, Android = 11, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, Russian = 30, Ukrainian = 37, Unknown = 42 }

    public static class Application
    {
        /// <summary>Set by the host; the data folder by default.</summary>
        public static string persistentDataPath { get; set; } = Path.GetFullPath("data");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string version => "1.0";
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }

    public static class QualitySettings { public static int vSyncCount { get; set; } }
    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>No keyboard, mouse or touch screen here: nothing is ever pressed.</summary>
    public static class Input
    {
        public static bool multiTouchEnabled { get; set; }
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => touches.Length;
        public static Touch[] touches => new Touch[0];
        public static bool anyKeyDown => false;

        public static Touch GetTouch(int index) => touches[index];
        public static float GetAxis(string axisName) => 0;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static int GetInt(string key) => values.TryGetValue(key, out var v) && v is int i ? i : 0;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Environment.MachineName + "-" + Environment.UserName;
        public static string deviceModel => "PC";
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object Load(string path) => null;
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    /// <summary>Reads the public fields of [Serializable] classes, as Unity does.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class WWW : CustomYieldInstruction
    {
        public WWW(string url) { this.url = url; }

        public string url { get; }
        public bool isDone { get; protected set; }
        public float progress { get; protected set; }
        public byte[] bytes { get; protected set; }
        public string text => bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes);
        public override bool keepWaiting => !isDone;
    }
}
