// Stand-in for the Unity engine: time, input, screen, application, saved preferences, logging and
// maths, as the game's scripts use them. The host sets the input and the screen (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// This is a fixed step, not measured time as in Unity.
        /// </summary>
        public static float deltaTime { get { return Engine.frameTime; } }
        public static int frameCount { get { return Engine.frame; } }
    }

    public enum KeyCode { None, Escape }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>What the host sets stays for one frame.</summary>
    public static class Input
    {
        static KeyCode keyUp;
        static float scroll;
        public static Touch[] touches { get; private set; } = new Touch[0];

        public static bool GetKeyUp(KeyCode key) { return key == keyUp; }
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? scroll : 0f; }

        public static void SimulateKeyUp(KeyCode key) { keyUp = key; }
        public static void SimulateScroll(float delta) { scroll = delta; }
        public static void SimulateTouches(params Touch[] frameTouches) { touches = frameTouches; }

        internal static void EndFrame()
        {
            keyUp = KeyCode.None;
            scroll = 0f;
            touches = new Touch[0];
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum RuntimePlatform { Android, IPhonePlayer, WebGLPlayer }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string identifier { get { return "com.example.bingo"; } }
        public static event Action quitting;
        internal static bool hasQuit;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Path.GetTempPath(), "bingo-game-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>No browser runs here: the address is printed.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL " + url);
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            hasQuit = true;
            quitting?.Invoke();
        }

        internal static void Reset()
        {
            hasQuit = false;
            quitting = null;
        }
    }

    /// <summary>Kept in one file under persistentDataPath, so values last from one start to the next.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string file;

        internal static void Load()
        {
            file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        static string Get(string key)
        {
            if (file != Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"))
                Load();
            return values.TryGetValue(key, out string v) ? v : null;
        }

        static void Set(string key, string value)
        {
            Get(key);
            values[key] = value;
            // The file is rewritten on every set; Unity writes to disk only on Save or when the
            // application quits.
            File.WriteAllText(file, JsonSerializer.Serialize(values));
        }

        public static string GetString(string key, string defaultValue = "") { return Get(key) ?? defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return int.TryParse(Get(key), out int v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        /// <summary>
        /// This uses System.Random, so the same seed gives other sequences than in Unity.
        /// </summary>
        public static void InitState(int seed) { random = new System.Random(seed); }
        /// <summary>The maximum is exclusive.</summary>
        public static int Range(int minInclusive, int maxExclusive) { return maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive); }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Math.Clamp(t, 0f, 1f); }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y) : this(x, y, 0) { }
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t)); }
        /// <summary>
        /// This uses default float formatting and the current culture; Unity prints a fixed number
        /// of decimals.
        /// </summary>
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Camera : Behaviour
    {
        public float aspect { get { return (float)Screen.width / Screen.height; } }
    }

    /// <summary>Nothing is drawn here: playing shows nothing.</summary>
    public class ParticleSystem : Component
    {
        public void Play() { }
    }

    /// <summary>Silent: it keeps its state and plays nothing.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute, loop;
        public void Play() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip clip) { }
    }

    public sealed class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return new AudioClip { name = name }; }
    }

    public static class SystemInfo
    {
        /// <summary>Stable for one machine and data folder.</summary>
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + Application.persistentDataPath))).ToLowerInvariant(); }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        /// <summary>The host's part of loading a scene: what builds it (Unity reads a scene file).</summary>
        public static void AddSceneBuilder(string sceneName, Action build) { builders[sceneName] = build; }

        /// <summary>At the end of the frame: every object not kept by DontDestroyOnLoad goes, then the scene is built.</summary>
        public static void LoadScene(string sceneName) { Engine.sceneToLoad = sceneName; }
    }
}

namespace UnityEngine.iOS
{
    public sealed class LocalNotification
    {
        public DateTime fireDate;
        public string alertBody;
    }

    public static class NotificationServices
    {
        /// <summary>
        /// Notifications are only held in this list, and nothing fires at fireDate; on iOS, Unity
        /// hands them to the system.
        /// </summary>
        static readonly List<LocalNotification> scheduled = new List<LocalNotification>();
        public static LocalNotification[] scheduledLocalNotifications { get { return scheduled.ToArray(); } }
        public static void ScheduleLocalNotification(LocalNotification notification) { scheduled.Add(notification); }
        public static void CancelAllLocalNotifications() { scheduled.Clear(); }
    }

    public static class Device
    {
        public static string systemVersion { get; set; } = "12.4";
    }
}

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Unity's JsonUtility writes public and [SerializeField] fields only; System.Text.Json
        /// with these options also writes public properties and skips private fields.
        /// </summary>
        static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) { return System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), options); }
        public static T FromJson<T>(string json) { return System.Text.Json.JsonSerializer.Deserialize<T>(json, options); }
    }
}
