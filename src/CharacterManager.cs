/*
 * Keeps the local player's owned characters in a list and answers lookups by kind, skin, badge and
 * battle count using linear scans. GetCharacters returns the live list, while
 * GetCharactersByBattles returns a sorted copy that leaves the stored order untouched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    public class CharacterManager
    {
        protected List<CharacterInstance> mCharacters = new List<CharacterInstance>();

        /// <summary>
        /// Returns the first character with this kind, or null. Any later duplicates of that kind
        /// can never be returned here.
        /// </summary>
        public CharacterInstance GetCharacter(uint kind)
        {
            CharacterInstance instance = null;

            foreach (CharacterInstance character in mCharacters)
            {
                if (character.mKind == kind)
                {
                    instance = character;
                    break;
                }
            }

            return instance;
        }

        public void AddCharacter(CharacterInstance character)
        {
            mCharacters.Add(character);
        }

        public List<CharacterInstance> GetCharacters()
        {
            return mCharacters;
        }

        public List<CharacterInstance> GetCharactersByBattles()
        {
            List<CharacterInstance> sorted = new List<CharacterInstance>(mCharacters);
            sorted.Sort((a, b) =>
            {
                // Sorts in descending order of solo plus squad battles. If a has 12 and b has 5,
                // the comparer returns 5 - 12 = -7, so a comes first.
                return (int)((b.mBattlesSolo + b.mBattlesSquad) - (a.mBattlesSolo + a.mBattlesSquad));
            });

            return sorted;
        }

        public void ClearCharacters()
        {
            mCharacters.Clear();
        }

        public uint GetCharacterSkin(uint kind)
        {
            // Falls back to the unit's default skin when the character is not owned or has no skin
            // set. Returns INVALID_KIND if the kind has no unit data either.
            uint skin = Defines.INVALID_KIND;

            CharacterInstance instance = GetCharacter(kind);
            if (instance != null)
            {
                skin = instance.mSkin;
            }

            if (skin == Defines.INVALID_KIND)
            {
                UnitData data = UnitDataManager.Instance.GetData(kind);
                if(data != null)
                {
                    skin = data.mDefaultSkin;
                }
            }

            return skin;
        }

        public KeyValuePair<CharacterInstance, ushort> IsBadgeEquipped(uint badge)
        {
            // A null key with slot 0 means the badge was not found. Callers must test Key rather
            // than the slot, since 0 is also a real slot.
            KeyValuePair<CharacterInstance, ushort> equipped = new KeyValuePair<CharacterInstance, ushort>(null, 0);
            foreach (CharacterInstance instance in mCharacters)
            {
                for (ushort slot = 0; slot < instance.mBadges.Length; slot++)
                {
                    if (instance.mBadges[slot] == badge)
                    {
                        equipped = new KeyValuePair<CharacterInstance, ushort>(instance, slot);
                        // This breaks only the slot loop; the check below stops the outer scan at
                        // the first owner found.
                        break;
                    }
                }

                if(equipped.Key != null)
                {
                    break;
                }
            }

            return equipped;
        }
    }
}
