/*
 * Runs a duelist bot's top-level behaviour each update by cycling its blackboard status from
 * Wandering to LookingForDuel (human agents), then DuelWithBots (bot agents), then back to
 * Wandering, each phase bounded by a blackboard time measured from StatusTime. With no target,
 * LookForDuelOpponent scans nearby agents and proposes a duel through the current game mode's
 * server controller. With a target, FollowDuelOpponent keeps the bot in position or gives up,
 * removing its own duel entry and notifying clients. Both read the duel list of whichever mode is
 * active, Duel or Lobby, and return a child-state transition or Continue.
 */
using BelroTo.Sdk.Internals;
using System.Linq;

namespace BelroTo.Mod
{
    class BotState_DuelistRoot : BotState
    {
        /// <summary>
        /// A dead agent skips all logic and returns Continue; otherwise the returned transition
        /// decides which child state (Combat, Wander, MoveToTargetLocation) runs this tick.
        /// </summary>
        public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
        {
            DuelistBot botOwner = this.GetBot<DuelistBot>(hsm);
            
            if (botOwner.Agent.IsAlive)
            {
                botOwner.CheckWeaponSwitch();

                DuelistBlackboard blackboard = botOwner.DuelistBlackboard;

                // An Id of -1 is also excluded as a candidate in LookForDuelOpponent; clearing the
                // target here lets the status branches below treat the bot as having no opponent.
                if (botOwner.TargetAgent != null && botOwner.TargetAgent.Id == -1)
                {
                    botOwner.TargetAgent = null;
                }

                switch (blackboard.Status)
                {
                    case DuelistBot.Status.Wandering:
                    {
                        // A living target outranks the wandering timer, so combat starts even
                        // while wandering time remains.
                        if (botOwner.TargetAgent != null && botOwner.TargetAgent.IsAlive)
                        {
                            return HSM.Transition_RunChild<BotState_Combat>(activeChildState);
                        }

                        // Example: StatusTime 100 and WanderingTime 30 give a switch to
                        // LookingForDuel once Engine.Time passes 130; this tick then breaks out
                        // and returns Continue, so the new status is handled next update.
                        if (blackboard.StatusTime + blackboard.WanderingTime < Engine.Time)
                        {
                            botOwner.SetBotStatus(DuelistBot.Status.LookingForDuel);
                        }
                        else
                        {
                            return HSM.Transition_RunChild<BotState_Wander>(activeChildState);
                        }           
                        break;
                    }
                    case DuelistBot.Status.LookingForDuel:
                    {
                        // The time limit applies only while there is no target, so a bot already
                        // following a player stays in this status past PlayerDuelingTime.
                        if (botOwner.TargetAgent == null && blackboard.StatusTime + blackboard.PlayerDuelingTime < Engine.Time)
                        {
                            botOwner.SetBotStatus(DuelistBot.Status.DuelWithBots);
                        }
                        else if (botOwner.TargetAgent  == null)
                        {
                            // Passing true limits the search to agents that have a Player.
                            HSMTransition result = LookForDuelOpponent(botOwner, true, activeChildState);
                            if (result != HSM.Transition_Continue())
                            {
                                return result;
                            }
                        }
                        else
                        {
                            HSMTransition result = FollowDuelOpponent(botOwner, activeChildState);
                            if (result != HSM.Transition_Continue())
                            {
                                return result;
                            }
                        }

                        break;
                    }
                    case DuelistBot.Status.DuelWithBots:
                    {
                        // Same timing rule as LookingForDuel but with BotDuelingTime; expiry
                        // returns to Wandering and closes the cycle.
                        if (botOwner.TargetAgent == null && blackboard.StatusTime + blackboard.BotDuelingTime < Engine.Time)
                        {
                            botOwner.SetBotStatus(DuelistBot.Status.Wandering);
                        }
                        else if (botOwner.TargetAgent == null)
                        {
                            HSMTransition result = LookForDuelOpponent(botOwner, false, activeChildState);
                            if (result != HSM.Transition_Continue())
                            {
                                return result;
                            }
                        }
                        else
                        {
                            HSMTransition result = FollowDuelOpponent(botOwner, activeChildState);
                            if (result != HSM.Transition_Continue())
                            {
                                return result;
                            }
                        }

                        break;
                    }
                    default:
                        break;
                }
            }

            return HSM.Transition_Continue();
        }


        /// <summary>
        /// Proposes a duel to the first agent that is not the bot, alive, has an Id other than -1,
        /// lies within 6 units, has opted into dueling under the current mode, and is not in
        /// another accepted, started or proposed duel. Returns Continue after proposing, or Wander
        /// when nobody qualifies.
        /// </summary>
        private HSMTransition LookForDuelOpponent(DuelistBot botOwner, bool bPlayerOnly, HSMState activeChildState)
        {
            DuelistBlackboard blackboard = botOwner.DuelistBlackboard;

            // A non-null Player selects human-controlled agents; a null Player selects bots.
            System.Collections.Generic.IEnumerable<Agent> duelistAgents = bPlayerOnly ? World.Agents.Where(a => a.Player != null): World.Agents.Where(a => a.Player == null);
            for (var i = 0; i < duelistAgents.Count(); i++)
            {
                var agent = duelistAgents.ElementAt(i);

                if (agent != botOwner.Agent && agent.IsAlive && agent.Id != -1)
                {
                    // Squared lengths avoid a square root: the limit is 36, so a distance of 5
                    // (25) qualifies and 7 (49) does not.
                    bool bAgentIsCloseToDuel = (agent.Position.Translation - botOwner.Position).LengthSqr() < (6f * 6f);
                    bool bPlayerInDuelMode = false;

                    // Under any other game mode bPlayerInDuelMode stays false, so no agent is ever
                    // proposed to.
                    if(BelroTo.Game is DuelGamemode)
                    {
                        bPlayerInDuelMode = PlayerExtension.GetPlayerData<DuelPlayerData>(agent).CurrentMiniGame == DuelPlayerData.MiniGameType.Duel;
                    }
                    else if(BelroTo.Game is LobbyGamemode)
                    {
                        bPlayerInDuelMode = PlayerExtension.GetPlayerData<LobbyPlayerData>(agent).Hostility == LobbyHostility.Duelist;
                    }

                    if (bAgentIsCloseToDuel && bPlayerInDuelMode)
                    {
                        var duels = BelroTo.Game is DuelGamemode ? BelroTo.Duel.Duels : BelroTo.Lobby.Duels;
                        // Duels that include this bot are ignored, so an existing pairing with the
                        // bot itself does not block a new proposal.
                        bool isPartOfActiveDuel = duels.Any(instance => {
                            if (instance.IsParticipant(agent))
                            {
                                if (instance.Status == DuelStatus.Accepted || instance.Status == DuelStatus.Started)
                                {
                                    if (instance.Dueller1 != botOwner.Agent && instance.Dueller2 != botOwner.Agent)
                                    {
                                        return true;
                                    }
                                }
                            }

                            return false;
                        });

                        bool isPartOfProposedDuel = duels.Any(instance => {
                            return instance.IsParticipant(agent) &&
                                   instance.Status == DuelStatus.Proposed &&
                                   instance.Dueller1 != botOwner.Agent &&
                                   instance.Dueller2 != botOwner.Agent;
                        });

                        if (!isPartOfActiveDuel && !isPartOfProposedDuel)
                        {
                            if (BelroTo.Game is DuelGamemode)
                            {
                                BelroTo.Duel.DuelServerController.DuelProposed(botOwner.Agent, agent);
                            }
                            else
                            {
                                BelroTo.Lobby.LobbyServerController.DuelProposed(botOwner.Agent, agent);
                            }
                            
                            // The early return stops the scan, so at most one proposal is made per
                            // call.
                            botOwner.SetDuelOfferAgent(agent);                           
                            return HSM.Transition_Continue();
                        }
                    }
                }
            }

            // No candidate found: wander while the status timer keeps running.
            return HSM.Transition_RunChild<BotState_Wander>(activeChildState);
        }

        /// <summary>
        /// An accepted duel moves the bot to its fighting spot; otherwise it keeps approaching only
        /// while the offer is pending and the target stays eligible, and else abandons the target
        /// and returns to Wandering.
        /// </summary>
        private HSMTransition FollowDuelOpponent(DuelistBot botOwner, HSMState activeChildState)
        {
            DuelistBlackboard blackboard = botOwner.DuelistBlackboard;
            Vector3 diff;
            float diffLen;
            
            if (blackboard.DuelAccepted)
            {
                // Recomputed every tick so the spot tracks the target's movement.
                botOwner.TargetLocation = GetFollowDuelPositionHelper(botOwner);

                diff = botOwner.TargetAgent.Position.Translation - botOwner.Position;
                diffLen = diff.LengthSqr();

                // Beyond 6 units (36 squared) the bot faces its movement direction; closer in it
                // faces the target.
                botOwner.SetMoveParams(
                    diffLen > 6 * 6 ? Bot.ELookAtType.FollowMovementDir : Bot.ELookAtType.LookAtTarget,
                    bNearmovement: false
                );

                return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
            }

            bool bDuelOfferTimedOut = blackboard.TimeDuelOffer + DuelistBlackboard.WAIT_FOR_DUEL_TIME < Engine.Time;
            diff = botOwner.TargetAgent.Position.Translation - botOwner.Position;
            diffLen = diff.LengthSqr();
            // A target more than 10 units away (100 squared) ends the pursuit.
            bool bInCombatRange = diffLen < 10 * 10;

            var duels = BelroTo.Game is DuelGamemode ? BelroTo.Duel.Duels : BelroTo.Lobby.Duels;
            bool isPartOfActiveDuel = duels.Any(instance => {
                if (instance.IsParticipant(botOwner.TargetAgent))
                {
                    if (instance.Status == DuelStatus.Accepted || instance.Status == DuelStatus.Started)
                    {
                        if (instance.Dueller1 != botOwner.Agent && instance.Dueller2 != botOwner.Agent)
                        {
                            return true;
                        }
                    }
                }

                return false;
            });
            
            bool isPartOfProposedDuel = duels.Any(instance => {
                return instance.IsParticipant(botOwner.TargetAgent) && 
                       instance.Status == DuelStatus.Proposed &&
                       instance.Dueller1 != botOwner.Agent &&
                       instance.Dueller2 != botOwner.Agent;
            });

            // In Duel mode the target must be in the Duel mini game, in Lobby mode movement is
            // always allowed, and under any other mode this stays false so pursuit always ends.
            bool bTargetAllowedMove = false;
            if (BelroTo.Game is DuelGamemode)
            {
                bTargetAllowedMove = ((DuelPlayerData)PlayerExtension.GetPlayerData<PlayerData>(botOwner.TargetAgent)).CurrentMiniGame == DuelPlayerData.MiniGameType.Duel;
            }
            else if (BelroTo.Game is LobbyGamemode)
            {
                bTargetAllowedMove = true;
            }

            // All five conditions must hold to keep following; any failure falls through to the
            // cleanup below.
            if (bTargetAllowedMove && !bDuelOfferTimedOut && bInCombatRange && !isPartOfActiveDuel && !isPartOfProposedDuel)
            {
                botOwner.TargetLocation = GetFollowDuelPositionHelper(botOwner);

                botOwner.SetMoveParams(
                    diffLen > 6 * 6 ? Bot.ELookAtType.FollowMovementDir : Bot.ELookAtType.LookAtTarget,
                    bNearmovement: diffLen > 6 * 6
                );

                return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
            }

            // Matches any duel pairing the bot and its target, whatever its status.
            DuelInstance ownDuel = duels.FirstOrDefault(instance =>
            {
                return instance.IsParticipant(botOwner.TargetAgent) &&
                       instance.IsParticipant(botOwner.Agent);
            });
            
            if (ownDuel != null)
            {
                // The entry leaves the local list before clients get an AddDuel message with both
                // boolean arguments false for the same two agent Ids.
                duels.Remove(ownDuel);

                if (BelroTo.Game is DuelGamemode)
                {
                    DuelNetworkMessages.AddDuel.SendToInitializedClientsExcludeServer(false, ownDuel.Dueller1.Id, ownDuel.Dueller2.Id, false);
                }
                else
                {
                    LobbyNetworkMessages.AddDuel.SendToInitializedClientsExcludeServer(false, ownDuel.Dueller1.Id, ownDuel.Dueller2.Id, false);
                }
            }

            // Status and target are reset together, so the next update starts wandering with no
            // target.
            botOwner.SetBotStatus(DuelistBot.Status.Wandering);
            botOwner.TargetAgent = null;

            return HSM.Transition_Continue();
        }

        /// <summary>
        /// Returns a ground point at desiredDuelDistance from the target on the line toward the
        /// bot. Example: target at the origin, bot at (4,0,0), melee weapon: direction (1,0,0),
        /// point (2,0,0) before ground snapping.
        /// </summary>
        private Vector3 GetFollowDuelPositionHelper(DuelistBot botOwner)                      
        {
            float desiredDuelDistance = 2f;

            if (botOwner.HumanAgentData.Combat.SpecificCombat.WeaponType == WeaponType.Bow ||
                botOwner.HumanAgentData.Combat.SpecificCombat.WeaponType == WeaponType.Crossbow)
            {
                desiredDuelDistance = 5.0f;
            }

            var currentDirAway = botOwner.Position - botOwner.TargetAgent.Position.Translation;
            // When bot and target coincide there is no direction to normalize, so the +X axis is
            // used instead.
            if (currentDirAway.LengthSqr() <= float.Epsilon)
                currentDirAway.X = 1;
            else
                currentDirAway = currentDirAway.Normalize();

            return GetPositionOnGround(botOwner.TargetAgent.Position.Translation + currentDirAway * desiredDuelDistance);
        }
    }
}
