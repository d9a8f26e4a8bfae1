/*
 * Holds one tween's settings and callbacks. A runner calls TweenValue with a completion fraction,
 * which is eased between startValue and targetValue through Equations.ChangeFloat and passed to
 * the changed listeners; the complete listeners fire at the end. Callback events are created on
 * first add.
 */
using System;
using UnityEngine.Events;
using UnityEngine;

namespace CS
{ 
	internal struct EaseTween : ITweenValue
	{
		public class EaseTweenCallback : UnityEvent<float>{ }
		public class EaseTweenCompleteCallback : UnityEvent { }
		
		EaseTweenCallback m_Target;
		public float startValue {
			get{ return m_StartValue; }
			set{ m_StartValue = value; }
		}
		float m_StartValue;
		EaseTweenCompleteCallback m_TargetComplete;
		public float targetValue {
			get{ return m_TargetValue; }
			set{ m_TargetValue = value; }
		}
		float m_TargetValue;
		public float duration {
			get{ return m_Duration; }
			set{ m_Duration = value; }
		}
		float m_Duration;
		public LoopStyle loopStyle {
			get{ return mLoopStyle; }
			set{ mLoopStyle = value; }
		}
		LoopStyle mLoopStyle;
		public bool ignoreTimeScale {
			get{ return m_IgnoreTimeScale; }
			set{ m_IgnoreTimeScale = value; }
		}
		bool m_IgnoreTimeScale;
		public Ease ease {
			get{ return m_Ease; }
			set{ m_Ease = value; }
		}
		Ease m_Ease;

		public void TweenValue (float floatPercentage)
		{
			if (!ValidTarget()) {
				return;
			}

			if (m_Target != null) {
				// Passing 1 as the duration makes the fraction itself the time input; the change
				// passed is targetValue minus startValue, e.g. 10 for start 0 and target 10.
				float newValue = Equations.ChangeFloat (floatPercentage,m_StartValue,m_TargetValue - m_StartValue,1f,m_Ease);
				m_Target.Invoke (newValue);
			}

			// Completion fires only when the fraction is exactly 1, so a runner that never passes
			// exactly 1 never triggers it.
			if (m_TargetComplete != null && floatPercentage.Equals(1f)) {
				m_TargetComplete.Invoke ();
			}
		}


		/// <summary>
		/// Because EaseTween is a struct, listeners belong to the instance they are added to; a
		/// copy taken before the first add keeps a null event.
		/// </summary>
		public void AddOnChangedCallback (UnityAction<float> callback)
		{
			if (m_Target == null) {
				m_Target = new EaseTweenCallback ();
			}
			m_Target.AddListener (callback);
		}

		public void AddOnCompleteCallback (UnityAction callback)
		{
			if (m_TargetComplete == null){
				m_TargetComplete = new EaseTweenCompleteCallback ();
			}

			m_TargetComplete.AddListener (callback);
		}


		public bool GetIgnoreTimescale ()
		{
			return m_IgnoreTimeScale;
		}

		public float GetDuration ()
		{
			return m_Duration;
		}


		/// <summary>
		/// TweenValue skips all work when neither callback set exists.
		/// </summary>
		public bool ValidTarget ()
		{
			return m_Target != null || m_TargetComplete != null;
		}
	}
}
