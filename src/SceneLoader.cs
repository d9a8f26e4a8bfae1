/*
 * Loads a scene in two steps that callers poll: Prepare makes the content available and Load
 * starts loading the scene, and each step has its own done check and progress. LoadScene picks the
 * asset-bundle loader outside the editor or when simulatable is false, and the simulated one
 * otherwise. The asset-bundle loader fetches the bundle that shares the scene's name through
 * AssetBundleManager and then loads the scene asynchronously with SceneManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CS {
    public abstract class SceneLoader {
        public abstract void Prepare();
        public abstract bool IsPrepared();
        public abstract float GetPrepareProgress();

        public abstract void Load();
        public abstract bool IsLoaded();
        public abstract float GetLoadProgress();

        public abstract void Unload();

        protected string mName = string.Empty;

        public SceneLoader(string name) {
            mName = name;
        }

        public string GetName() {
            return mName;
        }

        public static SceneLoader LoadScene(string name, bool simulatable = true) {
            SceneLoader loader = null;

            if (!UnityEngine.Application.isEditor || !simulatable) {
                loader = new SceneLoaderAssetBundle(name);
            } else {
                loader = new SceneLoaderSimulated(name);
            }

            return loader;
        }
    }

    public class SceneLoaderAssetBundle : SceneLoader {
        protected AssetBundleLoadingListener mPreparingListener = null;
        protected AsyncOperation mLoadingListener = null;

        public SceneLoaderAssetBundle(string name) : base(name) {
        }

        /// <summary>
        /// The bundle load is issued between BeginSources and EndSources on a new listener, whose
        /// completion and progress IsPrepared and GetPrepareProgress report; passing false stops
        /// the manager from simulating it.
        /// </summary>
        public override void Prepare() {
            mPreparingListener = new AssetBundleLoadingListener();
            mPreparingListener.BeginSources();
            AssetBundleManager.Instance.Load(mName, false);
            mPreparingListener.EndSources();
        }

        /// <summary>
        /// Prepare must run before this, GetPrepareProgress and Unload, and Load before IsLoaded
        /// and GetLoadProgress, since the listeners are null until then.
        /// </summary>
        public override bool IsPrepared() {
            return mPreparingListener.IsCompleted();
        }

        public override float GetPrepareProgress() {
            return mPreparingListener.GetProgress();
        }

        public override void Load() {
            mLoadingListener = SceneManager.LoadSceneAsync(mName);
        }

        public override bool IsLoaded() {
            return mLoadingListener.isDone;
        }

        public override float GetLoadProgress() {
            return mLoadingListener.progress;
        }

        /// <summary>
        /// The scene itself is not unloaded here; only the listener's sources are cleared and the
        /// bundle is released without its loaded objects.
        /// </summary>
        public override void Unload() {
            mPreparingListener.ClearSources();
            AssetBundleManager.Instance.Unload(mName, false);
        }
    }

    public class SceneLoaderSimulated : SceneLoader {
        protected AsyncOperation mLoadingListener = null;

        public SceneLoaderSimulated(string name) : base(name) {
        }

        /// <summary>
        /// Nothing needs fetching in the simulated case, so preparation reports done at once with
        /// full progress.
        /// </summary>
        public override void Prepare() {
        }

        public override bool IsPrepared() {
            return true;
        }

        public override float GetPrepareProgress() {
            return 1.0f;
        }

        public override void Load() {
        }

        public override bool IsLoaded() {
            return mLoadingListener.isDone;
        }

        public override float GetLoadProgress() {
            return mLoadingListener.progress;
        }

        public override void Unload() {
        }
    }
}
