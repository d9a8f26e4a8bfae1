// Stand-in for UnityEngine.GameObject (engine not available here): components, active flags, tag/layer, Find, and the
// lenient placeholder hierarchy (GetComponent<T> adds a missing concrete T there).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates UnityEngine.GameObject over the loop's root list, keeping components, activation
    /// and destruction in step through SyncTree and DestroyTree; objects made from blank assets are
    /// lenient, so GetComponent adds a missing component, which Unity never does.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal readonly RectTransform mTransform;
        internal bool mActiveSelf = true;
        internal bool mSceneRoot;   // a root that belongs to the scene (not an asset)
        internal bool mPlaceholder; // made from a blank asset: Find and GetComponent create what is missing
        internal bool mKeep;        // DontDestroyOnLoad
        internal string mTag = "Untagged";
        internal int mLayer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool scene)
        {
            mName = name;
            mSceneRoot = scene;
            // Every object gets a RectTransform here, while Unity gives a plain Transform unless
            // the object is a UI element.
            mTransform = new RectTransform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            if (scene) EngineLoop.sRoots.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => mTransform;
        public bool activeSelf => mActiveSelf;
        public bool activeInHierarchy => mActiveSelf && ((object)mTransform.mParent == null || mTransform.mParent.mGameObject.activeInHierarchy);
        /// <summary>
        /// Any string is accepted as a tag, while Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get => mTag; set => mTag = value; }
        public int layer { get => mLayer; set => mLayer = value; }

        internal bool InScene => (object)mTransform.mParent != null ? mTransform.mParent.mGameObject.InScene : mSceneRoot;
        internal bool IsPlaceholder => mPlaceholder || ((object)mTransform.mParent != null && mTransform.mParent.mGameObject.IsPlaceholder);

        public void SetActive(bool value)
        {
            if (mActiveSelf == value) return;
            mActiveSelf = value;
            SyncTree();
        }

        // ---- Components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            // Asking for a Transform returns the existing one here, while Unity refuses to add a
            // second Transform and returns null.
            if (typeof(Transform).IsAssignableFrom(type)) return mTransform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && (object)Find(t) == null) AddComponent(t);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.mGameObject = this;
            mComponents.Add(c);
            if (c is MonoBehaviour mb) mb.Sync();
            return c;
        }

        Component Find(Type type)
        {
            foreach (Component c in mComponents)
                if (type.IsInstanceOfType(c) && !c.mDestroyed) return c;
            return null;
        }

        public Component GetComponent(Type type)
        {
            Component c = Find(type);
            // On a placeholder, a missing concrete component is created and returned, where Unity
            // would return null.
            if ((object)c == null && IsPlaceholder && !type.IsAbstract && !type.IsInterface && type != typeof(Component)
                && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && typeof(Component).IsAssignableFrom(type))
                c = AddComponent(type);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in mComponents)
                if (c is T t && !c.mDestroyed) found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(found, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = mTransform; (object)t != null; t = t.mParent)
                if (t.mGameObject.activeInHierarchy)
                    foreach (Component c in t.mGameObject.mComponents)
                        if (c is T found && !c.mDestroyed) return found;
            return default;
        }

        internal void Collect<T>(List<T> found, bool includeInactive)
        {
            foreach (Component c in mComponents)
                if (c is T t && !c.mDestroyed) found.Add(t);
            foreach (Transform child in mTransform.mChildren)
                if (includeInactive || child.mGameObject.mActiveSelf) child.mGameObject.Collect(found, includeInactive);
        }

        // ---- Find: an active scene object by name, or by path "a/b/c" (a leading '/' means from a root) ----
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject root in EngineLoop.sRoots.ToArray())
            {
                GameObject found = root.FindActive(parts, name.StartsWith("/"));
                if ((object)found != null) return found;
            }
            return null;
        }

        GameObject FindActive(string[] parts, bool rootOnly)
        {
            if (!mActiveSelf) return null;
            if (mName == parts[0])
            {
                Transform t = mTransform;
                for (int i = 1; i < parts.Length && (object)t != null; i++)
                {
                    Transform next = null;
                    foreach (Transform c in t.mChildren)
                        if (c.mGameObject.mName == parts[i] && c.mGameObject.mActiveSelf) { next = c; break; }
                    t = next;
                }
                if ((object)t != null) return t.mGameObject;
            }
            if (rootOnly) return null;
            foreach (Transform child in mTransform.mChildren.ToArray())
            {
                GameObject found = child.mGameObject.FindActive(parts, false);
                if ((object)found != null) return found;
            }
            return null;
        }

        // ---- Life cycle ----
        // Brings every MonoBehaviour below here in line with its active/enabled state (Awake, OnEnable, OnDisable).
        internal void SyncTree()
        {
            if (mDestroyed) return;
            foreach (Component c in mComponents.ToArray())
                if (c is MonoBehaviour mb) mb.Sync();
            foreach (Transform child in mTransform.mChildren.ToArray())
                child.mGameObject.SyncTree();
        }

        internal void DestroyTree(bool detach)
        {
            if (mDestroyed) return;
            if (detach)
            {
                if ((object)mTransform.mParent != null) mTransform.mParent.mChildren.Remove(mTransform);
                else EngineLoop.sRoots.Remove(this);
            }
            foreach (Component c in mComponents.ToArray())
                if (!(c is Transform)) c.DestroyComponent();
            foreach (Transform child in mTransform.mChildren.ToArray())
                child.mGameObject.DestroyTree(false);
            mTransform.mDestroyed = true;
            mDestroyed = true;
        }
    }
}
