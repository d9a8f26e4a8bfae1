// Stand-in for the publisher sign-in SDK's QuickSDK entry point: login() only logs that sign-in was requested.
using UnityEngine;

namespace quicksdk
{
    public class QuickSDK
    {
        private static readonly QuickSDK instance = new QuickSDK();

        public static QuickSDK getInstance()
        {
            return instance;
        }

        public void login()
        {
            Debug.Log("QuickSDK: sign-in requested");
        }
    }
}
