/*
 * Base visual layer bound to one Battle, whose Load, Destroy and Update are empty hooks for
 * subclasses to override.
 */
using UnityEngine;

namespace CS
{
    public class BattleVisual
    {
        // battle
        protected Battle mBattle;

        // constructor
        public BattleVisual(Battle battle)
        {
            mBattle = battle;
        }

        // load
        public virtual void Load()
        {

        }

        // destroy
        public virtual void Destroy()
        {

        }

        // update
        public virtual void Update(float deltaTime)
        {

        }
    }
}
