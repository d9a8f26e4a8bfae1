/*
 * A connected participant identified by a DUID, carrying its battle info, loading progress and the
 * unit it watches. SetBattleInfo must run before SetUnit, because assigning a unit applies the
 * talents and badges from the battle info. Assigning a unit also points spectating at the player's
 * own unit.
 */
namespace CS
{
    public class Player : Combatant
    {
        protected DUID mDUID = new DUID(Defines.INVALID_SERVER_ID, Defines.INVALID_ID);
        protected PlayerBattleInfo mBattleInfo = new PlayerBattleInfo();

        protected float mLoadingProgress;

        protected Unit mSpectate;


        public Player(Battle battle, uint id, DUID duid) : base(battle, id)
        {
            mDUID = duid;
        }

        public DUID GetDUID()
        {
            return mDUID;
        }

        public void SetDUID(DUID duid)
        {
            mDUID = duid;
        }

        public override string GetName()
        {
            return mBattleInfo.mName;
        }

        public override ushort GetNameplate()
        {
            return mBattleInfo.mNameplate;
        }

        public PlayerBattleInfo GetBattleInfo()
        {
            return mBattleInfo;
        }

        public void SetBattleInfo(PlayerBattleInfo info)
        {
            mBattleInfo = info;
        }

        public float GetLoadingProgress()
        {
            return mLoadingProgress;
        }

        public bool IsLoaded()
        {
            // Progress is a fraction; the player counts as loaded at 1.0 or above.
            return mLoadingProgress >= 1.0f;
        }

        public void SetLoadingProgress(float p)
        {
            mLoadingProgress = p;
        }

        public Unit GetSpectate()
        {
            return mSpectate;
        }

        public void SetSpectate(Unit spectate)
        {
            mSpectate = spectate;
        }

        protected override void HandleUnitAssigned()
        {
            // Talents are stored as numbers and cast to TalentKind one at a time.
            for (ushort talent = 0; talent < mBattleInfo.mTalents.Length; talent++)
            {
                mUnit.AddTalent((TalentKind)mBattleInfo.mTalents[talent]);
            }

            mUnit.SetBadges(mBattleInfo.mBadges);
            // Stats are applied only after every talent has been added and the badges have been
            // set.
            mUnit.ApplyStats();

            // A newly assigned unit starts by spectating itself; SetSpectate can later point
            // elsewhere.
            SetSpectate(mUnit);
        }
    }
}
