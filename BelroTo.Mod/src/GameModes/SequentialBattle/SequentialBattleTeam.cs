/*
 * Adds victory points to a team and gives a shortcut to the team it plays against.
 */
using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Sdk;

namespace BelroTo.Mod.GameModes.SequentialBattle
{
    internal class SequentialBattleTeam : Team
    {
        public SequentialBattleTeam(int id, string name, bool active) : base(id, name, active) { }

        public int VictoryPoints { get; set; }

        public SequentialBattleTeam OppositeTeam
        {
            // Any id other than 1 maps to team 1, so teams 0 and 3 also return Attackers.
            get { return Id == 1 ? BelroTo.SequentialBattle.GetTeam(2) : BelroTo.SequentialBattle.GetTeam(1); }
        }
    }
}
