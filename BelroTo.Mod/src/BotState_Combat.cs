/*
 * Combat parent state that picks a melee or a ranged child state from the bot's weapon type on
 * every update. A new target restarts the child choice, and stopping clears the bot's intended
 * combat action.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
  internal class BotState_Combat : BotState
  {
    /// <summary>
    /// The last target seen in OnUpdate, compared with the bot's target by reference to detect a
    /// change.
    /// </summary>
    private Agent _CurrentTarget;

    public override void OnStart (HSM hsm, HSMState parent) => this._CurrentTarget = null;

    public override HSMTransition OnUpdate (HSM hsm, float deltaTime, HSMState activeChildState)
    {
      Bot bot = this.GetBot (hsm);
      Agent targetAgent = bot.TargetAgent;
      if (this._CurrentTarget != targetAgent)
      {
        this._CurrentTarget = targetAgent;
        // On a target change, null is passed as the active child instead of the running one.
        return this.RunChildState (null, bot);
      }
      return this.RunChildState (activeChildState, bot);
    }

    /// <summary>
    /// The null-conditional means nothing is cleared when the machine has no Bot owner.
    /// </summary>
    public override void OnStop (HSM hsm) => this.GetBot (hsm)?.HumanAgentData.Combat.SetIntendedAction (CombatAction.Null, -1);

    private HSMTransition RunChildState (HSMState activeChildState, Bot botOwner)
    {
      switch (AgentExtension.Get<HumanAgentData> (botOwner.Agent).Combat.SpecificCombat.WeaponType)
      {
        case WeaponType.Polearm:
        case WeaponType.OneHand:
        case WeaponType.TwoHand:
        case WeaponType.OneHandShield:
        case WeaponType.SpearShield:
          return HSM.Transition_RunChild<BotStateCombat_Melee>(activeChildState);
        case WeaponType.Bow:
        case WeaponType.Crossbow:
          return HSM.Transition_RunChild<BotStateCombat_Range>(activeChildState);
        // For weapon types not listed, this state keeps running with no combat child.
        default:
          return HSM.Transition_Continue ();
      }
    }
  }
}
