/*
 * Keeps the player's social lists: friend info and FriendApply entries, each in a dictionary keyed
 * by GUID, plus a list of FriendApplied GUID and name pairs. Name lookups scan linearly and
 * compare case-insensitively. AddFriendApplied first removes entries that match the GUID or the
 * name before appending the new pair.
 */
using System.Collections.Generic;
namespace CS {
    public class Social {
        public class FriendApplied {
            public uint mGUID = Defines.INVALID_ID;
            public string mName = string.Empty;

            public FriendApplied(uint guid, string name) {
                mGUID = guid;
                mName = name;
            }
        }

        protected Dictionary<uint, FriendInfo> mFriendList = new Dictionary<uint, FriendInfo>();
        protected Dictionary<uint, FriendApply> mFriendApplyList = new Dictionary<uint, FriendApply>();
        protected List<FriendApplied> mFriendAppliedList = new List<FriendApplied>();

        public Social() {
        }

        public FriendInfo GetFriend(uint guid) {
            FriendInfo friend = null;
            mFriendList.TryGetValue(guid, out friend);
            return friend;
        }

        public bool IsFriend(uint guid) {
            return mFriendList.ContainsKey(guid);
        }

        public bool IsFriend(string name) {
            bool isFriend = false;
            foreach(var pair in mFriendList) {
                // Matches the friend's stats name ignoring case and stops at the first hit.
                if(string.Compare(pair.Value.mStats.mName, name, true) == 0) {
                    isFriend = true;
                    break;
                }
            }
            return isFriend;
        }

        public void AddFriend(FriendInfo info) {
            // Adding a GUID that is already present replaces the earlier info.
            mFriendList[info.mGUID] = info;
        }

        public void RemoveFriend(uint guid) {
            if(mFriendList.ContainsKey(guid)) {
                mFriendList.Remove(guid);
            }
        }

        public Dictionary<uint, FriendInfo> GetFriends() {
            return mFriendList;
        }

        public uint GetNumFriends() {
            return (uint)mFriendList.Count;
        }

        public uint GetNumFriendsOnline() {
            uint num = 0;
            foreach(var pair in mFriendList) {
                // Any non-zero status counts toward this total.
                if(pair.Value.mStatus.mStatus != 0) {
                    num++;
                }
            }
            return num;
        }

        public void ClearFriends() {
            mFriendList.Clear();
        }

        public bool HasFriendApply(uint guid) {
            return mFriendApplyList.ContainsKey(guid);
        }

        public void AddFriendApply(FriendApply info) {
            // An entry with the same GUID is replaced.
            mFriendApplyList[info.mGUID] = info;
        }

        public void RemoveFriendApply(uint guid) {
            if(mFriendApplyList.ContainsKey(guid)) {
                mFriendApplyList.Remove(guid);
            }
        }

        public Dictionary<uint, FriendApply> GetFriendApplies() {
            return mFriendApplyList;
        }

        public void ClearFriendApplies() {
            mFriendApplyList.Clear();
        }

        /// <summary>
        /// Linear scan by GUID; an empty list gives false.
        /// </summary>
        public bool IsFriendApplied(uint guid) {
            bool applied = false;
            foreach(var applying in mFriendAppliedList) {
                if(applying.mGUID == guid) {
                    applied = true;
                    break;
                }
            }
            return applied;
        }

        public bool IsFriendApplied(string name) {
            bool applied = false;
            foreach(var applying in mFriendAppliedList) {
                if(string.Compare(applying.mName, name, true) == 0) {
                    applied = true;
                    break;
                }
            }
            return applied;
        }

        public void AddFriendApplied(uint guid, string name) {
            // Both checks run, so an entry sharing only the GUID, or only the name (ignoring
            // case), is dropped; the new pair then goes to the end of the list.
            if(IsFriendApplied(guid)) {
                RemoveFriendApplied(guid);
            }
            if(IsFriendApplied(name)) {
                RemoveFriendApplied(name);
            }
            FriendApplied info = new FriendApplied(guid, name);
            mFriendAppliedList.Add(info);
        }

        public void RemoveFriendApplied(uint guid) {
            for(int i = 0; i < mFriendAppliedList.Count; ++i) {
                if(mFriendAppliedList[i].mGUID == guid) {
                    mFriendAppliedList.RemoveAt(i);
                    // Stepping the index back after RemoveAt re-checks the element that moved into
                    // this slot, so adjacent matches are all removed.
                    i--;
                }
            }
        }

        public void RemoveFriendApplied(string name) {
            for(int i = 0; i < mFriendAppliedList.Count; ++i) {
                // The same back-step as the GUID version, with names matched ignoring case.
                if(string.Compare(mFriendAppliedList[i].mName, name, true) == 0) {
                    mFriendAppliedList.RemoveAt(i);
                    i--;
                }
            }
        }

        public void ClearFriendApplied() {
            mFriendAppliedList.Clear();
        }

        public string GetPlayerNameFromCache(uint guid) {
            string name = string.Empty;
            // Looks only among friends; an unknown GUID gives an empty string.
            FriendInfo info = GetFriend(guid);
            if(info != null) {
                name = info.mStats.mName;
            }
            return name;
        }
    }
}
