using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    //============================================================================
    // SoundSystem::
    //============================================================================
    /// <summary>
    /// Makes Sounds and keeps the ones QuickPlay starts until their clip is done. A clip counts
    /// as done once its time has passed: the duration given with it, or OneShotDuration for a
    /// one-shot. A Sound whose object was destroyed elsewhere (a scene load) is dropped early.
    /// </summary>
    public class SoundSystem
    {
        private static readonly SoundSystem instance = new SoundSystem();

        /// <summary>
        /// Seconds a one-shot clip is kept playing.
        /// </summary>
        public const float OneShotDuration = 2.0f;

        protected List<Sound> mPlayingSounds = new List<Sound>();
        protected List<float> mRemainingTimes = new List<float>();

        //============================================================================
        // SoundSystem::Instance()
        //============================================================================
        public static SoundSystem Instance
        {
            get { return instance; }
        }

        //============================================================================
        // SoundSystem::SoundSystem()
        //============================================================================
        private SoundSystem()
        {
        }

        //============================================================================
        // SoundSystem::Initialise()
        //============================================================================
        public void Initialise()
        {
        }

        //============================================================================
        // SoundSystem::Shutdown()
        //============================================================================
        public void Shutdown()
        {
            foreach (Sound sound in mPlayingSounds)
            {
                sound.Destroy();
            }
            mPlayingSounds.Clear();
            mRemainingTimes.Clear();
        }

        //============================================================================
        // SoundSystem::Update()
        //============================================================================
        public void Update(float deltaTime)
        {
            for (int i = mPlayingSounds.Count - 1; i >= 0; --i)
            {
                mRemainingTimes[i] -= deltaTime;
                if (mRemainingTimes[i] <= 0.0f || !mPlayingSounds[i].IsAlive())
                {
                    mPlayingSounds[i].Destroy();
                    mPlayingSounds.RemoveAt(i);
                    mRemainingTimes.RemoveAt(i);
                }
            }
        }

        //============================================================================
        // SoundSystem::CreateSound()
        //============================================================================
        /// <summary>
        /// The Sound is set up and belongs to the caller, which plays and destroys it.
        /// </summary>
        public Sound CreateSound(SoundType type)
        {
            Sound sound = new Sound(type);
            sound.Setup();
            return sound;
        }

        //============================================================================
        // SoundSystem::QuickPlay()
        //============================================================================
        public void QuickPlay(SoundType type, AudioClip clip)
        {
            Play(type, clip, false, OneShotDuration, 0.0f);
        }

        public void QuickPlay(SoundType type, AudioClip clip, Vector3 position)
        {
            QuickPlay(type, clip, false, OneShotDuration, position);
        }

        /// <summary>
        /// Played in 3D at position; with loop set the clip repeats for duration seconds.
        /// </summary>
        public void QuickPlay(SoundType type, AudioClip clip, bool loop, float duration, Vector3 position)
        {
            Play(type, clip, loop, duration, 1.0f).GetGameObject().transform.position = position;
        }

        //============================================================================
        // SoundSystem::Play()
        //============================================================================
        protected Sound Play(SoundType type, AudioClip clip, bool loop, float duration, float spatialBlend)
        {
            Sound sound = CreateSound(type);
            AudioSource source = sound.GetAudioSource();
            source.clip = clip;
            source.loop = loop;
            source.spatialBlend = spatialBlend;
            source.Play();
            mPlayingSounds.Add(sound);
            mRemainingTimes.Add(duration);
            return sound;
        }
    }
}
