/*
 * Runs a kick made while holding a bow. StartKick plays the kick animation, drains balance and
 * stamina, clears ActionFinished and the intended action, and sets the speed modifier to 0. On the
 * server, each Update in the first 45% of the animation looks for another living agent inside a
 * reach that grows with progress. The agent must also be in a cone ahead and in a thin band at the
 * edge of that reach. The first match is sent into kick stagger. After that phase, a new intent
 * can end the kick through CheckForActions; otherwise the agent goes idle at full progress.
 */
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Behavior Handler for the kick state of the player.
    /// </summary>
    internal class BowKickHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// Reach grows linearly to MaxKickRange at FinalReachProgress; a hit must lie within
        /// KickRangeDelta of the current reach and within KickAngle degrees of facing.
        /// </summary>
        public const float MaxKickRange = 1.5f;
        public const float KickRangeDelta = 0.2f;
        public const float FinalReachProgress = 0.45f;
        public const int KickAngle = 30;

        /// <summary>
        /// Initializes a new instance of the <see cref="BowKickHandler"/> class.
        /// </summary>
        /// <param name="combatSystem">The combat system for the handler.</param>
        public BowKickHandler( AbstractCombatSystem combatSystem ) : base( combatSystem )
        {
        }

        /// <inheritdoc />
        public override void Update( float time )
        {
            if( Network.IsServer && !ActionFinished && Progress <= FinalReachProgress )
            {
                // For example, progress 0.225 gives 0.225 / 0.45 * 1.5 = 0.75, so a hit needs a
                // distance between 0.55 and 0.75.
                float reach = Progress / FinalReachProgress * MaxKickRange;
                var kickPos = Agent.Position.Translation;
                // The query uses twice the reach, then an axis box, then the angle and exact
                // distance checks narrow it down.
                var target = TransformHelper.GetAgentInRange( kickPos, reach * 2 )
                    .Where( agent => agent != Agent && agent.Valid && agent.IsAlive
                            && Math.Abs( agent.Position.Translation.X - kickPos.X ) < reach
                            && Math.Abs( agent.Position.Translation.Y - kickPos.Y ) < reach )
                    .Where( agent => {
                        float angle = GeomHelper.GetAngleDifferenceInDegrees( Agent.Position.Forward,
                            (agent.Position.Translation - Agent.Position.Translation).Normalize() );
                        // Differences near 360 are also accepted, so 345 counts like 15 and both
                        // sides of forward are covered.
                        return angle < KickAngle || angle > (360 - KickAngle);
                    } )
                    .Where( agent => {
                        float distance = GeomHelper.GetDistance2D( agent.Position.Translation,
                            Agent.Position.Translation );
                        return distance < reach && distance > (reach - KickRangeDelta);
                    } )
                    .FirstOrDefault();

                if( target != null )
                {
                    // Setting this first stops later updates from searching, so one kick hits at
                    // most one agent.
                    ActionFinished = true;
                    target.Get<HumanAgentData>().Combat.SpecificCombat.ReceiveStartKickStaggering( 1f, 5f,
                        (target.Position.Translation - Agent.Position.Translation).Normalize() );
                }
            }

            // A Kick intent is excluded, so a kick cannot restart itself here; other intents can
            // take over once the reach phase is over.
            if( IntendedAction != CombatAction.Kick && Progress >= FinalReachProgress && CheckForActions() )
            {
                return;
            }

            if( Progress >= 1 )
            {
                IdleHandler.SetIdle();
            }
        }

        /// <summary>
        /// Start the kicking.
        /// </summary>
        public void StartKick()
        {
            Agent.PlayAction( 1, WeaponSystem.Kick, AgentActionNetworkMode.Default,
                CombatHelper.CalculateStaminaSpeedMultiplier( Agent.Get<HumanAgentData>(), 0.8f ) );

            Stamina.DrainBalance( 0.5f, 0, true );
            Stamina.DrainStaminaCheck( 0.002f, true );
            Action = CombatAction.Kick;
            ActionFinished = false;
            // Clears the intent that started the kick so it is not used a second time.
            IntendedAction = CombatAction.Null;
            SetCollisions();
            SetSpeedModifier( 0f );
        }
    }
}
