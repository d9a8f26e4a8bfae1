/*
 * Holds the owned character skins in a list. GetSkin scans it and returns the first skin with the
 * requested kind, or null; GetSkins hands out the live list itself. AddSkin appends without
 * checking for an existing skin of the same kind.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    public class CharacterSkinManager
    {
        protected List<CharacterSkinInstance> mSkins = new List<CharacterSkinInstance>();

        public CharacterSkinInstance GetSkin(uint kind)
        {
            CharacterSkinInstance instance = null;

            foreach (CharacterSkinInstance skin in mSkins)
            {
                if (skin.mKind == kind)
                {
                    instance = skin;
                    break;
                }
            }

            return instance;
        }

        public void AddSkin(CharacterSkinInstance skin)
        {
            mSkins.Add(skin);
        }

        public List<CharacterSkinInstance> GetSkins()
        {
            return mSkins;
        }

        public void ClearSkins()
        {
            mSkins.Clear();
        }
    }
}
