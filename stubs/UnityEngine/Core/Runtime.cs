// Part of the stand-in for Unity's engine: Time, Input (with Touch, TouchPhase, KeyCode), Screen,
// Application, Debug and their enums. Values come from the frame loop and the host (see Engine).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => Engine.inFixed ? Engine.fixedDeltaTime : Engine.frameDelta;
        public static float unscaledDeltaTime => Engine.FrameStep;
        public static float fixedDeltaTime { get => Engine.fixedDeltaTime; set => Engine.fixedDeltaTime = value; }
        public static float time => (float)Engine.time;
        public static float unscaledTime => (float)Engine.unscaledTime;
        public static float realtimeSinceStartup => (float)Engine.unscaledTime;
        public static float timeSinceLevelLoad => (float)Engine.levelTime;
        public static int frameCount => Engine.frameCount;
        public static float timeScale { get => Engine.timeScale; set => Engine.timeScale = Math.Max(0f, value); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public static class Input
    {
        internal static Touch[] touchesNow = new Touch[0];
        internal static readonly bool[] mouseNow = new bool[3], mousePrev = new bool[3];
        internal static HashSet<KeyCode> keysNow = new HashSet<KeyCode>(), keysPrev = new HashSet<KeyCode>();
        internal static Vector3 mousePos, accel;
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition => mousePos;
        public static Vector3 acceleration => accel;
        public static int touchCount => touchesNow.Length;
        public static Touch[] touches => (Touch[])touchesNow.Clone();

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchesNow.Length) throw new ArgumentException("Index out of bounds.");
            return touchesNow[index];
        }

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static bool GetKey(KeyCode key) => Mouse(key, out int b) ? mouseNow[b] : keysNow.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Mouse(key, out int b) ? GetMouseButtonDown(b) : keysNow.Contains(key) && !keysPrev.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Mouse(key, out int b) ? GetMouseButtonUp(b) : !keysNow.Contains(key) && keysPrev.Contains(key);

        public static bool GetMouseButton(int button) => Button(button) && mouseNow[button];
        public static bool GetMouseButtonDown(int button) => Button(button) && mouseNow[button] && !mousePrev[button];
        public static bool GetMouseButtonUp(int button) => Button(button) && !mouseNow[button] && mousePrev[button];

        static bool Button(int b) => b >= 0 && b < 3;

        static bool Mouse(KeyCode key, out int button)
        {
            button = key - KeyCode.Mouse0;
            return key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2;
        }

        internal static void EndFrame()
        {
            keysPrev = new HashSet<KeyCode>(keysNow);
            Array.Copy(mouseNow, mousePrev, 3);
        }

        internal static void Clear()
        {
            touchesNow = new Touch[0];
            Array.Clear(mouseNow, 0, 3);
            Array.Clear(mousePrev, 0, 3);
            keysNow.Clear(); keysPrev.Clear(); axes.Clear();
            mousePos = accel = Vector3.zero;
        }
    }

    public static class Screen
    {
        public static int width => Engine.ScreenWidth;
        public static int height => Engine.ScreenHeight;
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }

    public static class Application
    {
        static string defaultDataPath;

        public static RuntimePlatform platform => Engine.Platform;
        public static bool isEditor => Engine.IsEditor;
        public static SystemLanguage systemLanguage => Engine.SystemLanguage;
        public static NetworkReachability internetReachability => Engine.InternetReachability;

        // The host's or a test's folder; else a folder of this process under the temp folder.
        public static string persistentDataPath
        {
            get
            {
                string path = Engine.PersistentDataPath ?? (defaultDataPath ??=
                    Path.Combine(Path.GetTempPath(), "standin-persistent-data-" + Environment.ProcessId));
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url) => Engine.Log("OpenURL", url);
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Engine.Log("Log", Text(message));
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Engine.Log("Warning", Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Engine.Log("Error", Text(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Engine.Log("Exception", exception.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}
