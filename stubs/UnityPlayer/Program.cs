// Stand-in for the Unity engine's player executable (the engine is not available here): it loads the boot scene the
// game expects (EventSystem, Canvas, Main), runs frames on the real clock until the game quits, and stands in for the
// screen, mouse and keyboard with typed commands, one a line on standard input:
//   show | click PATH | type PATH TEXT | key NAME [SECONDS] | wait SECONDS | quit   (PATH#N: the N-th of several)
//   drag PATH1 PATH2   (the object at PATH1 dragged and dropped on the one at PATH2, e.g. inventory slots)
//   press X Y [SECONDS] [right] | drag X1 Y1 X2 Y2 [SECONDS]   (the pointer at a screen position, pixels from the
//   bottom left: pressed there and held SECONDS, or released at once (a tap); drag presses at X1 Y1 and moves to X2 Y2
//   over SECONDS (default 0.5), then releases. Placeholder screens have no extent, so what is hit is the screen-wide
//   layer: the backmost active object under the Canvas that takes pointer presses)
// Its first argument reaches the game as System.Environment.GetCommandLineArgs()[1], as Unity hands it on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityPlayer
{
    public static class Program
    {
        static readonly Stopwatch sClock = Stopwatch.StartNew();
        static double sLastFrame;

        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            BlockingCollection<string> commands = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Boot();
            while (!EngineLoop.QuitRequested)
            {
                string command;
                if (commands.TryTake(out command, FrameTime()))
                {
                    if (!Execute(command.Trim())) break;
                }
                else if (commands.IsCompleted) break;
                Frame();
            }
            // As the player does on quit: every object is destroyed, so Main.OnDestroy shuts the game down.
            EngineLoop.Reset();
            return 0;
        }

        /// <summary>Loads the boot scene and runs its first frame.</summary>
        public static void Boot()
        {
            EngineLoop.SceneLoaded += AddSceneContent;
            new GameObject("EventSystem").AddComponent<EventSystem>();
            new GameObject("Canvas").AddComponent<Canvas>();
            new GameObject("Main").AddComponent<global::Main>();
            sLastFrame = sClock.Elapsed.TotalSeconds;
            Frame();
        }

        /// <summary>
        /// Scene bundles are not here, so a loaded scene is the engine's empty one. What every scene of the game
        /// holds besides its art goes in with it: the navigation info the map scenes carry, here an empty graph.
        /// </summary>
        static void AddSceneContent(string scene)
        {
            new GameObject("NavigationInfo").AddComponent<CS.NavigationInfoKeeper>().mGraphText = "{\"mGraphs\":[]}";
        }

        /// <summary>The frame time the game asks for through Application.targetFrameRate.</summary>
        static int FrameTime()
        {
            int rate = UnityEngine.Application.targetFrameRate > 0 ? UnityEngine.Application.targetFrameRate : 60;
            return Math.Max(1, 1000 / rate);
        }

        public static void Frame()
        {
            double now = sClock.Elapsed.TotalSeconds;
            EngineLoop.RunFrame((float)(now - sLastFrame));
            sLastFrame = now;
        }

        public static void RunFor(double seconds)
        {
            double end = sClock.Elapsed.TotalSeconds + seconds;
            while (!EngineLoop.QuitRequested && sClock.Elapsed.TotalSeconds < end)
            {
                Thread.Sleep(FrameTime());
                Frame();
            }
        }

        /// <summary>Runs one typed command; false ends the run.</summary>
        public static bool Execute(string command)
        {
            if (command.Length == 0) return true;
            string[] parts = command.Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "show":
                    Show();
                    break;
                case "click":
                    {
                        GameObject target = FindTarget(arg, go => EventSystem.IsHit(go));
                        if (target != null) EventSystem.Click(target);
                        break;
                    }
                case "type":
                    {
                        string[] pathText = arg.Split(new[] { ' ' }, 2);
                        GameObject target = FindTarget(pathText[0], go => go.GetComponents<InputField>().Length > 0);
                        if (target == null) break;
                        // The text is committed with Return, as a user ends an edit.
                        Input.SetKey(KeyCode.Return, true);
                        target.GetComponents<InputField>()[0].TypeText(pathText.Length > 1 ? pathText[1] : "");
                        Input.SetKey(KeyCode.Return, false);
                        break;
                    }
                case "key":
                    {
                        string[] keyTime = arg.Split(' ');
                        KeyCode key;
                        if (!Enum.TryParse(keyTime[0], true, out key)) { Console.WriteLine("key: unknown key " + keyTime[0]); break; }
                        if (keyTime.Length > 1)
                        {
                            Input.SetKey(key, true);
                            RunFor(Seconds(keyTime[1]));
                            Input.SetKey(key, false);
                        }
                        else Input.PressKey(key);
                        break;
                    }
                case "press":
                case "drag":
                    {
                        string[] a = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts[0] == "drag" && a.Length == 2)
                        {
                            GameObject from = FindTarget(a[0], go => EventSystem.IsHit(go)), to = from != null ? FindTarget(a[1], go => EventSystem.IsHit(go)) : null;
                            if (to != null) EventSystem.Drag(from, to);
                            break;
                        }
                        int n = parts[0] == "press" ? 2 : 4;
                        if (a.Length < n) { Console.WriteLine(parts[0] + ": needs " + n + " coordinates"); break; }
                        PointerEventData.InputButton button = a[a.Length - 1] == "right" ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left;
                        GameObject target = PointerTarget();
                        Input.SetMousePosition(new Vector3((float)Seconds(a[0]), (float)Seconds(a[1]), 0f));
                        Input.SetMouseButton((int)button, true);
                        if (target != null && EventSystem.PointerEnter(target)) EventSystem.PointerDown(target, button);
                        double hold = a.Length > n && a[n] != "right" ? Seconds(a[n]) : n == 4 ? 0.5 : 0;
                        if (n == 4)
                            for (double start = sClock.Elapsed.TotalSeconds, t = 0; t < 1; t = Math.Min(1, (sClock.Elapsed.TotalSeconds - start) / hold))
                            {
                                Thread.Sleep(FrameTime());
                                Input.SetMousePosition(Vector3.Lerp(new Vector3((float)Seconds(a[0]), (float)Seconds(a[1]), 0f),
                                    new Vector3((float)Seconds(a[2]), (float)Seconds(a[3]), 0f), (float)t));
                                Frame();
                            }
                        else RunFor(hold);
                        if (target != null) EventSystem.PointerUp(target);
                        Input.SetMouseButton((int)button, false);
                        break;
                    }
                case "wait":
                    RunFor(Seconds(arg));
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown command: " + command);
                    break;
            }
            return true;
        }

        static double Seconds(string text)
        {
            double seconds;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ? seconds : 0;
        }

        static Transform CanvasRoot()
        {
            GameObject canvas = GameObject.Find("Canvas");
            return canvas != null ? canvas.transform : null;
        }

        /// <summary>Active objects under the Canvas, depth first, with their paths below it.</summary>
        static IEnumerable<KeyValuePair<string, GameObject>> Walk(Transform parent, string prefix)
        {
            foreach (Transform child in parent)
            {
                if (!child.gameObject.activeSelf) continue;
                string path = prefix + child.name;
                yield return new KeyValuePair<string, GameObject>(path, child.gameObject);
                foreach (KeyValuePair<string, GameObject> entry in Walk(child, path + "/")) yield return entry;
            }
        }

        static void Show()
        {
            Transform root = CanvasRoot();
            Console.WriteLine("--- show ---");
            if (root == null) return;
            foreach (KeyValuePair<string, GameObject> entry in Walk(root, ""))
            {
                // GetComponents: on a placeholder, GetComponent would add what it asks for.
                foreach (Text text in entry.Value.GetComponents<Text>())
                    if (text.enabled && !string.IsNullOrEmpty(text.text))
                        Console.WriteLine(entry.Key + ": " + text.text.Replace("\n", "\\n"));
                if (entry.Value.GetComponents<Button>().Length > 0)
                    Console.WriteLine("[button] " + entry.Key);
            }
            Console.WriteLine("--- end ---");
        }

        /// <summary>The backmost active object under the Canvas with an enabled pointer-press handler, or null.</summary>
        static GameObject PointerTarget()
        {
            Transform root = CanvasRoot();
            if (root != null)
                foreach (KeyValuePair<string, GameObject> entry in Walk(root, ""))
                    foreach (Component c in entry.Value.GetComponents<Component>())
                        if (c is IPointerDownHandler && (!(c is Behaviour b) || b.isActiveAndEnabled) && EventSystem.IsHit(entry.Value))
                            return entry.Value;
            Console.WriteLine("nothing takes pointer presses");
            return null;
        }

        /// <summary>
        /// The object whose path under the Canvas ends with PATH; of several, the last one, which Unity draws on top.
        /// PATH#N picks the N-th of them (from 1) in the order `show` lists them, for siblings of the same name.
        /// </summary>
        static GameObject FindTarget(string path, Func<GameObject, bool> usable)
        {
            int n = 0, hash = path.LastIndexOf('#');
            if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n)) path = path.Substring(0, hash);
            Transform root = CanvasRoot();
            GameObject found = null;
            if (root != null)
                foreach (KeyValuePair<string, GameObject> entry in Walk(root, ""))
                    if (("/" + entry.Key).EndsWith("/" + path, StringComparison.Ordinal) && usable(entry.Value))
                    {
                        found = entry.Value;
                        if (--n == 0) break;
                    }
            if (n > 0) found = null;
            if (found == null) Console.WriteLine("no active object at " + path);
            return found;
        }
    }
}
