/*
 * Runs the lobby camp scene. It holds a camera controller, an optional rotating chair found by
 * name, the local player's dressing room, and one dressing room for each other party member, each
 * dressed from that character's applied equipment skins. Setup must run before Update or SetMode,
 * because both use the camera controller that Setup creates. Every dressing room's IdlePosture
 * event is wired to HandleIdlePosture, which can spin the chair; Destroy and
 * DestroyTeammateDressingRooms unsubscribe before destroying the rooms. SetMode switches between
 * the full lobby and an inspect view that hides teammates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    public class Camp
    {
        /// <summary>
        /// Idle shows the lobby with teammates and restores the local character. Inspect hides the
        /// teammates.
        /// </summary>
        public enum Mode
        {
            Idle,
            Inspect,
        }

        protected CampCameraController mCameraController;

        /// <summary>
        /// Null when no object named Lobby_Chair@Rotate exists or it has no Animation component;
        /// HandleIdlePosture checks for null before playing.
        /// </summary>
        protected Animation mChair;

        protected Mode mMode;

        protected DressingRoom mLocalDressingRoom = new DressingRoom();
        protected List<DressingRoom> mTeammateDressingRooms = new List<DressingRoom>();

        public void Setup()
        {
            SetupCameraController();
            SetupChair();

            BuildLocalDressingRoom();
            RebuildTeammateDressingRooms();
        }

        public void Destroy()
        {
            mLocalDressingRoom.IdlePosture -= HandleIdlePosture;
            mLocalDressingRoom.Destroy();

            DestroyTeammateDressingRooms();
        }

        public void Update(float deltaTime)
        {
            UpdateCameraController(deltaTime);
            UpdateDressingRooms(deltaTime);
        }

        public CampCameraController GetCameraController()
        {
            return mCameraController;
        }

        public DressingRoom GetLocalDressingRoom()
        {
            return mLocalDressingRoom;
        }

        public void RestoreLocalDressingRoom(uint character)
        {
            // Unequipping first keeps skins from a previous character from lingering. If the
            // character has no unit data, the room is left bare and its unit is not changed.
            mLocalDressingRoom.UnEquip();

            UnitData unit = UnitDataManager.Instance.GetData(character);
            if(unit != null)
            {
                mLocalDressingRoom.SetUnit(unit.mKind, LocalPlayer.Instance.GetCharacterManager().GetCharacterSkin(unit.mKind));

                // Walks every slot value from ES_APPEARANCE to ES_BACK inclusive. Slots with no
                // equipment data, or with no applied skin, are skipped.
                for (EquipmentSlot slot = EquipmentSlot.ES_APPEARANCE; slot <= EquipmentSlot.ES_BACK; slot++)
                {
                    EquipmentData equipment = EquipmentDataManager.Instance.GetDataByEquipmentSlot(slot);
                    if(equipment != null)
                    {
                        uint skin = LocalPlayer.Instance.GetSkinKindApplying(unit.mKind, SkinApplicableType.SAT_EQUIPMENT, equipment.mKind);
                        if(skin != Defines.INVALID_KIND)
                        {
                            mLocalDressingRoom.Equip(skin);
                        }
                    }
                }
            }
        }

        public void RebuildTeammateDressingRooms()
        {
            // Old rooms are destroyed and unsubscribed first, so repeated rebuilds do not stack
            // models or handlers.
            DestroyTeammateDressingRooms();

            Party party = LocalPlayer.Instance.GetParty();
            if (!party.IsEmpty())
            {
                // Placement slots are taken in order of how many rooms exist so far: the first
                // teammate gets index 0, the second 1, the third 2.
                Vector3[] positions = { new Vector3(-4.6f, 0.11f, 1.5f), new Vector3(1.5f, 0.11f, -8.9f), new Vector3(-4f, 0.11f, -8.4f) };
                Vector3[] rotations = { new Vector3(0f, 58.597f, 0f), new Vector3(0f, 71.939f, 0f), new Vector3(0f, 76.302f, 0f) };

                foreach(KeyValuePair<uint, PartyMember> member in party.GetMembers())
                {
                    // The local player is skipped by comparing the member's GUID with the sub part
                    // of the local DUID.
                    if (member.Value.GetGUID() != LocalPlayer.Instance.GetDUID().GetSub())
                    {
                        DressingRoom teammate = new DressingRoom();
                        teammate.GetUnitEntity().SetPosition(positions[mTeammateDressingRooms.Count]);
                        teammate.GetUnitEntity().SetRotation(Quaternion.Euler(rotations[mTeammateDressingRooms.Count]));
                        teammate.GetUnitEntity().SetCombat(false);
                        // Teammates get idle variants 1, 2 and 3 in order, and the local room uses
                        // 0. So only the second teammate gets variant 2, which is the one
                        // HandleIdlePosture reacts to.
                        teammate.GetUnitEntity().SetIdle(mTeammateDressingRooms.Count + 1);
                        teammate.SetUnit(member.Value.GetCharacter(), member.Value.GetCharacterSkin());

                        for (EquipmentSlot slot = EquipmentSlot.ES_APPEARANCE; slot <= EquipmentSlot.ES_BACK; slot++)
                        {
                            EquipmentData equipment = EquipmentDataManager.Instance.GetDataByEquipmentSlot(slot);
                            if (equipment != null)
                            {
                                uint skin = member.Value.GetSkinKindApplying(SkinApplicableType.SAT_EQUIPMENT, equipment.mKind);
                                if (skin != Defines.INVALID_KIND)
                                {
                                    teammate.Equip(skin);
                                }
                            }
                        }

                        teammate.IdlePosture += HandleIdlePosture;

                        mTeammateDressingRooms.Add(teammate);
                    }
                }
            }
        }

        public void SetMode(Mode mode)
        {
            mMode = mode;
            if(mMode == Mode.Idle)
            {
                // Both modes use the centre camera position.
                mCameraController.SetMode(CampCameraController.Mode.Center);

                // Returning to Idle redresses the local room from the stored character, undoing
                // any equipment changes made to the room in the meantime.
                RestoreLocalDressingRoom(LocalPlayer.Instance.GetPlayerInfo().mCharacter);

                SetTeammateDressingRoomsVisible(true);
            }
            else if(mMode == Mode.Inspect)
            {
                mCameraController.SetMode(CampCameraController.Mode.Center);

                SetTeammateDressingRoomsVisible(false);
            }
        }

        protected void SetupCameraController()
        {
            mCameraController = new CampCameraController();
            mCameraController.Setup();
        }

        protected void SetupChair()
        {
            GameObject chair = GameObject.Find("Lobby_Chair@Rotate");
            if (chair != null)
            {
                mChair = chair.GetComponent<Animation>();
            }
        }

        protected void BuildLocalDressingRoom()
        {
            // Sets a fixed lobby spot and facing for the local character, with idle variant 0.
            mLocalDressingRoom.GetUnitEntity().SetPosition(new Vector3(0.8f, 0.11f, -2.32f));
            mLocalDressingRoom.GetUnitEntity().SetRotation(Quaternion.Euler(new Vector3(0.0f, 90.0f, 0.0f)));
            mLocalDressingRoom.GetUnitEntity().SetCombat(false);
            mLocalDressingRoom.GetUnitEntity().SetIdle(0);

            RestoreLocalDressingRoom(LocalPlayer.Instance.GetPlayerInfo().mCharacter);

            // Subscribed once here and removed in Destroy.
            mLocalDressingRoom.IdlePosture += HandleIdlePosture;
        }

        protected void DestroyTeammateDressingRooms()
        {
            foreach(DressingRoom teammate in mTeammateDressingRooms)
            {
                teammate.IdlePosture -= HandleIdlePosture;
                teammate.Destroy();
            }
            mTeammateDressingRooms.Clear();
        }

        protected void SetTeammateDressingRoomsVisible(bool visible)
        {
            foreach(DressingRoom teammate in mTeammateDressingRooms)
            {
                teammate.GetUnitEntity().SetVisible(visible);
            }
        }

        protected void UpdateCameraController(float deltaTime)
        {
            if (mCameraController != null)
            {
                mCameraController.Update(deltaTime);
            }
        }

        protected void UpdateDressingRooms(float deltaTime)
        {
            mLocalDressingRoom.Update(deltaTime);
            foreach(DressingRoom teammate in mTeammateDressingRooms)
            {
                teammate.Update(deltaTime);
            }
        }

        protected void HandleIdlePosture(DressingRoom dressingRoom, int posture)
        {
            // The chair spins only when a room whose idle variant is 2 reports posture 2. With the
            // placement order in RebuildTeammateDressingRooms, that room belongs to the second
            // teammate.
            if(dressingRoom.GetUnitEntity().GetIdle() == 2 && posture == 2 && mChair != null)
            {
                mChair.Play("Rotate");
            }
        }
    }
}
