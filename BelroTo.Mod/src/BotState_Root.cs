/*
 * Picks a target each frame for a living bot and runs the combat state while that target is valid
 * and alive; otherwise it idles.
 */
namespace BelroTo.Mod
{
  using System.Collections.Generic;
using global::BelroTo.Sdk.Internals;
  using System.Linq;

  class BotState_Root : BotState
  {
    public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
    {
      var bot = GetBot(hsm);

      if (bot.Agent.IsAlive)
      {
        UpdateTarget(bot);
        if (bot.TargetAgent != null && bot.TargetAgent.Valid && bot.TargetAgent.IsAlive)
        {
          return HSM.Transition_RunChild<BotState_Combat>(activeChildState);
        }
      }
      return HSM.Transition_Continue();
    }

    void UpdateTarget(Bot botOwner)
    {
      IEnumerable<global::BelroTo.Sdk.Internals.Agent> potentialTargets = World.Agents.Where(x =>
        x.IsAlive &&
        x.Get<HumanAgentData>().IsCharacterAgent() &&
        x.Id != botOwner.Agent.Id);

      // Nearest living character agent other than the bot, by 3D distance; null when there is
      // none.
      botOwner.TargetAgent = potentialTargets.OrderBy(p => (p.Position.Translation - botOwner.Position).Length()).FirstOrDefault();
    }
  }
}
