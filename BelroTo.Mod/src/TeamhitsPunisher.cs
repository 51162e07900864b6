/*
 * Tracks friendly-fire penalty points per player on the server, decays them over time and starts a
 * kick proposal once they reach KickTreshold. On the server, the constructor subscribes
 * AgentHitAgent to the gamemode's hit event and registers Update for every battle frame. The hit
 * handlers add points to the offender's PlayerData.TeamKillPoints. Below the threshold they stamp
 * LastTeamhitDataUpdate and send one message to the offender and one to the victim; at the
 * threshold they call StartVoteToKick instead. Update visits one player per frame and removes one
 * point when KillPointsReduceDelay has passed since the stamp. The nested message classes print
 * the notices on the receiving client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod;

internal class TeamhitsPunisher {
    public const double KillPointsReduceDelay = 15;
    public const int KickTreshold = 20;
    public const int KillPoints = 2;
    public const int FullHpPoints = 5;
    /// <summary>
    /// Extra test applied after the same-team check. Its default returns true, so every same-team
    /// hit counts until a caller replaces it.
    /// </summary>
    public Func<Agent, Agent, bool> OffendingTeamHit;
    /// <summary>
    /// Decides which players receive kick proposals; the default accepts everyone.
    /// </summary>
    public Func<global::BelroTo.Sdk.Internals.Network.Player, bool> IsValidVoter;
    /// <summary>
    /// Static fields, so each new TeamhitsPunisher replaces the message instances that all handlers
    /// send through.
    /// </summary>
    public static AbstractNetmsgAction TeamhitMessage;
    public static AbstractNetmsgAction TeamhitVictimMessage;
    /// <summary>
    /// Persists across frames so that Update can walk the player list one entry per call. It is
    /// only assigned on the server, which is also the only place Update is registered.
    /// </summary>
    private IEnumerator<global::BelroTo.Sdk.Internals.Network.Player> _enumerator;

    public TeamhitsPunisher() {
        TeamhitMessage = new TeamhitNetworkMessage();
        TeamhitVictimMessage = new TeamhitVictimNetworkMessage();
        OffendingTeamHit = (agent1, agent2) => true;
        IsValidVoter = arg => true;

        if (global::BelroTo.Sdk.Internals.Network.Network.IsServer) {
            _enumerator = global::BelroTo.Sdk.Internals.Network.Network.Players.GetEnumerator();
            My.Gamemode.AgentHitAgent += AgentHitAgent;
            BattleEvent.BattleFrameStarted(Update, true);
        }
    }

    public bool AgentsAreOnAlliedTeam(Agent agent1, Agent agent2) {
        return agent1.GetPlayerData<PlayerData>().Team ==
               agent2.GetPlayerData<PlayerData>().Team &&
               OffendingTeamHit(agent1, agent2);
    }

    /// <summary>
    /// This handler is not subscribed in the constructor, so it runs only when called from outside.
    /// It applies the same guards and multipliers as AgentHitAgent, but adds (int)multiplier + 1
    /// points regardless of damage: a multiplier of 1 gives 2, 1.5 gives 2, 2 gives 3, and 3 gives
    /// 4.
    /// </summary>
    public void AgentNonDamagingHitAgent(Agent agent, Agent source) {
        if (agent == source) {
            return;
        }

        if (agent == null) {
            return;
        }

        if (source?.Player == null) {
            return;
        }

        if (!AgentsAreOnAlliedTeam(agent, source)) {
            return;
        }

        float multiplier = 1;

        // Inflict more points if this agent was alone
        if (!BelroTo.Game.LogicAgentCellGrid.AgentsInRange(agent.Position.Translation, 30).Any(agent1 => BelroTo.Game.AreEnemies(agent1.Get<HumanAgentData>(), agent.Get<HumanAgentData>()))) {
            multiplier *= 2;
        }

        // Inflict more points if agent was accumulating damage
        if (agent.Get<HumanAgentData>().DealthDamageBy.Any(tuple => tuple.Item1 == source.GetPlayerData<PlayerData>())) {
            multiplier *= 1.5f;
        }

        source.GetPlayerData<PlayerData>().TeamKillPoints += (int)multiplier + 1;

        // At the threshold no notice is sent and the stamp is not refreshed. While points stay at
        // 20 or more, every further team hit starts another proposal.
        if (source.GetPlayerData<PlayerData>().TeamKillPoints >= KickTreshold) {
            StartVoteToKick(source.Player.Id);

        } else {
            source.GetPlayerData<PlayerData>().LastTeamhitDataUpdate = World.Time;
            // -1 stands in when the victim has no player; the receiving client then shows "ally".
            TeamhitMessage.SendToClient(source.Player, false, agent.Player?.Id ?? -1);
            TeamhitVictimMessage.SendToClient(agent.Player, false, source.Player?.Id ?? -1);
        }
    }

    /// <summary>
    /// Damage scales the penalty: points = (int)(damage * 5 * multiplier / 100) + 1. Damage 40 with
    /// multiplier 1 gives 2 + 1 = 3. Damage 100 with multiplier 3 gives 16, a kill adds (int)(2 *
    /// 3) = 6, and the total of 22 crosses the threshold of 20.
    /// </summary>
    private void AgentHitAgent(Agent agent, Agent source, int damage, bool death) {
        if (agent == source) {
            return;
        }

        if (agent == null) {
            return;
        }

        if (source?.Player == null) {
            return;
        }

        if (agent.GetPlayerData<PlayerData>().Team != source.GetPlayerData<PlayerData>().Team) {
            return;
        }

        if (!OffendingTeamHit(agent, source)) {
            return;
        }

        float multiplier = 1;

        // Inflict more points if this agent was alone
        if (!BelroTo.Game.LogicAgentCellGrid.AgentsInRange(agent.Position.Translation, 30).Any(agent1 => BelroTo.Game.AreEnemies(agent1.Get<HumanAgentData>(), agent.Get<HumanAgentData>()))) {
            multiplier *= 2;
        }

        // Inflict more points if agent was accumulating damage
        if (agent.Get<HumanAgentData>().DealthDamageBy.Any(tuple => tuple.Item1 == source.GetPlayerData<PlayerData>())) {
            multiplier *= 1.5f;
        }

        source.GetPlayerData<PlayerData>().TeamKillPoints += (int)(damage * FullHpPoints * multiplier / 100) + 1;

        if (death) {
            // The product is truncated, so a multiplier of 1.5 gives 3 and 1 gives 2.
            source.GetPlayerData<PlayerData>().TeamKillPoints += (int)(KillPoints * multiplier);
        }

        if (source.GetPlayerData<PlayerData>().TeamKillPoints >= KickTreshold) {
            StartVoteToKick(source.Player.Id);

        } else {
            source.GetPlayerData<PlayerData>().LastTeamhitDataUpdate = World.Time;
            TeamhitMessage.SendToClient(source.Player, death, agent.Player?.Id ?? -1);
            TeamhitVictimMessage.SendToClient(agent.Player, death, source.Player?.Id ?? -1);
        }
    }

    /// <summary>
    /// Adds a kick proposal under the key (target SteamId, Kick). proposalCount is the number of
    /// proposals for that key and is sent to clients as the count. It stays 1 for a new key.
    /// </summary>
    private void StartVoteToKick(int player_id) {
        // Returns without doing anything when there is no voting system or no proposal dictionary.
        Dictionary<Tuple<ulong, VotingReason>, List<ServerVoteProposal>> proposals = BelroTo.Game.VotingSystem?.VoteProposals;
        if (proposals == null) {
            return;
        }

        int proposalCount = 1;
        ulong steamId = global::BelroTo.Sdk.Internals.Network.Network.GetPlayerById(player_id).SteamId;
        // A fresh Tuple is built for every lookup; Tuple compares by value, so these keys match
        // the stored one.
        if (proposals.ContainsKey(new Tuple<ulong, VotingReason>(steamId, VotingReason.Kick))) {
            proposals[new Tuple<ulong, VotingReason>(steamId, VotingReason.Kick)].Add(new ServerVoteProposal {
                                                                                     Reason = VotingReason.Kick,
                                                                                     TargetSteamId = steamId
                                                                                 });
            proposalCount = proposals[new Tuple<ulong, VotingReason>(steamId, VotingReason.Kick)].Count;
        } else {
            proposals.Add(new Tuple<ulong, VotingReason>(steamId, VotingReason.Kick),
                     new List<ServerVoteProposal> {
                         new ServerVoteProposal {
                             Reason = VotingReason.Kick,
                             TargetSteamId = steamId
                         }
                     });
        }

        List<global::BelroTo.Sdk.Internals.Network.Player> voters = new List<global::BelroTo.Sdk.Internals.Network.Player>();
        foreach (global::BelroTo.Sdk.Internals.Network.Player item in global::BelroTo.Sdk.Internals.Network.Network.Players) {
            // The server's own player is always excluded, even when IsValidVoter accepts it.
            if (IsValidVoter(item) && item != global::BelroTo.Sdk.Internals.Network.Network.ServerPlayer) {
                voters.Add(item);
            }
        }

        for (int i = 0; i < voters.Count; i++) {
            VotingSystem.NewProposal.SendToClient(voters[i], player_id, player_id, VotingReason.Kick, proposalCount);
        }
    }

    /// <summary>
    /// Each call advances the enumerator by one player. When the list is exhausted, a fresh
    /// enumerator is taken and that frame processes nobody, so a round over 4 players takes 5
    /// frames. Players with no PlayerData or no points are skipped.
    /// </summary>
    private void Update(float time) {
        if (!_enumerator.MoveNext()) {
            _enumerator = global::BelroTo.Sdk.Internals.Network.Network.Players.GetEnumerator();

            return;
        }

        if (_enumerator.Current.Get<PlayerData>() == null) {
            return;
        }

        var data = _enumerator.Current.Get<PlayerData>();

        if (data.TeamKillPoints <= 0) {
            return;
        }

        // With a stamp at 100, a call at World.Time 116 removes one point and restamps 116, so the
        // next removal needs a time past 131. At most one point drops per visit.
        if (World.Time > data.LastTeamhitDataUpdate + KillPointsReduceDelay) {
            data.LastTeamhitDataUpdate = World.Time;
            data.TeamKillPoints--;
        }
    }

    /// <summary>
    /// Carries a death flag and a victim id in 12 bits that defaults to -1. It is read by the
    /// offender's client.
    /// </summary>
    public class TeamhitNetworkMessage : AbstractNetmsgAction {
        private BoolNetworkElement _death;
        private IntNetworkElementBits _playerId;

        public TeamhitNetworkMessage() {
            _death = new BoolNetworkElement(this);
            _playerId = new IntNetworkElementBits(this, 12, -1);
        }

        public override string Name => "Teamhit";

        public override void OnMessageReceived(global::BelroTo.Sdk.Internals.Network.Player sender, NetmsgConnection connection) {
            // Only NetmsgConnection.ClientToClient is accepted; any other connection throws.
            if (connection != NetmsgConnection.ClientToClient) {
                throw new Exception("Client-only method");
            }

            string victim_name = _playerId.Value == -1
                                     ? "ally"
                                     : global::BelroTo.Sdk.Internals.Network.Network.GetPlayerById(_playerId.Value).Name;

            if (_death.Value) {
                GeneralClientMessages.AddMessage(
                    "You just teamkilled " + victim_name + ". Be careful or you will be kicked",
                    GuiColor.DarkRed);

                return;
            }

            GeneralClientMessages.AddMessage("You just teamdamaged " + victim_name +
                                             ". Be careful or you will be kicked", GuiColor.OrangeRed);
        }
    }

    /// <summary>
    /// The victim's counterpart to TeamhitNetworkMessage. It carries the same death flag and a
    /// 12-bit id, here the offender's, and uses the same -1 fallback to "ally".
    /// </summary>
    public class TeamhitVictimNetworkMessage : AbstractNetmsgAction {
        private BoolNetworkElement _death;
        private IntNetworkElementBits _offenderId;

        public TeamhitVictimNetworkMessage() {
            _death = new BoolNetworkElement(this);
            _offenderId = new IntNetworkElementBits(this, 12, -1);
        }

        public override string Name => "TeamhitVictim";

        public override void OnMessageReceived(global::BelroTo.Sdk.Internals.Network.Player sender, NetmsgConnection connection) {
            if (connection != NetmsgConnection.ClientToClient) {
                throw new Exception("Client-only method");
            }

            string offender_name = _offenderId.Value == -1
                                     ? "ally"
                                     : global::BelroTo.Sdk.Internals.Network.Network.GetPlayerById(_offenderId.Value).Name;

            if (_death.Value) {
                GeneralClientMessages.AddMessage("You were just teamkilled by " + offender_name + ".",
                                                 GuiColor.DarkRed);

                return;
            }

            GeneralClientMessages.AddMessage("You were just teamdamaged by " + offender_name + ".",
                                             GuiColor.OrangeRed);
        }
    }
}
