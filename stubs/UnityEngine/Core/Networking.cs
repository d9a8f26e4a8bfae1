// Stand-in for UnityEngine.Networking's UnityWebRequest and download handlers (engine not available here): bundle
// requests give a folder bundle after a frame; Get/Post make a real HTTP request in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Imitates Unity's web requests: Send completes through the loop's AsyncOperation, bundle
    /// requests succeed a frame later without reading anything, and other requests go out through
    /// one shared HttpClient.
    /// </summary>
    public class DownloadHandler
    {
        internal string mText;
        public string text => mText;
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal AssetBundle mBundle;
        public AssetBundle assetBundle => mBundle;
        public static AssetBundle GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAssetBundle)?.mBundle; }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient sClient = new HttpClient();
        readonly string mMethod;
        AsyncOperation mOp;

        UnityWebRequest(string url, string method) { this.url = url; mMethod = method; }

        public string url { get; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => mOp != null && mOp.isDone;
        public float downloadProgress => isDone ? 1f : 0f;
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() }; }
        /// <summary>
        /// The form is ignored and an empty body is posted, unlike Unity, which sends formData's
        /// fields.
        /// </summary>
        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandler() }; }

        // "file://<path>/Data/<bundle>": done a frame after Send, without error, for any bundle name.
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            string path = uri.StartsWith("file://") ? uri.Substring(7) : uri;
            return new UnityWebRequest(uri, "BUNDLE") { downloadHandler = new DownloadHandlerAssetBundle { mBundle = new AssetBundle(path) } };
        }

        public AsyncOperation Send()
        {
            if (mOp != null) return mOp;
            if (mMethod == "BUNDLE") return mOp = new AsyncOperation(() => true);
            Task<HttpResponseMessage> task = mMethod == "GET" ? sClient.GetAsync(url) : sClient.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string>()));
            Task<string> body = task.ContinueWith(t => t.Result.Content.ReadAsStringAsync().Result);
            return mOp = new AsyncOperation(() =>
            {
                if (!body.IsCompleted) return false;
                if (body.IsFaulted)
                {
                    isNetworkError = true;
                    Exception e = body.Exception.GetBaseException();
                    error = e.Message;
                }
                else
                {
                    int code = (int)task.Result.StatusCode;
                    if (downloadHandler != null) downloadHandler.mText = body.Result;
                    if (code >= 400) error = "HTTP/1.1 " + code + " " + task.Result.ReasonPhrase;
                }
                return true;
            });
        }

        public void Dispose() { }
    }
}
