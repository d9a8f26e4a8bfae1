/*
 * Base state machine for what a unit is operating, moving through ENTER, IDLE, OPERATING and
 * LEAVE. Enter starts a transition timed by mStateDelta. Update advances that timer and, once the
 * transition length has passed, switches to IDLE, notifies the unit and may begin operating right
 * away. OperateBegin and OperateEnd move between IDLE and OPERATING. Subclasses supply behaviour
 * through the protected Handle methods, which are all empty here.
 */
using UnityEngine;

namespace CS
{
  public class Operator
  {
    public enum State : int
    {
      NONE = 0,
      ENTER,
      IDLE,
      OPERATING,
      LEAVE,
    }

    protected Unit mUnit;
    protected float mTransition;

    /// <summary>
    /// Records a request to operate that was made during ENTER, so it can take effect when the
    /// transition ends.
    /// </summary>
    protected bool mOperationInheritEnabled;

    protected State mState;
    protected float mStateDelta;

    public Operator(Unit unit, float transition)
    {
      mUnit = unit;
      mTransition = transition;
    }

    public Unit GetUnit()
    {
      return mUnit;
    }

    public bool IsOperationInheritEnabled()
    {
      return mOperationInheritEnabled;
    }

    public void SetOperationInheritEnabled(bool enabled)
    {
      mOperationInheritEnabled = enabled;
    }

    public State GetState()
    {
      return mState;
    }

    public bool IsOperating()
    {
      return mState == State.OPERATING;
    }

    public bool IsLeaving()
    {
      return mState == State.LEAVE;
    }

    public float GetStateDelta()
    {
      return mStateDelta;
    }

    /// <summary>
    /// Force changing to a state disregarding the old state.
    /// </summary>
    public void SetState(State state)
    {
      mState = state;
      // Every state change resets the time spent in the new state.
      mStateDelta = 0.0f;
    }

    public void Enter()
    {
      SetState(State.ENTER);

      mUnit.HandleOperatorSwitch();
    }

    public void Leave()
    {
      SetState(State.LEAVE);

      HandleLeft();
    }

    public void Update(float deltaTime)
    {
      mStateDelta += deltaTime;

      // The comparison is strictly greater: with a transition of 0.5 and steps of 0.2, elapsed
      // time is 0.4 after the second update and 0.6 after the third, so the switch happens on the
      // third.
      if (mState == State.ENTER && mStateDelta > mTransition)
      {
        SetState(State.IDLE);

        HandleEntered();

        mUnit.HandleOperatorSwitched();

        // Operating begins immediately only if the unit is still operating and inheritance was
        // enabled, for example by an OperateBegin call during ENTER.
        if (mUnit.IsOperating() && IsOperationInheritEnabled()) OperateBegin();
      }

      // HandleUpdate runs on every update in every state, including the same call in which ENTER
      // switched to IDLE.
      HandleUpdate(deltaTime);
    }

    public void Block()
    {
      HandleBlock();
    }

    public void Unblock()
    {
      HandleUnblock();
    }

    public void OperateBegin()
    {
      // During ENTER the request is only recorded; in OPERATING or LEAVE it is ignored.
      if (mState == State.ENTER)
      {
        SetOperationInheritEnabled(true);
      }
      else if (mState == State.IDLE)
      {
        SetState(State.OPERATING);

        HandleOperateBegin();
      }
    }

    public void OperateEnd(bool interrupted)
    {
      if (IsOperating())
      {
        SetState(State.IDLE);

        HandleOperateEnd(interrupted);
      }
    }

    public void SpecialOperate()
    {
      HandleSpecialOperate();
    }

    protected virtual void HandleEntered()
    {
    }

    protected virtual void HandleLeft()
    {
    }

    protected virtual void HandleUpdate(float deltaTime)
    {
    }

    protected virtual void HandleBlock()
    {
    }

    protected virtual void HandleUnblock()
    {
    }

    /// <summary>
    /// Invoked when enter operation state.
    /// </summary>
    protected virtual void HandleOperateBegin()
    {
    }

    /// <summary>
    /// Invoked when exit operation state.
    /// </summary>
    protected virtual void HandleOperateEnd(bool interrupted)
    {
    }

    protected virtual void HandleSpecialOperate()
    {
    }
  }
}
