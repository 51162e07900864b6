using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Behavior Handler for the holding stance, e.g. when the arrow is aiming and fully drawn.
    /// </summary>
    internal class BowAttackHoldHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// The maximum hold time of a short bow.
        /// </summary>
        public const float ShortBowHoldMaxTime = 4.2f;
        /// <summary>
        /// The maximum hold time of a flat bow.
        /// </summary>
        public const float FlatBowHoldMaxTime = 2.1f;
        /// <summary>
        /// The maximum hold time of a long bow.
        /// </summary>
        public const float LongBowHoldMaxTime = 1.4f;

        /// <summary>
        /// Initializes a new instance of the <see cref="BowAttackHoldHandler"/> class.
        /// </summary>
        /// <param name="combatSystem">The combat system for the handler.</param>
        public BowAttackHoldHandler( AbstractCombatSystem combatSystem ) : base( combatSystem )
        {
        }

        /// <inheritdoc />
        public override void Update( float time )
        {
            // Releasing the attack input fires the arrow; a cleared intent instead drops back to
            // the nocked stance. Both paths clear the camera override and stop the hold state.
            if( IntendedAction == CombatAction.AttackReady )
            {
                Camera.CameraOverride = null;
                AttackReleaseHandler.StartReleasing();
                Agent.Get<HumanAgentData>().Combat.BowCombat?.StopBowHolding();
            }

            if( IntendedAction == CombatAction.Null )
            {
                Camera.CameraOverride = null;
                NockedHandler.ArrowNocked();
                Agent.Get<HumanAgentData>().Combat.BowCombat?.StopBowHolding();
            }

            // This runs every frame while holding, after any state change above.
            DrainStamina();
        }

        /// <summary>
        /// Starts the "hold" handling.
        /// </summary>
        public void StartHolding()
        {
            // The hold state is started before the animation plays.
            Agent.Get<HumanAgentData>().Combat.BowCombat?.StartBowHolding();
            SetSpeedModifier( 0.4f );
            Agent.PlayAction( 1, WeaponSystem.AttackHold, AgentActionNetworkMode.Default );
            Action = CombatAction.AttackHold;
        }

        public void DrainStamina()
        {
        }
    }
}
