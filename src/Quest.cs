/*
 * Wraps a quest instance and clears its progress and completion when the player's current daily or
 * weekly reset time differs from the one stored on the instance.
 */
namespace CS {
    public class Quest {
        protected QuestInstance mInstance;

        public Quest(QuestInstance instance) {
            mInstance = instance;
        }

        public QuestInstance GetInstance() {
            return mInstance;
        }

        public void CheckResetTime() {
            var data = QuestDataManager.Instance.GetData(mInstance.mKind);
            if(data != null) {
                // Type 0 uses the daily reset time and type 1 the weekly one; other types, and
                // quests without data, are never reset here.
                if(data.mType == 0 || data.mType == 1) {
                    long resetTime = 0;
                    if(data.mType == 0) {
                        resetTime = LocalPlayer.Instance.GetQuestDailyResetTime();
                    } else if(data.mType == 1) {
                        resetTime = LocalPlayer.Instance.GetQuestWeeklyResetTime();
                    }
                    if(mInstance.mResetTime != resetTime) {
                        mInstance.mResetTime = resetTime;
                        mInstance.mProgression = 0;
                        mInstance.mCompleted = false;
                    }
                }
            }
        }
    }
}
