/*
 * Runs player voting for a networked game: the dedicated server collects kick, ban and mute
 * proposals, turns them into timed votes, counts votes and acts on the result, and also starts
 * rebalance votes when teams stay uneven. Clients show the prompts, send votes with F1 and F2, and
 * show results and proposal notices. Both sides talk only through the nested network actions,
 * which reach the live instance through BelroTo.Game.VotingSystem. On the server, proposals become
 * OngoingVote entries in a queue, and UpdateServer moves at most one of them into
 * OngoingVoteServer at a time. MakeVote messages add to its counts until its deadline or an early
 * rebalance finish, and then its outcome is broadcast.
 */
using Newtonsoft.Json;
using BelroTo.Common.Common;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;

namespace BelroTo.Mod
{
    /// <summary>
    /// One instance serves one side only: the constructor checks Game.IsDedicatedServer and wires
    /// either the server half or the client half.
    /// </summary>
    internal class VotingSystem
    {
        /// <summary>
        /// Seconds that must pass after a vote ends before a queued kick, ban or mute vote may
        /// start; rebalance votes skip this wait.
        /// </summary>
        public const float VotingCooldown = 5f;
        /// <summary>
        /// Seconds a started vote stays open; added to World.Time to set its Deadline.
        /// </summary>
        public const float VotingTime = 20f;
        /// <summary>
        /// Upper bound on the number of proposals needed to start a kick or mute vote; the actual
        /// count is playersOnGame - 1, clamped to 2..7.
        /// </summary>
        public const int VotingInitiatingThreshold = 7;
        /// <summary>
        /// Fixed number of proposals needed to start a ban vote, and also the minimum yes count for
        /// a ban to pass.
        /// </summary>
        public const int VotingInitiatingThresholdBan = 10;
        public const int MinimumApprovalVotesBan = 10;
        /// <summary>
        /// XP given to each yes voter picked as a volunteer by CompleteRebalanceVote; also shown in
        /// the client's rebalance prompt.
        /// </summary>
        public const int VoluntarySwitchXpBonus = 25;
        /// <summary>
        /// Seconds a team must stay unbalanced, with no rebalance vote running, before the server
        /// queues one.
        /// </summary>
        public const float TimeUnbalancedToPromptVote = 30f;

        /// <summary>
        /// Next server vote Id; post-incremented for every queued vote so each OngoingVote gets a
        /// new Id.
        /// </summary>
        private int voteId;
        /// <summary>
        /// World.Time when the last server vote ended; used with VotingCooldown.
        /// </summary>
        private double lastVoting;
        /// <summary>
        /// Seconds of continuous imbalance, summed from frame times in UpdateServer and reset when
        /// balance returns or a rebalance vote is running.
        /// </summary>
        private float timeUnbalanced;
        /// <summary>
        /// Id of the vote the client was last prompted for; sent with the client's vote and used to
        /// drop UpdateVotingClient messages for other votes.
        /// </summary>
        private int ongoingVoteIdClient;

        /// <summary>
        /// Server votes waiting to start, in FIFO order; only the head is checked each frame.
        /// </summary>
        private Queue<OngoingVote> ongoingVoteQueue = new Queue<OngoingVote>();

        public VotingPanel VotingPanel;
        public ReportingPanel ReportingPanel;
        private VotingProposalsPanel _votingProposalsPanel;

        /// <summary>
        /// Server proposals grouped by (target SteamId, reason); a group is promoted to a queued
        /// vote once its list count reaches the threshold.
        /// </summary>
        public Dictionary<Tuple<ulong, VotingReason>, List<ServerVoteProposal>> VoteProposals = new Dictionary<Tuple<ulong, VotingReason>, List<ServerVoteProposal>>();
        /// <summary>
        /// Maps SteamId to the player Id in use; filled by OnPlayerConnected on the server only,
        /// and read with the indexer, so a target SteamId must have been recorded or the lookup
        /// throws.
        /// </summary>
        private Dictionary<ulong, int> steamIDToPlayerID = new Dictionary<ulong, int>();

        /// <summary>
        /// True only between a vote prompt and the client's first F1/F2 press, so each prompt
        /// yields at most one vote.
        /// </summary>
        private bool _canVote;
        /// <summary>
        /// Proposals this client has already sent, checked by SendVoteProposal to refuse a repeat
        /// with the same reason and target.
        /// </summary>
        private List<VoteProposal> _voteProposalsClient = new List<VoteProposal>();

        /// <summary>
        /// Vote Id that serverVoters belongs to; -1 before any vote has been cast.
        /// </summary>
        private int serverVotersVoteId = -1;
        /// <summary>
        /// SteamIds that have voted in the vote named by serverVotersVoteId.
        /// </summary>
        private readonly HashSet<ulong> serverVoters = new HashSet<ulong>();
        /// <summary>
        /// (target SteamId, reason, sender SteamId) triples, so each sender counts once per
        /// proposal group; cleared for a group when it becomes a vote.
        /// </summary>
        private readonly HashSet<Tuple<ulong, VotingReason, ulong>> proposalSenders = new HashSet<Tuple<ulong, VotingReason, ulong>>();

        public event VotingProposal PlayerProposedVoting;
        public event VotingSystemHandler KickVotingSuccessfull;
        public event VotingSystemHandler BanVotingSuccessfull;
        public event VotingSystemHandler MuteVotingSuccessfull;

        /// <summary>
        /// Net messages are registered first on both sides, because the server handlers and the
        /// client GUI code both send through the static actions.
        /// </summary>
        public VotingSystem()
        {
            RegisterNetMsgs();

            // Server side: record SteamIds as players initialize, run UpdateServer each battle
            // frame, and attach the penalty handlers to the success events.
            if (Game.IsDedicatedServer)
            {
                BelroTo.Game.PlayersEventsManager.PlayerInitialized += OnPlayerConnected;
                BattleEvent.BattleFrameStarted(UpdateServer, add: true);

                // Each handler re-checks that the player Id still belongs to the voted SteamId, so
                // a player who left and whose Id was reused is not punished.
                KickVotingSuccessfull += (id, steamId) =>
                {
                    Player player = Network.GetPlayerById(id);
                    if (player == null || player.SteamId != steamId)
                        return;

                    player.Kick("You were kicked by voting.");
                };
                BanVotingSuccessfull += (id, steamId) =>
                {
                    Player player = Network.GetPlayerById(id);
                    // The ban is posted with the SteamId passed through SuperKludge.ProcessSteamId
                    // before the online check, so it is sent even when the target has already
                    // left.
                    My.MasterServer.Post($"api/KickBan/BanPlayer?steamId={SuperKludge.ProcessSteamId(steamId)}", "");
                    if (player == null || player.SteamId != steamId)
                        return;

                    player.Kick("You were banned by voting.");
                };
                MuteVotingSuccessfull += (id, steamId) =>
                {
                    Player player = Network.GetPlayerById(id);
                    // Like the ban, the mute is posted before the online check; the two-hour local
                    // mute below applies only if the target is still connected.
                    My.MasterServer.Post($"api/KickBan/MutePlayer?steamId={SuperKludge.ProcessSteamId(steamId)}", "");
                    if (player == null || player.SteamId != steamId)
                        return;

                    player.Get<PlayerData>().MutedUntil = DateTime.UtcNow.AddHours(2);
                };
            }
            else // client
            {
                // Client side: optionally forward proposals to client statistics, build the
                // panels, and poll input each battle frame.
                if (BelroTo.ClientStatistics != null)
                    PlayerProposedVoting += BelroTo.ClientStatistics.TrackPlayerVoting;

                CreateGui();
                BattleEvent.BattleFrameStarted(UpdateClient, add: true);
            }
        }

        public OngoingVote OngoingVoteServer { get; set; }

        /// <summary>
        /// Overwrites any earlier entry, so a reconnecting SteamId maps to its newest player Id.
        /// </summary>
        private void OnPlayerConnected(Player player)
        {
            steamIDToPlayerID[player.SteamId] = player.Id;
        }

        /// <summary>
        /// Returns false when this SteamId already voted in this vote; the set is cleared lazily on
        /// the first vote seen for a new vote Id.
        /// </summary>
        private bool RegisterServerVoter(OngoingVote vote, Player voter)
        {
            if (serverVotersVoteId != vote.Id)
            {
                serverVoters.Clear();
                serverVotersVoteId = vote.Id;
            }

            return serverVoters.Add(voter.SteamId);
        }

        /// <summary>
        /// Ends a rebalance vote: the first NumVolunteerSwapsRequired yes voters are moved and
        /// rewarded, and any shortfall is filled with random players from the unbalanced team.
        /// </summary>
        private void CompleteRebalanceVote()
        {
            // Players on the vote's team, excluding the server player and uninitialized players.
            var players = Network.Players.Where(
                player => player != Network.ServerPlayer
                          && player.UserData != null
                          && player.Get<PlayerData>().Initialized
                          && player.Get<PlayerData>().Team != null
                          && player.Get<PlayerData>().Team.Id == OngoingVoteServer.TeamID).ToList();

            int swapCount = BattlegroundsTeamBalancer.NumVolunteerSwapsRequired();
            // Yes voters in the order they voted; later yes voters past swapCount are not moved or
            // rewarded.
            List<Player> volunteers = OngoingVoteServer.YesVoters.Take(swapCount).ToList();

            foreach (Player player in volunteers)
                player.Get<BattlegroundsPlayerData>()?.EarnXp(VoluntarySwitchXpBonus,
                    Battlegrounds.Logic.Battlegrounds.XpRewards.VoluntaryTeamSwap);

            // Volunteers go to the opposite team: team 1 goes to 2, and any other team Id goes to
            // 1.
            BattlegroundsTeamBalancer.ScheduleSwapPlayers(OngoingVoteServer.TeamID == 1 ? 2 : 1, volunteers);

            // Example: 3 swaps required and Yes is 1, so 2 random players are also scheduled and
            // the result is sent as false.
            int remainingVolunteersRequired = swapCount - OngoingVoteServer.Yes;
            if (remainingVolunteersRequired > 0)
                volunteers.AddRange(BattlegroundsTeamBalancer.ScheduleSwapRandomPlayers(OngoingVoteServer.TeamID,
                    remainingVolunteersRequired));

            // The result is sent as true only when the yes count exactly matched the required
            // swaps; every moved player, volunteer or random, then gets a YouWillSwap message.
            VotingResultClient.SendToInitializedClientsExcludeServer(
                remainingVolunteersRequired == 0, "", OngoingVoteServer.Reason, false);
            foreach (Player volunteer in volunteers)
                YouWillSwapClient.SendToClient(volunteer);
        }

        /// <summary>
        /// Runs once per battle frame in a fixed order: promote proposals, track imbalance,
        /// possibly queue a rebalance, finish the running vote, then start the next queued one.
        /// </summary>
        private void UpdateServer(float time)
        {
            var toRemove = new List<Tuple<ulong, VotingReason>>();
            var playersOnGame = BelroTo.Game.Players.Where(p => p.Team.Active).Count();
            // Kick and mute threshold, for example 5 active players gives 4, 1 gives 2, and 12
            // gives 7; the client's ShowNewProposal uses the same formula.
            var countToInitiate = Mathf.Clamp(playersOnGame - 1, 2, VotingInitiatingThreshold);
            var countToInitiateBan = VotingInitiatingThresholdBan;

            // Every group at its threshold becomes a queued vote with TeamID -1, so all
            // initialized clients vote on it.
            foreach (KeyValuePair<Tuple<ulong, VotingReason>, List<ServerVoteProposal>> voteGroup in VoteProposals.Where(p => p.Value.Count >= (p.Key.Item2 == VotingReason.Ban ? countToInitiateBan : countToInitiate)))
            {
                ongoingVoteQueue.Enqueue(new OngoingVote
                {
                    Id = voteId++,
                    Reason = voteGroup.Value[0].Reason,
                    TargetSteamId = (voteGroup.Value[0].TargetSteamId),
                    TeamID = -1,
                }
                );
                toRemove.Add(voteGroup.Key);
            }

            // Removal happens after the loop because VoteProposals cannot change while it is being
            // enumerated.
            foreach (Tuple<ulong, VotingReason> remove in toRemove)
            {
                VoteProposals.Remove(remove);
                proposalSenders.RemoveWhere(s => s.Item1 == remove.Item1 && s.Item2 == remove.Item2);
            }

            int unbalancedTeamId = BattlegroundsTeamBalancer.GetUnbalancedTeam();

            // The timer only counts while a team is unbalanced and no rebalance vote is running,
            // so a running rebalance vote resets it to zero.
            if (unbalancedTeamId > 0 && (OngoingVoteServer == null ||
                                         OngoingVoteServer.Reason != VotingReason.Rebalance))
                timeUnbalanced += time;
            else
                timeUnbalanced = 0f;

            // A rebalance vote is only queued when nothing else is pending or running and teams
            // are not predetermined; the timer resets so it is not queued again at once.
            if (OngoingVoteServer == null && VoteProposals.Count == 0 && ongoingVoteQueue.Count == 0 &&
                timeUnbalanced > TimeUnbalancedToPromptVote &&
                !BattlegroundsTeamBalancer.PredeterminedTeams)
            {
                timeUnbalanced = 0f;
                ongoingVoteQueue.Enqueue(new OngoingVote
                {
                    Id = voteId++,
                    Reason = VotingReason.Rebalance,
                    TargetSteamId = 0,
                    TeamID = unbalancedTeamId
                });
            }

            if (OngoingVoteServer != null)
            {
                // A vote ends at its deadline, and a rebalance vote also ends early as soon as its
                // yes count reaches the swaps required.
                if (OngoingVoteServer.Deadline <= World.Time
                    || (OngoingVoteServer.Reason == VotingReason.Rebalance &&
                        OngoingVoteServer.Yes >= (BattlegroundsTeamBalancer.NumVolunteerSwapsRequired())))
                {
                    if (OngoingVoteServer.Reason == VotingReason.Rebalance)
                    {
                        CompleteRebalanceVote();
                    }
                    else
                    {
                        // Ban: 10 yes votes and playersOnGame / 2 - 1 total votes, for example 9
                        // at 20 players; other reasons need Clamp(n / 2 + 1, 2, 4) for both, for
                        // example 3 at 5 players and 4 at 10.
                        int votesToInitiate;
                        int votesToFinish;
                        if (OngoingVoteServer.Reason == VotingReason.Ban)
                        {
                            votesToInitiate = VotingInitiatingThresholdBan;
                            votesToFinish = playersOnGame / 2 - 1;
                        }
                        else
                        {
                            votesToInitiate = Mathf.Clamp(playersOnGame / 2 + 1, 2, 4);
                            votesToFinish = votesToInitiate;
                        }

                        // Needs the target's SteamId in steamIDToPlayerID; a name is only found if
                        // that Id is still online.
                        int playerId = steamIDToPlayerID[OngoingVoteServer.TargetSteamId];
                        string playerName = Network.GetPlayerById(playerId)?.Name;
                        bool result = false;
                        // Passes only with a yes majority and both thresholds met, for example 5
                        // yes and 1 no at 10 players passes a kick; Rebalance never reaches the
                        // switch, so its default branch throws.
                        if (OngoingVoteServer.Yes > OngoingVoteServer.No
                            && OngoingVoteServer.Yes >= votesToInitiate
                            && OngoingVoteServer.Yes + OngoingVoteServer.No >= votesToFinish)
                        {
                            switch (OngoingVoteServer.Reason)
                            {
                                case VotingReason.Kick:
                                    KickVotingSuccessfull?.Invoke(playerId, OngoingVoteServer.TargetSteamId);
                                    break;
                                case VotingReason.Ban:
                                    BanVotingSuccessfull?.Invoke(playerId, OngoingVoteServer.TargetSteamId);
                                    break;
                                case VotingReason.Mute:
                                    MuteVotingSuccessfull?.Invoke(playerId, OngoingVoteServer.TargetSteamId);
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }

                            result = true;
                        }

                        // When the target has left, the event still fires on success, but no
                        // result message is sent.
                        if (playerName != null)
                            VotingResultClient.SendToInitializedClientsExcludeServer(
                                result, playerName, OngoingVoteServer.Reason, false);
                    }

                    // Clearing the vote and stamping lastVoting here is what starts VotingCooldown
                    // for the next queued vote.
                    OngoingVoteServer = null;
                    lastVoting = World.Time;
                }
            }

            if (OngoingVoteServer == null && ongoingVoteQueue.Count > 0)
            {
                // A rebalance vote at the head may start at once; other votes wait until more than
                // VotingCooldown seconds have passed since the last vote ended.
                if (ongoingVoteQueue.First().Reason == VotingReason.Rebalance || World.Time - lastVoting > VotingCooldown)
                {
                    OngoingVoteServer = ongoingVoteQueue.Dequeue();
                    OngoingVoteServer.Deadline = World.Time + VotingTime;

                    // Rebalance votes have TargetSteamId 0 and send -1 as the target; the other
                    // reasons resolve the target's current player Id.
                    int targetId = OngoingVoteServer.TargetSteamId == 0
                        ? -1
                        : steamIDToPlayerID[OngoingVoteServer.TargetSteamId];
                    // Team votes prompt only that team; players on other teams are told another
                    // team is voting, except those on team Id 0 or 3, who get nothing.
                    if (OngoingVoteServer.TeamID != -1)
                    {
                        foreach (Player player in Network.Players.Where(player => player != Network.ServerPlayer
                                                                                  && player.UserData != null
                                                                                  && player.Get<PlayerData>()
                                                                                      .Initialized
                                                                                  && player.Get<PlayerData>().Team !=
                                                                                  null))
                        {
                            if (player.Get<PlayerData>().Team.Id == OngoingVoteServer.TeamID)
                            {
                                InitiateVotingClient.SendToClient(player, OngoingVoteServer.Id, targetId,
                                    OngoingVoteServer.Reason);
                            }
                            else if (player.Get<PlayerData>().Team.Id != 0 &&
                                     player.Get<PlayerData>().Team.Id != 3)
                                VotingResultClient.SendToClient(player, false, "", OngoingVoteServer.Reason,
                                    true);
                        }
                    }
                    else
                    {
                        InitiateVotingClient.SendToInitializedClientsExcludeServer(OngoingVoteServer.Id,
                            targetId,
                            OngoingVoteServer.Reason);
                    }
                }
            }
        }

        /// <summary>
        /// Client entry point for proposing a kick, ban or mute; the server counts it toward
        /// starting a vote.
        /// </summary>
        public void SendVoteProposal(int targetId, VotingReason reason)
        {
            var voteProposal = new VoteProposal { Reason = reason, TargetId = targetId };
            // A repeat of the same reason and target is refused locally and shows a notice
            // instead.
            if (_voteProposalsClient.Any(p => p.Reason == reason && p.TargetId == targetId))
            {
                VotingPanel.SetResults($"You have already voted for this!");
                VotingPanel.SwitchToResults(3);
                return;
            }

            _voteProposalsClient.Add(voteProposal);
            // The target must still be in the player list here, since its SteamId is read straight
            // from GetPlayerById.
            var steamId = SuperKludge.ProcessSteamId(Network.GetPlayerById(targetId).SteamId);
            PlayerProposedVoting?.Invoke(reason, steamId);
            ProposeVoting.SendToServer(voteProposal.TargetId, voteProposal.Reason);
        }

        /// <summary>
        /// Places both panels top-right in the given parent, using offsets based on each panel's
        /// own size.
        /// </summary>
        public void UpdateParent(Control parent)
        {
            parent.Children.Add(VotingPanel, Alignment.RightTop,
                new Padding(-(VotingPanel.Size.Width * 2), 0, 0, 0));
            parent.Children.Add(ReportingPanel, Alignment.RightTop,
                new Padding(0f, -(ReportingPanel.Size.Height / 2), 0, 0));
        }

        /// <summary>
        /// Escape hides the reporting panel even when no vote is open; F1 votes yes and F2 votes no
        /// only while _canVote is set.
        /// </summary>
        private void UpdateClient(float time)
        {
            if (InputHandler.KeyClicked(KeyCode.Escape, true) && ReportingPanel.Visible)
                ReportingPanel.Hide();
            if (!_canVote)
                return;
            if (InputHandler.KeyClicked(KeyCode.F1, false))
            {
                // _canVote is cleared before sending, so a second key press on the same prompt
                // sends nothing.
                _canVote = false;
                VotingPanel.SetResults("Voted YES");
                VotingPanel.SwitchToResults(3);
                MakeVote.SendToServer(ongoingVoteIdClient, true);
            }

            if (InputHandler.KeyClicked(KeyCode.F2, false))
            {
                _canVote = false;
                VotingPanel.SetResults("Voted NO");
                VotingPanel.SwitchToResults(3);
                MakeVote.SendToServer(ongoingVoteIdClient, false);
            }
        }

        /// <summary>
        /// Handles InitiateVotingClient: stores the vote Id, builds the prompt text, resets the
        /// counts to 0/0 and enables voting.
        /// </summary>
        private void MakeVotingClient(int votingId, int playerId, VotingReason reason)
        {
            ongoingVoteIdClient = votingId;

            Game.Message(
                "MakeVotingClient votingID" + votingId.ToString() + " playerID " + playerId.ToString(),
                uint.MaxValue);
            // playerId -1 marks a rebalance vote, which has no target name.
            var targetName = playerId == -1 ? "" : Network.GetPlayerById(playerId).Name;

            // Kick, ban and mute prompts read like "Kick Name?", using the enum name as written.
            var subject = reason == VotingReason.Rebalance
                ? $"Teams unbalanced, switch for {VotingSystem.VoluntarySwitchXpBonus} XP?"
                : $"{reason} {targetName}?\n";

            VotingPanel.SetSubject(subject);
            VotingPanel.SetVoteNumbers(0, 0);
            VotingPanel.SwitchToVoting();
            _canVote = true;
        }

        /// <summary>
        /// Shown to players on other teams while one team votes; playerName is not used.
        /// </summary>
        private void ShowOtherTeamVote(string playerName, VotingReason reason)
        {
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_voting_results"].GetSound());
            var winText = "";
            if (reason == VotingReason.Rebalance)
                winText = "Teams unbalanced - the other team are voting for volunteers to swap.";
            else
                winText = "The other team are voting";

            VotingPanel.SetResults(winText);
            VotingPanel.SwitchToResults(5);
        }

        /// <summary>
        /// Rebalance results describe whether volunteers were enough; other reasons read like
        /// "Voting for Kick Name succeed" or "... fails".
        /// </summary>
        private void ShowVotingResult(string playerName, VotingReason reason, bool outcome)
        {
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_voting_results"].GetSound());
            var winText = "";
            if (reason == VotingReason.Rebalance)
            {
                if (outcome)
                    winText = "Enough players voted to swap.";
                else
                    winText = "Not enough players voted to swap: choosing at random.";
            }
            else
            {
                winText = $"Voting for {reason} {playerName}{(outcome ? " succeed" : " fails")}";
            }

            VotingPanel.SetResults(winText);
            VotingPanel.SwitchToResults(5);
        }

        /// <summary>
        /// An agent that is alive is told the swap is coming; otherwise, with no agent or a dead
        /// one, the message says the swap has happened.
        /// </summary>
        private void ShowYouWillSwapMessage()
        {
            if (Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.IsAlive)
                VotingPanel.SetSwapMessage($"You will swap teams.");
            else
                VotingPanel.SetSwapMessage($"You have swapped teams.");
        }

        /// <summary>
        /// Adds a proposal notice to the proposals panel; the sound plays only for the player who
        /// sent the proposal.
        /// </summary>
        private void ShowNewProposal(int voterId, int targetId, VotingReason reason, int proposalCount)
        {
            if (Network.MyPlayer.Id == voterId)
                SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_new_voting_starts"].GetSound());

            var playersOnGame = BelroTo.Game.Players.Where(p => p.Team.Active).Count();
            var voter = Network.GetPlayerById(voterId);
            var target = Network.GetPlayerById(targetId);
            var votingItem = new VotingProposalsPanel.Item();

            // Only kick, ban and mute proposals have panel types, so a Rebalance reason throws
            // here.
            switch (reason)
            {
                case VotingReason.Kick:
                    votingItem.Type = VotingProposalsPanel.Type.Kick;
                    break;
                case VotingReason.Ban:
                    votingItem.Type = VotingProposalsPanel.Type.Ban;
                    break;
                case VotingReason.Mute:
                    votingItem.Type = VotingProposalsPanel.Type.Mute;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }

            votingItem.Offender = new VotingProposalsPanel.Person()
            {
                IsPlayer = voterId == Network.MyPlayer.Id,
                Name = voter.Name,
                Color = voter.Get<PlayerData>()?.Team?.GuiColor ?? Color.White
            };
            votingItem.Victim = new VotingProposalsPanel.Person()
            {
                IsPlayer = targetId == Network.MyPlayer.Id,
                Name = target.Name,
                Color = target.Get<PlayerData>()?.Team?.GuiColor ?? Color.White
            };
            votingItem.ProposalCount = proposalCount;
            // Mirrors the server's promotion threshold so the panel can show progress, for example
            // 3 of 4 at 5 active players.
            votingItem.CountToInitiate = reason == VotingReason.Ban
                ? VotingInitiatingThresholdBan
                : Mathf.Clamp(playersOnGame - 1, 2, VotingInitiatingThreshold);

            _votingProposalsPanel.Add(votingItem);
        }

        /// <summary>
        /// Handles UpdateVotingClient after its vote Id check; this also switches the panel back to
        /// the voting view.
        /// </summary>
        private void UpdateVotinPanel(int yesVotes, int noVotes)
        {
            VotingPanel.SetVoteNumbers(yesVotes, noVotes);
            VotingPanel.SwitchToVoting();
        }

        /// <summary>
        /// Only run on clients; the reporting panel starts hidden and is shown elsewhere.
        /// </summary>
        private void CreateGui()
        {
            VotingPanel = new VotingPanel();
            ReportingPanel = new ReportingPanel();
            ReportingPanel.Hide();

            _votingProposalsPanel = new VotingProposalsPanel();
            _votingProposalsPanel.Anchor = AnchorStyle.Left | AnchorStyle.Right;
            // The proposals panel is offset by VotingTime's value, 20, on both axes.
            BelroTo.Game.NewGui.Add(_votingProposalsPanel, Alignment.TopRight,
                new Padding(VotingTime, VotingTime, 0, 0));

            BelroTo.Game.NewGui.Add(VotingPanel);
            BelroTo.Game.NewGui.Add(ReportingPanel, Alignment.LeftBottom);
        }

        /// <summary>
        /// Static so the nested handlers and server code can send without an instance; they are
        /// replaced each time a VotingSystem is built.
        /// </summary>
        public static AbstractNetmsgAction InitiateVotingClient { get; private set; }
        public static AbstractNetmsgAction VotingResultClient { get; private set; }
        public static AbstractNetmsgAction UpdateVotingClient { get; private set; }
        public static AbstractNetmsgAction NewProposal { get; private set; }
        public static AbstractNetmsgAction MakeVote { get; private set; }
        public static AbstractNetmsgAction ProposeVoting { get; private set; }
        public static AbstractNetmsgAction YouWillSwapClient { get; private set; }

        /// <summary>
        /// Each action is created once per VotingSystem and stored in the static properties above.
        /// </summary>
        private void RegisterNetMsgs()
        {
            InitiateVotingClient = new InitiateVotingClientNetworkActon();
            VotingResultClient = new VotingResultClientNetworkActon();
            MakeVote = new MakeVoteNetworkActon();
            ProposeVoting = new ProposeVotingNetworkActon();
            UpdateVotingClient = new UpdateVotingClientNetworkActon();
            NewProposal = new NewProposalNetworkActon();
            YouWillSwapClient = new YouWillSwapNetworkAction();
        }

        /// <summary>
        /// Client to server: one yes or no vote for the vote Id sent, carried in 16 bits.
        /// </summary>
        private class MakeVoteNetworkActon : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _ongoingVoteId;
            private readonly BoolNetworkElement _vote;

            public MakeVoteNetworkActon()
            {
                _ongoingVoteId = new IntNetworkElementBits(this, 16);
                _vote = new BoolNetworkElement(this);
            }

            public override string Name => "MakeVoteNetworkActon";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Only valid when received on the server; anything else throws.
                if (connection != NetmsgConnection.Server)
                    throw new SystemException("Must be Server");

                // Votes for any vote other than the one now running are ignored without error.
                if (BelroTo.Game.VotingSystem?.OngoingVoteServer?.Id == _ongoingVoteId.Value)
                {
                    var ongoingVote = BelroTo.Game.VotingSystem.OngoingVoteServer;
                    // A vote that arrives after the deadline but before UpdateServer ends the vote
                    // throws rather than being counted.
                    if (ongoingVote.Deadline <= World.Time)
                        throw new Exception("MakeVoteNetworkActon too late for voting");
                    if (sender == null)
                        return;
                    // A team vote only counts senders currently on that team.
                    if (ongoingVote.TeamID != -1)
                    {
                        var senderTeam = sender.UserData != null ? sender.Get<PlayerData>()?.Team : null;
                        if (senderTeam == null || senderTeam.Id != ongoingVote.TeamID)
                            return;
                    }
                    // Repeat votes from the same SteamId in the same vote are dropped before any
                    // count changes.
                    if (!BelroTo.Game.VotingSystem.RegisterServerVoter(ongoingVote, sender))
                        return;
                    // Yes votes join YesVoters, which CompleteRebalanceVote reads in order to pick
                    // volunteers.
                    if (_vote.Value)
                    {
                        ongoingVote.Yes++;
                        if (!ongoingVote.YesVoters.Contains(sender))
                            ongoingVote.YesVoters.Add(sender);
                    }
                    else
                    {
                        ongoingVote.No++;
                        if (ongoingVote.YesVoters.Contains(sender))
                            ongoingVote.YesVoters.Remove(sender);
                    }

                    // New counts go to the team that is voting for team votes, or to all
                    // initialized clients for others.
                    if (ongoingVote.TeamID != -1)
                    {
                        foreach (Player player in Network.Players.Where(player =>
                                     player != Network.ServerPlayer && player.UserData != null
                                                                    && player.Get<PlayerData>().Initialized &&
                                                                    player.Get<PlayerData>().Team != null
                                                                    && player.Get<PlayerData>().Team.Id ==
                                                                    ongoingVote.TeamID).ToList())
                            UpdateVotingClient.SendToClient(player, ongoingVote.Id, ongoingVote.Yes,
                                ongoingVote.No);
                    }
                    else
                        UpdateVotingClient.SendToInitializedClientsExcludeServer(ongoingVote.Id,
                            ongoingVote.Yes, ongoingVote.No);
                }
            }
        }

        /// <summary>
        /// Client to server: proposes a reason against a target player Id; the server keys
        /// proposals by the target's SteamId.
        /// </summary>
        private class ProposeVotingNetworkActon : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _targetPlayerId;
            private readonly EnumNetworkElement<VotingReason> _reason;

            public ProposeVotingNetworkActon()
            {
                _targetPlayerId = new IntNetworkElementBits(this, 16);
                _reason = new EnumNetworkElement<VotingReason>(this);
            }

            public override string Name => "ProposeVotingNetworkActon";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                    throw new SystemException("Must be Server");

                var proposals = BelroTo.Game.VotingSystem?.VoteProposals;
                if (proposals == null)
                    return;

                int voteNum = 1;
                // The target Id must still belong to a connected player, since its SteamId is read
                // at once.
                var steamId = Network.GetPlayerById(_targetPlayerId.Value).SteamId;
                // A sender's repeat proposal for the same target and reason is dropped without a
                // notice.
                if (!BelroTo.Game.VotingSystem.proposalSenders.Add(Tuple.Create(steamId, _reason.Value, sender.SteamId)))
                    return;
                // voteNum becomes the group's new size; a new group starts with one entry and
                // voteNum stays 1.
                if (proposals.ContainsKey(Tuple.Create(steamId, _reason.Value)))
                {
                    proposals[Tuple.Create(steamId, _reason.Value)]
                        .Add(new ServerVoteProposal { Reason = _reason.Value, TargetSteamId = steamId });
                    voteNum = proposals[Tuple.Create(steamId, _reason.Value)].Count;
                }
                else
                {
                    proposals.Add(Tuple.Create(steamId, _reason.Value), new List<ServerVoteProposal>
                        { new ServerVoteProposal { Reason = _reason.Value, TargetSteamId = steamId } });
                }

                // Every initialized client gets the notice with the running count, which
                // ShowNewProposal shows against the threshold.
                NewProposal.SendToInitializedClientsExcludeServer(sender.Id, _targetPlayerId.Value,
                    _reason.Value, voteNum);
            }
        }

        /// <summary>
        /// Server to client: starts a vote prompt with the vote Id, target player Id or -1, and
        /// reason.
        /// </summary>
        private class InitiateVotingClientNetworkActon : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _ongoingVoteIdClient;
            private readonly IntNetworkElementBits _targetPlayerId;
            private readonly EnumNetworkElement<VotingReason> _reason;

            public InitiateVotingClientNetworkActon()
            {
                _ongoingVoteIdClient = new IntNetworkElementBits(this, 16);
                // Built with an extra -1 argument, matching the -1 target that rebalance votes
                // send.
                _targetPlayerId = new IntNetworkElementBits(this, 16, -1);
                _reason = new EnumNetworkElement<VotingReason>(this);
            }

            public override string Name => "InitiateVotingClientNetworkActon";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new SystemException("Must be client");
                // Only valid when received on a client; passed to MakeVotingClient.
                BelroTo.Game.VotingSystem?.MakeVotingClient(_ongoingVoteIdClient.Value, _targetPlayerId.Value,
                    _reason.Value);
            }
        }

        /// <summary>
        /// Server to client: a vote outcome, or with _otherTeamVote set, a notice that another team
        /// is voting.
        /// </summary>
        private class VotingResultClientNetworkActon : AbstractNetmsgAction
        {
            private readonly BoolNetworkElement _result;
            private readonly StringNetworkElement _targetPlayerName;
            private readonly EnumNetworkElement<VotingReason> _reason;
            private readonly BoolNetworkElement _otherTeamVote;

            public VotingResultClientNetworkActon()
            {
                _result = new BoolNetworkElement(this);
                _targetPlayerName = new StringNetworkElement(this);
                _reason = new EnumNetworkElement<VotingReason>(this);
                _otherTeamVote = new BoolNetworkElement(this);
            }

            public override string Name => "VotingResultClientNetworkActon";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new SystemException("Must be client");

                // Other-team notices ignore _result; the name is empty for rebalance votes.
                if (_otherTeamVote.Value)
                    BelroTo.Game.VotingSystem?.ShowOtherTeamVote(_targetPlayerName.Value, _reason.Value);
                else
                    BelroTo.Game.VotingSystem?.ShowVotingResult(_targetPlayerName.Value, _reason.Value,
                        _result.Value);
            }
        }

        /// <summary>
        /// Server to client: a proposal was made, with voter, target, reason and the group's
        /// current count.
        /// </summary>
        private class NewProposalNetworkActon : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _voterId;
            private readonly IntNetworkElementBits _targetPlayerId;
            private readonly EnumNetworkElement<VotingReason> _reason;
            private readonly IntNetworkElementBits _proposalCount;

            public NewProposalNetworkActon()
            {
                _voterId = new IntNetworkElementBits(this, 16);
                _targetPlayerId = new IntNetworkElementBits(this, 16);
                _reason = new EnumNetworkElement<VotingReason>(this);
                // The proposal count is sent in a 6-bit field.
                _proposalCount = new IntNetworkElementBits(this, 6);
            }

            public override string Name => "NewProposalNetworkActon";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new SystemException("Must be client");

                BelroTo.Game.VotingSystem?.ShowNewProposal(_voterId.Value, _targetPlayerId.Value, _reason.Value,
                    _proposalCount.Value);
            }
        }

        /// <summary>
        /// Server to client: new yes and no counts for a vote, each sent in 8 bits.
        /// </summary>
        private class UpdateVotingClientNetworkActon : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _ongoingVoteId;
            private readonly IntNetworkElementBits _yesVotes;
            private readonly IntNetworkElementBits _noVotes;

            public UpdateVotingClientNetworkActon()
            {
                _ongoingVoteId = new IntNetworkElementBits(this, 16);
                _yesVotes = new IntNetworkElementBits(this, 8);
                _noVotes = new IntNetworkElementBits(this, 8);
            }

            public override string Name => "UpdateVotingClientNetworkActon";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new SystemException("Must be client");

                // Counts for a vote other than the last prompted one are dropped with a debug
                // message.
                if (BelroTo.Game.VotingSystem?.ongoingVoteIdClient != _ongoingVoteId.Value)
                {
                    Game.Message("UpdateVotingClient OnMessageReceived is for different vote",
                        uint.MaxValue);
                    return;
                }

                BelroTo.Game.VotingSystem?.UpdateVotinPanel(_yesVotes.Value, _noVotes.Value);
            }
        }

        /// <summary>
        /// Server to client with no payload: sent to every player CompleteRebalanceVote moves, to
        /// show the swap message.
        /// </summary>
        private class YouWillSwapNetworkAction : AbstractNetmsgAction
        {
            public YouWillSwapNetworkAction()
            {
            }

            public override string Name =>
                "YouWillSwapNetworkAction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new SystemException("Must be client");

                BelroTo.Game.VotingSystem?.ShowYouWillSwapMessage();
            }
        }
    }
}
