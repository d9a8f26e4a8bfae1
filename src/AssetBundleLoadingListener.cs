// Get the status of the asset bundles whose loading started while listening
using System;
using System.Collections.Generic;

namespace CS
{
    /// <summary>
    /// Between BeginSources and EndSources, records every loader whose loading starts, through
    /// AssetBundleManager's LoadingStarted event, and reports on them as a group until ClearSources
    /// empties the list.
    /// </summary>
    public class AssetBundleLoadingListener
    {
        //============================================================================
        // Fields
        //============================================================================
        protected List<AssetBundleLoader> mListeningAssetBundleLoaders = new List<AssetBundleLoader>();

        //============================================================================
        // AssetBundleLoadingListener::AssetBundleLoadingListener()
        //============================================================================
        public AssetBundleLoadingListener()
        {
        }

        //============================================================================
        // AssetBundleLoadingListener::BeginSources()
        //============================================================================
        public void BeginSources()
        {
            // Each call adds another subscription; this does no harm because the handler ignores
            // loaders already listed.
            AssetBundleManager.Instance.LoadingStarted += HandleAssetBundleLoadingStarted;
        }

        //============================================================================
        // AssetBundleLoadingListener::EndSources()
        //============================================================================
        public void EndSources()
        {
            AssetBundleManager.Instance.LoadingStarted -= HandleAssetBundleLoadingStarted;
        }

        //============================================================================
        // AssetBundleLoadingListener::ClearSources()
        //============================================================================
        public void ClearSources()
        {
            // Only empties the list and does not unsubscribe, so loaders are still added while
            // listening.
            mListeningAssetBundleLoaders.Clear();
        }

        //============================================================================
        // AssetBundleLoadingListener::IsCompleted()
        //============================================================================
        public bool IsCompleted()
        {
            // Starts true, so an empty list counts as completed.
            bool result = true;

            foreach (AssetBundleLoader loader in mListeningAssetBundleLoaders)
            {
                // Failed or unloaded loaders are neither waiting nor loading, so the group counts
                // as completed even when some of its loads failed.
                if ( loader.IsWaiting() || loader.IsLoading() )
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        //============================================================================
        // AssetBundleLoadingListener::GetProgress()
        //============================================================================
        public float GetProgress()
        {
            // Returns the mean of each loader's progress: three loaders at 1, 0.5 and 0 give 0.5.
            // AssetBundleLoaderNative and AssetBundleLoaderStandard report 1 for failed loads, so
            // failures raise the average.
            if (mListeningAssetBundleLoaders.Count > 0)
            {
                float count = (float)mListeningAssetBundleLoaders.Count;
                float progress = 0;
                foreach (AssetBundleLoader loader in mListeningAssetBundleLoaders)
                {
                    progress += loader.GetLoadingProgress();
                }

                return progress / count;
            }

            // With no loaders nothing is pending, so progress is full, matching IsCompleted on an
            // empty list.
            return 1;
        }

        //============================================================================
        // AssetBundleLoadingListener::HandleAssetBundleLoadingStarted()
        //============================================================================
        protected void HandleAssetBundleLoadingStarted(string name, AssetBundleLoader loader)
        {
            // Loaders are compared by reference, so a loader reported twice is kept once; the name
            // argument is ignored.
            if ( !mListeningAssetBundleLoaders.Contains(loader) )
            {
                mListeningAssetBundleLoaders.Add(loader);
            }
        }
    }
}
