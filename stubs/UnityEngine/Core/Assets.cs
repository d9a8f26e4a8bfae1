// Stand-in for UnityEngine's assets and loading (engine not available here): Resources, AssetBundle, AsyncOperation,
// TextAsset, Sprite, Texture(2D), RenderTexture, Shader, Material, Mesh, AudioClip, RuntimeAnimatorController,
// JsonUtility, WWW and WWWForm. Every asset but a text asset is a blank placeholder made on request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal static readonly List<AsyncOperation> sPending = new List<AsyncOperation>();
        readonly Func<bool> mStep;
        bool mDone;

        // step is polled once a frame (EngineLoop.RunFrame) from the next frame on, until it returns true.
        internal AsyncOperation(Func<bool> step) { mStep = step; sPending.Add(this); }

        public bool isDone => mDone;
        public float progress => mDone ? 1f : 0f;
        Action<AsyncOperation> mCompleted;

        // Called when the operation is done; a handler added after that is called at once.
        public event Action<AsyncOperation> completed
        {
            add { if (mDone) value(this); else mCompleted += value; }
            remove { mCompleted -= value; }
        }

        internal static void TickAll()
        {
            foreach (AsyncOperation op in sPending.ToArray())
            {
                try { op.mDone = op.mStep(); }
                catch (Exception e) { Debug.LogException(e); op.mDone = true; }
                if (!op.mDone) continue;
                sPending.Remove(op);
                op.mCompleted?.Invoke(op);
            }
        }
    }

    static class Blank
    {
        // A blank asset of type t named name: a GameObject is a placeholder prefab outside the scene, a component one
        // on such a prefab, anything else a new object of that type; null for an abstract type.
        internal static Object Make(Type t, string name)
        {
            if (t == typeof(GameObject) || t == typeof(Object)) return new GameObject(name, false) { mPlaceholder = true };
            if (typeof(Component).IsAssignableFrom(t)) return new GameObject(name, false) { mPlaceholder = true }.GetComponent(t);
            if (t.IsAbstract) return null;
            Object o = (Object)Activator.CreateInstance(t, true);
            o.mName = name;
            return o;
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();

        // A blank asset named after the last part of the path (the same object for the same path and type).
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        static Object Load(string path, Type t)
        {
            string key = t.FullName + ":" + path;
            if (!sCache.TryGetValue(key, out Object o) || o == null)
                sCache[key] = o = Blank.Make(t, path.Substring(path.LastIndexOf('/') + 1));
            return o;
        }
    }

    // A bundle is the folder Data/<bundle> (it need not exist): text assets are its <name>.txt files; every other
    // asset is a blank placeholder (the same object for the same name and type until Unload).
    public class AssetBundle : Object
    {
        readonly string mFolder;
        readonly Dictionary<string, Object> mLoaded = new Dictionary<string, Object>();

        internal AssetBundle(string folder) { mFolder = folder; mName = Path.GetFileName(folder.TrimEnd('/', '\\')); }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                string file = Path.Combine(mFolder, name + ".txt");
                return File.Exists(file) ? (T)(Object)new TextAsset(File.ReadAllText(file)) { mName = name } : null;
            }
            string key = typeof(T).FullName + ":" + name;
            if (!mLoaded.TryGetValue(key, out Object o) || o == null)
                mLoaded[key] = o = Blank.Make(typeof(T), name);
            return (T)o;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in mLoaded.Values) DestroyNow(o);
            mLoaded.Clear();
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(new AssetBundle(path)); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) : base(() => true) { assetBundle = bundle; }
        public AssetBundle assetBundle { get; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() { return text; }
    }

    public class Sprite : Object
    {
        public Rect rect { get; internal set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public override int width { get; set; }
        public override int height { get; set; }
        public bool IsCreated() { return false; }
        public void Release() { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> sIds = new Dictionary<string, int>();

        public static Shader Find(string name) { return new Shader { mName = name }; }
        public bool isSupported => true;

        public static int PropertyToID(string name)
        {
            lock (sIds)
                if (!sIds.TryGetValue(name, out int id)) sIds[name] = id = sIds.Count + 1;
            return sIds[name];
        }
    }

    // Holds what is set on it; every property "exists".
    public class Material : Object
    {
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; color = source.color; mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset; mainTextureScale = source.mainTextureScale; mName = source.mName;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);
        public bool HasProperty(int nameID) { return true; }
        public bool HasProperty(string propertyName) { return true; }
        public void SetColor(int nameID, Color value) { }
        public void SetFloat(int nameID, float value) { }
        public void SetInt(int nameID, int value) { }
        public void SetTexture(int nameID, Texture value) { }
        public void SetTextureOffset(string name, Vector2 value) { }
        public void SetTextureScale(string name, Vector2 value) { }
    }

    public class Mesh : Object { }
    public class AudioClip : Object { }
    public class RuntimeAnimatorController : Object { }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions { IncludeFields = true };

        // Fills the public fields (lists, arrays, nested [Serializable] classes) from JSON.
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            return JsonSerializer.Deserialize<T>(json, sOptions);
        }
    }

    public class WWW
    {
        public static string UnEscapeURL(string s) { return System.Net.WebUtility.UrlDecode(s); }
    }

    // The game posts no form fields.
    public class WWWForm { }
}
