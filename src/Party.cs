/*
 * Holds party members keyed by GUID together with the leader's GUID, and reports whether every
 * member except the leader is ready.
 */
using System.Collections.Generic;

namespace CS {
    public class Party {
        protected Dictionary<uint, PartyMember> mMembers = new Dictionary<uint, PartyMember>();
        /// <summary>
        /// INVALID_ID means no leader is set; Clear restores this value.
        /// </summary>
        protected uint mLeader = Defines.INVALID_ID;

        public Party() {
        }

        public PartyMember GetMember(uint guid) {
            PartyMember member = null;
            mMembers.TryGetValue(guid, out member);
            return member;
        }

        public void AddMember(PartyMember member) {
            // A member whose GUID is already present replaces the earlier entry.
            mMembers[member.GetGUID()] = member;
        }

        public void RemoveMember(uint guid) {
            if(mMembers.ContainsKey(guid)) {
                mMembers.Remove(guid);
            }
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers affect the party.
        /// </summary>
        public Dictionary<uint, PartyMember> GetMembers() {
            return mMembers;
        }

        public bool IsEmpty() {
            return mMembers.Count <= 0;
        }

        public ushort GetSize() {
            // The member count is narrowed to ushort.
            return (ushort)mMembers.Count;
        }

        public uint GetLeader() {
            return mLeader;
        }

        public bool IsLeader(uint guid) {
            return mLeader == guid;
        }

        public void SetLeader(uint leader) {
            mLeader = leader;
        }

        public bool CheckReady() {
            bool ready = true;
            foreach(var pair in mMembers) {
                // The leader is exempt from the check, so an empty party, or one whose only
                // non-ready member is the leader, reports ready.
                if((pair.Value.GetStatus() != PartyMemberStatus.PMS_READY) && !IsLeader(pair.Value.GetGUID())) {
                    ready = false;
                }
            }
            return ready;
        }

        public void Clear() {
            mMembers.Clear();
            mLeader = Defines.INVALID_ID;
        }

    }
}
