/*
 * Holds a player's combat stat point allocation and counts of points still to distribute or
 * redistribute, next to an empty server-side class.
 */
using BelroTo.Common;
using System.Collections.Generic;

namespace BelroTo.Mod.Battlegrounds
{
    class BattlegroundsPlayer
    {
        public Dictionary<CombatStats, int> SkillPoints;
        public int SkillsToDistribute;
        public int SkillsToRedistribute;
    }

    class BattlegroundsPlayerServer
    {

    }
}
