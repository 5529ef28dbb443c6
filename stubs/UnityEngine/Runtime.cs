// Stand-in for Unity's runtime services (UnityEngine: Application, Time, Input, Screen,
// SystemInfo, PlayerPrefs, Debug, Resources, Handheld, AndroidJavaClass/Object): the device is
// described by Device, which the player sets; what a phone would show or play is logged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None, Space, Escape, L, Return, Backspace }

    /// <summary>Not a Unity API: the phone the app runs on, set by the player before the first scene.</summary>
    public static class Device
    {
        public static string DataPath = FindScripts();
        public static string PersistentPath = Path.Combine(Path.GetTempPath(), "unity-device-" + Environment.ProcessId, "files");
        public static string Language = (Environment.GetEnvironmentVariable("LANG") ?? "en").Split('_', '.')[0] is var l && l.Length >= 2 && l != "C" ? l : "en";
        public static string AlbumPath = "/mnt/sdcard/DCIM";

        static string FindScripts()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "src", "StreamingAssets"))) return Path.Combine(dir.FullName, "src");
            return Path.Combine(Directory.GetCurrentDirectory(), "src");
        }
    }

    public static class Application
    {
        public static string dataPath => Device.DataPath;
        public static string streamingAssetsPath => Path.Combine(Device.DataPath, "StreamingAssets");
        public static string persistentDataPath { get { Directory.CreateDirectory(Device.PersistentPath); return Device.PersistentPath; } }
        public static string temporaryCachePath => Path.Combine(Path.GetDirectoryName(Device.PersistentPath), "cache");
        /// <summary>
        /// Always reports a local-network connection here, whereas Unity reports the device's
        /// actual state.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void LoadLevel(string name) => Engine.RequestScene(name);
        public static AsyncOperation LoadLevelAsync(string name) => Engine.RequestScene(name);
        /// <summary>
        /// Only logs the address; Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[url] open " + url);
        public static void Quit() { Console.WriteLine("[app] quit"); Engine.QuitRequested = true; }
    }

    public static class Time
    {
        public static float time => Engine.Time;
        public static float deltaTime => Engine.FrameTime;
        public static int frameCount => Engine.FrameCount;
    }

    public static class Screen
    {
        /// <summary>
        /// Writable fields fixed at 1024 by 768 until the player assigns them; Unity's are
        /// read-only properties of the real display.
        /// </summary>
        public static int width = 1024, height = 768;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always 2048 here; Unity reports the device's actual memory.
        /// </summary>
        public static int systemMemorySize => 2048;
        /// <summary>A stable id per device folder.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                // Derived from the device folder, whose default name holds the process id, so it
                // changes between runs unless PersistentPath is set.
                var hash = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(Device.PersistentPath));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>Input as the player gives it: a pointer (first finger or mouse), more fingers, keys held for a frame.</summary>
    public static class Input
    {
        static Vector2[] fingers = new Vector2[0], lastFingers = new Vector2[0];
        static Touch[] touchList = new Touch[0];
        static bool pressed, wasPressed;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static Vector3 pointer;

        internal static void Reset() { fingers = lastFingers = new Vector2[0]; touchList = new Touch[0]; pressed = wasPressed = false; keys.Clear(); }

        /// <summary>Not a Unity API: the fingers on the screen from the next frame on (none lifts them).</summary>
        public static void SetFingers(params Vector2[] points) => fingers = points;
        public static void PressKey(KeyCode key) => keys.Add(key);

        internal static void BeginFrame()
        {
            var list = new List<Touch>();
            for (int i = 0; i < Math.Max(fingers.Length, lastFingers.Length); i++)
            {
                bool now = i < fingers.Length, before = i < lastFingers.Length;
                Vector2 p = now ? fingers[i] : lastFingers[i];
                Vector2 d = now && before ? p - lastFingers[i] : Vector2.zero;
                var phase = !before ? TouchPhase.Began : !now ? TouchPhase.Ended : d.magnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary;
                list.Add(new Touch { fingerId = i, position = p, deltaPosition = d, phase = phase });
            }
            touchList = list.ToArray();
            wasPressed = pressed;
            pressed = fingers.Length > 0;
            if (touchList.Length > 0) pointer = touchList[0].position;
            lastFingers = fingers;
        }
        internal static void EndFrame() => keys.Clear();

        public static Vector3 mousePosition => pointer;
        public static bool GetMouseButtonDown(int button) => button == 0 && pressed && !wasPressed;
        public static bool GetMouseButtonUp(int button) => button == 0 && !pressed && wasPressed;
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// Same as GetKey, since a key here lasts exactly one frame; Unity tells the first frame of
        /// a press apart from a hold.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static int touchCount => touchList.Length;
        public static Touch GetTouch(int index) => touchList[index];
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message == null ? "Null" : message.ToString());
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e)
        {
            var at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Console.WriteLine(e.GetType().Name + ": " + e.Message + (at == null ? "" : " (" + at + ")"));
        }
        /// <summary>
        /// Draws nothing here.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    /// <summary>PlayerPrefs kept in a file of the device folder, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;
        static string File => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null && loadedFrom == File) return values;
                values = new Dictionary<string, string>();
                loadedFrom = File;
                if (System.IO.File.Exists(File))
                    foreach (var line in System.IO.File.ReadAllLines(File).Where(l => l.Contains('=')))
                        values[Uri.UnescapeDataString(line.Substring(0, line.IndexOf('=')))] = Uri.UnescapeDataString(line.Substring(line.IndexOf('=') + 1));
                return values;
            }
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            // Written to disk on every change here; Unity writes on Save or on quitting.
            Save();
        }

        public static void Save() => System.IO.File.WriteAllLines(File, Values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
    }

    public static class Resources
    {
        /// <summary>The TextAsset of Resources/name.* in the scripts folder; null when there is none.</summary>
        public static Object Load(string name)
        {
            string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(name) ?? "");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(name) + ".*").FirstOrDefault() : null;
            // Only text assets load here, from the first file whose name matches under any
            // extension; Unity loads any asset type.
            return file == null ? null : new TextAsset(System.IO.File.ReadAllBytes(file)) { name = Path.GetFileName(name) };
        }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation().Complete();
    }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode mode)
        {
            bool found = File.Exists(Path.Combine(Application.streamingAssetsPath, path));
            // Only logs; nothing is played.
            Console.WriteLine(found ? "[movie] play " + path + " full screen (" + mode + ")" : "[movie] " + path + " not found in StreamingAssets");
            return found;
        }
    }

    /// <summary>Android's Java side: the device language answers Locale.getDefault().getLanguage(); every other call is logged.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string javaName;
        public AndroidJavaObject(string className, params object[] args) { javaName = className; }

        public T Call<T>(string method, params object[] args)
        {
            if (javaName == "java.util.Locale" && method == "getLanguage") return (T)(object)Device.Language;
            Log(method, args);
            // Calls other than Locale.getLanguage return the type's default and are only logged
            // here, never reaching Java.
            return default;
        }
        public void Call(string method, params object[] args) => Log(method, args);
        public T CallStatic<T>(string method, params object[] args)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(method == "getDefault" ? javaName : javaName + "." + method + "()");
            Log(method, args);
            return default;
        }
        public void CallStatic(string method, params object[] args) => Log(method, args);
        public T GetStatic<T>(string field)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(javaName + "." + field);
            return default;
        }
        void Log(string method, object[] args) =>
            Console.WriteLine("[android] " + javaName + "." + method + "(" + string.Join(", ", args.Select(a => a is AndroidJavaObject j ? j.javaName : a)) + ")");
        public void Dispose() { }
        public override string ToString() => javaName;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
