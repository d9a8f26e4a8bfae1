/*
 * Static helper states for StateMachine: Delay yields once per Update until delayTime seconds of
 * Time.deltaTime have passed, and DelayExecute then also runs a given state.
 */
using System.Collections;
using UnityEngine;

namespace CS
{
    public class UtilityStates
    {
        public UtilityStates()
        {
        }

        public static IEnumerable DelayExecute(float delayTime, IEnumerable state)
        {
            while (delayTime > 0.0f)
            {
                delayTime -= Time.deltaTime;
                yield return StateMachine.InnerState.OnUpdate;
            }

            // Yielding the IEnumerable makes StateMachine push it, so this state ends only after
            // it does.
            yield return state;
        }

        public static IEnumerable Delay(float delayTime)
        {
            while (delayTime > 0.0f)
            {
                delayTime -= Time.deltaTime;
                yield return StateMachine.InnerState.OnUpdate;
            }

            yield return StateMachine.InnerState.OnExit;
        }
    }
}
