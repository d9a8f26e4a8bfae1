/*
 * Keeps one process-wide QQ instance, created in the static constructor, which owns a persistent
 * GameObject and a QQGameOpenAPI component on it; being logged in simply means that component
 * exists.
 */
using UnityEngine;

namespace CS {
    public class QQ {
        static private readonly QQ instance;
        protected GameObject mGameObject;
        protected QQGameOpenAPI mAPI;

        static QQ() {
            instance = new QQ();
        }

        private QQ() {
        }

        static public QQ Instance {
            get {
                return instance;
            }
        }

        public void Login(string openID, string openKey) {
            if(mGameObject == null) {
                mGameObject = new GameObject("QQ");
                // DontDestroyOnLoad keeps the holder object across scene loads, so it is created
                // only once.
                GameObject.DontDestroyOnLoad(mGameObject);
            }
            if(mAPI != null) {
                // The previous component is destroyed before a fresh one receives the new
                // credentials.
                GameObject.Destroy(mAPI);
            }
            mAPI = mGameObject.AddComponent<QQGameOpenAPI>();
            mAPI.SetOpenID(openID);
            mAPI.SetOpenKey(openKey);
        }

        public void Logout() {
            if(mAPI != null) {
                GameObject.Destroy(mAPI);
            }
            mAPI = null;
        }

        public bool IsLoggedIn() {
            return mAPI != null;
        }

        public QQGameOpenAPI GetAPI() {
            return mAPI;
        }
    }
}
