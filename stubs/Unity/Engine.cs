// A plain stand-in for the Unity engine: the player's services (Time, Application, Screen, Input, PlayerPrefs, SystemInfo, Resources, JsonUtility, WWW)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1;
        /// <summary>One frame of the host's clock: 60 frames a second.</summary>
        public static float deltaTime => timeScale / 60f;
        /// <summary>Scaled game seconds since the start, advanced by each frame.</summary>
        public static float time { get; internal set; }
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

    /// <summary>Nothing is drawn: a screenshot is a blank texture of the screen's size.</summary>
    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height);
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

    /// <summary>Only what the host presses: a tap goes down at a screen point in one frame and up in the next, as the left mouse
    /// button and as one finger (a touch screen reports both); a key is down for one frame.</summary>
    public static class Input
    {
        static int tapFrame = -1, keyFrame = -1;
        static Vector2 tapAt;
        static KeyCode key;

        /// <summary>The host's click: down in the next frame, up in the one after.</summary>
        public static void Tap(Vector2 screenPoint) { tapAt = screenPoint; tapFrame = Player.frameCount + 1; }
        /// <summary>The host's key: down in the next frame only.</summary>
        public static void Press(KeyCode pressed) { key = pressed; keyFrame = Player.frameCount + 1; }

        static bool TapDown => Player.frameCount == tapFrame;
        static bool TapUp => Player.frameCount == tapFrame + 1;

        public static bool multiTouchEnabled { get; set; }
        public static Vector3 mousePosition => tapAt;
        public static int touchCount => touches.Length;
        public static Touch[] touches => TapDown || TapUp ? new[] { new Touch { position = tapAt, tapCount = 1, phase = TapDown ? TouchPhase.Began : TouchPhase.Ended } } : new Touch[0];
        public static bool anyKeyDown => TapDown || Player.frameCount == keyFrame;

        public static Touch GetTouch(int index) => touches[index];
        public static float GetAxis(string axisName) => 0;
        public static bool GetKey(KeyCode pressed) => GetKeyDown(pressed);
        public static bool GetKeyDown(KeyCode pressed) => pressed == key && Player.frameCount == keyFrame;
        public static bool GetKeyUp(KeyCode pressed) => pressed == key && Player.frameCount == keyFrame + 1;
        public static bool GetMouseButton(int button) => GetMouseButtonDown(button);
        public static bool GetMouseButtonDown(int button) => button == 0 && TapDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && TapUp;
    }

    /// <summary>Kept in PlayerPrefs.json under persistentDataPath, written at each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
                        values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : (object)p.Value.GetString();
                return values;
            }
        }

        static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static int GetInt(string key) => Values.TryGetValue(key, out var v) && v is int i ? i : 0;
        public static void SetInt(string key, int value) { Values[key] = value; Save(); }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Environment.MachineName + "-" + Environment.UserName;
        public static string deviceModel => "PC";
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>A prefab from the host's table; art that is not there is a blank placeholder with that name.</summary>
        public static T Load<T>(string path) where T : Object => Load(path) as T ?? (typeof(T) == typeof(GameObject) ? null : Player.Blank(typeof(T), path) as T);

        public static Object Load(string path)
        {
            if (!prefabs.TryGetValue(path, out var prefab) && Player.Prefabs.TryGetValue(path, out var build))
                prefabs[path] = prefab = Player.BuildAsset(build);
            return prefab;
        }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    /// <summary>A bundle is a folder and an asset in it a PNG file named after it; a missing bundle or asset is null, as in Unity.</summary>
    public sealed class AssetBundle : Object
    {
        string folder;

        public static AssetBundle LoadFromFile(string path)
        {
            if (Directory.Exists(path)) return new AssetBundle { folder = path, name = Path.GetFileName(path) };
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            var file = Path.Combine(folder, name + ".png");
            if (!File.Exists(file)) return null;
            var texture = new Texture2D(1, 1) { name = name };
            texture.LoadImage(File.ReadAllBytes(file));
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return typeof(T) == typeof(Texture2D) ? texture as T : sprite as T;
        }

        public void Unload(bool unloadAllLoadedObjects) { }
    }

    /// <summary>Reads the public fields of [Serializable] classes, as Unity does.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    /// <summary>Downloads with HttpClient in the background; the frames poll isDone and progress.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();

        public WWW(string url) { this.url = url; Download(); }

        async void Download()
        {
            try
            {
                using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                var total = response.Content.Headers.ContentLength ?? 0;
                using var stream = await response.Content.ReadAsStreamAsync();
                var data = new MemoryStream();
                var buffer = new byte[81920];
                for (int n; (n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0;)
                {
                    data.Write(buffer, 0, n);
                    if (total > 0) progress = (float)data.Length / total;
                }
                bytes = data.ToArray();
            }
            catch (Exception e) { error = e.Message; }
            progress = 1;
            isDone = true;
        }

        public string url { get; }
        volatile bool done;
        public bool isDone { get => done; protected set => done = value; }
        public float progress { get; protected set; }
        public byte[] bytes { get; protected set; }
        public string error { get; protected set; }
        public string text => bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes);
        public override bool keepWaiting => !isDone;
        public void Dispose() { }
    }
}
