/*
 * Base for per-agent movement restrictions. Its methods do nothing here; Movement calls Check on
 * every frame.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class MovementRestriction
    {
        public Agent Agent;

        public virtual void Check(float time)
        {
        }

        public virtual void Exit()
        {
            
        }

        public virtual void CheckExit()
        {
            
        }
    }
}
