/*
 * Keeps a list of applied skins, each matched by character and skin kind.
 */
using System.Collections.Generic;

namespace CS {
    public class SkinApplyManager {
        protected List<SkinApply> mSkins = new List<SkinApply>();

        public SkinApplyManager() {
        }

        public void ApplySkin(SkinApply skin) {
            mSkins.Add(skin);
        }

        public void UnapplySkin(uint character, uint skin) {
            foreach(var s in mSkins) {
                if(s.mCharacter == character && s.mSkin == skin) {
                    mSkins.Remove(s);
                    // The break right after Remove is required, because continuing to enumerate a
                    // List after changing it throws InvalidOperationException; only the first
                    // match is removed.
                    break;
                }
            }
        }

        public List<SkinApply> GetSkins() {
            return mSkins;
        }

        public void ClearSkins() {
            mSkins.Clear();
        }

    }
}
