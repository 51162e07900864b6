/*
 * Pairs a combat action with an integer angle; instances come only from the static Create factory
 * because the constructor is private, and both properties are read-only from outside.
 */
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod
{
    internal struct CombatActionAngle
    {
        public static CombatActionAngle Create (CombatAction action, int angle)
        {
            return new CombatActionAngle(action, angle);
        }

        private CombatActionAngle(CombatAction action,int angle) : this()
        {
            Action = action;
            Angle = angle;
        }

        public CombatAction Action { get; private set; }
        public int Angle { get; private set; }
    }
}
