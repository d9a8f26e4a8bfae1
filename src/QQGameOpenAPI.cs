/*
 * Fetches the user profile over HTTP, falling back across several base URLs, and reports the
 * outcome to the login GUI entity. RequestProfile builds a URLPool from API_BASE_URLS.
 * RequestProfileImp draws one URL at random, builds the query from the stored credentials and
 * starts the Request coroutine, passing the pool as user data. RequestProfileCallback accepts a
 * reply whose JSON ret equals "0"; otherwise it retries with the same pool, and hands the failed
 * result to the GUI only when the pool is exhausted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using MiniJSON;

namespace CS {
    public class QQGameOpenAPI : MonoBehaviour {
        public class Result {
            protected UnityWebRequest mWWW;

            public Result(UnityWebRequest www) {
                mWWW = www;
            }

            public UnityWebRequest www {
                get {
                    return mWWW;
                }
            }
        }

        /// <summary>
        /// Draws at random without replacement: each Pick removes the chosen entry, so a pool of
        /// three URLs gives three picks and then empty strings.
        /// </summary>
        public class URLPool {
            protected List<string> mPool = new List<string>();

            public URLPool(string[] urls) {
                foreach(string url in urls) {
                    mPool.Add(url);
                }
            }

            public bool IsEmpty() {
                return mPool.Count <= 0;
            }

            public string Pick() {
                string url = string.Empty;
                // The integer Random.Range excludes the upper bound; on an empty pool it returns
                // 0, which fails the index check and leaves the result empty.
                int index = Random.Range(0, mPool.Count);
                if(index < mPool.Count) {
                    url = mPool[index];
                    mPool.RemoveAt(index);
                }
                return url;
            }
        }

        public delegate void RequestCallback(Result result, object userData);

        public static string[] API_BASE_URLS = {
            "http://game-api.example/fcgi/api/",
            "http://game-api.example/fcgi/api/",
            "http://game-api.example/fcgi/api/"
        };

        protected string mOpenID = string.Empty;
        protected string mOpenKey = string.Empty;
        protected string mPID = string.Empty;

        public void SetOpenID(string id) {
            mOpenID = id;
        }

        public void SetOpenKey(string key) {
            mOpenKey = key;
        }

        public void SetPID(string id) {
            mPID = id;
        }

        /// <summary>
        /// Issues a GET when there is no form data and a POST otherwise; the callback runs once the
        /// request finishes, whether or not it succeeded.
        /// </summary>
        protected IEnumerator Request(string query, WWWForm formData, RequestCallback callback, object userData) {
            UnityWebRequest www = null;
            if(formData == null) {
                www = UnityWebRequest.Get(query);
            } else {
                www = UnityWebRequest.Post(query, formData);
            }
            yield return www.Send();
            callback(new Result(www), userData);
        }

        public void RequestProfile() {
            RequestProfileImp(new URLPool(API_BASE_URLS));
        }

        /// <summary>
        /// Returns false without sending when the pool is null, empty, or yields an empty URL; the
        /// callback relies on that false to stop retrying.
        /// </summary>
        protected bool RequestProfileImp(URLPool urls) {
            if(urls == null) {
                return false;
            }

            if(urls.IsEmpty()) {
                return false;
            }
            string baseURL = urls.Pick();
            if(string.IsNullOrEmpty(baseURL)) {
                return false;
            }

            string url = baseURL + "qqgame_get_user_info.php?";
            url = url + "openid=" + mOpenID;
            url = url + "&openkey=" + mOpenKey;
            // The pid parameter is appended only when SetPID stored a non-empty value.
            if(!string.IsNullOrEmpty(mPID)) {
                url = url + "&pid=" + mPID;
            }
            Debug.Log("Requesting profile...(" + baseURL + ")");
            StartCoroutine(Request(url, null, RequestProfileCallback, urls));
            return true;
        }

        protected void RequestProfileCallback(Result result, object userData) {
            bool ok = false;
            if(!result.www.isNetworkError) {
                // A reply that is not a JSON object gives null here and counts as a failure.
                var data = Json.Deserialize(result.www.downloadHandler.text) as Dictionary<string, object>;
                if(data != null && data.ContainsKey("ret")) {
                    string ret = data["ret"].ToString();
                    if(string.Compare(ret, "0", true) == 0) {
                        var entity = GUISystem.Instance.GetEntity<GUIEntityLoginQQGame>();
                        if(entity != null) {
                            entity.HandleQQProfile(result);
                        }
                        ok = true;
                    }
                }
            }

            if(!ok) {
                if(result.www.isNetworkError) {
                    Debug.Log(string.Format("Request profile error: {0}.", result.www.error));
                } else {
                    Debug.Log(string.Format("Request profile error: {0}.", result.www.downloadHandler.text));
                }
                // Each failure consumes one more URL from the same pool, so there is at most one
                // attempt per entry of API_BASE_URLS.
                if(!RequestProfileImp(userData as URLPool)) {
                    var entity = GUISystem.Instance.GetEntity<GUIEntityLoginQQGame>();
                    if(entity != null) {
                        entity.HandleQQProfile(result);
                    }
                }
            }
        }

    }
}
