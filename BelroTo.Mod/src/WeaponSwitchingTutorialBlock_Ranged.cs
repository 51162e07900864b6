/*
 * Teaches switching weapons. When the objective starts, the block subscribes to weapon-switch
 * events and advances once for each switch by the local player. It unsubscribes on completion.
 */
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
  public class WeaponSwitchingTutorialBlock_Ranged : TutorialBlock
  {
    public WeaponSwitchingTutorialBlock_Ranged()
    {
      Name = "Weapon Switching";

      Description = "Scroll the mouse wheel to switch weapons.";
      Objective = "Unsheath your melee weapon";
    }

    public override void ObjectiveStarted()
    {
      BelroTo.Game.LogicCombat.CombatEvents.AgentSwitchedWeapon += AgentSwitchedWeapon;
      base.ObjectiveStarted();
    }

    public override void ObjectiveCompleted()
    {
      BelroTo.Game.LogicCombat.CombatEvents.AgentSwitchedWeapon -= AgentSwitchedWeapon;
      base.ObjectiveCompleted();
    }

    void AgentSwitchedWeapon(Agent agent)
    {
      // Any weapon switch by the local player counts; the weapon chosen is not checked.
      if(agent==Network.Network.MyPlayer.Agent)
      {
        ProgressObjective(1);
      }
    }

  }
}
