// Collects the names of all asset bundles whose loading starts during a collection.
using System.Collections.Generic;

namespace CS
{
    /// <summary>
    /// Between BeginCollection and EndCollection, subscribes to AssetBundleManager's LoadingStarted
    /// event and records each distinct bundle name it reports. The list keeps its contents across
    /// collections until ClearCollection empties it.
    /// </summary>
    public class AssetBundleCollector
    {
        //============================================================================
        // Fields
        //============================================================================
        protected List<string> mCollection = new List<string>();

        //============================================================================
        // AssetBundleCollector::AssetBundleCollector()
        //============================================================================
        public AssetBundleCollector()
        {

        }

        //============================================================================
        // AssetBundleCollector::BeginCollection()
        //============================================================================
        public void BeginCollection()
        {
            // Each call adds another subscription, so calling it twice without EndCollection
            // delivers each event twice; the Contains check keeps the name from being added twice.
            AssetBundleManager.Instance.LoadingStarted += HandleAssetBundleLoadingStarted;
        }

        //============================================================================
        // AssetBundleCollector::EndCollection()
        //============================================================================
        public void EndCollection()
        {
            // Removes one subscription; names already collected stay in the list.
            AssetBundleManager.Instance.LoadingStarted -= HandleAssetBundleLoadingStarted;
        }

        //============================================================================
        // AssetBundleCollector::ClearCollection()
        //============================================================================
        public void ClearCollection()
        {
            mCollection.Clear();
        }

        //============================================================================
        // AssetBundleCollector::GetCollection()
        //============================================================================
        public List<string> GetCollection()
        {
            // Returns the live list, not a copy, so later collections and ClearCollection change
            // what the caller holds.
            return mCollection;
        }
        
        //============================================================================
        // AssetBundleCollector::HandleAssetBundleLoadingStarted()
        //============================================================================
        protected void HandleAssetBundleLoadingStarted(string name, AssetBundleLoader loader)
        {
            // Names are matched exactly by a linear search, so the list keeps them in first-seen
            // order with no repeats. The loader argument is ignored.
            if ( !mCollection.Contains(name) )
            {
                mCollection.Add(name);
            }
        }
    }
}
