/*
 * Teaches blocking against a tutorial bot. The dialogue hooks spawn the bot and point the camera
 * at it at set phases. When the objective starts, the bot is put into a holding stance and the
 * local player's blocks are counted. On completion the bot goes idle, the block handler is
 * removed, and the player's combat idle action is reset before the base completion runs.
 */
using BelroTo.Sdk.Internals;
using Network = BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
  public class BlockingTutorialBlock_OneHandedShield : TutorialBlock
  {
    /// <summary>
    /// The bot is spawned and re-armed at phase 3, and the camera turns to its spawn point one
    /// phase later, after the spawn has been requested.
    /// </summary>
    const int BOT_SPAWN_PHASE = 3;
    const int BOT_SEE_PHASE = 4;

    public BlockingTutorialBlock_OneHandedShield()
    {
      Name = "Weapon Blocking Basics";
      AddDialoguePhase("You got it!", 5);
      AddDialoguePhase("If enemies keep blocking your hits, you should think about switching stances while fighting.", 5);
      AddDialoguePhase("Let's continue with some defensive training.", 5);
      AddDialoguePhase("A fellow recruit will join you shortly to practice blocking.", 5);
      AddDialoguePhase("Good, he's ready.", 5);
      AddDialoguePhase("He will be attacking, and you try and block his hits.", 5);
      AddDialoguePhase("Notice his stance, and try to put your weapon in the way in order to counter it.", 5);
      Description = "Hold " + GetKeyBindingName(MappedInputKey.Primary_Action) + " and drag to choose block direction.";
      Objective = "Block the recruit's attacks 5 times.";
      ObjectiveCompleteCount = 5;
    }

    public override DialoguePhase GetNextDialoguePhase()
    {
      // These checks run before the base call, so they act on the phase index as it is before the
      // base method moves on.
      if (dialogue_phase == BOT_SPAWN_PHASE)
      {
        BelroTo.Tutorial.SpawnDuelBot(true);
        BelroTo.Tutorial.SwitchBotsWeapon();
      }
      if (dialogue_phase == BOT_SEE_PHASE)
        _currentStream.StartLookAt(BelroTo.Tutorial.GetBotSpawnPosition());

      return base.GetNextDialoguePhase();
    }

    public override void ObjectiveStarted()
    {
      // The bot's state is set before the block handler is attached.
      BelroTo.Tutorial.SetBotState(ETutorialBotState.HoldingStance);
      BelroTo.Game.LogicCombat.CombatEvents.AgentBlockedAgent += AgentBlocked;

      base.ObjectiveStarted();
    }

    public override void ObjectiveCompleted()
    {
      BelroTo.Tutorial.SetBotState(ETutorialBotState.Idle);
      BelroTo.Game.LogicCombat.CombatEvents.AgentBlockedAgent -= AgentBlocked;

      Network.Network.MyPlayer.Agent.Get<HumanAgentData>().Combat.SpecificCombat.SetIdleAction(0, true);
      base.ObjectiveCompleted();
    }

    void AgentBlocked(Agent blocker, Agent attacker)
    {
      // Only the blocker is checked, so a block against any attacker counts, not only against the
      // tutorial bot.
      if(blocker == Network.Network.MyPlayer.Agent)
      {
        ProgressObjective(1);
      }
    }
  }
}
