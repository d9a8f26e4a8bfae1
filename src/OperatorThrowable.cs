/*
 * Drives a unit's throw as a small state machine layered on Operator. The throw goes from HOLD to
 * PREPARE when operating begins, to TOSS once the weapon's prepare time has passed, to COMPLETE
 * when Toss is called, and then leaves the operator after the complete time. Each transition
 * resets mThrowStateDelta, which HandleUpdate advances, and at the matching step the unit is told
 * to prepare, begin or cancel the toss.
 */
using UnityEngine;

namespace CS {
    public class OperatorThrowable : Operator {
        public enum ThrowState {
            HOLD,
            PREPARE,
            TOSS,
            COMPLETE
        }

        protected ThrowableData mThrowable;
        /// <summary>
        /// Starts as HOLD, the enum's default value.
        /// </summary>
        protected ThrowState mThrowState;
        protected float mThrowStateDelta;

        public OperatorThrowable(Unit unit, float transition) : base(unit, transition) {
            // The unit's current weapon must be an ItemThrowable; its data supplies the prepare
            // and complete times.
            mThrowable = (unit.GetWeapon() as ItemThrowable).GetData();
        }

        public ThrowState GetThrowState() {
            return mThrowState;
        }

        public void SetThrowState(ThrowState state) {
            mThrowState = state;
            mThrowStateDelta = 0.0f;
        }

        public void Toss() {
            SetThrowState(ThrowState.COMPLETE);
        }

        protected override void HandleUpdate(float deltaTime) {
            mThrowStateDelta += deltaTime;

            if(mThrowState == ThrowState.PREPARE) {
                // Ending the operation before the prepare time leaves the state in PREPARE, so the
                // toss still begins here once that time runs out.
                if(!IsOperating() && mThrowStateDelta > mThrowable.mThrowPrepareTime) {
                    SetThrowState(ThrowState.TOSS);
                    mUnit.BeginToss();
                }
            } else if(mThrowState == ThrowState.COMPLETE) {
                if(mThrowStateDelta > mThrowable.mThrowCompleteTime) {
                    SetState(State.LEAVE);
                }
            }
        }

        protected override void HandleLeft() {
            mUnit.GetVisual().HandleExitToss();
        }

        protected override void HandleOperateBegin() {
            if(mThrowState == ThrowState.HOLD) {
                SetThrowState(ThrowState.PREPARE);
                mUnit.PrepareToss();
            }
        }

        protected override void HandleOperateEnd(bool interrupted) {
            if(!interrupted) {
                if(mThrowState == ThrowState.PREPARE && mThrowStateDelta > mThrowable.mThrowPrepareTime) {
                    SetThrowState(ThrowState.TOSS);
                    mUnit.BeginToss();
                }
            } else {
                // An interruption during PREPARE or TOSS returns to HOLD and cancels the toss; an
                // interruption during COMPLETE changes nothing.
                if(mThrowState == ThrowState.PREPARE || mThrowState == ThrowState.TOSS) {
                    SetThrowState(ThrowState.HOLD);
                    mUnit.CancelToss();
                }
            }
        }

    }
}
