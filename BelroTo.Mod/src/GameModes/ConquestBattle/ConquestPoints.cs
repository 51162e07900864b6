namespace BelroTo.Mod
{
    /// <summary>
    /// Capturable point that brings its team troops: every ReinforcementsInterval waves the owner
    /// gains ReinforcementsIncome troops, up to the sum of the ReinforcementsLimit of the points it
    /// holds (ConquestReinforcementPointsController). A main base point can only be captured once
    /// CapturingAvailable is set.
    /// </summary>
    internal class ConquestReinforcementPoint : CapturablePoint
    {
        public string Name { get; set; }

        public string EntityModelName { get; set; }

        public AbstractConquestBattleSpawnpoint BindedSpawnPoint { get; set; }

        public int ReinforcementsLimit { get; set; }

        public int ReinforcementsIncome { get; set; }

        public int ReinforcementsInterval { get; set; }

        public int CurrentReinforcementsWave { get; set; }

        public bool CapturingAvailable { get; set; } = true;

        public override void Update(float time)
        {
            if (!CapturingAvailable)
                return;
            base.Update(time);
        }
    }

    /// <summary>
    /// Capturable point whose holder drains the other team's victory points by
    /// VictoryPointsReduceAmount each interval (ConquestVictoryPointsController).
    /// </summary>
    internal class ConquestVictoryPoint : CapturablePoint
    {
        public string Name { get; set; }

        public string EntityModelName { get; set; }

        public int VictoryPointsReduceAmount { get; set; }
    }
}
