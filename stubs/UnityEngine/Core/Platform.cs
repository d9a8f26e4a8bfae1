// Stand-in for UnityEngine.Input, KeyCode, Touch, Screen, Resolution, Application, RuntimePlatform, Debug and
// PlayerPrefs (engine not available here): input is set by the player program; nothing is shown or opened.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>
    /// Keyboard and mouse state. Stand-in-only setters for the player program and tests: PressKey (down this frame,
    /// up the next), SetKey (held or released from now on), SetMouseButton (likewise, buttons 0-2), SetMousePosition
    /// (pixels, origin bottom left). Down/up flags last one frame (EngineLoop.RunFrame clears them at its end).
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>(), sDown = new HashSet<KeyCode>(), sUp = new HashSet<KeyCode>(), sRelease = new HashSet<KeyCode>();
        static Vector3 sMouse;

        public static bool GetKey(KeyCode key) { return sHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return sUp.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static Vector3 mousePosition => sMouse;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }

        public static void PressKey(KeyCode key) { SetKey(key, true); sRelease.Add(key); }
        public static void SetKey(KeyCode key, bool held)
        {
            sRelease.Remove(key);
            if (held && sHeld.Add(key)) sDown.Add(key);
            if (!held && sHeld.Remove(key)) sUp.Add(key);
        }
        public static void SetMouseButton(int button, bool held) { SetKey(KeyCode.Mouse0 + button, held); }
        public static void SetMousePosition(Vector3 position) { sMouse = position; }

        internal static void EndFrame()
        {
            sDown.Clear();
            sUp.Clear();
            foreach (KeyCode k in sRelease) if (sHeld.Remove(k)) sUp.Add(k);
            sRelease.Clear();
        }

        internal static void Reset() { sHeld.Clear(); sDown.Clear(); sUp.Clear(); sRelease.Clear(); sMouse = Vector3.zero; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 } };
        /// <summary>
        /// Width and height change at once, while Unity applies a new resolution at the end of the
        /// frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public static class Application
    {
        /// <summary>Stand-in only: every url given to OpenURL, in order (nothing is opened).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Always WindowsPlayer and never the editor, whatever the host machine is.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Built from the current directory, while a Unity Windows player uses the StreamingAssets
        /// folder inside its data folder.
        /// </summary>
        public static string streamingAssetsPath => Environment.CurrentDirectory.Replace("\\", "/") + "/StreamingAssets";

        public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("OpenURL: " + url); }
        public static void Quit() { EngineLoop.QuitRequested = true; }
    }

    public static class Debug
    {
        static readonly object sLock = new object();

        static void Write(string prefix, string text) { lock (sLock) Console.WriteLine(prefix + text); }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write("", Text(message)); }
        public static void LogWarning(object message) { Write("[Warning] ", Text(message)); }
        public static void LogError(object message) { Write("[Error] ", Text(message)); }
        public static void LogException(Exception exception)
        {
            // The game's frames only: those of the reflection call into a message method are left out.
            List<string> frames = new List<string>();
            foreach (string line in (exception.StackTrace ?? "").Split('\n'))
                if (!line.Contains(" System.Reflection.") && !line.Contains("InvokeStub_") && !line.Contains("UnityEngine.MonoBehaviour.Call")) frames.Add(line.TrimEnd());
            Write("[Error] ", exception.GetType().Name + ": " + exception.Message + "\n" + string.Join("\n", frames));
        }
    }

    // Kept in PlayerPrefs.txt in the current directory (one "key<TAB>value" a line), written by Save().
    public static class PlayerPrefs
    {
        /// <summary>
        /// Read lazily from the text file instead of the registry that Unity uses for Windows
        /// players; EngineLoop.Reset sets this to null, so the next access reads the file again.
        /// </summary>
        internal static Dictionary<string, string> sValues;
        const string File = "PlayerPrefs.txt";

        static Dictionary<string, string> Values
        {
            get
            {
                if (sValues != null) return sValues;
                sValues = new Dictionary<string, string>();
                if (System.IO.File.Exists(File))
                    foreach (string line in System.IO.File.ReadAllLines(File))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) sValues[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                return sValues;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Values) lines.Add(kv.Key + "\t" + kv.Value);
            System.IO.File.WriteAllLines(File, lines);
        }
    }
}
