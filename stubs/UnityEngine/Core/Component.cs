// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and the coroutine yield types (engine not available
// here): Unity's message methods are found by reflection and called as Unity's player loop does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject => mGameObject;
        public Transform transform => mGameObject.mTransform;
        /// <summary>
        /// Any string is stored as the tag in this stub, unlike Unity, whose setter throws for a
        /// tag that is not defined in the project.
        /// </summary>
        public string tag { get => mGameObject.mTag; set => mGameObject.mTag = value; }

        public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }

        internal virtual void ResetCopy() { }

        internal virtual void DestroyComponent()
        {
            mDestroyed = true;
            mGameObject.mComponents.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool mEnabled = true;

        public bool enabled
        {
            get => mEnabled;
            set { if (mEnabled == value) return; mEnabled = value; if (this is MonoBehaviour mb) mb.Sync(); }
        }

        public bool isActiveAndEnabled => mEnabled && (object)mGameObject != null && mGameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy }
        static readonly Dictionary<Type, MethodInfo[]> sMessages = new Dictionary<Type, MethodInfo[]>();

        internal bool mAwoken, mOn, mStarted;

        internal override void ResetCopy() { mAwoken = mOn = mStarted = false; }

        internal static MethodInfo[] Messages(Type type)
        {
            if (sMessages.TryGetValue(type, out MethodInfo[] found)) return found;
            string[] names = Enum.GetNames(typeof(Msg));
            found = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
                for (Type t = type; found[i] == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    found[i] = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return sMessages[type] = found;
        }

        // Calls a message method if the type has one; an exception is logged and the caller goes on, as in Unity.
        internal void Call(Msg msg)
        {
            MethodInfo m = Messages(GetType())[(int)msg];
            if (m == null) return;
            try
            {
                if (m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator routine) StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Awake once the object is live (in the scene and active in the hierarchy), then OnEnable/OnDisable whenever
        // "live and enabled" changes. Coroutines stop when the object stops being live.
        internal void Sync()
        {
            GameObject go = mGameObject;
            bool live = !mDestroyed && !go.mDestroyed && go.activeInHierarchy && go.InScene;
            if (live && !mAwoken)
            {
                mAwoken = true;
                MethodInfo[] m = Messages(GetType());
                if (m[(int)Msg.Start] != null || m[(int)Msg.Update] != null || m[(int)Msg.LateUpdate] != null || m[(int)Msg.FixedUpdate] != null)
                    EngineLoop.sBehaviours.Add(this);
                Call(Msg.Awake);
                live = !mDestroyed && !go.mDestroyed && go.activeInHierarchy && go.InScene;
            }
            bool on = live && mEnabled && mAwoken;
            if (on != mOn) { mOn = on; Call(on ? Msg.OnEnable : Msg.OnDisable); }
            if (!live && mAwoken) StopAllCoroutines();
        }

        internal override void DestroyComponent()
        {
            if (mDestroyed) return;
            if (mOn) { mOn = false; Call(Msg.OnDisable); }
            if (mAwoken) Call(Msg.OnDestroy);
            StopAllCoroutines();
            base.DestroyComponent();
        }

        // Runs the routine up to its first yield now, then once a frame after Update (see EngineLoop).
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!mGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            EngineLoop.sCoroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.sCoroutines)
                if (c.mOwner == this) c.mDone = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineLoop.sCoroutines)
                if (c.mOwner == this && c.mRoutine == routine) c.mDone = true;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.mOwner == this) routine.mDone = true; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float mSeconds;
        public WaitForSeconds(float seconds) { mSeconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // A running coroutine: a stack of IEnumerators (a yielded IEnumerator runs nested) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour mOwner;
        internal readonly IEnumerator mRoutine;
        readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal object mWait;
        double mResume;
        internal int mFrame = -1;
        internal bool mDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { mOwner = owner; mRoutine = routine; mStack.Push(routine); }

        internal bool Ready
        {
            get
            {
                // A yielded WaitForEndOfFrame falls to the default case and counts as ready at
                // once, exactly like yield return null in this stub, unlike Unity, which resumes
                // it at the end of the current frame after rendering.
                switch (mWait)
                {
                    case WaitForSeconds _: return Time.sTime >= mResume;
                    case Coroutine c: return c.mDone;
                    case AsyncOperation op: return op.isDone;
                    default: return true;
                }
            }
        }

        internal void Step()
        {
            mFrame = Time.frameCount;
            while (!mDone)
            {
                IEnumerator top = mStack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); mDone = true; return; }
                if (!more)
                {
                    mStack.Pop();
                    if (mStack.Count == 0) mDone = true;
                    continue;
                }
                mWait = top.Current;
                if (mWait is IEnumerator nested) { mStack.Push(nested); continue; }
                if (mWait is WaitForSeconds w) mResume = Time.sTime + w.mSeconds;
                return;
            }
        }
    }
}
