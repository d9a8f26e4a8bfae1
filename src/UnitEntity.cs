/*
 * Builds and maintains a character's visual GameObject from its unit and skin data, plus the
 * weapon and equipment models attached to it. SetUnit, EquipWeapon, EquipEquipment and ArmWeapon
 * only record the wanted state, and Load turns it into objects: ApplyUnit first builds the body,
 * then ApplyItems attaches items to the attach points found on it. ApplyItems reuses existing item
 * objects that still match and destroys the rest, so repeated calls cost little. Position,
 * rotation, combat, idle and visibility are cached in fields so they can be set before the body
 * exists and are reapplied when it is built. UnitFacialAnimation swaps face textures to animate
 * blinks for skins other than CSV_1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    public class UnitEntity
    {
        protected UnitData mUnit;
        protected CharacterSkinData mSkin;
        /// <summary>
        /// Skin of the item currently in hand; also decides which animator weapon value and hand
        /// attach point are used.
        /// </summary>
        protected SkinData mArmedWeapon;
        /// <summary>
        /// Cached idle value; pushed to the animator only for CSV_1 skins, in SetIdle and when the
        /// body is built.
        /// </summary>
        protected int mIdle;

        protected GameObject mEntity;
        protected UnitSubEntity mBody;
        protected GameObject mShadow;
        protected GameObject mSkeleton;
        protected Animator mAnimator;
        protected UnitFacialAnimation mFacialAnimation;

        protected GameObject mEye;
        protected Animation mEyeAnimation;
        protected UnitSubEntity mHairstyle;

        /// <summary>
        /// Wanted weapon per slot. Changing it has no visible effect until ApplyItems runs.
        /// </summary>
        protected Dictionary<WeaponSlot, SkinData> mWeapons = new Dictionary<WeaponSlot, SkinData>();
        protected Dictionary<EquipmentSlot, SkinData> mEquipments = new Dictionary<EquipmentSlot, SkinData>();

        /// <summary>
        /// Cached transform values so SetPosition and SetRotation work before mEntity exists;
        /// ApplyUnit copies them onto the new root.
        /// </summary>
        protected Vector3 mPosition = Vector3.zero;
        protected Quaternion mRotation = Quaternion.identity;
        /// <summary>
        /// Combat mode picks the model, animator and culling mode at build time, and for CSV_1
        /// skins also drives the Combat animator bool.
        /// </summary>
        protected bool mCombat = true;
        protected bool mVisible = true;

        /// <summary>
        /// Attach point objects found on the body by name, indexed by UnitDummy. Entries stay null
        /// when the model lacks that dummy, so every user checks for null.
        /// </summary>
        protected GameObject[] mAttachPoints = new GameObject[13];

        /// <summary>
        /// Animator parameter hashes, indexed by (int)UnitAnimatorParam. They are filled in
        /// ApplyUnit, and the SetAnimator helpers only read them once mAnimator is non-null.
        /// </summary>
        protected int[] mAnimatorParams = new int[17];

        /// <summary>
        /// Every weapon and equipment model currently attached. The switchable flag on each entry
        /// marks it for removal during ApplyItems.
        /// </summary>
        protected List<UnitSwitchableSubEntity> mItemEntities = new List<UnitSwitchableSubEntity>();

        public UnitEntity()
        {
        }

        /// <summary>
        /// Both bundles must be loaded before Load, because ApplyUnit and UnitFacialAnimation.Setup
        /// retrieve assets from the Unit bundle.
        /// </summary>
        public void Prepare()
        {
            AssetBundleManager.Instance.Load(AssetBundleNames.Unit, true);
            AssetBundleManager.Instance.Load(AssetBundleNames.Item, false);
        }

        /// <summary>
        /// The body must exist before items, since ApplyItems hangs them on attach points found on
        /// the body.
        /// </summary>
        public void Load()
        {
            ApplyUnit();
            ApplyItems();
        }

        /// <summary>
        /// Items go first because they are parented under the body, which DestroyUnit removes.
        /// </summary>
        public void Destroy()
        {
            DestroyItems();
            DestroyUnit();
        }

        /// <summary>
        /// Only skins that use texture-swap blinking need a per-frame tick; CSV_1 eye blinks play
        /// through a legacy Animation instead.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (mFacialAnimation != null)
            {
                mFacialAnimation.Update(deltaTime);
            }
        }

        public UnitData GetUnit()
        {
            return mUnit;
        }

        public CharacterSkinData GetSkin()
        {
            return mSkin;
        }

        /// <summary>
        /// Unit and skin are compared by reference, so passing the same instances is a no-op unless
        /// reset is true. The old objects are torn down here but nothing is rebuilt; Load (or
        /// ApplyUnit and ApplyItems) must be called afterwards.
        /// </summary>
        public void SetUnit(UnitData unit, CharacterSkinData skin, bool reset = false)
        {
            if (reset || (object)mUnit != (object)unit || (object)mSkin != (object)skin)
            {
                mUnit = unit;
                mSkin = skin;
                DestroyItems();
                DestroyUnit();
            }
        }

        /// <summary>
        /// A null skin empties the slot. Either way the models only change on the next ApplyItems.
        /// </summary>
        public void EquipWeapon(WeaponSlot slot, SkinData skin)
        {
            if (skin != null)
            {
                mWeapons[slot] = skin;
            }
            else
            {
                mWeapons.Remove(slot);
            }
        }

        public void ClearWeapons()
        {
            mWeapons.Clear();
        }

        public void EquipEquipment(EquipmentSlot slot, SkinData skin)
        {
            if (skin != null)
            {
                mEquipments[slot] = skin;
            }
            else
            {
                mEquipments.Remove(slot);
            }
        }

        public void ClearEquipments()
        {
            mEquipments.Clear();
        }

        /// <summary>
        /// The backpack is stored under EquipmentSlot.ES_BEGIN, as GetDummyForEquipment also shows.
        /// </summary>
        public bool IsBackpackEquipped()
        {
            return mEquipments.ContainsKey(EquipmentSlot.ES_BEGIN);
        }

        /// <summary>
        /// Updates the animator right away for skins other than CSV_1, and for CSV_1 only in
        /// combat. The Weapon integer is set before the Switch trigger so the transition reads the
        /// new value. The hand model itself appears only on the next ApplyItems.
        /// </summary>
        public void ArmWeapon(SkinData skin)
        {
            mArmedWeapon = skin;

            if ((mUnit != null && mSkin.mVersion != CharacterSkinVersion.CSV_1) || mCombat)
            {
                int weapon = GetAnimatorWeapon(mArmedWeapon);
                SetAnimatorInt(UnitAnimatorParam.Weapon, weapon);
                SetAnimatorTrigger(UnitAnimatorParam.Switch);
            }
        }

        public Vector3 GetPosition()
        {
            return mPosition;
        }

        public void SetPosition(Vector3 p)
        {
            mPosition = p;

            if (mEntity != null)
            {
                mEntity.transform.position = p;
            }
        }

        public Quaternion GetRotation()
        {
            return mRotation;
        }

        /// <summary>
        /// Rotates local +Z by the cached rotation, so it works before the entity is built.
        /// </summary>
        public Vector3 GetForward()
        {
            return mRotation * Vector3.forward;
        }

        public void SetRotation(Quaternion r)
        {
            mRotation = r;

            if (mEntity != null)
            {
                mEntity.transform.rotation = r;
            }
        }

        public bool IsCombat()
        {
            return mCombat;
        }

        /// <summary>
        /// For skins other than CSV_1 the flag only takes effect at the next ApplyUnit, where it
        /// chooses the show model and animator and the culling mode.
        /// </summary>
        public void SetCombat(bool combat)
        {
            mCombat = combat;

            if (mUnit != null && mSkin.mVersion == CharacterSkinVersion.CSV_1)
            {
                SetAnimatorBool(UnitAnimatorParam.Combat, combat);
            }
        }

        public int GetIdle()
        {
            return mIdle;
        }

        public void SetIdle(int idle)
        {
            mIdle = idle;

            if (mUnit != null && mSkin.mVersion == CharacterSkinVersion.CSV_1)
            {
                SetAnimatorInt(UnitAnimatorParam.Idle, idle);
            }
        }

        public bool IsVisible()
        {
            return mVisible;
        }

        public void SetVisible(bool visible)
        {
            mVisible = visible;

            ApplyVisibility();
        }

        /// <summary>
        /// Pushes the unit-wide flag down to the body, the hairstyle and every item.
        /// </summary>
        protected void ApplyVisibility()
        {
            if (mBody != null)
            {
                mBody.ApplyVisibility(mVisible);
            }
            if (mHairstyle != null)
            {
                mHairstyle.ApplyVisibility(mVisible);
            }
            foreach (UnitSwitchableSubEntity item in mItemEntities)
            {
                item.ApplyVisibility(mVisible);
            }
        }

        /// <summary>
        /// Turns off hairstyle and clothing parts that equipment asks to hide, for example a helmet
        /// whose flags include SHF_HAIRSTYLE hides the hair. Each part's own flag is set first and
        /// the unit-wide flag is applied after it. Equipment kinds without a matching branch keep
        /// their current per-part visibility.
        /// </summary>
        protected void ApplyVisibility(SkinHideFlags hideFlags)
        {
            if (mHairstyle != null)
            {
                mHairstyle.SetVisible((hideFlags & SkinHideFlags.SHF_HAIRSTYLE) == 0);
                mHairstyle.ApplyVisibility(mVisible);
            }
            foreach (UnitSwitchableSubEntity item in mItemEntities)
            {
                // Resolves the skin's applicable type and kind into an item type and subtype, so
                // only hat, top, bottom, shoe and glove equipment are affected by the flags.
                KeyValuePair<ItemType, ushort> applicable = Utility.GetSkinApplicableType((SkinApplicableType)item.GetSkin().mApplicableType, item.GetSkin().mApplicableKind);
                if (applicable.Key == ItemType.IT_EQUIPMENT)
                {
                    if (applicable.Value == (ushort)ItemEquipmentType.IET_HAT)
                    {
                        item.SetVisible((hideFlags & SkinHideFlags.SHF_HAT) == 0);
                    }
                    else if (applicable.Value == (ushort)ItemEquipmentType.IET_TOP)
                    {
                        item.SetVisible((hideFlags & SkinHideFlags.SHF_COAT) == 0);
                    }
                    else if (applicable.Value == (ushort)ItemEquipmentType.IET_BOTTOM)
                    {
                        item.SetVisible((hideFlags & SkinHideFlags.SHF_PANTS) == 0);
                    }
                    else if (applicable.Value == (ushort)ItemEquipmentType.IET_SHOE)
                    {
                        item.SetVisible((hideFlags & SkinHideFlags.SHF_SHOE) == 0);
                    }
                    else if (applicable.Value == (ushort)ItemEquipmentType.IET_GLOVE)
                    {
                        item.SetVisible((hideFlags & SkinHideFlags.SHF_GLOVE) == 0);
                    }
                }
                item.ApplyVisibility(mVisible);
            }
        }

        public GameObject GetEntity()
        {
            return mEntity;
        }

        public UnitSubEntity GetBody()
        {
            return mBody;
        }

        /// <summary>
        /// Returns at once if nothing is built. Destroying the root GameObject also destroys its
        /// children, including the body, the shadow and the eye under the head bone. The references
        /// are cleared so that null checks elsewhere treat the unit as unbuilt.
        /// </summary>
        protected void DestroyUnit()
        {
            if (mEntity == null) { return; }

            mBody = null;
            mSkeleton = null;
            for (int i = 0; i < mAttachPoints.Length; i++)
            {
                mAttachPoints[i] = null;
            }
            mAnimator = null;
            mFacialAnimation = null;
            mEye = null;
            mEyeAnimation = null;
            mHairstyle = null;
            Object.Destroy(mEntity);
            mEntity = null;
        }

        /// <summary>
        /// Builds only when no root exists; call DestroyUnit (via SetUnit or Destroy) first to
        /// rebuild. It needs mSkin to be set.
        /// </summary>
        public void ApplyUnit()
        {
            if (mEntity == null)
            {
                mEntity = new GameObject("UnitEntity");

                // Skins other than CSV_1 outside combat use the show model. For example, a
                // non-CSV_1 skin with mCombat false loads mModelShow; a CSV_1 skin, or any skin in
                // combat, loads mModel.
                string wantedUnit = (mSkin.mVersion != CharacterSkinVersion.CSV_1) && !mCombat ? mSkin.mModelShow : mSkin.mModel;
                mBody = UnitSubEntity.Instantiate<UnitSubEntity>(AssetBundleNames.Unit, wantedUnit);
                mBody.GetEntity().transform.SetParent(mEntity.transform, false);

                // shadow
                mShadow = Object.Instantiate(Resources.Load("Prefabs/Battle/BlobShadow")) as GameObject;
                mShadow.transform.SetParent(mBody.GetEntity().transform, false);

                // Bone_Root
                mSkeleton = Utility.FindGameObjectByName(mBody.GetEntity(), "Bone_Root", false);

                // dummies
                for (int i = 0; i < mAttachPoints.Length; i++)
                {
                    // Defines.UnitDummyNames must have at least mAttachPoints.Length entries.
                    // Dummies missing from the model are stored as null.
                    mAttachPoints[i] = Utility.FindGameObjectByName(mBody.GetEntity(), Defines.UnitDummyNames[i], false);
                }

                // animator
                mAnimator = mBody.GetEntity().GetComponent<Animator>();
                // Uses the same rule as the model choice, so the controller matches the model
                // variant that was loaded.
                string wantedAnimator = (mSkin.mVersion != CharacterSkinVersion.CSV_1) && !mCombat ? mSkin.mAnimatorShow : mSkin.mAnimator;
                mAnimator.runtimeAnimatorController = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Unit).GetAsset<RuntimeAnimatorController>(wantedAnimator);
                for (int i = 0; i < mAnimatorParams.Length; i++)
                {
                    // Hashing once here lets the SetAnimator helpers index by enum without hashing
                    // a string on every call.
                    mAnimatorParams[i] = Animator.StringToHash(Defines.UnitAnimatorParamNames[i]);
                }
                // In combat the animator may skip transform updates while off screen; otherwise it
                // always animates.
                mAnimator.cullingMode = mCombat ? AnimatorCullingMode.CullUpdateTransforms : AnimatorCullingMode.AlwaysAnimate;

                // face
                if (mSkin.mVersion == CharacterSkinVersion.CSV_1)
                {
                    // CSV_1 skins use a separate eye object parented to the head bone and blink
                    // through its legacy Animation. It is stopped here so it plays only when Blink
                    // is called.
                    mEye = Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Unit).GetAsset<GameObject>(mSkin.mEye));
                    mEye.transform.SetParent(mBody.GetEntity().transform.Find("Bone_Root/Bone_Body/Bone_Up_Down/Bone_Spine/Bone_Head"));
                    Utility.SetGameObjectCastShadows(mEye, false);
                    mEyeAnimation = mEye.GetComponent<Animation>();
                    mEyeAnimation.playAutomatically = false;
                    mEyeAnimation.Stop();

                    // The model's "Hair" child becomes its own sub-entity so equipment can hide it
                    // separately.
                    mHairstyle = UnitSubEntity.Instantiate<UnitSubEntity>(mBody.GetEntity().transform.Find("Hair").gameObject);
                }
                else
                {
                    // Other skin versions blink by swapping textures on the face material.
                    mFacialAnimation = new UnitFacialAnimation();
                    mFacialAnimation.Setup(mUnit, mSkin, mBody.GetEntity());
                }

                mBody.CacheRenderers();
                // separate hairstyle from body for dynamic hiding
                if (mHairstyle != null)
                {
                    // Removes the hairstyle renderers from the body's cached set, so body
                    // visibility calls do not override hairstyle hiding.
                    mBody.ExcludeRenderers(mHairstyle);
                }
                mBody.ApplyVisibility(mVisible);

                // Reapplies state that may have been set before the entity existed.
                SetPosition(mPosition);
                SetRotation(mRotation);

                SetCombat(mCombat);
                SetIdle(mIdle);
            }
        }

        public void SetAnimatorTrigger(UnitAnimatorParam param)
        {
            if (mAnimator != null)
            {
                // Clearing a pending trigger before setting it makes a repeated call fire a single
                // fresh trigger instead of queueing a stale one.
                mAnimator.ResetTrigger(mAnimatorParams[(int)param]);
                mAnimator.SetTrigger(mAnimatorParams[(int)param]);
            }
        }

        public void SetAnimatorBool(UnitAnimatorParam param, bool value)
        {
            if (mAnimator != null)
            {
                mAnimator.SetBool(mAnimatorParams[(int)param], value);
            }
        }

        public void SetAnimatorInt(UnitAnimatorParam param, int value)
        {
            if (mAnimator != null)
            {
                mAnimator.SetInteger(mAnimatorParams[(int)param], value);
            }
        }

        /// <summary>
        /// Maps an item skin to the animator's weapon value by looking up the subtype in the
        /// matching data manager. A null skin or an unmatched subtype gives None. For example, a
        /// gun whose subtype is GST_SMG gives Rifle_T, and a melee item that is not a sword gives
        /// None.
        /// </summary>
        protected int GetAnimatorWeapon(SkinData weapon)
        {
            int animatorWeapon = (int)AnimatorWeapon.None;

            if (weapon != null)
            {
                if (weapon.mApplicableType == (int)SkinApplicableType.SAT_MELEE)
                {
                    MeleeData meleeData = MeleeDataManager.Instance.GetData(weapon.mApplicableKind);
                    if (meleeData.mSubType == (int)MeleeSubType.MST_SWORD)
                    {
                        animatorWeapon = (int)AnimatorWeapon.Sword;
                    }
                }
                else if (weapon.mApplicableType == (int)SkinApplicableType.SAT_GUN)
                {
                    GunData gunData = GunDataManager.Instance.GetData(weapon.mApplicableKind);
                    if (gunData.mSubType == (int)GunSubType.GST_PISTOL)
                    {
                        animatorWeapon = (int)AnimatorWeapon.Pistol_T;
                    }
                    else if (gunData.mSubType == (int)GunSubType.GST_RIFLE ||
                             gunData.mSubType == (int)GunSubType.GST_SMG ||
                             gunData.mSubType == (int)GunSubType.GST_MG)
                    {
                        animatorWeapon = (int)AnimatorWeapon.Rifle_T;
                    }
                    else if (gunData.mSubType == (int)GunSubType.GST_SHOTGUN)
                    {
                        animatorWeapon = (int)AnimatorWeapon.Shotgun_T;
                    }
                    else if (gunData.mSubType == (int)GunSubType.GST_SNIPER)
                    {
                        animatorWeapon = (int)AnimatorWeapon.Sniper_T;
                    }
                    else if (gunData.mSubType == (int)GunSubType.GST_ROCKET)
                    {
                        animatorWeapon = (int)AnimatorWeapon.Rocket_T;
                    }
                }
                else if (weapon.mApplicableType == (int)SkinApplicableType.SAT_THROWABLE)
                {
                    ThrowableData throwData = ThrowableDataManager.Instance.GetData(weapon.mApplicableKind);
                    if (throwData.mSubType == (int)ThrowableType.TT_FRAG_GRENADE ||
                        throwData.mSubType == (int)ThrowableType.TT_INCENDIARY_GRENADE ||
                        throwData.mSubType == (int)ThrowableType.TT_SMOKE_GRENADE ||
                        throwData.mSubType == (int)ThrowableType.TT_FLASH_GRENADE)
                    {
                        animatorWeapon = (int)AnimatorWeapon.Nade;
                    }
                }
                else if (weapon.mApplicableType == (int)SkinApplicableType.SAT_CONSUMABLE)
                {
                    ConsumableData consData = ConsumableDataManager.Instance.GetData(weapon.mApplicableKind);
                    if (consData.mSubType == (int)ConsumableSubType.CST_MEDICKIT)
                    {
                        animatorWeapon = (int)AnimatorWeapon.Medical;
                    }
                }
            }

            return animatorWeapon;
        }

        /// <summary>
        /// Searches by name under the Bone_Root found in ApplyUnit and returns null when no match
        /// exists.
        /// </summary>
        protected Transform GetBone(string name)
        {
            Transform result = null;

            GameObject go = Utility.FindGameObjectByName(mSkeleton, name, false);
            if (go != null)
            {
                result = go.transform;
            }

            return result;
        }

        /// <summary>
        /// Rebinds a skinned mesh to the unit's own skeleton by matching bone names, so separately
        /// authored equipment deforms with the body. A bone name that is not found leaves a null
        /// entry.
        /// </summary>
        protected void ApplyBones(GameObject customize)
        {
            SkinnedMeshRenderer mesh = customize.GetComponentInChildren<SkinnedMeshRenderer>(true);
            if (mesh != null)
            {
                Transform[] localBones = new Transform[mesh.bones.Length];
                for (int i = 0; i < localBones.Length; i++)
                {
                    localBones[i] = GetBone(mesh.bones[i].name);
                }
                mesh.bones = localBones;
            }
        }

        /// <summary>
        /// Moves each marked sub-object under the unit bone named like its current parent, then
        /// hands it to the entity's Divide. Markers without a parent or without a matching bone
        /// stay where they are.
        /// </summary>
        protected void ApplySkinnedSubMeshes(UnitSwitchableSubEntity eny)
        {
            SkinnedSubMeshMarker[] markers = eny.GetEntity().GetComponentsInChildren<SkinnedSubMeshMarker>(true);
            foreach (SkinnedSubMeshMarker marker in markers)
            {
                if (marker.transform.parent != null)
                {
                    Transform bone = GetBone(marker.transform.parent.name);
                    if (bone != null)
                    {
                        marker.transform.SetParent(bone, false);
                        eny.Divide(marker.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Both paths are checked because each skin version sets up only one of them.
        /// </summary>
        public void Blink()
        {
            if (mEyeAnimation != null)
            {
                mEyeAnimation.Play("Blink");
            }
            if (mFacialAnimation != null)
            {
                mFacialAnimation.Blink();
            }
        }

        protected void DestroyItems()
        {
            foreach (UnitSwitchableSubEntity entity in mItemEntities)
            {
                entity.Destroy();
            }
            mItemEntities.Clear();
        }

        /// <summary>
        /// Reconciles item models with the wanted state in three steps. First every existing entity
        /// is marked switchable. Next the apply passes mark the ones that still match as
        /// unswitchable, or create new ones. Finally a sweep destroys whatever is still switchable.
        /// Armed weapon goes last so its hand placement is added after the back and waist slots.
        /// </summary>
        public void ApplyItems()
        {
            foreach (UnitSwitchableSubEntity entity in mItemEntities)
            {
                entity.SetSwitchable(true);
            }

            ApplyWeapons();
            // Only CSV_1 skins show equipment models.
            if (mSkin.mVersion == CharacterSkinVersion.CSV_1)
            {
                ApplyEquipments();
            }
            ApplyArmedWeapon();

            // The index advances only when nothing is removed, because RemoveAt shifts the next
            // entry into slot i.
            for (int i = 0; i < mItemEntities.Count;)
            {
                UnitSwitchableSubEntity entity = mItemEntities[i];
                if (entity.IsSwitchable())
                {
                    entity.Destroy();
                    mItemEntities.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Returns the first entity whose attach point, skin and body type match, or null.
        /// </summary>
        protected UnitSwitchableSubEntity GetItemEntity(Transform attachPoint, SkinData skin, BodyType body)
        {
            UnitSwitchableSubEntity match = null;
            foreach (UnitSwitchableSubEntity entity in mItemEntities)
            {
                if (entity.IsMatch(attachPoint, skin, body))
                {
                    match = entity;
                    break;
                }
            }
            return match;
        }

        /// <summary>
        /// Returns true when an existing model can be reused for this placement, so the caller
        /// skips instantiation.
        /// </summary>
        protected bool MarkItemEntityUnSwitchable(Transform attachPoint, SkinData skin, BodyType body)
        {
            UnitSwitchableSubEntity existing = GetItemEntity(attachPoint, skin, body);
            if (existing != null)
            {
                existing.SetSwitchable(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the new entity. If any listed entity matches it, the new entity itself is flagged
        /// switchable, which leaves it to the final sweep in ApplyItems.
        /// </summary>
        protected void SwitchItemEntity(UnitSwitchableSubEntity eny)
        {
            foreach (UnitSwitchableSubEntity entity in mItemEntities)
            {
                if (entity.IsMatch(eny))
                {
                    eny.SetSwitchable(true);
                }
            }
            mItemEntities.Add(eny);
        }

        protected void ApplyWeapons()
        {
            foreach (KeyValuePair<WeaponSlot, SkinData> kvp in mWeapons)
            {
                // Unmapped slots return UnitDummy.Count; the length and null checks skip indices
                // without a usable attach point.
                int index = (int)GetDummyForWeapon(kvp.Key);
                if (index < mAttachPoints.Length && mAttachPoints[index] != null &&
                    !MarkItemEntityUnSwitchable(mAttachPoints[index].transform, kvp.Value, (BodyType)mSkin.mBodyType))
                {
                    UnitSwitchableSubEntity eny = UnitSwitchableSubEntity.Instantiate(mAttachPoints[index].transform, kvp.Value, (BodyType)mSkin.mBodyType);
                    SwitchItemEntity(eny);
                    GameObject dummy = Utility.FindGameObjectByName(eny.GetEntity(), Defines.ItemDummyNames[(int)UnitAttachPoint.Grip], false);
                    if (dummy != null)
                    {
                        // Undoes the item's grip dummy offset so the grip sits on the attach
                        // point. For example, a grip at local (0, 0.1, 0) with no rotation puts
                        // the item at (0, -0.1, 0).
                        eny.GetEntity().transform.localRotation = Quaternion.Inverse(dummy.transform.localRotation);
                        eny.GetEntity().transform.localPosition = eny.GetEntity().transform.localRotation * -dummy.transform.localPosition;
                    }
                    eny.ApplyVisibility(mVisible);
                }
            }
        }

        /// <summary>
        /// For CSV_1 skins wearing a backpack, the two back weapons move to the left back points.
        /// Slots without a mapping give UnitDummy.Count.
        /// </summary>
        protected UnitDummy GetDummyForWeapon(WeaponSlot slot)
        {
            bool left = (mSkin.mVersion == CharacterSkinVersion.CSV_1) && IsBackpackEquipped();
            UnitDummy dummy = UnitDummy.Count;
            if (slot == WeaponSlot.WS_1)
            {
                dummy = left ? UnitDummy.EquipPoint_Back_Left_0 : UnitDummy.EquipPoint_Back_Right_0;
            }
            else if (slot == WeaponSlot.WS_2)
            {
                dummy = left ? UnitDummy.EquipPoint_Back_Left_1 : UnitDummy.EquipPoint_Back_Right_1;
            }
            else if (slot == WeaponSlot.WS_3)
            {
                dummy = UnitDummy.EquipPoint_Waist_Right;
            }
            else if (slot == WeaponSlot.WS_4)
            {
                dummy = UnitDummy.EquipPoint_Waist_Middle;
            }
            return dummy;
        }

        /// <summary>
        /// Accumulates hide flags from every equipped skin, including reused ones, and applies them
        /// once after all models exist.
        /// </summary>
        protected void ApplyEquipments()
        {
            SkinHideFlags hideFlags = SkinHideFlags.SHF_NONE;

            foreach (KeyValuePair<EquipmentSlot, SkinData> kvp in mEquipments)
            {
                Transform attachPoint = null;
                int index = (int)GetDummyForEquipment(kvp.Key);

                // if ignores attach point, apply directly on character body
                if (index < mAttachPoints.Length && !kvp.Value.mIgnoreAttachPoint)
                {
                    if (mAttachPoints[index] != null)
                    {
                        attachPoint = mAttachPoints[index].transform;
                    }
                }
                else if (mEntity != null)
                {
                    attachPoint = mEntity.transform;
                }

                if (attachPoint != null && !MarkItemEntityUnSwitchable(attachPoint, kvp.Value, (BodyType)mSkin.mBodyType))
                {
                    UnitSwitchableSubEntity eny = UnitSwitchableSubEntity.Instantiate(attachPoint, kvp.Value, (BodyType)mSkin.mBodyType);
                    SwitchItemEntity(eny);
                    GameObject dummy = Utility.FindGameObjectByName(eny.GetEntity(), Defines.ItemDummyNames[(int)UnitAttachPoint.Grip], false);
                    if (dummy != null)
                    {
                        eny.GetEntity().transform.localRotation = Quaternion.Inverse(dummy.transform.localRotation);
                        eny.GetEntity().transform.localPosition = eny.GetEntity().transform.localRotation * -dummy.transform.localPosition;
                    }
                    // Equipment is skinned to the body, so bones and sub-meshes are rebound after
                    // placement.
                    ApplyBones(eny.GetEntity());
                    ApplySkinnedSubMeshes(eny);
                    eny.ApplyVisibility(mVisible);
                }

                hideFlags |= (SkinHideFlags)kvp.Value.mHideFlags;
            }

            ApplyVisibility(hideFlags);
        }

        /// <summary>
        /// Only the backpack, helmet and vest slots have dummies; other slots return
        /// UnitDummy.Count.
        /// </summary>
        protected UnitDummy GetDummyForEquipment(EquipmentSlot slot)
        {
            UnitDummy dummy = UnitDummy.Count;
            if (slot == EquipmentSlot.ES_BEGIN) // backpack
            {
                dummy = UnitDummy.EquipPoint_Back_Middle;
            }
            else if (slot == EquipmentSlot.ES_HELMET)
            {
                dummy = UnitDummy.EquipPoint_Helm;
            }
            else if (slot == EquipmentSlot.ES_VEST)
            {
                dummy = UnitDummy.EquipPoint_Cloth;
            }
            return dummy;
        }

        /// <summary>
        /// Finds the hand model with the same attach point and body-type lookup used to create it
        /// in ApplyArmedWeapon. It returns null when nothing is armed or no such model exists.
        /// </summary>
        public UnitSwitchableSubEntity GetArmedWeaponEntity()
        {
            UnitSwitchableSubEntity entity = null;

            if (mArmedWeapon != null)
            {
                int index = (int)GetDummyForArmedWeapon(mArmedWeapon);
                if (index < mAttachPoints.Length && mAttachPoints[index] != null)
                {
                    entity = GetItemEntity(mAttachPoints[index].transform, mArmedWeapon, (BodyType)mSkin.mBodyType);
                }
            }

            return entity;
        }

        /// <summary>
        /// mArmedWeapon stays set, so the next ApplyItems instantiates the hand model again.
        /// </summary>
        public void DestroyArmedWeaponEntity()
        {
            UnitSwitchableSubEntity entity = GetArmedWeaponEntity();
            if (entity != null)
            {
                entity.Destroy();
                mItemEntities.Remove(entity);
            }
        }

        protected void ApplyArmedWeapon()
        {
            if (mArmedWeapon != null)
            {
                int index = (int)GetDummyForArmedWeapon(mArmedWeapon);
                if (index < mAttachPoints.Length && mAttachPoints[index] != null &&
                    !MarkItemEntityUnSwitchable(mAttachPoints[index].transform, mArmedWeapon, (BodyType)mSkin.mBodyType))
                {
                    UnitSwitchableSubEntity eny = UnitSwitchableSubEntity.Instantiate(mAttachPoints[index].transform, mArmedWeapon, (BodyType)mSkin.mBodyType);
                    SwitchItemEntity(eny);
                    // Held weapons are aligned by their Trigger dummy, unlike stowed items, which
                    // use Grip.
                    GameObject dummy = Utility.FindGameObjectByName(eny.GetEntity(), Defines.ItemDummyNames[(int)UnitAttachPoint.Trigger], false);
                    if (dummy != null)
                    {
                        eny.GetEntity().transform.localRotation = Quaternion.Inverse(dummy.transform.localRotation);
                        eny.GetEntity().transform.localPosition = eny.GetEntity().transform.localRotation * -dummy.transform.localPosition;
                    }
                    eny.ApplyVisibility(mVisible);
                }
            }
        }

        /// <summary>
        /// Chooses the hand point. Melee weapons and sniper guns use ArmPoint_Right_0, other guns
        /// and throwables use ArmPoint_Right_1, and consumables use the left hand. Any other type
        /// gives UnitDummy.Count.
        /// </summary>
        protected UnitDummy GetDummyForArmedWeapon(SkinData weapon)
        {
            UnitDummy dummy = UnitDummy.Count;
            if (weapon.mApplicableType == (int)SkinApplicableType.SAT_MELEE)
            {
                dummy = UnitDummy.ArmPoint_Right_0;
            }
            else if (weapon.mApplicableType == (int)SkinApplicableType.SAT_GUN)
            {
                GunData gunData = GunDataManager.Instance.GetData(weapon.mApplicableKind);
                if (gunData.mSubType == (int)GunSubType.GST_SNIPER)
                {
                    dummy = UnitDummy.ArmPoint_Right_0;
                }
                else
                {
                    dummy = UnitDummy.ArmPoint_Right_1;
                }
            }
            else if (weapon.mApplicableType == (int)SkinApplicableType.SAT_THROWABLE)
            {
                dummy = UnitDummy.ArmPoint_Right_1;
            }
            else if (weapon.mApplicableType == (int)SkinApplicableType.SAT_CONSUMABLE)
            {
                dummy = UnitDummy.ArmPoint_Left_0;
            }
            return dummy;
        }

        /// <summary>
        /// Resets particles on every part that is currently built.
        /// </summary>
        public void ResetParticles()
        {
            if (mBody != null)
            {
                mBody.ResetParticles();
            }
            if (mHairstyle != null)
            {
                mHairstyle.ResetParticles();
            }
            foreach (UnitSwitchableSubEntity entity in mItemEntities)
            {
                entity.ResetParticles();
            }
        }
    }

    /// <summary>
    /// Drives blink frames by swapping the main texture of the face material. If Setup finds no
    /// material named after the eye texture, the state stays None and Blink does nothing.
    /// </summary>
    public class UnitFacialAnimation
    {
        public static float BlinkInterval = 0.015f; // ~1/60
        protected enum State
        {
            None,
            Idle,
            Blink
        };

        protected UnitData mUnit;
        protected CharacterSkinData mSkin;
        protected GameObject mEntity;

        protected State mState;
        protected Material mFace;
        protected Texture[] mBlink;
        protected int mBlinkFrame;
        protected float mBlinkDelta;

        public UnitFacialAnimation()
        {
        }

        public void Setup(UnitData unit, CharacterSkinData skin, GameObject entity)
        {
            mUnit = unit;
            mSkin = skin;
            mEntity = entity;

            mFace = Utility.FindMaterial(mEntity, mSkin.mEye);
            if (mFace != null)
            {
                // The five frames play open, half-closed, closed, half-closed and open again,
                // using the "_2" and "_3" variants.
                mBlink = new Texture[5];
                mBlink[0] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Unit).GetAsset<Texture2D>(mSkin.mEye);
                mBlink[1] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Unit).GetAsset<Texture2D>(mSkin.mEye + "_2");
                mBlink[2] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Unit).GetAsset<Texture2D>(mSkin.mEye + "_3");
                mBlink[3] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Unit).GetAsset<Texture2D>(mSkin.mEye + "_2");
                mBlink[4] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Unit).GetAsset<Texture2D>(mSkin.mEye);
                SetState(State.Idle);
            }
        }

        /// <summary>
        /// Advances one frame each time the accumulated time exceeds BlinkInterval. After frame 4,
        /// the next step returns to Idle and leaves the open texture shown.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (mState == State.Blink)
            {
                mBlinkDelta += Time.deltaTime;
                if (mBlinkDelta > BlinkInterval)
                {
                    mBlinkFrame++;
                    if (mBlinkFrame < mBlink.Length)
                    {
                        ApplyBlinkFrame();
                    }
                    else
                    {
                        SetState(State.Idle); // automatically revert to Idle after Blink
                    }

                    mBlinkDelta = 0;
                }
            }
        }

        /// <summary>
        /// Ignored unless idle, so a blink already running is not restarted. Frame 0 is shown
        /// immediately.
        /// </summary>
        public void Blink()
        {
            if (mState == State.Idle)
            {
                mBlinkFrame = 0;
                mBlinkDelta = 0;
                ApplyBlinkFrame();

                SetState(State.Blink);
            }
        }

        protected void SetState(State state)
        {
            mState = state;
        }

        protected void ApplyBlinkFrame()
        {
            mFace.mainTexture = mBlink[mBlinkFrame];
        }
    }
}
