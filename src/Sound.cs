/*
 * Wraps one AudioSource on its own GameObject, which Setup creates and names after the sound type;
 * until Setup runs the getters return null and SetVolume does nothing.
 */
using UnityEngine;

namespace CS {
    public class Sound {
        protected GameObject mGameObject = null;
        protected AudioSource mAudioSource = null;
        protected SoundType mType = SoundType.None;

        public Sound(SoundType t) {
            mType = t;
        }

        public void Setup() {
            mGameObject = new GameObject();
            mGameObject.name = "Sound_" + mType;
            mAudioSource = mGameObject.AddComponent<AudioSource>();
        }

        public void Destroy() {
            if (mGameObject != null) {
                GameObject.Destroy(mGameObject);
            }
        }

        public SoundType GetSoundType() {
            return mType;
        }

        public GameObject GetGameObject() {
            return mGameObject;
        }

        /// <summary>
        /// Destroy does not clear mGameObject, but Unity's overloaded equality makes a destroyed
        /// GameObject compare equal to null, so this turns false once the destruction has taken
        /// effect.
        /// </summary>
        public bool IsAlive() {
            return mGameObject != null;
        }

        public AudioSource GetAudioSource() {
            return mAudioSource;
        }

        public void SetVolume(float v) {
            if (mAudioSource != null) {
                mAudioSource.volume = v;
            }
        }
    }
}
