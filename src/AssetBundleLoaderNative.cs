/*
 * Loads an asset bundle from the streaming assets folder with AssetBundle.LoadFromFileAsync and
 * tracks it through states that Update advances. A loader starts waiting; Load moves it to
 * loading. Update restarts the request through Retry when it is missing, stalls too long, or
 * finishes without a bundle, and Retry marks the loader failed after RetryTimes attempts. While
 * the loader is loaded or failed, every Update call raises the matching event again.
 */
using System;
using System.IO;

using UnityEngine;
using UnityEngine.Networking;

using Debug = UnityEngine.Debug;

namespace CS
{
    // C# asset bundle loader class
    public class AssetBundleLoaderNative : AssetBundleLoader
    {
        /// <summary>
        /// Seconds that progress may stay unchanged before a stalled load is restarted.
        /// </summary>
        public static float LoadingTimeOut = 60;
        /// <summary>
        /// Total load attempts allowed. With 5, the first Load and four retries run, and the fifth
        /// call to Retry marks the loader failed.
        /// </summary>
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
        protected AssetBundleCreateRequest mWorker = null;
        protected AssetBundle mAssetBundle = null;

        public AssetBundleLoaderNative(string name)
            : base(name)
        {
        }

        public override void Update(float deltaTime)
        {
            if ( LoadingState.LS_LOADED == mLoadingState )
            {
                FireLoadingComplete();
            }
            else if ( LoadingState.LS_LOADED_FAILED == mLoadingState )
            {
                FireLoadingFailed();
            }
            else if ( LoadingState.LS_LOADING == mLoadingState )
            {
                // Retry loading if exception encountered
                if ( mWorker == null )
                {
                    Retry();

                    return;
                }

                // Retry loading if stuck
                float loadingProgress = mWorker.progress;
                // Progress within Mathf.Approximately of the last recorded value adds to the
                // stalled time; any change resets that time to zero.
                if ( Mathf.Approximately(loadingProgress, mLoadingStuckProgress) )
                {
                    mLoadingStuckTime += deltaTime;
                }
                else
                {
                    mLoadingStuckProgress = loadingProgress;
                    mLoadingStuckTime = 0;
                }

                // A stall triggers a restart only while another reload is still allowed. With
                // RetryTimes 5 this holds for mRetryTimes 0 to 3, so on the last attempt the
                // loader waits for the request however long it stalls.
                if ( (mLoadingStuckTime > LoadingTimeOut) && ((mRetryTimes + 1) < RetryTimes) )
                {
                    Retry();

                    return;
                }

                // Check loading state
                if ( !mWorker.isDone )
                {
                    return;
                }
                else
                {
                    // The bundle is read from the finished request once and kept; a null result
                    // counts as a failed attempt.
                    if ( mAssetBundle == null )
                    {
                        mAssetBundle = mWorker.assetBundle;
                    }

                    // Retry loading if exception encountered
                    if ( mAssetBundle == null)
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
            // The name is lowercased before joining, so bundle files are looked up under
            // streamingAssetsPath by their lowercase name.
            string path = Path.Combine(UnityEngine.Application.streamingAssetsPath, mName.ToLower());
            mWorker = AssetBundle.LoadFromFileAsync(path);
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
                return mWorker == null ? 0.0f : mWorker.progress;
            }

            // Loaded, failed, unloading and unloaded all report full progress.
            return 1.0f;
        }

        public override void Unload(bool unloadAllLoadedObjects)
        {
            mLoadingState = LoadingState.LS_UNLOADING;

            if ( mAssetBundle != null )
            {
                mAssetBundle.Unload(unloadAllLoadedObjects);
                mAssetBundle = null;
            }
            mWorker = null;

            mLoadingState = LoadingState.LS_UNLOADED;
        }

        public override T GetAsset<T>(string name)
        {
            // Valid only after loading succeeds and before Unload; otherwise mAssetBundle is null
            // and this call throws.
            return mAssetBundle.LoadAsset<T>(name);
        }

        public override string GetStatus()
        {
            string status = string.Empty;
            status += mLoadingState.ToString() + ", ";
            // The status lists the state, the progress as a whole-number percentage and the retry
            // count, separated by commas.
            status += GetLoadingProgress().ToString("P0") + ", ";
            status += mRetryTimes.ToString();

            return status;
        }

        protected void Retry()
        {
            Debug.Log(string.Format("AssetBundle loading failed({0} times): {1}.", mRetryTimes, mName));
            // An abandoned request that is still running is not cancelled. Instead, the handler
            // unloads whatever bundle it eventually produces, together with that bundle's objects.
            if ( mWorker != null && !mWorker.isDone )
            {
                mWorker.completed += OnAbandonedRequestCompleted;
            }
            mRetryTimes += 1;
            if ( mRetryTimes < RetryTimes )
            {
                Load();
            }
            else
            {
                mLoadingState = LoadingState.LS_LOADED_FAILED;
            }
        }

        private static void OnAbandonedRequestCompleted(AsyncOperation operation)
        {
            AssetBundle bundle = ((AssetBundleCreateRequest)operation).assetBundle;
            if ( bundle != null )
            {
                bundle.Unload(true);
            }
        }
    }
}
