/*
 * Base for anything that fights in a battle, holding the battle, an ID, the unit it controls and
 * its running score. SetUnit links the unit back to this combatant and stores it before calling
 * HandleUnitAssigned, so subclasses can use mUnit in that hook. The other Handle methods are hooks
 * for subclasses; the base HandleMoved adds distance to the score only for moves that are not
 * teleports.
 */
namespace CS
{
    public abstract class Combatant
    {
        protected Battle mBattle;

        protected uint mID;

        protected Unit mUnit;

        protected PlayerBattleScore mBattleScore = new PlayerBattleScore();

        public Combatant(Battle battle, uint id)
        {
            mBattle = battle;
            mID = id;
        }

        public abstract string GetName();

        public abstract ushort GetNameplate();

        public Battle GetBattle()
        {
            return mBattle;
        }

        public uint GetID()
        {
            return mID;
        }
        
        public PlayerBattleScore GetBattleScore()
        {
            return mBattleScore;
        }

        public Unit GetUnit()
        {
            return mUnit;
        }

        public void SetUnit(Unit unit)
        {
            unit.SetCombatant(this);
            mUnit = unit;
            HandleUnitAssigned();
        }

        public virtual void Update(float deltaTime)
        {
        }

        public virtual void HandleMoved(float dist, bool teleport)
        {
            // Teleports are excluded, so mTraveled counts only distance actually moved.
            if(!teleport)
            {
                mBattleScore.mTraveled += dist;
            }
        }

        public virtual void HandleTurned()
        {
        }

        public virtual void HandleDamaged(Unit attacker)
        {
        }

        public virtual void HandleUnitDown(Unit u)
        {
        }

        public virtual void HandleUnitKilled(Unit u)
        {
        }

        protected virtual void HandleUnitAssigned()
        {
        }

        public static int CompareByKills(Combatant a, Combatant b)
        {
            // Comparison for sorting by kills in descending order: 7 kills against 3 gives 3 - 7 =
            // -4, which places the combatant with 7 first.
            return b.GetBattleScore().mKills - a.GetBattleScore().mKills;
        }
    }
}
