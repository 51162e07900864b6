/*
 * Ends the ranged tutorial with a bow duel. The dialogue hook spawns the duel bot, sends a weapon
 * switch to the server and turns the camera to the bot's spawn. When the objective starts, the bot
 * begins fighting, is given the SetBotMortal value, and its death is watched to advance the
 * objective.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
  public class DuelingTutorialBlock_Ranged : TutorialBlock
  {
    /// <summary>
    /// Both constants are 2, so the spawn, the weapon switch and the camera turn all happen on the
    /// same phase, in that order.
    /// </summary>
    const int BOT_SPAWN_PHASE = 2;
    const int BOT_SEE_PHASE = 2;
    public DuelingTutorialBlock_Ranged()
    {
      Name = "Dueling";
      AddDialoguePhase("Looks like it's working!", 5);
      AddDialoguePhase("Last task for you, recruit.", 5);
      AddDialoguePhase("You have to fight one of your new mates, but you both will be using bows.", 5);
      AddDialoguePhase("Try not to get shot!", 5);
      Description = "Shoot the recruit to defeat him!";
      Objective = "Defeat the recruit in a duel.";
    }

    public override DialoguePhase GetNextDialoguePhase()
    {
      if (dialogue_phase == BOT_SPAWN_PHASE)
        BelroTo.Tutorial.SpawnDuelBot(true);
      if (dialogue_phase == BOT_SEE_PHASE)
      {
        CombatNetworkMessages.WeaponSwitch.SendToServer(true);
        _currentStream.StartLookAt(BelroTo.Tutorial.GetBotSpawnPosition());
      }

      return base.GetNextDialoguePhase();
    }

    public override void ObjectiveStarted()
    {
      BelroTo.Tutorial.SetBotState(ETutorialBotState.Fighting);
      BelroTo.Tutorial.SetBotMortal(300);
      // The handler is attached to this bot's own Died event, so only that agent's death is seen
      // here.
      BelroTo.Tutorial.OpponentBot.Agent.Died += AgentKilledBot;

      base.ObjectiveStarted();
    }


    /// <summary>
    /// The parameter is not read; any death of the bot advances the objective by one.
    /// </summary>
    void AgentKilledBot(Agent blocker)
    {
      ProgressObjective(1);
    }
  }
}
