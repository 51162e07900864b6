/*
 * Defines the raid mode's network messages, each a nested AbstractNetmsgAction that declares its
 * payload elements in its constructor and acts on them in OnMessageReceived. Constructing
 * RaidNetworkMessages builds one instance of every message and publishes it through a static
 * property, so those properties stay null until the constructor has run. Every handler except the
 * troop-count sync first checks which side received it and throws on the wrong side. Server-bound
 * messages pass the sender and payload to Raid.Server or Raid.PingsManager, and client-bound ones
 * update Raid.Client state and chat. Timers arrive as durations and are turned into local
 * deadlines by adding World.Time.
 */
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Mod.BelroTo;

namespace BelroTo.Mod
{
    /// <summary>
    /// Gives the rest of the mod one shared instance per raid message through static getters that
    /// only this class can set.
    /// </summary>
    public class RaidNetworkMessages
    {
        public static AbstractNetmsgAction RaidPointContested { get; private set; }
        public static AbstractNetmsgAction RaidPointCaptured { get; private set; }
        public static AbstractNetmsgAction GraceBegun { get; private set; }
        public static AbstractNetmsgAction StartDefendersPrepClient { get; private set; }
        public static AbstractNetmsgAction StartBattleClient { get; private set; }
        public static AbstractNetmsgAction RespawnRequest { get; private set; }
        public static AbstractNetmsgAction WaitForRespawn { get; private set; }
        public static AbstractNetmsgAction SyncTroops { get; private set; }
        public static AbstractNetmsgAction UpdateTimeRemaining { get; private set; }
        public static AbstractNetmsgAction TeamWon { get; private set; }
        public static AbstractNetmsgAction SendPingToServer { get; private set; }
        public static AbstractNetmsgAction SendPingToClient { get; private set; }
        /// <summary>
        /// Must run before any of the static properties is read. Running it again replaces every
        /// property with a fresh instance.
        /// </summary>
        public RaidNetworkMessages()
        {
            RaidPointContested = new RaidPointContestedNetworkAction();
            RaidPointCaptured = new RaidPointCapturedNetworkAction();
            GraceBegun = new RaidClientGraceBegunNetworkAction();
            StartBattleClient = new RaidClientBattleBegunNetworkAction();
            RespawnRequest = new RespawnRequestNetworkAction();
            SyncTroops = new SynchronizeRaidTroopsCountNetworkAction();
            WaitForRespawn = new WaitForRespawnNetworkAction();
            UpdateTimeRemaining = new RaidClientUpdateTimeRemainingNetworkAction();
            TeamWon = new TeamWonNetworkAction();
            StartDefendersPrepClient = new RaidClientPrepBegunNetworkAction();
            SendPingToServer = new RaidPointPingedServerAction();
            SendPingToClient = new RaidPointPingedClientAction();
        }

        /// <summary>
        /// Client-bound notice that the grace period has started. Its only payload is the number of
        /// seconds until the battle begins.
        /// </summary>
        private class RaidClientGraceBegunNetworkAction : AbstractNetmsgAction
        {
            private FloatNetworkElement _timeUntilBattleBegins;

            public RaidClientGraceBegunNetworkAction()
            {
                _timeUntilBattleBegins = new FloatNetworkElement(this, 0f, 120f, 1e-05f);
            }

            public override string Name => "RaidClientGraceBegunNetworkAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Every client-only handler starts with this guard, so a copy that arrives on the
                // server throws instead of touching Raid.Client.
                if (connection != NetmsgConnection.Client) { throw new System.Exception("Client-only method"); }
                // The duration becomes an absolute deadline on this client's own clock. For
                // example, World.Time 500 and a payload of 30 give BattleBeginsTime 530. The
                // deadline is set before the status switch, so the new status already has it.
                Raid.Client.BattleBeginsTime = (float)World.Time + _timeUntilBattleBegins.Value;
                Raid.Client.SwitchToWaitingForBattleStatus();
            }
        }

        /// <summary>
        /// Carries the same kind of payload as the grace message, but puts the client into the
        /// defenders' preparation status instead of waiting-for-battle.
        /// </summary>
        private class RaidClientPrepBegunNetworkAction : AbstractNetmsgAction
        {
            private FloatNetworkElement _timeUntilBattleBegins;

            public RaidClientPrepBegunNetworkAction()
            {
                _timeUntilBattleBegins = new FloatNetworkElement(this, 0f, 120f, 1e-05f);
            }

            public override string Name => "RaidClientPrepBegunNetworkAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) { throw new System.Exception("Client-only method"); }
                // The deadline is again set before the status switch, here
                // SwitchToDefendersPrepping.
                Raid.Client.BattleBeginsTime = (float)World.Time + _timeUntilBattleBegins.Value;
                Raid.Client.SwitchToDefendersPrepping();
            }
        }

        /// <summary>
        /// Client-bound start of the battle. It carries the seconds until the battle ends and a
        /// flag for whether the battle has been expanded.
        /// </summary>
        private class RaidClientBattleBegunNetworkAction : AbstractNetmsgAction
        {
            private FloatNetworkElement _timeUntilBattleEnds;
            private BoolNetworkElement _battleHasExpanded;

            public RaidClientBattleBegunNetworkAction()
            {
                // The time to the end of the battle gets a much wider range than the two
                // pre-battle timers.
                _timeUntilBattleEnds = new FloatNetworkElement(this, 0f, 4000f, 0.01f);
                _battleHasExpanded = new BoolNetworkElement(this);
            }

            public override string Name => "RaidClientBattleBegunNetworkAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) { throw new System.Exception("Client-only method"); }
                // On an expanded battle the client shows two warning lines and marks the battle
                // expanded, all before InitMessageReceived runs.
                if (_battleHasExpanded.Value == true)
                {
                    GeneralClientMessages.AddMessage("Forces of the enemy are numerous...", GuiColor.DarkOrange);
                    GeneralClientMessages.AddMessage("Prepare for a long battle.", GuiColor.DarkOrange);
                    Raid.Client.SetBattleExpanded();
                }
                Raid.Client.InitMessageReceived();
                // Same conversion as the pre-battle timers. For example, World.Time 1000 and a
                // payload of 900 give BattleEndsTime 1900.
                Raid.Client.BattleEndsTime = (float)World.Time + _timeUntilBattleEnds.Value;
            }
        }

        /// <summary>
        /// Resynchronises whichever countdown is running, using a single float and a flag that
        /// chooses its target.
        /// </summary>
        private class RaidClientUpdateTimeRemainingNetworkAction : AbstractNetmsgAction
        {
            private FloatNetworkElement _timeRemaining;
            private BoolNetworkElement _battleStarted;

            public RaidClientUpdateTimeRemainingNetworkAction()
            {
                _timeRemaining = new FloatNetworkElement(this, 0, 4000f, 0.01f);
                _battleStarted = new BoolNetworkElement(this);
            }

            public override string Name => "RaidClientUpdateTimeRemainingNetworkAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) { throw new System.Exception("Client-only method"); }
                
                // When the flag is true the value refreshes the battle-end deadline. When it is
                // false it refreshes the battle-start deadline, so one message serves both phases.
                if(_battleStarted.Value == true)
                    Raid.Client.BattleEndsTime = (float)World.Time + _timeRemaining.Value;
                else
                    Raid.Client.BattleBeginsTime = (float)World.Time + _timeRemaining.Value;
            }
        }

        /// <summary>
        /// Client-bound report that a team contested a point. It optionally names the defending
        /// player, and it has an init flag that silences chat.
        /// </summary>
        private class RaidPointContestedNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _pointId;
            private IntNetworkElementBits _teamId;
            private IntNetworkElementBits _playerId;
            /// <summary>
            /// When set, the client updates its map state without posting any chat message.
            /// </summary>
            private BoolNetworkElement _init;

            public RaidPointContestedNetworkAction()
            {
                _pointId = new IntNetworkElementBits(this, 12);
                _teamId = new IntNetworkElementBits(this, 12);
                _playerId = new IntNetworkElementBits(this, 12);
                _init = new BoolNetworkElement(this);
            }

            public override string Name => "RaidPointContestedNetworkAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) { throw new System.Exception("Client-only method"); }
                // The adjacency map is updated whether or not _init is set. The second argument is
                // true when the contesting team is the attackers.
                Raid.Client.AdjacencyMap.SetPointContested(_pointId.Value, RaidGamemode.IsAttackersTeam(_teamId.Value));
                // Teams is indexed directly by the received team id, so the id must be a valid
                // index there.
                var teamColor = BelroTo.Game.Teams[_teamId.Value].Color;
                // Only a non-init message produces chat text. Attackers always get a team-wide
                // line, while defenders get either a named player or a team-wide line.
                if (!_init.Value)
                {
                    if (RaidGamemode.IsAttackersTeam(_teamId.Value))
                        GeneralClientMessages.AddMessage("The Attackers" + " have contested point " + RaidGamemode.GetPointName(_pointId.Value) + "!", new GuiColor(teamColor.Value));
                    else
                    {
                        // A player id of -1 means no single defender is credited, and the handler
                        // falls back to the team-wide "Defenders" wording.
                        if (_playerId.Value != -1)
                        {
                            // The id is resolved on the client, and that player's PlayerData
                            // supplies a coloured name for the chat line.
                            Player player = Network.GetPlayerById(_playerId.Value);
                            GeneralClientMessages.AddMessage(player.Get<PlayerData>().GetName(teamColor, true) + " has defended point " + RaidGamemode.GetPointName(_pointId.Value) + "!", new GuiColor(teamColor.Value));
                        }
                        else
                            GeneralClientMessages.AddMessage("The Defenders" + " have defended point " + RaidGamemode.GetPointName(_pointId.Value) + "!", new GuiColor(teamColor.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Client-bound report that the attackers captured a point, along with the seconds this
        /// added to the battle.
        /// </summary>
        private class RaidPointCapturedNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _pointId;
            private BoolNetworkElement _init;
            private FloatNetworkElement _expansionTime;

            public RaidPointCapturedNetworkAction()
            {
                _pointId = new IntNetworkElementBits(this, 12);
                _init = new BoolNetworkElement(this);
                // Unlike the other timers, this element's lower bound is -1 rather than 0.
                _expansionTime = new FloatNetworkElement(this, -1f, 250, 0.01f);
            }

            public override string Name => "RaidPointCapturedNetworkAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) { throw new System.Exception("Client-only method"); }
                Raid.Client.AdjacencyMap.SetPointCaptured(_pointId.Value);
                // Besides marking the point captured on the map, this disables the matching
                // activatable point. If no point has this id, FirstOrDefault yields null and the
                // assignment throws.
                Raid.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == _pointId.Value).Enabled = false;
                // Both chat lines are skipped for init messages, while the map and point state
                // above are still applied.
                if (!_init.Value)
                {
                    GeneralClientMessages.AddMessage("The Attackers have captured point " + RaidGamemode.GetPointName(_pointId.Value) + "!",
                        new GuiColor(RaidGamemode.AttackersTeam.RibbonColor.Value));
                    // The gained time is rounded before it is shown, so a payload of 29.6 displays
                    // as "30 seconds".
                    GeneralClientMessages.AddMessage("The Attackers gain " + Mathf.Round(_expansionTime.Value).ToString() + " seconds!",
                        new GuiColor(RaidGamemode.AttackersTeam.RibbonColor.Value));
                }
            }
        }

        /// <summary>
        /// Server-bound request from a client to respawn at a chosen point.
        /// </summary>
        private class RespawnRequestNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _pointId;

            public RespawnRequestNetworkAction()
            {
                _pointId = new IntNetworkElementBits(this, 12);
            }

            public override string Name => "RespawnRequestNetworkAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server) { throw new System.Exception("Server-only method"); }
                // The requesting player is taken from the connection's sender and not from the
                // payload, so the request always applies to whoever sent it.
                Raid.Server.PlayerRequestRespawn(sender.Id, _pointId.Value);
            }
        }

        /// <summary>
        /// Server-bound ping on a point. The flag records whether the ping was made on the map.
        /// </summary>
        private class RaidPointPingedServerAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _pointId;
            private BoolNetworkElement _mapPing;

            public RaidPointPingedServerAction()
            {
                _pointId = new IntNetworkElementBits(this, 12);
                _mapPing = new BoolNetworkElement(this);
            }

            public override string Name => "RaidPointPingedServerAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server) { throw new System.Exception("Server-only method"); }
                // The sender is passed along so PingsManager knows which player pinged.
                Raid.PingsManager.OnPlayerPinged(sender, _mapPing.Value, _pointId.Value);
            }
        }

        /// <summary>
        /// Client-bound ping relay. Unlike the server-bound message, it carries the pinging
        /// player's id explicitly.
        /// </summary>
        private class RaidPointPingedClientAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _playerId;
            private IntNetworkElementBits _pointId;
            private BoolNetworkElement _mapPing;

            public RaidPointPingedClientAction()
            {
                _playerId = new IntNetworkElementBits(this, 12);
                _pointId = new IntNetworkElementBits(this, 12);
                _mapPing = new BoolNetworkElement(this);
            }

            public override string Name => "RaidPointPingedClientAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) { throw new System.Exception("Client-only method"); }
                // The player id, map flag and point id are handed to PingsManager.OnPingReceieved,
                // which is called with that spelling.
                Raid.PingsManager.OnPingReceieved(_playerId.Value, _mapPing.Value, _pointId.Value);
            }
        }

        /// <summary>
        /// Client-bound order to wait before respawning, with the delay and the place to respawn
        /// at.
        /// </summary>
        private class WaitForRespawnNetworkAction : AbstractNetmsgAction
        {
            private FloatNetworkElement _timeUntilRespawn;
            private TransformNetworkElement _respawnLocation;

            public WaitForRespawnNetworkAction()
            {
                _timeUntilRespawn = new FloatNetworkElement(this, 0, 30f, 1e-05f);
                _respawnLocation = new TransformNetworkElement(this);
            }

            public override string Name => "WaitForRespawnNetworkAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) { throw new System.Exception("Client-only method"); }
                // The status is switched first, and the respawn deadline and location are filled
                // in right after it.
                Raid.Client.SwitchToWaitingForRespawnStatus();
                // For example, World.Time 200 and a payload of 12.5 give RespawnTime 212.5.
                Raid.Client.RespawnTime = (float)World.Time + _timeUntilRespawn.Value;
                Raid.Client.RespawnLocation = _respawnLocation.Value;
            }
        }

        /// <summary>
        /// Carries the attackers' and defenders' troop counts to Raid.Client.
        /// </summary>
        private class SynchronizeRaidTroopsCountNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _attackersTroops;
            private readonly IntNetworkElementBits _defendersTroops;

            public SynchronizeRaidTroopsCountNetworkAction()
            {
                _attackersTroops = new IntNetworkElementBits(this, 14);
                _defendersTroops = new IntNetworkElementBits(this, 14);
            }

            public override string Name => "SynchronizeRaidTroopsCountNetworkAction";

            /// <summary>
            /// This handler has no side check, so it calls Raid.Client on whichever side receives
            /// it.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                Raid.Client.SynchronizeTroopsPointsCount(_attackersTroops.Value, _defendersTroops.Value);
            }
        }

        /// <summary>
        /// End-of-raid result. The same payload can go to every player because each client works
        /// out for itself whether it won.
        /// </summary>
        private class TeamWonNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _teamId;
            private StringNetworkElement _targetName;
            private IntNetworkElementBits _attackerTroopsLost;
            private IntNetworkElementBits _defenderTroopsLost;
            private IntNetworkElementBits _xp;
            private IntNetworkElementBits _coins;
            private IntNetworkElementBits _troops;
            private IntNetworkElementBits _commonChests;
            private IntNetworkElementBits _uncommonChests;
            private IntNetworkElementBits _rareChests;
            private IntNetworkElementBits _royalChests;

            public TeamWonNetworkAction()
            {
                // The winning team's id gets a smaller element than the team ids in the contest
                // message.
                _teamId = new IntNetworkElementBits(this, 4);

                _targetName = new StringNetworkElement(this);
                // The troops-lost counts are the only elements here built with the extra -10
                // argument.
                _attackerTroopsLost = new IntNetworkElementBits(this, 12, -10);
                _defenderTroopsLost = new IntNetworkElementBits(this, 12, -10);

                _xp = new IntNetworkElementBits(this, 12);
                _coins = new IntNetworkElementBits(this, 6);
                _troops = new IntNetworkElementBits(this, 6);
                _commonChests = new IntNetworkElementBits(this, 6);
                _uncommonChests = new IntNetworkElementBits(this, 6);
                _rareChests = new IntNetworkElementBits(this, 6);
                _royalChests = new IntNetworkElementBits(this, 6);
            }

            public override string Name => "TeamWonNetworkAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) { throw new System.Exception("Client-only method"); }
                // Victory is true only when this client's own raid team id equals the winning team
                // id. The remaining fields are copied unchanged into the end-screen parameters.
                EndScreenParams result = (new EndScreenParams
                {
                    Victory = Network.MyPlayer.Get<RaidPlayerData>().Team.Id == _teamId.Value,
                    TargetName = _targetName.Value,
                    AttackersTroopsLost = _attackerTroopsLost.Value,
                    DefendersTroopsLost = _defenderTroopsLost.Value,
                    XP = _xp.Value,
                    Coins = _coins.Value,
                    Troops = _troops.Value,
                    CommonChests = _commonChests.Value,
                    UncommonChests = _uncommonChests.Value,
                    RareChests = _rareChests.Value,
                    RoyalChests = _royalChests.Value
                });
                // The assembled result is passed to Raid.Client.OnTeamWon.
                Raid.Client.OnTeamWon(result);
            }
        }
    }
}
