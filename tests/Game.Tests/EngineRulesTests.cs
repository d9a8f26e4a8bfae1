/*
 * Tests the game's own engine-side classes directly, without GameRun, by stepping EngineLoop
 * frames by hand. The stage test checks that StageManager calls the old stage's Leave before the
 * new stage's Enter, and that the new stage is already current inside Enter. The sound test checks
 * that a quick-played sound's AudioSource outlives one second of frames and is gone after more.
 * The tween test checks that TweenRunner carries an EaseTween from its start value to its target
 * and completes it once.
 */
using System.Collections.Generic;
using CS;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules of the game's own engine-side classes: stage switching, sound lifetime, tweens.</summary>
    [Collection("Engine")]
    public class EngineRulesTests
    {
        /// <summary>
        /// A static log, since StageManager builds the stages from the type parameter; the stage
        /// test clears it before use.
        /// </summary>
        static readonly List<string> sLog = new List<string>();

        class FirstStage : Stage
        {
            /// <summary>
            /// Logging the current stage inside Enter shows the manager has switched stages before
            /// it calls Enter.
            /// </summary>
            public override void Enter() { sLog.Add("first enter, current " + StageManager.Instance.GetCurrentStage().GetType().Name); }
            public override void Leave() { sLog.Add("first leave"); }
        }

        class SecondStage : Stage
        {
            public override void Enter() { sLog.Add("second enter, current " + StageManager.Instance.GetCurrentStage().GetType().Name); }
            public override void Update(float deltaTime) { sLog.Add("second update"); }
        }

        [Fact]
        public void SetCurrentStageLeavesTheOldStageThenEntersTheNewOneAsCurrent()
        {
            sLog.Clear();
            StageManager.Instance.SetCurrentStage<FirstStage>();
            StageManager.Instance.SetCurrentStage<SecondStage>();
            StageManager.Instance.Update(0.1f);
            StageManager.Instance.Shutdown();

            // FirstStage logs no update and SecondStage logs no leave, so Shutdown adds nothing to
            // the log; the test checks only that afterwards no stage is current.
            Assert.Equal(new[] { "first enter, current FirstStage", "first leave", "second enter, current SecondStage", "second update" }, sLog);
            Assert.Null(StageManager.Instance.GetCurrentStage());
        }

        [Fact]
        public void QuickPlayedSoundIsDestroyedWhenItsClipIsDone()
        {
            EngineLoop.Reset();
            SoundSystem.Instance.QuickPlay(SoundType.None, new AudioClip(), Vector3.zero);
            // Ten frames of 0.1 s equal 1.0 s; the source must still exist then, and after eleven
            // more frames (2.1 s in all) it must be gone.
            for (int i = 0; i < 10; ++i) { SoundSystem.Instance.Update(0.1f); EngineLoop.RunFrame(0.1f); }
            Assert.Single(Object.FindObjectsOfType<AudioSource>());

            for (int i = 0; i < 11; ++i) { SoundSystem.Instance.Update(0.1f); EngineLoop.RunFrame(0.1f); }
            Assert.Empty(Object.FindObjectsOfType<AudioSource>());
        }

        [Fact]
        public void EaseTweenReachesItsTargetThroughTweenRunnerAndCompletesOnce()
        {
            EngineLoop.Reset();
            GameObject host = new GameObject("Host");
            List<float> values = new List<float>();
            int completed = 0;
            TweenRunner<EaseTween> runner = new TweenRunner<EaseTween>();
            runner.Init(host.AddComponent<EmptyBehaviour>());
            EaseTween tween = new EaseTween();
            tween.duration = 0.5f;
            tween.startValue = 10.0f;
            tween.targetValue = 30.0f;
            tween.ease = Ease.Linear;
            tween.AddOnChangedCallback(values.Add);
            tween.AddOnCompleteCallback(() => ++completed);
            runner.StartTween(tween);
            // Ten frames of 0.1 s run for 1.0 s, twice the duration. The frames after the end must
            // neither push the value past 30 nor fire the completion callback a second time.
            for (int i = 0; i < 10; ++i) EngineLoop.RunFrame(0.1f);

            Assert.Equal(10.0f, values[0], 3);
            Assert.Equal(30.0f, values[values.Count - 1], 3);
            Assert.True(values.Count >= 5);
            for (int i = 1; i < values.Count; ++i) Assert.True(values[i] >= values[i - 1]);
            Assert.Equal(1, completed);
        }
    }
}
