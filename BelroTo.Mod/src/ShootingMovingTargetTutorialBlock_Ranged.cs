/*
 * Teaches shooting a moving recruit. The dialogue hooks spawn the shooting-range bot and turn the
 * camera to its spawn point. When the objective starts, the block subscribes to agent-shot events
 * and makes the bot wander around its current position. After three counted shots, it
 * unsubscribes, calls SetBotMortal, and asks the server to kill the bot by agent id.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using static BelroTo.Mod.BelroTo;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
  public class ShootingMovingTargetTutorialBlock_Ranged : TutorialBlock
  {
    /// <summary>
    /// The bot is spawned at phase 1 and looked at one phase later.
    /// </summary>
    const int BOT_SPAWN_PHASE = 1;
    const int BOT_SEE_PHASE = 2;

    public ShootingMovingTargetTutorialBlock_Ranged()
    {
      Name = "Shooting Moving Targets";
      AddDialoguePhase("Won't seem as hard with more practice, but good job.", 5);
      AddDialoguePhase("While ranged soldiers often stay in the same position, infantry rarely stops moving.", 5);
      AddDialoguePhase("One of the recruits will run around, and you try and hit him till he falls.", 5);
      Description = "Use " + GetKeyBindingName(MappedInputKey.Secondary_Action) + " to draw your bow and " + GetKeyBindingName(MappedInputKey.Primary_Action) + " to shoot it.";
      Objective = "Shoot the Moving Recruit";
      ObjectiveCompleteCount = 3;
    }

    public override DialoguePhase GetNextDialoguePhase()
    {
      if (dialogue_phase == BOT_SPAWN_PHASE)
        Tutorial.SpawnShootingRangeBot(false);
      if (dialogue_phase == BOT_SEE_PHASE)
        _currentStream.StartLookAt(Tutorial.GetShootingRangeSpawnPosition());

      return base.GetNextDialoguePhase();
    }

    public override void ObjectiveStarted()
    {
      BelroTo.Game.LogicCombat.CombatEvents.AgentShotAgent += AgentShotAgent;

      // The wander centre is the bot's position at the moment the objective starts, and the radius
      // is 5.
      Tutorial.OpponentBot.WanderBlackboard.WanderCenterLocation = Tutorial.OpponentBot.Position;
      Tutorial.OpponentBot.WanderBlackboard.WanderRadius = 5;

      base.ObjectiveStarted();
    }


    public override void ObjectiveCompleted()
    {
      BelroTo.Game.LogicCombat.CombatEvents.AgentShotAgent -= AgentShotAgent;

      // SetBotMortal runs before the kill message is sent to the server.
      Tutorial.SetBotMortal(300);

      TutorialStreamNetworkMessages.KillAgent.SendToServer(Tutorial.OpponentBot.Agent.Id);

      base.ObjectiveCompleted();
    }

    void AgentShotAgent(Agent agent, Agent target)
    {
      // The target is not checked, so any agent shot by the local player counts. Three such shots
      // reach the count of 3 set in the constructor.
      if (agent == Network.Network.MyPlayer.Agent)
      {
        ProgressObjective(1);
      }
    }
  }
}
