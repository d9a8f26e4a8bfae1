/*
 * Abstract base for asset bundle loaders. It holds the bundle name and a keep-alive flag, declares
 * the loading lifecycle that subclasses implement, and exposes completion and failure events that
 * subclasses raise through FireLoadingComplete and FireLoadingFailed.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

using Debug = UnityEngine.Debug;

namespace CS
{
    // Base asset bundle loader class
    public abstract class AssetBundleLoader
    {
        public delegate void LoadingCompleteHandler(AssetBundleLoader loader);
        public delegate void LoadingFailedHandler(AssetBundleLoader loader);

        protected string mName = string.Empty;
        protected bool mKeepAlive = false;

        public event LoadingCompleteHandler LoadingComplete;
        public event LoadingFailedHandler LoadingFailed;
        
        public AssetBundleLoader(string name)
        {
            mName = name;
        }

        public string GetName() { return mName; }
        public void SetKeepAlive(bool keepAlive) { mKeepAlive = keepAlive; }
        /// <summary>
        /// True while anything still holds an interest in the loader: keep-alive is set, or either
        /// event has at least one handler.
        /// </summary>
        public bool IsTouched() { return mKeepAlive || (LoadingComplete != null) || (LoadingFailed != null); }

        public abstract void Update(float deltaTime);
        public abstract bool IsWaiting();
        public abstract void Load();
        public abstract bool IsLoading();
        public abstract float GetLoadingProgress();
        public abstract void Unload(bool unloadAllLoadedObjects);
        public abstract T GetAsset<T>(string name) where T : UnityEngine.Object;

        public abstract string GetStatus();

        protected void FireLoadingComplete()
        {
            // Raises nothing when no handler is attached, because invoking a null event field
            // would throw.
            if ( LoadingComplete != null )
            {
                LoadingComplete(this);
            }
        }

        protected void FireLoadingFailed()
        {
            if ( LoadingFailed != null )
            {
                LoadingFailed(this);
            }
        }
    }
}
