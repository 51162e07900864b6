/*
 * Lets a client ask the server to kill its own agent or move it back to its team's main spawn.
 * Commit and Reset send only from a client with a local player, never from a dedicated server. The
 * server handlers act only on messages arriving on the server connection for a living sender
 * agent. A suicide plays a fall death and reports a zero-damage self-hit marked as a death. A
 * reset moves the agent to a spawn position of its team's first main spawn point.
 */
using System;
using System.Linq;
using BelroTo.Mod;
using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic
{
    internal class SuicideHandler
    {
        /// <summary>
        /// Static and reassigned by each construction, so a SuicideHandler must exist before Commit
        /// or Reset send anything.
        /// </summary>
        private static AbstractNetmsgAction _suicide;
        private static AbstractNetmsgAction _reset;

        public SuicideHandler()
        {
            _suicide = new SuicideNetworkAction();
            _reset = new ResetNetworkAction();

            // The frame callback is registered only on clients.
            if (!Sdk.Internals.Game.IsDedicatedServer)
            { BattleEvent.BattleFrameStarted(this.CheckSuicide); }
        }

        private void CheckSuicide(float time)
        { }

        public void Commit()
        {
            // Sends nothing on a dedicated server or before the local player exists.
            if (Sdk.Internals.Game.IsDedicatedServer || Sdk.Internals.Network.Network.MyPlayer == null)
            { return; }

            _suicide.SendToServer();
        }

        public void Reset()
        {
            if (Sdk.Internals.Game.IsDedicatedServer || Sdk.Internals.Network.Network.MyPlayer == null)
            { return; }

            _reset.SendToServer();
        }

        private class SuicideNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "Suicide";

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                // Dead or missing agents are ignored, so repeated requests after death have no
                // effect.
                if (connection == NetmsgConnection.Server && sender.Agent != null && sender.Agent.IsAlive)
                {
                    sender.Agent.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(sender.Agent, 100), true);

                    // Reports the death with the agent as both victim and source and zero damage.
                    BelroTo.Game.AgentHit(sender.Agent, sender.Agent, 0, true);
                }
            }
        }

        private class ResetNetworkAction : AbstractNetmsgAction
        {
            System.Random _rnd;
            public override string Name => "Reset";

            public ResetNetworkAction()
            {
                this._rnd = new System.Random();
            }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server && sender.Agent != null && sender.Agent.IsAlive)
                {
                    SequentialSpawnPointsController controller = SequentialControllers.Spawnpoints;
                    // Keeps only main spawn points whose team equals the sender's team; the first
                    // match in list order is used.
                    var list = controller?.Spawnpoints?.Where(p => p is SequentialBattleMainSpawpoint && p.Team == sender.Agent.GetPlayerData<PlayerData>().Team).ToList();
                    if (list != null && list.Count > 0) {

                        var target = (SequentialBattleMainSpawpoint)list[0];
                        // Changes only the translation part of the agent's current position,
                        // taking the point from the target's spawn positions.
                        var tform = sender.Agent.Position.ReplaceTranslation(target.SpawnPositions.GetSpawnPosition());

                        sender.Agent.Position = tform;
                    }
                }
            }
        }
    }
}
