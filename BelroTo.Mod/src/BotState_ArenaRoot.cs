/*
 * Root state of the arena bot's state machine: each update of a living bot picks the combat or
 * chest-opening child, and a dead bot just continues. Defending a chest someone else is opening
 * comes first. Then the target is refreshed and a chest chosen, and combat wins when the target is
 * within 3 units or no chest is left.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BelroTo.Mod
{
    class BotState_ArenaRoot : BotState
    {
        public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
        {
            var botOwner = GetBot<ArenaBot>(hsm);

            if (botOwner.Agent.IsAlive)
            {
                botOwner.CheckWeaponSwitch();

                var arenaBlackboard = botOwner.ArenaDuelBlackboard;

				// Another player opening the bot's chosen chest becomes the target at once,
				// skipping the timed search.
				if (botOwner.TargetChest != null && botOwner.TargetChest.CurrentStatus == Chest.Status.Opening && botOwner.TargetChest.ActivatedPlayerId != botOwner.PlayerData.Id)
				{
					botOwner.TargetAgent = botOwner.TargetChest.LastInteractedAgent;
					if (IsTargetAgentValid(botOwner.TargetAgent))
					{
						return HSM.Transition_RunChild<BotState_Combat>(activeChildState);
					}
				}

				var time = World.Time;
                // The closest target is searched again when the current one is invalid or more
                // than 5 seconds of world time have passed.
                if (!IsTargetAgentValid(botOwner.TargetAgent) || time - arenaBlackboard.LastTargetChecking > 5)
                {
                    arenaBlackboard.LastTargetChecking = time;
                    FindClosestTargetAgent(botOwner);
                }

                // The chosen chest is re-picked on every update until it reaches Open; the pick is
                // the nearest chest not yet Open, taken from the duel or arena chest manager
                // depending on the gamemode.
                if (botOwner.TargetChest == null || botOwner.TargetChest.CurrentStatus != Chest.Status.Open)
                {
					if (My.Gamemode is DuelGamemode)
					{
						botOwner.TargetChest = ((DuelChestManager)BelroTo.Duel.ChestManager).ArenaChests.Where(p => p.CurrentStatus != Chest.Status.Open).OrderBy(p => (p.Prop.Position.Translation - botOwner.Position).LengthSqr()).FirstOrDefault();
					}
					else
					{
						botOwner.TargetChest = ((ArenaChestManager)BelroTo.Arena.ChestManager).ArenaChests.Where(p => p.CurrentStatus != Chest.Status.Open).OrderBy(p => (p.Prop.Position.Translation - botOwner.Position).LengthSqr()).FirstOrDefault();
					}
                }

                // Squared distances are compared, so 3 * 3 means within 3 units.
                if (IsTargetAgentValid(botOwner.TargetAgent) && ((botOwner.TargetAgent.Position.Translation - botOwner.Position).LengthSqr() <= 3 * 3 || botOwner.TargetChest == null))
                {
                    return HSM.Transition_RunChild<BotState_Combat>(activeChildState);
                }
                
                if (botOwner.TargetChest != null)
                {
                    return HSM.Transition_RunChild<BotState_OpenChest>(activeChildState);
                }
            }

            return HSM.Transition_Continue();
        }

        private bool IsTargetAgentValid(Agent agent)
        {
            return agent != null && agent.Valid && !agent.IsDead;
        }
        private void FindClosestTargetAgent(ArenaBot botOwner)
        {
            botOwner.ArenaDuelBlackboard.LastTargetChecking = World.Time;
            // Candidates are living character agents other than the bot itself that are either
            // arena team 1 players or duel players in the Arena mini-game, nearest first; with
            // none, TargetAgent becomes null.
            botOwner.TargetAgent = World.Agents.Where(x => x.IsAlive && x.Get<HumanAgentData>().IsCharacterAgent() 
            && x.Id != botOwner.Agent.Id 
            && ((x.GetPlayerData<ArenaPlayerData>() != null && x.GetPlayerData<ArenaPlayerData>().Team.Id == 1) 
            || (x.GetPlayerData<DuelPlayerData>() != null && x.GetPlayerData<DuelPlayerData>().CurrentMiniGame == DuelPlayerData.MiniGameType.Arena)))
                .OrderBy(p => (p.Position.Translation - botOwner.Position).LengthSqr())
                .FirstOrDefault();
        }
    }
}
