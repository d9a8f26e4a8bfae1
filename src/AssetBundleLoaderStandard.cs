/*
 * Loads an asset bundle with UnityWebRequest.GetAssetBundle from a file URL under a Data folder in
 * the working directory, moving through waiting, loading, loaded and failed states in Update.
 * Update restarts a request that is missing, stalls past LoadingTimeOut, ends with an error, or
 * yields no bundle, and Retry marks the loader failed after RetryTimes attempts. The request
 * object is kept after success and disposed on reload or Unload. While the loader is loaded or
 * failed, every Update call raises the matching event again.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

using Debug = UnityEngine.Debug;

namespace CS
{
    // Standard asset bundle loader class
    public class AssetBundleLoaderStandard : AssetBundleLoader
    {
        /// <summary>
        /// Seconds of unchanged download progress before a stalled request is restarted. With
        /// RetryTimes 5, stalls trigger a restart only while mRetryTimes is 0 to 3.
        /// </summary>
        public static float LoadingTimeOut = 30.0f;
        public static int RetryTimes = 5;
        public enum LoadingState : int
        {
            LS_NULL = 0,
            LS_WAITING = 1,
            LS_LOADING = 2,
            LS_LOADED = 3,
            LS_LOADED_FAILED = 4,
            LS_UNLOADING = 5,
            LS_UNLOADED = 6,
        }

        protected float mLoadingStuckProgress = 0;
        protected float mLoadingStuckTime = 0;
        protected int mRetryTimes = 0;
        protected LoadingState mLoadingState = LoadingState.LS_WAITING;
        protected UnityWebRequest mWorker = null;
        protected AssetBundle mAssetBundle = null;

        public AssetBundleLoaderStandard(string name)
            : base(name)
        {
        }

        public override void Update(float deltaTime)
        {
            if (LoadingState.LS_LOADED == mLoadingState)
            {
                FireLoadingComplete();
            }
            else if (LoadingState.LS_LOADED_FAILED == mLoadingState)
            {
                FireLoadingFailed();
            }
            else if (LoadingState.LS_LOADING == mLoadingState)
            {
                // Retry loading if exception encountered
                if (mWorker == null)
                {
                    Retry();

                    return;
                }

                // Retry loading if stuck
                float loadingProgress = mWorker.downloadProgress;
                if (Mathf.Approximately(loadingProgress, mLoadingStuckProgress))
                {
                    mLoadingStuckTime += deltaTime;
                }
                else
                {
                    mLoadingStuckProgress = loadingProgress;
                    mLoadingStuckTime = 0;
                }

                // On the last permitted attempt a stall no longer restarts the request, so the
                // loader waits until the request finishes or reports an error.
                if ((mLoadingStuckTime > LoadingTimeOut) && ((mRetryTimes + 1) < RetryTimes))
                {
                    Retry();

                    return;
                }

                // Check loading state
                if (!mWorker.isDone)
                {
                    return;
                }
                else
                {
                    // Retry loading if exception encountered
                    if (!string.IsNullOrEmpty(mWorker.error))
                    {
                        Retry();

                        return;
                    }

                    if (mAssetBundle == null)
                    {
                        // Read once from the finished request and cached; a null bundle here
                        // counts as a failed attempt.
                        mAssetBundle = DownloadHandlerAssetBundle.GetContent(mWorker);
                    }

                    // Retry loading if exception encountered
                    if (mAssetBundle == null)
                    {
                        Retry();
                    }
                    else
                    {
                        mLoadingState = LoadingState.LS_LOADED;
                    }

                    return;
                }
            }
        }

        public override bool IsWaiting()
        {
            return mLoadingState == LoadingState.LS_WAITING;
        }

        public override void Load()
        {
            // Calling UnityWebRequest::Dispose() to unload an asset bundle if necessary
            if (mWorker != null)
            {
                mWorker.Dispose();
                mWorker = null;
            }

            string path = "file://" +
                            System.Environment.CurrentDirectory.Replace("\\", "/") +
                            "/" +
                            "Data" +
                            "/" +
                            mName.ToLower();
            mWorker = UnityWebRequest.GetAssetBundle(path);
            // Send starts the request; Update then polls downloadProgress and isDone.
            mWorker.Send();

            // Both stall trackers reset, so each attempt starts from a zero-progress baseline.
            mLoadingStuckProgress = 0;
            mLoadingStuckTime = 0;
            mLoadingState = LoadingState.LS_LOADING;
        }

        public override bool IsLoading()
        {
            return mLoadingState == LoadingState.LS_LOADING;
        }

        public override float GetLoadingProgress()
        {
            if (mLoadingState == LoadingState.LS_WAITING)
            {
                return 0.0f;
            }

            if (mLoadingState == LoadingState.LS_LOADING)
            {
                return mWorker == null ? 0.0f : mWorker.downloadProgress;
            }

            // Any state other than waiting or loading, including failed and unloaded, reports full
            // progress.
            return 1.0f;
        }

        public override void Unload(bool unloadAllLoadedObjects)
        {
            mLoadingState = LoadingState.LS_UNLOADING;

            if (mAssetBundle != null)
            {
                mAssetBundle.Unload(unloadAllLoadedObjects);
                mAssetBundle = null;
            }
            if (mWorker != null)
            {
                // The request is disposed after the bundle is unloaded, so the loader holds
                // neither afterwards.
                mWorker.Dispose();
                mWorker = null;
            }

            mLoadingState = LoadingState.LS_UNLOADED;
        }

        public override T GetAsset<T>(string name)
        {
            // Valid only once loaded and before Unload; otherwise mAssetBundle is null and this
            // call throws.
            return mAssetBundle.LoadAsset<T>(name);
        }

        public override string GetStatus()
        {
            string status = string.Empty;
            status += mLoadingState.ToString() + ", ";
            status += GetLoadingProgress().ToString("P0") + ", ";
            status += mRetryTimes.ToString();

            return status;
        }

        protected void Retry()
        {
            // The abandoned request is not tracked here; the next Load disposes it before starting
            // another.
            Debug.Log(string.Format("AssetBundle loading failed({0} times): {1}.", mRetryTimes, mName));
            mRetryTimes += 1;
            if (mRetryTimes < RetryTimes)
            {
                Load();
            }
            else
            {
                mLoadingState = LoadingState.LS_LOADED_FAILED;
            }
        }
    }
}
