/*
 * Sums per-step weights to give overall progress: NextStep moves to the next weight, and
 * GetProgress adds the finished weights plus a fraction of the current one.
 */
namespace CS
{
    public class Progress
    {
        protected float[] mSteps;
        protected int mStep;

        public Progress(float[] steps)
        {
            mSteps = steps;
        }

        public void NextStep()
        {
            mStep++;
        }

        //stepProgress [0.0, 1.0]
        public float GetProgress(float stepProgress)
        {
            float progress = 0f;
            for (int i = 0; i < mStep && i < mSteps.Length; ++i)
            {
                progress += mSteps[i];
            }

            // Past the last step only the finished sum counts; e.g. steps {0.3, 0.7}, mStep 1,
            // stepProgress 0.5 gives 0.3 + 0.35 = 0.65.
            if (mStep < mSteps.Length)
            {
                progress += mSteps[mStep] * stepProgress;
            }

            return progress;
        }
    }
}
