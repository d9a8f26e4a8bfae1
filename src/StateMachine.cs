/*
 * Runs states, written as IEnumerables, one step per Update call. Queued states start one at a
 * time. A running state can yield another IEnumerable, which is stacked on top and runs until it
 * ends before the parent moves on. Yielding InnerState.Pause stops Update until Resume is called,
 * and Resume can pass values that states read with PopUserData.
 */
using System.Collections;
using System.Collections.Generic;


namespace CS
{
    public class StateMachine
    {
        public enum InnerState
        {
            OnEnter,
            OnUpdate,
            OnPolling,
            OnExit,
            Pause,
        }

        bool mPaused;
        /// <summary>
        /// The top of the stack is the only enumerator advanced; the entries below it are parents
        /// waiting for their nested states to end.
        /// </summary>
        private Stack<IEnumerator> mExecutingStates = new Stack<IEnumerator>();
        private Queue<IEnumerable> mStateQueue = new Queue<IEnumerable>();
        private Queue<object> mUserData = new Queue<object>();

        public StateMachine()
        {
        }

        public void PushState(IEnumerable state)
        {
            mStateQueue.Enqueue(state);
        }

        public void Clear()
        {
            mExecutingStates.Clear();
            mStateQueue.Clear();
            mUserData.Clear();
        }

        public void Update()
        {
            if (mPaused)
                return;

            IEnumerator state = null;
            if (mExecutingStates.Count > 0)
            {
                state = mExecutingStates.Peek();
            }

            if (state != null)
            {
                if (state.MoveNext())
                {
                    //Handle message
                    object recv = state.Current;
                    if (recv is InnerState && (InnerState)recv == InnerState.Pause)
                    {
                        Pause();
                    }

                    //Push state
                    if (recv is IEnumerable)
                    {
                        // The child is not advanced here; its first MoveNext happens on the next
                        // Update, and the parent waits until the child is popped.
                        mExecutingStates.Push((recv as IEnumerable).GetEnumerator());
                    }
                }
                else
                {
                    // Popping uses the whole Update, so the parent's next step runs one call
                    // later.
                    mExecutingStates.Pop();
                }
            }
            else if (mStateQueue.Count > 0)
            {
                // A queued state starts only when nothing is executing, and its first step runs on
                // the next Update.
                mExecutingStates.Push(mStateQueue.Dequeue().GetEnumerator());
            }
        }

        public void Pause()
        {
            mPaused = true;
        }

        public bool IsPause()
        {
            return mPaused;
        }

        public void Resume(params object[] userData)
        {
            mPaused = false;
            for (int i = 0; i < userData.Length; ++i)
            {
                mUserData.Enqueue(userData[i]);
            }
        }

        public object PopUserData()
        {
            // Returns null when empty, so a null value passed to Resume looks the same as no data.
            if (mUserData.Count == 0)
                return null;

            return mUserData.Dequeue();
        }

        public bool Idle()
        {
            return mExecutingStates.Count == 0 && mStateQueue.Count == 0;
        }

        public bool Busy()
        {
            return mExecutingStates.Count != 0 || mStateQueue.Count != 0;
        }
    }
}
