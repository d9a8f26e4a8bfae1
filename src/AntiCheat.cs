/*
 * Detects a sped-up game clock by comparing the deltaTime that Update sums against wall-clock time
 * from DateTime.Now at each check. Run must be called first to set the reference time, and Suspend
 * stops the checks.
 */
using System;

namespace CS
{
	public class AntiCheat
	{
		public static float CheckFrequency = 1.0f;
		public static double CheatThreshold = 10.0;

		protected State mState;
		protected System.DateTime mLastRealTime;
		protected float mCheckDelta;
		protected double mCheat;

		protected enum State
		{
			None,
			Running,
			Suspended,
		}

	public AntiCheat()
	{
	}

	public void Run()
	{
		mLastRealTime = System.DateTime.Now;
		mState = State.Running;
	}

	public void Suspend()
	{
		mState = State.Suspended;
	}

	public void Update(float deltaTime)
	{
		if (mState == State.Running)
		{
			mCheckDelta += deltaTime;
			if (mCheckDelta > CheckFrequency)
			{
				Double totalRate = 0f;

				System.DateTime curTime = System.DateTime.Now;
				TimeSpan time = curTime - mLastRealTime;
				Double realTime = time.TotalMilliseconds * 0.001f;
				// A rate above 1 means game time outpaced real time; e.g. 2 s of deltaTime over 1
				// real second adds 1.0, so ten such checks reach the default CheatThreshold.
				totalRate = mCheckDelta / realTime;

				if (totalRate > 1.0)
				{
					mCheat += totalRate - 1.0;
				}

				mLastRealTime = curTime;
				mCheckDelta = 0.0f;
			}
		}
	}

	public double GetCheat()
	{
		return mCheat;
	}

	public bool IsCheating()
	{
		return mCheat >= CheatThreshold;
	}
}
}
