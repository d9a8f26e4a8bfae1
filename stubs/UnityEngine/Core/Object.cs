// Stand-in for UnityEngine.Object (engine not available here): names, Unity's null semantics for destroyed objects,
// Instantiate (deep copy of a hierarchy), Destroy at the end of the frame, FindObjectsOfType over the live scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Imitates UnityEngine.Object: it keeps Unity's rule that a destroyed object compares equal to
    /// null, queues Destroy in EngineLoop until the end of the frame, and makes Instantiate copy a
    /// hierarchy field by field.
    /// </summary>
    public class Object
    {
        static int sNextId;
        internal string mName = string.Empty;
        internal bool mDestroyed;
        int mId = ++sNextId;

        public string name
        {
            get { return this is Component c && (object)c.mGameObject != null ? c.mGameObject.mName : mName; }
            set { if (this is Component c && (object)c.mGameObject != null) c.mGameObject.mName = value; else mName = value; }
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && mDestroyed; }
        public override int GetHashCode() { return mId; }

        static bool IsNull(Object o) { return (object)o == null || o.mDestroyed; }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj)) EngineLoop.sPendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.sTime + t));
        }
        public static void DestroyImmediate(Object obj) { DestroyNow(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            // A Transform is silently left alone, while Unity logs an error that a Transform
            // cannot be destroyed.
            if (obj is GameObject go) go.DestroyTree(true);
            else if (obj is Transform) { }
            else if (obj is Component c) c.DestroyComponent();
            else obj.mDestroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.mGameObject;
            if ((object)go != null) go.mKeep = true;
        }

        // ---- Find ----
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components in active scene hierarchies are gathered, so asking for GameObject
            // gives an empty array, while Unity returns the active GameObjects.
            List<T> found = new List<T>();
            foreach (GameObject root in EngineLoop.sRoots.ToArray())
                if (root.mActiveSelf) root.Collect(found, false);
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, default); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, default); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null, default); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, false, position, rotation); }
        public static Object Instantiate(Object original) { return Clone(original, null, false, null, default); }

        // A copy of a GameObject (or of a component's GameObject) copies the whole hierarchy below it; each component
        // is a MemberwiseClone whose fields declared as Object (and Object elements of arrays and List<T>s, which are
        // copied) are remapped to the copies inside the hierarchy; arrays and List<T>s are new; UnityEvent fields get a
        // new, empty event and delegate fields null, as Unity copies no runtime listeners. The copy, named "X(Clone)",
        // then gets Awake/OnEnable where active.
        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.mGameObject;
            if ((object)src == null)
            {
                // An object that is not a GameObject or component is copied shallowly, so its
                // reference fields are shared with the original, whereas Unity clones its
                // serialized data.
                Object copy = (Object)original.MemberwiseClone();
                copy.mId = ++sNextId;
                copy.mName = original.mName + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> copies = new List<Component>();
            GameObject go = CopyTree(src, map, copies);
            go.mName = src.mName + "(Clone)";
            go.mPlaceholder = src.IsPlaceholder;
            foreach (Component c in copies) Remap(c, map);
            go.mSceneRoot = true;
            if ((object)parent != null) go.mTransform.SetParent(parent, worldStays);
            else EngineLoop.sRoots.Add(go);
            if (position.HasValue) { go.mTransform.position = position.Value; go.mTransform.rotation = rotation; }
            go.SyncTree();
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<Component> copies)
        {
            GameObject go = new GameObject(src.mName, false);
            go.mActiveSelf = src.mActiveSelf;
            go.mPlaceholder = src.mPlaceholder;
            go.mTag = src.mTag;
            go.mLayer = src.mLayer;
            go.mTransform.CopyLocal(src.mTransform);
            map[src] = go;
            map[src.mTransform] = go.mTransform;
            foreach (Component c in src.mComponents)
            {
                if (c is Transform) continue;
                Component copy = (Component)c.MemberwiseClone();
                copy.mId = ++sNextId;
                copy.ResetCopy();
                copy.mGameObject = go;
                go.mComponents.Add(copy);
                map[c] = copy;
                copies.Add(copy);
            }
            foreach (Transform child in src.mTransform.mChildren)
            {
                GameObject cg = CopyTree(child.mGameObject, map, copies);
                cg.mTransform.mParent = go.mTransform;
                go.mTransform.mChildren.Add(cg.mTransform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            Type type = c.GetType();
            if (!sFields.TryGetValue(type, out FieldInfo[] fields))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != typeof(Component) && t != null; t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                sFields[type] = fields = list.ToArray();
            }
            foreach (FieldInfo f in fields)
            {
                object v = f.GetValue(c);
                if (v == null) continue;
                if (v is Object o) { if (typeof(Object).IsAssignableFrom(f.FieldType) && map.TryGetValue(o, out Object m)) f.SetValue(c, m); }
                else if (v is UnityEventBase) f.SetValue(c, Activator.CreateInstance(v.GetType(), true));
                else if (v is Delegate) f.SetValue(c, null);
                else if (v is Array a && a.Rank == 1)
                {
                    Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) n.SetValue(Element(a.GetValue(i), map), i);
                    f.SetValue(c, n);
                }
                else if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) n.Add(Element(e, map));
                    f.SetValue(c, n);
                }
            }
        }

        static object Element(object e, Dictionary<Object, Object> map)
        {
            return e is Object o && map.TryGetValue(o, out Object m) ? m : e;
        }
    }
}
