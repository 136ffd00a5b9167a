// Stand-in for Unity's core services: Time (simulated frames), Debug (printed as [log]/[warn]/[error]),
// Application (data folder given by the host), Screen, Cursor, SystemInfo, Camera and Input (set by the host).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameSeconds = 1f / 60f;
        static float s_time, s_unscaled, s_fixedTime, s_fixedAccum;
        internal static bool s_inFixedStep;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Every frame lasts exactly FrameSeconds here, so deltaTime is always 1/60 of a second
        /// times timeScale, unlike Unity, where it follows the measured time of the previous frame.
        /// </summary>
        public static float deltaTime => s_inFixedStep ? fixedDeltaTime : FrameSeconds * timeScale;
        public static float unscaledDeltaTime => FrameSeconds;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => s_inFixedStep ? s_fixedTime : s_time;
        /// <summary>
        /// This advances only as simulated frames run, so it does not follow wall-clock time as
        /// Unity's does.
        /// </summary>
        public static float realtimeSinceStartup => s_unscaled;

        internal static void BeginFrame()
        {
            frameCount++;
            s_time += FrameSeconds * timeScale;
            s_unscaled += FrameSeconds;
            s_fixedAccum += FrameSeconds * timeScale;
        }

        internal static bool ConsumeFixedStep()
        {
            if (fixedDeltaTime <= 0 || s_fixedAccum + 1e-6f < fixedDeltaTime) return false;
            s_fixedAccum -= fixedDeltaTime;
            s_fixedTime += fixedDeltaTime;
            return true;
        }

        internal static void Reset()
        {
            s_time = s_unscaled = s_fixedTime = s_fixedAccum = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Where log lines go (standard output unless the host or a test redirects it).</summary>
        public static Action<LogType, string> Sink = (type, text) => Console.WriteLine(Prefix(type) + text);

        static string Prefix(LogType t) => t == LogType.Log ? "[log] " : t == LogType.Warning ? "[warn] " : "[error] ";

        public static void Log(object message) => Sink(LogType.Log, message?.ToString() ?? "Null");
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Sink(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Sink(LogType.Error, message?.ToString() ?? "Null");
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) => Sink(LogType.Exception, e.ToString());
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, Switch = 32 }

    public static class Application
    {
        static string s_dataPath;
        /// <summary>The data folder (--data DIR of the host, or a test's own); created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                s_dataPath ??= Path.GetFullPath("userdata");
                Directory.CreateDirectory(s_dataPath);
                return s_dataPath;
            }
            set => s_dataPath = Path.GetFullPath(value);
        }
        public static bool isEditor { get; set; }
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        /// <summary>
        /// The platform is always a Linux editor or player here, whatever machine runs the code,
        /// unlike Unity, which reports the real platform.
        /// </summary>
        public static RuntimePlatform platform => isEditor ? RuntimePlatform.LinuxEditor : RuntimePlatform.LinuxPlayer;
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>
        /// This records and logs the address instead of opening it in the system browser as Unity
        /// does.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Debug.Log("OpenURL " + url);
        }

        public static void Quit() => Engine.Quit();
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    /// <summary>The player's screen; like Unity's player it keeps the chosen resolution and mode in PlayerPrefs.</summary>
    public static class Screen
    {
        const string WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height", ModeKey = "Screenmanager Fullscreen mode";
        static string s_loadedFor;
        static int s_width, s_height;
        static FullScreenMode s_mode;

        static void Ensure()
        {
            if (s_loadedFor == Application.persistentDataPath) return;
            s_loadedFor = Application.persistentDataPath;
            s_width = PlayerPrefs.GetInt(WidthKey, 1920);
            s_height = PlayerPrefs.GetInt(HeightKey, 1080);
            s_mode = (FullScreenMode)PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.FullScreenWindow);
        }

        public static int width { get { Ensure(); return s_width; } }
        public static int height { get { Ensure(); return s_height; } }
        public static FullScreenMode fullScreenMode { get { Ensure(); return s_mode; } set => SetResolution(width, height, value); }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// This is a fixed list of four 60 Hz modes, unlike Unity, which lists the modes the
        /// display supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { (1280, 720), (1366, 768), (1600, 900), (1920, 1080) }
            .Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = 60 }).ToArray();
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            Ensure();
            s_width = w; s_height = h; s_mode = mode;
            PlayerPrefs.SetInt(WidthKey, w);
            PlayerPrefs.SetInt(HeightKey, h);
            PlayerPrefs.SetInt(ModeKey, (int)mode);
        }
        public static void SetResolution(int w, int h, bool full) => SetResolution(w, h, full ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        internal static void Reset() => s_loadedFor = null;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "device-" + Environment.MachineName.ToLowerInvariant();
    }

    /// <summary>An orthographic camera at the origin: a world unit is a screen pixel, centred on the screen.</summary>
    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")) ?? Object.FindObjectOfType<Camera>();
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float depth { get; set; }

        /// <summary>
        /// The conversions use only the transform and the screen size, and rect and depth are
        /// ignored, unlike Unity's cameras, whose viewport rect and projection shape the result.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) => (Vector3)(Vector2)transform.InverseTransformPoint(p) + new Vector3(Screen.width / 2f, Screen.height / 2f, p.z);
        public Vector3 ScreenToWorldPoint(Vector3 p) => transform.TransformPoint(new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, 0)) + new Vector3(0, 0, p.z);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }

    /// <summary>Keyboard and mouse state that the host sets; a press lasts one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>(), s_held = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_nextDown = new HashSet<KeyCode>(), s_nextUp = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; } = new Vector3(960f, 540f, 0);

        static readonly HashSet<KeyCode> s_tapped = new HashSet<KeyCode>(), s_nextTap = new HashSet<KeyCode>();

        /// <summary>Host: the key goes down next frame and comes up the frame after.</summary>
        public static void Press(KeyCode key) { s_nextDown.Add(key); s_nextTap.Add(key); }
        /// <summary>Host: the key goes down (or up) next frame and stays so.</summary>
        public static void Hold(KeyCode key, bool held) { if (held) s_nextDown.Add(key); else s_nextUp.Add(key); }

        internal static void BeginFrame()
        {
            s_down.Clear(); s_up.Clear();
            foreach (KeyCode k in s_tapped.Concat(s_nextUp)) if (s_held.Remove(k)) s_up.Add(k);
            foreach (KeyCode k in s_nextDown) { s_down.Add(k); s_held.Add(k); }
            s_tapped.Clear(); s_tapped.UnionWith(s_nextTap);
            s_nextDown.Clear(); s_nextUp.Clear(); s_nextTap.Clear();
        }

        internal static void Reset() { mousePosition = new Vector3(960f, 540f, 0); s_down.Clear(); s_held.Clear(); s_up.Clear(); s_nextDown.Clear(); s_nextUp.Clear(); s_tapped.Clear(); s_nextTap.Clear(); }

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
        public static bool anyKeyDown => s_down.Count > 0;
    }
}
