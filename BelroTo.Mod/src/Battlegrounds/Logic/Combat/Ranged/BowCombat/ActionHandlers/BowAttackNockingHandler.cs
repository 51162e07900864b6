/*
 * Runs the nocking step of bow combat. NockArrow checks the agent's inventory. If an arrow can be
 * used, it adds the arrow visual, slows the agent, plays the nocking animation at a speed from
 * CombatHelper, and sets the action to RangedNocking with ArrowLoaded true. Update then either
 * drops back to idle when the intended action turns to AttackReady, or, once progress reaches 1,
 * hands over to the nocked handler and raises the nocked-arrow event. NockArrowFromHoldStance
 * enters the same action with a faster animation, but it neither checks the inventory nor sets
 * ArrowLoaded.
 */
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Behavior Handler for the <see cref="CombatAction.RangedNocking"/> action.
    /// </summary>
    internal class BowAttackNockingHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BowAttackNockingHandler"/> class.
        /// </summary>
        /// <param name="combatSystem">The combat system for the handler.</param>
        public BowAttackNockingHandler( AbstractCombatSystem combatSystem ) : base( combatSystem )
        {
        }

        /// <inheritdoc />
        public override bool CanStartNewAction => true;

        /// <inheritdoc />
        public override void Update( float time )
        {
            // An AttackReady intent cancels the nock, and the return stops the same update from
            // also starting the nocked state.
            if( IntendedAction == CombatAction.AttackReady )
            {
                IdleHandler.SetIdle();
                IntendedAction = CombatAction.Null;
                return;
            }

            // Progress at or past 1 means the nocking animation has finished.
            if( Progress >= 1f )
            {
                NockedHandler.ArrowNocked();
                BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentNockedArrow( Agent );
            }
        }

        /// <summary>
        /// Adds the visual.
        /// </summary>
        public void NockArrow()
        {
            var agentItems = Agent.Get<HumanAgentData>().Inventory;
            // Each of the three checks clears the intended action and returns before any visual,
            // animation or state change, so a refused nock leaves the agent unchanged; only the
            // server sends the message.
            if (agentItems.SelectedProjectile == null)
            {
                if (Network.IsServer)
                {
                    Helper.SendTextMessage(Agent.Player, "You have no arrows equipped");
                }
                IntendedAction = CombatAction.Null;
                return;
            }
            // Nocking is refused once 30 or more projectiles have been used.
            if (agentItems.ProjectilesUsed() >= 30)
            {
                if (Network.IsServer)
                {
                    Helper.SendTextMessage(Agent.Player, "You have no arrows left.");
                }
                IntendedAction = CombatAction.Null;
                return;
            }
            if(!agentItems.SelectedProjectileValid()){
                if (Network.IsServer)
                {
                    Helper.SendTextMessage(Agent.Player, "You have already used two arrow types.");
                }
                IntendedAction = CombatAction.Null;
                return;
            }
            Agent.Get<HumanAgentData>().Combat.BowCombat?.AddArrowVisual( false );
            SetSpeedModifier( 0.7f );
            Agent.PlayAction( 1, WeaponSystem.Nocking, AgentActionNetworkMode.Default,
                CombatHelper.CalcBowAttackSpeed( Agent.Get<HumanAgentData>() ) );

            // ArrowLoaded is set only after every check has passed.
            Action = CombatAction.RangedNocking;
            Combat.ArrowLoaded = true;
        }

        /// <inheritdoc />
        public override void OnActionChangedNetwork()
        {
            // Adds the arrow visual again when the action changes over the network, as NockArrow
            // does.
            Agent.Get<HumanAgentData>().Combat.BowCombat?.AddArrowVisual( false );
        }

        /// <summary>
        /// Can be used, when directly from holding nocking starts. Just used to reprioritize speed.
        /// </summary>
        public void NockArrowFromHoldStance()
        {
            SetSpeedModifier( 0.5f );

            if (!Sdk.Internals.Game.IsDedicatedServer)
            {
                Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.ProcessBowVertexAnimation();
            }

            // Plays at 1.375 times the bow attack speed, so a base of 1.0 plays at 1.375, faster
            // than NockArrow.
            Agent.PlayAction( 1, WeaponSystem.NockingFromHold, AgentActionNetworkMode.Default,
                CombatHelper.CalcBowAttackSpeed( Agent.Get<HumanAgentData>() ) * 1.375f );
            Action = CombatAction.RangedNocking;
        }
    }
}
