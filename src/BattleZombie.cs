/*
 * Runs the wave-based battle mode. It reads the maximum wave count with the battle info and takes
 * the current wave from countdown messages. Wave preparing, prepared and countdown events go to
 * the zombie GUI when it is open. When the battle ends, every player and bot gets its battle-score
 * rank set to the current wave.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CS
{
    public class BattleZombie : Battle
    {
        protected ushort mMaxWave;
        protected ushort mWave;

        public BattleZombie(uint id, BattleInfo info)
            : base(id, info)
        {
            SetLootExpireEnabled(true);
            SetAmmoConsumable(false);
            SetVehicleExpireEnabled(true);
        }

        public ushort GetMaxWave() // max wave
        {
            return mMaxWave;
        }

        public ushort GetWave() // current wave
        {
            return mWave;
        }

        public override void HandleMessages(NetMessage msg, BinaryReader br)
        {
            base.HandleMessages(msg, br);

            switch (msg)
            {
                case NetMessage.MSG_ZOMBIE_WAVE_PREPARING:
                    HandleWavePreparing(br);
                    break;

                case NetMessage.MSG_ZOMBIE_WAVE_PREPARED:
                    HandleWavePrepared(br);
                    break;

                case NetMessage.MSG_ZOMBIE_WAVE_COUNTDOWN:
                    HandleWaveCountdown(br);
                    break;
            }
        }

        protected override void HandleSceneLoaded()
        {
            GameObject go = new GameObject("Terrain_Collider");
            // The 1-unit-thick box has its centre offset by -0.5, so its top face lies at
            // mMap.mHeight. It spans 10000 by 10000 units.
            go.transform.position = new Vector3(0f, mMap.mHeight, 0f);
            Utility.SetGameObjectLayer(go, LayerMask.NameToLayer(CollideLayer.CL_TERRAIN));
            mTerrain = go.AddComponent<BoxCollider>();
            mTerrain.size = new Vector3(10000f, 1f, 10000f);
            mTerrain.center = new Vector3(0f, -0.5f, 0f);

            base.HandleSceneLoaded();
        }

        protected override void HandlePreEnd()
        {
            // Players and bots are merged so every combatant gets the same rank, the wave reached;
            // wave 7 gives rank 7. If no countdown ever arrived, mWave is still 0.
            List<Combatant> all = new List<Combatant>();
            all.AddRange(mPlayers.ToArray());
            all.AddRange(mBots.ToArray());
            foreach (Combatant c in all)
            {
                c.GetBattleScore().mRank = mWave;
            }
        }

        protected override void ReadInfo(BinaryReader br)
        {
            base.ReadInfo(br);
            // mMaxWave must be the next ushort after the base fields in the info payload.
            mMaxWave = br.ReadUInt16();
        }

        protected void HandleWavePreparing(BinaryReader br)
        {
            // The preparing message carries one float, the seconds passed on to the GUI.
            float seconds = br.ReadSingle();

            GUIEntityBattleZombie zombieGUI = GUISystem.Instance.GetEntity<GUIEntityBattleZombie>();
            if (zombieGUI != null)
            {
                zombieGUI.WavePreparing(seconds);
            }
        }

        protected void HandleWavePrepared(BinaryReader br)
        {
            // The prepared message has no payload of its own.
            GUIEntityBattleZombie zombieGUI = GUISystem.Instance.GetEntity<GUIEntityBattleZombie>();
            if (zombieGUI != null)
            {
                zombieGUI.WavePrepared();
            }
        }

        protected void HandleWaveCountdown(BinaryReader br)
        {
            // The countdown message carries the wave number, which is stored before the GUI is
            // told.
            mWave = br.ReadUInt16();

            GUIEntityBattleZombie zombieGUI = GUISystem.Instance.GetEntity<GUIEntityBattleZombie>();
            if (zombieGUI != null)
            {
                zombieGUI.WaveCountdown();
            }
        }
    }
}
