// Stand-in for Unity's player loop and scene (engine not available here): EngineLoop is stand-in-only; the player
// program and the tests drive frames through it. Also SceneManager (UnityEngine.SceneManagement).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: runs frames as Unity's player loop does and owns the scene.
    /// RunFrame(dt): advances Time by dt (the real elapsed time, as the player measures it), completes pending async
    /// operations (scene loads, bundle and web requests), calls Start on new behaviours, runs the due fixed steps
    /// (FixedUpdate, then Physics.Simulate), then Update, coroutines, LateUpdate, WaitForEndOfFrame coroutines, the
    /// destroys that are due, and clears the one-frame input flags.
    /// QuitRequested: set by Application.Quit(). Reset(): destroys every object (OnDisable/OnDestroy run) and resets
    /// Time, Input, Screen, Application, PlayerPrefs' cache, caches and this loop, for the next run in one process.
    /// NewScene(name): what a scene load does: destroys the roots not kept by DontDestroyOnLoad, creates "Main Camera"
    /// (tag MainCamera, Camera, AudioListener) and "Directional Light" (Light), then raises SceneLoaded(name).
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> sRoots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, double>> sPendingDestroy = new List<KeyValuePair<Object, double>>();

        public static bool QuitRequested { get; set; }

        /// <summary>Raised after NewScene has made the new scene, with its name (e.g. so a map's objects can be added).</summary>
        public static event Action<string> SceneLoaded;

        public static void RunFrame(float deltaTime)
        {
            Time.frameCount++;
            Time.sDelta = deltaTime;
            Time.sTime += deltaTime;
            AsyncOperation.TickAll();
            Pass(MonoBehaviour.Msg.Start);
            while (Time.sFixedTime + Time.fixedDeltaTime <= Time.sTime)
            {
                Time.sFixedTime += Time.fixedDeltaTime;
                Time.sInFixed = true;
                Pass(MonoBehaviour.Msg.FixedUpdate);
                try { Physics.Simulate(Time.fixedDeltaTime); } catch (Exception e) { Debug.LogException(e); }
                Time.sInFixed = false;
            }
            Pass(MonoBehaviour.Msg.Update);
            StepCoroutines(false);
            Pass(MonoBehaviour.Msg.LateUpdate);
            StepCoroutines(true);
            List<Object> due = new List<Object>();
            sPendingDestroy.RemoveAll(p => { if (p.Value > Time.sTime) return false; due.Add(p.Key); return true; });
            foreach (Object o in due) Object.DestroyNow(o);
            sBehaviours.RemoveAll(b => b.mDestroyed);
            sCoroutines.RemoveAll(c => c.mDone);
            Input.EndFrame();
        }

        static void Pass(MonoBehaviour.Msg msg)
        {
            foreach (MonoBehaviour b in sBehaviours.ToArray())
            {
                if (!b.mOn || b.mDestroyed) continue;
                if (!b.mStarted) { b.mStarted = true; b.Call(MonoBehaviour.Msg.Start); }
                if (msg != MonoBehaviour.Msg.Start && b.mOn && !b.mDestroyed) b.Call(msg);
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in sCoroutines.ToArray())
            {
                if (c.mDone) continue;
                if (c.mOwner.mDestroyed || !c.mOwner.mGameObject.activeInHierarchy) { c.mDone = true; continue; }
                if (endOfFrame != c.mWait is WaitForEndOfFrame) continue;
                if (!endOfFrame && (c.mFrame == Time.frameCount || !c.Ready)) continue;
                c.Step();
            }
        }

        public static void NewScene(string name = "")
        {
            foreach (GameObject root in sRoots.ToArray())
                if (!root.mKeep) root.DestroyTree(true);
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 1f, -10f);
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();
            GameObject light = new GameObject("Directional Light");
            light.transform.rotation = Quaternion.Euler(new Vector3(50f, -30f, 0f));
            light.transform.position = new Vector3(0f, 3f, 0f);
            light.AddComponent<Light>().type = LightType.Directional;
            SceneLoaded?.Invoke(name);
        }

        public static void Reset()
        {
            foreach (GameObject root in sRoots.ToArray()) root.DestroyTree(true);
            sRoots.Clear();
            sBehaviours.Clear();
            sCoroutines.Clear();
            sPendingDestroy.Clear();
            Physics.sColliders.Clear();
            Physics.sBodies.Clear();
            AsyncOperation.sPending.Clear();
            Resources.sCache.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Screen.SetResolution(1280, 720, false);
            Application.targetFrameRate = -1;
            Application.OpenedURLs.Clear();
            PlayerPrefs.sValues = null;
        }
    }

    public static class Time
    {
        internal static double sTime, sFixedTime;
        internal static float sDelta;
        internal static bool sInFixed;
        static System.Diagnostics.Stopwatch sClock = System.Diagnostics.Stopwatch.StartNew();

        public static float deltaTime => sInFixed ? fixedDeltaTime : sDelta;
        public static float unscaledDeltaTime => sDelta;
        public static float time => (float)(sInFixed ? sFixedTime : sTime);
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)sClock.Elapsed.TotalSeconds;

        internal static void Reset()
        {
            sTime = sFixedTime = 0;
            sDelta = 0f;
            sInFixed = false;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            sClock.Restart();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Completes on a following frame: the scene is then replaced by a new, empty one (EngineLoop.NewScene).
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return new AsyncOperation(() => { EngineLoop.NewScene(sceneName); return true; });
        }
    }
}
