/*
 * Loader that does no loading. It is never waiting or loading and always reports full progress.
 * Its Load, Update and Unload do nothing, so it never raises LoadingComplete or LoadingFailed.
 * GetAsset returns null for every name.
 */
using UnityEngine;
using UnityEngine.Networking;

using Debug = UnityEngine.Debug;

namespace CS
{
    // Simulated asset bundle loader class
    public class AssetBundleLoaderSimulated : AssetBundleLoader
    {
        public AssetBundleLoaderSimulated(string name)
            : base(name)
        {
        }

        public override void Update(float deltaTime)
        {
        }

        public override bool IsWaiting()
        {
            return false;
        }

        public override void Load()
        {
        }

        public override bool IsLoading()
        {
            return false;
        }

        public override float GetLoadingProgress()
        {
            return 1.0f;
        }

        public override void Unload(bool unloadAllLoadedObjects)
        {
        }

        public override T GetAsset<T>(string name)
        {
            // Null can be assigned because the base constrains T to UnityEngine.Object, a
            // reference type.
            T asset = null;
            return asset;
        }

        public override string GetStatus()
        {
            string status = string.Empty;
            status += "Loaded";
            return status;
        }
    }
}
