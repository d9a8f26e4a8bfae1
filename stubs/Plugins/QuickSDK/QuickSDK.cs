// Stand-in for the QuickSDK publisher sign-in service (a sign-in service is not rebuilt here): login() signs in the
// account named by the QUICKSDK_ACCOUNT environment variable (default "player") and hands the result to the game the
// way the SDK does, by a message by name to the game's EventHandle (as Unity's UnitySendMessage): onLoginSuccess.
using System;
using System.Reflection;
using System.Runtime.Loader;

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
            string account = Environment.GetEnvironmentVariable("QUICKSDK_ACCOUNT");
            SendMessage("onLoginSuccess", string.IsNullOrEmpty(account) ? "player" : account);
        }

        static void SendMessage(string method, string message)
        {
            foreach (Assembly assembly in AssemblyLoadContext.GetLoadContext(typeof(QuickSDK).Assembly).Assemblies)
            {
                Type handler = assembly.GetType("EventHandle");
                if (handler != null)
                {
                    handler.GetMethod(method).Invoke(null, new object[] { message });
                    return;
                }
            }
        }
    }
}
