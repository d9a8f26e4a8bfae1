/*
 * Keeps the player's quests in a list and finds them by kind with a linear scan.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS {
    public class QuestManager {
        protected List<Quest> mQuests = new List<Quest>();

        public QuestManager() {
        }

        public Quest GetQuest(uint kind) {
            Quest quest = null;
            foreach(var q in mQuests) {
                // StoreQuest does not check for duplicates, so this returns the first stored quest
                // of a kind, or null if there is none.
                if(q.GetInstance().mKind == kind) {
                    quest = q;
                    break;
                }
            }
            return quest;
        }

        public void StoreQuest(Quest quest) {
            mQuests.Add(quest);
        }

        public List<Quest> GetQuests() {
            return mQuests;
        }

        public void Clear() {
            mQuests.Clear();
        }
    }
}
