/*
 * Keeps one loader per asset bundle name and limits how many of them load at once. Load creates a
 * loader on the first request for a name, choosing a simulated, native or standard kind by editor
 * state and platform, and adds it to both the name map and the queue. Update is called each frame:
 * it starts waiting loaders until MaxLoadings are active and then ticks every queued loader.
 * Unload and UnloadUntouchedAssetBundles remove a loader from both collections together, so the
 * map and the queue hold the same set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS {
    /// <summary>
    /// 资源包管理
    /// 1. 加载AssetBundle，通过加载器进行加载
    /// 2. 模拟AssetBundle，用来在编辑器内模拟资源包，方便开发
    /// </summary>
    public class AssetBundleManager {
        private static readonly AssetBundleManager instance = new AssetBundleManager();

        /// <summary>
        /// Upper bound on loaders that Update lets be loading at the same time; it is read on each
        /// Update, so a change applies from the next frame.
        /// </summary>
        public static int MaxLoadings = 16;

        public delegate void LoadingStartedHandler(string name, AssetBundleLoader loader);
        /// <summary>
        /// Raised by every Load call, both for a new loader and for one already held under that
        /// name.
        /// </summary>
        public event LoadingStartedHandler LoadingStarted;

        protected Dictionary<string, AssetBundleLoader> mLoaders = new Dictionary<string, AssetBundleLoader>();
        protected List<AssetBundleLoader> mLoadingQueue = new List<AssetBundleLoader>();

        private AssetBundleManager() { }

        public static AssetBundleManager Instance {
            get {
                return instance;
            }
        }

        public void Shutdown() {
        }

        public void Update(float deltaTime) {
            int cnt = 0;
            foreach (AssetBundleLoader l in mLoadingQueue) {
                if (l.IsLoading()) {
                    cnt ++;
                }
            }

            // Example: with MaxLoadings 16 and 14 loaders loading, i runs from 14 to 15, so at
            // most two waiting loaders are started; each pass rescans from the front and starts
            // the first loader that reports waiting, and the loop stops early once none does.
            for (int i = cnt; i < MaxLoadings; ++ i) {
                bool exec = false;
                foreach (AssetBundleLoader l in mLoadingQueue) {
                    if (l.IsWaiting()) {
                        exec = true;
                        l.Load();
                        break;
                    }
                }
                if (!exec) {
                    break;
                }
            }

            // Every queued loader is ticked, whatever its state, after the new loads have been
            // started.
            foreach (AssetBundleLoader l in mLoadingQueue) {
                l.Update(deltaTime);
            }
        }

        /// <summary>
        /// A repeat call for a name already held returns the existing loader, so simulatable only
        /// matters on the first call; calls are not counted, and one Unload removes the loader
        /// however many times it was loaded.
        /// </summary>
        public AssetBundleLoader Load(string name, bool simulatable = true) {
            AssetBundleLoader loader = GetLoader(name);
            if (loader == null) {
                // The simulated loader is used only inside the editor with simulatable set; builds
                // use the native loader on Android and iOS and the standard one elsewhere.
                if (!UnityEngine.Application.isEditor || !simulatable) {
                    if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) {
                        loader = new AssetBundleLoaderNative(name);
                    } else {
                        loader = new AssetBundleLoaderStandard(name);
                    }
                } else {
                    loader = new AssetBundleLoaderSimulated(name);
                }
                AddLoader(name, loader);
            }
            FireLoadingStarted(name, loader);

            return loader;
        }

        public void Unload(string name, bool unloadAllLoadedObjects) {
            AssetBundleLoader loader = GetLoader(name);
            if (loader != null) {
                loader.Unload(unloadAllLoadedObjects);
                RemoveLoader(name, loader);
            }
        }

        public AssetBundleLoader Retrieve(string name) {
            return GetLoader(name);
        }

        /// <summary>
        /// Returns the live map, not a copy; changing it directly bypasses the queue, and the two
        /// collections then no longer match.
        /// </summary>
        public Dictionary<string, AssetBundleLoader> Retrieve() {
            return mLoaders;
        }

        public void UnloadUntouchedAssetBundles(bool unloadAllLoadedObjects) {
            // Names are gathered first because Unload removes entries from mLoaders, which cannot
            // change while it is being enumerated.
            var ed = new List<string>();
            foreach (KeyValuePair<string, AssetBundleLoader> iter in mLoaders) {
                if (!iter.Value.IsTouched()) {
                    ed.Add(iter.Key);
                }
            }
            foreach (string name in ed) {
                Unload(name, unloadAllLoadedObjects);
            }
        }

        protected void AddLoader(string name, AssetBundleLoader loader) {
            // Dictionary.Add throws on a duplicate name; Load only reaches here after GetLoader
            // found none.
            mLoaders.Add(name, loader);
            mLoadingQueue.Add(loader);
        }

        protected void RemoveLoader(string name, AssetBundleLoader loader) {
            mLoaders.Remove(name);
            mLoadingQueue.Remove(loader);
        }

        protected AssetBundleLoader GetLoader(string name) {
            AssetBundleLoader loader = null;
            mLoaders.TryGetValue(name, out loader);

            return loader;
        }

        protected void FireLoadingStarted(string name, AssetBundleLoader loader) {
            if (LoadingStarted != null) {
                LoadingStarted(name, loader);
            }
        }
    }
}
