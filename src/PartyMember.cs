/*
 * Holds one party member's GUID, social stats, chosen character and skin, owned skins and status,
 * filled from a binary stream by Read. The skin lookups resolve the chosen skin kind through
 * CharacterSkinDataManager. When that kind has no data, they fall back to the character's default
 * skin from UnitDataManager.
 */
using System.Collections.Generic;
using System.IO;

namespace CS {
    public class PartyMember {
        protected PartyMemberStatus mStatus;
        protected uint mGUID = Defines.INVALID_ID;
        protected SocialStats mStats = new SocialStats();
        protected uint mCharacter = Defines.INVALID_KIND;
        protected uint mCharacterSkin = Defines.INVALID_KIND;
        protected List<uint> mSkins = new List<uint>();

        public PartyMember() {
        }

        public uint GetGUID() {
            return mGUID;
        }

        public void SetGUID(uint guid) {
            mGUID = guid;
        }

        public SocialStats GetStats() {
            return mStats;
        }

        public void SetStats(SocialStats stats) {
            mStats = stats;
        }

        public uint GetCharacter() {
            return mCharacter;
        }

        public uint GetCharacterSkin() {
            // If the chosen skin kind has no data, the unit's default skin is tried; if neither
            // resolves, INVALID_KIND is returned.
            var data = CharacterSkinDataManager.Instance.GetData(mCharacterSkin);
            if(data == null) {
                var unitData = UnitDataManager.Instance.GetData(mCharacter);
                if(unitData != null) {
                    data = CharacterSkinDataManager.Instance.GetData(unitData.mDefaultSkin);
                }
            }
            return data != null ? data.mKind : Defines.INVALID_KIND;
        }

        public void AddSkin(uint skin) {
            mSkins.Add(skin);
        }

        public SkinData GetSkinApplying(SkinApplicableType type, uint kind) {
            return Utility.GetSkinApplying(type, kind, mSkins);
        }

        public uint GetSkinKindApplying(SkinApplicableType type, uint kind) {
            // The body type comes from the chosen skin or the default skin, and stays BT_DEFAULT
            // when the character has no unit data. It is then passed along with the owned skins to
            // pick the kind to apply.
            var body = BodyType.BT_DEFAULT;
            var unitData = UnitDataManager.Instance.GetData(mCharacter);
            if(unitData != null) {
                var skinData = CharacterSkinDataManager.Instance.GetData(mCharacterSkin);
                if (skinData == null) {
                    skinData = CharacterSkinDataManager.Instance.GetData(unitData.mDefaultSkin);
                }
                body = (BodyType)skinData.mBodyType;
            }
            return Utility.GetSkinKindApplying(type, kind, body, mSkins);
        }

        public PartyMemberStatus GetStatus() {
            return mStatus;
        }

        public void SetStatus(PartyMemberStatus status) {
            mStatus = status;
        }

        /// <summary>
        /// Stream order: GUID, stats, character, skin, skin count, that many skin kinds, then the
        /// status as a 16-bit value.
        /// </summary>
        public void Read(BinaryReader br) {
            mGUID = br.ReadUInt32();
            mStats.Read(br);
            mCharacter = br.ReadUInt32();
            mCharacterSkin = br.ReadUInt32();
            // The skin kinds read here are appended to the existing list.
            uint numSkins = br.ReadUInt32();
            for(uint skin = 0; skin < numSkins; ++skin) {
                uint kind = br.ReadUInt32();
                AddSkin(kind);
            }
            mStatus = (PartyMemberStatus)br.ReadUInt16();
        }

    }

}
