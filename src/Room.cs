/*
 * A shelter whose roof reacts to the spectated unit. ApplyTransparency makes the roof invisible
 * while that unit is inside, transparent while sight is occluded from outside, and normal
 * otherwise. HandleEnter, HandleLeave and SetSightOccluded update the two flags and then recompute
 * the roof state.
 */
using UnityEngine;

namespace CS {
    public class Room : Shelter {
        protected GameObject mRoof;
        protected Transparency mRoofTransparency;
        protected bool mEntered = false;
        protected bool mSightOccluded = false;

        public Room(ShelterMarker marker) : base(marker) {
            // The marker must be a RoomMarker; a Transparency component is added to its roof.
            var roomMarker = marker as RoomMarker;
            mRoof = roomMarker.roof;
            mRoofTransparency = mRoof.AddComponent<Transparency>();
        }

        public override void HandleEnter(Unit unit) {
            // Only the unit the local player is spectating changes the roof; other units entering
            // or leaving are ignored.
            if(unit == unit.GetBattle().GetLocalPlayer().GetSpectate()) {
                mEntered = true;
                ApplyTransparency();
            }
        }

        public override void HandleLeave(Unit unit) {
            if(unit == unit.GetBattle().GetLocalPlayer().GetSpectate()) {
                mEntered = false;
                ApplyTransparency();
            }
        }

        public void SetSightOccluded(bool occluded) {
            if(mSightOccluded != occluded) {
                mSightOccluded = occluded;
                ApplyTransparency();
            }
        }

        protected void ApplyTransparency() {
            var state = Transparency.State.Normal;
            if(mEntered) {
                state = Transparency.State.Invisible;
            } else {
                if(mSightOccluded) {
                    state = Transparency.State.Transparent;
                } else {
                    state = Transparency.State.Normal;
                }
            }
            mRoofTransparency.SetState(state);
        }

    }
}
