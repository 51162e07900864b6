/*
 * Drives the client's battle HUD once per frame. Update switches on the shared battle status.
 * Before the start it refreshes the start and timer labels. While running it keeps the respawn
 * countdown in step with whether the local agent is alive. After the finish it refreshes a final
 * countdown and ends the session ten seconds after ProcessBattleFinish recorded the finish time.
 * ProcessBattleFinish has to run before the status turns Finished, because _timeOfBattleFinished
 * stays 0 until then and the ten-second check would pass as soon as World.Time exceeds 10.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    internal class ConquestBattleClientStatusChecker

    {
        /// <summary>
        /// World time when ProcessBattleFinish ran. Both the exit check and the final countdown
        /// text are measured from it.
        /// </summary>
        private double _timeOfBattleFinished;

        public ConquestBattleClientStatusChecker()
        {
            // Registers the label with a text delegate, so each RefreshControl recomputes the
            // seconds left instead of showing a fixed string.
            BelroTo.Game.GuiManager.AddControl("respawnCountdown", ConquestBattleGui.CreateCountdownLabel(RespawnCountDownString));
        }
        public void Update(float time)
        {

            switch (BelroTo.ConquestBattle.State.BattleStatus)
            {
                case ConquestBattleStatus.NotStarted:
                    BelroTo.Game.GuiManager.RefreshControl("battleStarts");
                    BelroTo.Game.GuiManager.RefreshControl("battleTimer");
                    return;
                case ConquestBattleStatus.Started:
                    BelroTo.Game.GuiManager.RefreshControl("battleTimer");
                    CheckRunningBattleStatus();
                    return;
                case ConquestBattleStatus.Finished:
                    CheckFinishedBattleStatus();
                    
                    return;
                default:
                    return;
            }
        }

        private void CheckRunningBattleStatus()
        {
            if (BelroTo.Game.GuiManager.IsControlShown("respawnCountdown"))
            {
                // Once the local player has a living agent, the countdown is hidden. While the
                // player is dead, it keeps being refreshed every frame.
                if (Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.IsAlive )
                {
                    BelroTo.Game.GuiManager.HideControl("respawnCountdown");
                }
                else
                {
                    BelroTo.Game.GuiManager.RefreshControl("respawnCountdown");
                }
            }
            CheckUnitSelection();
        }

        private void CheckFinishedBattleStatus()
        {
            // Example: finished at 100, then at World.Time 110.5 the check passes and End(false)
            // runs. Until then the final countdown label is refreshed.
            if (World.Time > _timeOfBattleFinished + 10)
            {
                BelroTo.End(false);
                return;
            }
            BelroTo.Game.GuiManager.RefreshControl("finalCountdown");

        }


        /// <summary>
        /// Set by SetUnitSelectionNeeded and by every check while the player is alive. It is
        /// cleared once on the first check after death.
        /// </summary>
        private bool _unitSelectionNeeded;
        private void CheckUnitSelection()
        {
            // Trace: alive sets true. The first check after death clears it and returns. Later
            // checks while dead leave it false, because the second test fails.
            if (_unitSelectionNeeded && !Network.MyPlayer.Get<PlayerData>().IsAlive())
            {
                _unitSelectionNeeded = false;
                return;
            }

            if (Network.MyPlayer.Get<PlayerData>().IsAlive())
            {
                _unitSelectionNeeded = true;
            }
        }

        public void ProcessBattleStart()
        {
            if (Network.MyPlayer.Agent == null || !Network.MyPlayer.Agent.IsAlive)
            {

                // Shows the countdown only for a dead or absent agent, and only when a unit is
                // already chosen and the troops panel is open.
                if (BelroTo.ConquestBattle.Client.SelectedUnit != null && BelroTo.Game.GuiManager.IsControlShown("troopsPanel"))
                {
                    BelroTo.Game.GuiManager.ShowControl("respawnCountdown", false);
                    BelroTo.Game.GuiManager.RefreshControl("respawnCountdown");
                }
            }
        }

        public void ProcessBattleFinish()
        {

            BelroTo.Game.GuiManager.HideControl("respawnCountdown");
            _timeOfBattleFinished = World.Time;
            BelroTo.Game.GuiManager.AddControl("finalCountdown", ConquestBattleGui.CreateCountdownLabel(FinalCountdownString));
            // The final countdown label is created here rather than in the constructor, so each
            // finish adds it anew under the same key.
            BelroTo.Game.GuiManager.ShowControl("finalCountdown", false);
        }
        public string RespawnCountDownString()
        {
            // The label is made in the client's constructor, before BelroTo.ConquestBattle.Client is set.
            if (BelroTo.ConquestBattle.Client?.SelectedSpawnpoint == null) return "Spawnpoint is not selected";
            var nextWave = BelroTo.ConquestBattle.Client.SelectedSpawnpoint.NextWave;
            // Example: NextWave 125.7 and World.Time 120.2 give 5.5, which the int cast truncates
            // to "Next wave in 5 seconds". A wave time already passed clamps to 0.
            return "Next wave in " + (int)(World.Time > nextWave ? 0 : nextWave - World.Time) + " seconds";
        }

        private string FinalCountdownString()
        {
            // Example: finished at 100, World.Time 103.4 gives 6.6, which truncates to "6...".
            // Past the ten seconds it shows "0...".
            return (int) (World.Time > (_timeOfBattleFinished + 10) ? 0 : _timeOfBattleFinished + 10 - World.Time) + "...";
        }

        public void SetUnitSelectionNeeded()
        {
            _unitSelectionNeeded = true;
        }
    }
}
