/*
 * Builds the combat system for the MainShield combat type. The constructor picks the melee and
 * ranged hit processors. Init loads weapon data from mainShieldWeaponData.json and then registers
 * one action handler per CombatAction, each built with this system. MainShieldAgentCombat fetches
 * the Idle entry as a MainIdleHandler, so that registration has to keep that type.
 */
namespace BelroTo.Mod
{
    internal class MainShieldCombatSystem : MainCombatSystem
    {
        public MainShieldCombatSystem()
        {
            // Melee hits go through the shield-specific processor; ranged hits use the general
            // RangedHitProcessor.
            MeleeHitProcessor = new MainShieldHitProcessor();
            RangedHitProcessor = new RangedHitProcessor();
        }

        public override void Init()
        {
            ReadJson(BelroTo.GetDataPath("mainShieldWeaponData.json"));

            // Handlers are keyed by CombatAction, one per action, and each receives this system in
            // its constructor.
            ActionHandlers.Add(CombatAction.Unsheathing, new UnsheathingHandler(this));
            ActionHandlers.Add(CombatAction.Idle, new MainIdleHandler(this));
            ActionHandlers.Add(CombatAction.StanceSwitch, new MainStanceSwitchHandler(this));
            ActionHandlers.Add(CombatAction.StanceHold, new MainStanceHoldHandler(this));
            ActionHandlers.Add(CombatAction.Hurt, new MainStanceHurtHandler(this));
            ActionHandlers.Add(CombatAction.AttackRelease, new MainAttackReleaseHandler(this));
            ActionHandlers.Add(CombatAction.AttackReturn, new MainAttackReturnHandler(this));
            ActionHandlers.Add(CombatAction.Block, new MainBlockHandler(this));
            ActionHandlers.Add(CombatAction.AttackImpact, new MainAttackImpactHandler(this));
            ActionHandlers.Add(CombatAction.AttackReady, new MainAttackReadyHandler(this));
            ActionHandlers.Add(CombatAction.Kick, new MainKickHandler(this));
            ActionHandlers.Add(CombatAction.KickedStagger, new MainKickStaggerHandler(this));
            ActionHandlers.Add(CombatAction.Bash, new MainBashHandler(this));
            ActionHandlers.Add(CombatAction.BashedStagger, new MainBashStaggerHandler(this));
            ActionHandlers.Add(CombatAction.Parry, new MainParryHandler(this));
            ActionHandlers.Add(CombatAction.Parried, new MainParriedHandler(this));
            ActionHandlers.Add(CombatAction.KickStaggerRecover, new MainKickStaggerRecoverHandler(this));
            ActionHandlers.Add(CombatAction.BashStaggerRecover, new MainBashStaggerRecoverHandler(this));
            ActionHandlers.Add(CombatAction.Special, new SpecialActionHandler(this));
            // These entries, together with StanceSwitch and StanceHold, cover every action that
            // MainShieldAgentCombat.SetActionByAnimation can assign on its own.
            ActionHandlers.Add(CombatAction.ShieldBlockRaise, new MainShieldBlockRaiseHandler(this));
            ActionHandlers.Add(CombatAction.ShieldBlockHold, new MainShieldBlockHoldHandler(this));
            ActionHandlers.Add(CombatAction.ShieldBlockImpact, new MainShieldBlockImpactHandler(this));
            ActionHandlers.Add(CombatAction.DefendStagger, new MainShieldStaggeringHandler(this));
        }
    }
}
