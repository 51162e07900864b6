/*
 * Holds one side's state in a conquest battle: troop count, victory points, leader, color, gear
 * kit and units. Setting Troops raises PropertyChanged only when the value actually changes.
 * Opponents and team colors are looked up through ConquestBattle.GetTeam.
 */
using System.Collections.Generic;
using System.ComponentModel;
using BelroTo;

namespace BelroTo.Mod
{
    internal class ConquestBattleTeam : Team, INotifyPropertyChanged
    {
        private int _troops;

        public ConquestBattleTeam(int id, string name, bool active)
            : base(id, name, active)
        {
        }

        public int Troops
        {
            get => _troops;
            set
            {
                // Equal values return early, so no change event fires.
                if (_troops == value)
                {
                    return;
                }

                _troops = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Troops)));
            }
        }

        public int VictoryPoints { get; set; }

        public int TeamLeaderId { get; set; }

        public GuiColor TeamColor { get; set; }

        public double LastTimeWasAlive { get; set; }

        public string[] GearKit { get; set; }

        public List<ConquestBattleUnit> ConquestUnits { get; set; }

        /// <summary>
        /// Assumes ids 1 and 2: id 1 maps to 2, and any other id maps to 1.
        /// </summary>
        public ConquestBattleTeam OppositeTeam =>
            (BelroTo.ConquestBattle.GetTeam(Id == 1 ? 2 : 1));

        public static GuiColor GetTeamColor(int teamId) => BelroTo.ConquestBattle.GetTeam(teamId).TeamColor;

        public override string ScoreboardHeader => $"{Name}: {Troops}";

        /// <summary>
        /// ConquestUnits must be assigned before this runs.
        /// </summary>
        public void FinishSettingUp()
        {
            foreach (var agent in ConquestUnits)
            {
                agent.LoadGear();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
