/*
 * Holds the single current Stage and forwards the per-frame Update, LateUpdate and FixedUpdate
 * calls, with their delta time, to it. SetCurrentStage builds a new stage of the given type after
 * retiring the old one with Leave, and Shutdown retires it without a replacement. The forwarding
 * calls and Shutdown skip their work while no stage is set, so calls before the first
 * SetCurrentStage or after Shutdown do nothing. The manager is a process-wide singleton, created
 * when the class is first used.
 */
namespace CS
{
    //============================================================================
    // StageManager::
    //============================================================================
    public class StageManager
    {
        /// <summary>
        /// The static initializer creates it, and the private constructor keeps any other instance
        /// from being made.
        /// </summary>
        private static readonly StageManager instance = new StageManager();
        /// <summary>
        /// Null before the first SetCurrentStage and after Shutdown, so the other methods check it
        /// before calling into it.
        /// </summary>
        protected Stage mCurrentStage = null;

        //============================================================================
        // StageManager::Instance()
        //============================================================================
        public static StageManager Instance
        {
            get { return instance; }
        }

        //============================================================================
        // StageManager::StageManager()
        //============================================================================
        private StageManager()
        {
        }

        //============================================================================
        // StageManager::SetCurrentStage()
        //============================================================================
        /// <summary>
        /// Switches at once: the old stage leaves, then the new one is current before its Enter
        /// runs, so messages handled right after this call already reach the new stage.
        /// </summary>
        public void SetCurrentStage<T>() where T : Stage, new()
        {
            // On the first switch there is no old stage, so only Enter runs.
            if (mCurrentStage != null)
            {
                mCurrentStage.Leave();
            }
            // A fresh instance is built on every call, even when T matches the current stage's
            // type, so switching to the same type leaves and re-enters with new state.
            mCurrentStage = new T();
            mCurrentStage.Enter();
        }

        //============================================================================
        // StageManager::GetCurrentStage()
        //============================================================================
        public Stage GetCurrentStage()
        {
            return mCurrentStage;
        }

        //============================================================================
        // StageManager::Shutdown()
        //============================================================================
        public void Shutdown()
        {
            if (mCurrentStage != null)
            {
                mCurrentStage.Leave();
                // Clearing the field after Leave makes a second Shutdown, or any later update, do
                // nothing instead of leaving the same stage twice.
                mCurrentStage = null;
            }
        }

        //============================================================================
        // StageManager::Update()
        //============================================================================
        public void Update(float deltaTime)
        {
            if (mCurrentStage != null)
            {
                mCurrentStage.Update(deltaTime);
            }
        }

        //============================================================================
        // StageManager::LateUpdate()
        //============================================================================
        public void LateUpdate(float deltaTime)
        {
            if (mCurrentStage != null)
            {
                mCurrentStage.LateUpdate(deltaTime);
            }
        }

        //============================================================================
        // StageManager::FixedUpdate()
        //============================================================================
        public void FixedUpdate(float deltaTime)
        {
            if (mCurrentStage != null)
            {
                mCurrentStage.FixedUpdate(deltaTime);
            }
        }
    }
}
