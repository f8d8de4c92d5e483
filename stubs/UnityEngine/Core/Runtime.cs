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
        public static float time => (float)Engine.time;
        public static float unscaledTime => (float)Engine.unscaledTime;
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

    /// <summary>
    /// Only six keys exist here, numbered 0 to 5; Unity's KeyCode has many more, with other values
    /// (A is 97), so casts to or from int differ.
    /// </summary>
    public enum KeyCode { A, D, S, W, Escape, LeftShift }

    public static class Input
    {
        internal static Touch[] touchesNow = new Touch[0];
        internal static readonly bool[] mouseNow = new bool[3], mousePrev = new bool[3];
        internal static HashSet<KeyCode> keysNow = new HashSet<KeyCode>();
        internal static Vector3 mousePos, accel;

        public static Vector3 mousePosition => mousePos;
        public static Vector3 acceleration => accel;
        public static int touchCount => touchesNow.Length;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchesNow.Length) throw new ArgumentException("Index out of bounds.");
            return touchesNow[index];
        }

        // No axis is set up: every axis reads 0.
        public static float GetAxis(string axisName) => 0f;

        public static bool GetKey(KeyCode key) => keysNow.Contains(key);

        public static bool GetMouseButton(int button) => Button(button) && mouseNow[button];
        public static bool GetMouseButtonDown(int button) => Button(button) && mouseNow[button] && !mousePrev[button];
        public static bool GetMouseButtonUp(int button) => Button(button) && !mouseNow[button] && mousePrev[button];

        static bool Button(int b) => b >= 0 && b < 3;

        internal static void EndFrame() => Array.Copy(mouseNow, mousePrev, 3);

        internal static void Clear()
        {
            touchesNow = new Touch[0];
            Array.Clear(mouseNow, 0, 3);
            Array.Clear(mousePrev, 0, 3);
            keysNow.Clear();
            mousePos = accel = Vector3.zero;
        }
    }

    public static class Screen
    {
        public static int width => Engine.ScreenWidth;
        public static int height => Engine.ScreenHeight;
    }

    /// <summary>
    /// Three platforms only, numbered from 0, unlike Unity's longer enum with other values.
    /// </summary>
    public enum RuntimePlatform { IPhonePlayer, Android, LinuxEditor }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage { English, German, French, Japanese }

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
                // Unlike Unity's fixed per-application folder, the fallback path contains the
                // process id, so a later run does not find data saved there.
                string path = Engine.PersistentDataPath ?? (defaultDataPath ??=
                    Path.Combine(Path.GetTempPath(), "standin-persistent-data-" + Environment.ProcessId));
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only logs the URL, where Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Engine.Log("OpenURL", url);
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Engine.Log("Log", Text(message));
        public static void LogWarning(object message) => Engine.Log("Warning", Text(message));
        public static void LogError(object message) => Engine.Log("Error", Text(message));
        public static void LogException(Exception exception) => Engine.Log("Exception", exception.ToString());

        public static void DrawLine(Vector3 start, Vector3 end) { }
    }
}
