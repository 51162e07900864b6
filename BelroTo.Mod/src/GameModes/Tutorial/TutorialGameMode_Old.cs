/*
 * Runs a scripted combat tutorial as a game mode on a locally started multiplayer server.
 * Battle_Started builds the usual combat, AI and client systems, then SetupTutorial puts up a
 * welcome screen and a hint panel. The stages follow a fixed order: circling, striking, feinting,
 * blocking, sparring, completed. Pressing Space on the welcome screen starts the next stage, and
 * _lastTutorialStage decides what that press does. Each stage subscribes a combat-event handler
 * that counts the local player's actions. When the count reaches its target, the handler
 * unsubscribes and schedules the next stage through BattleEvent.TimedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.UI;
using Color = BelroTo.Sdk.Color;

namespace BelroTo.Mod.GameModes.Tutorial;

internal class TutorialGameMode_Old : Gamemode
{
  /// <summary>
  /// Distinct stances the local player has used in the current phase. Both circling and striking
  /// use it, so a stance counts only once per phase.
  /// </summary>
  private List<MainCombatStance> _stances = new List<MainCombatStance>();
  private MainTutorialHint tutorialHint;
  private TutorialEscMenu _escPanel;
  private TutorialWelcomeScreen _welcomeScreen;
  /// <summary>
  /// Starts at Welcome, the enum's first member and so the field's default. SwitchWelcomeScreen
  /// reads it to decide what dismissing the screen does next.
  /// </summary>
  private TutorialGameMode_Old.TutorialStage _lastTutorialStage;
  /// <summary>
  /// The initial 10 is always replaced, because every counted phase sets its own target before
  /// counting starts.
  /// </summary>
  private int actionsToComplete = 10;
  private int actionCounter;

  public TutorialGameMode_Old() => this.Name = "Tutorial_Old";

  /// <summary>
  /// Shows the loading screen, selects this mode by its registered key and hosts a server on a
  /// fixed port, so the tutorial runs as a one-player multiplayer session.
  /// </summary>
  public static void Start()
  {
    My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenMain");
    Gamemode.SetGamemode("tutorial_old", true);
    BelroTo.StartMultiplayerServer(41447, "dutut1");
  }

  public override void Battle_Started()
  {
    base.Battle_Started();
    // Teams are indexed by their id, so Teams[1] below is the team created with id 1.
    this.Teams = new Team[3]
    {
      new Team(0, "unassigned", false),
      new Team(1, "Team 1", true),
      new Team(2, "Spectators", false)
    };
    this.Teams[1].SetTeamColors(Color.White, Color.White, Gui1.Colors.Friendly);
    this.PlayersEventsManager = new PlayersEventsManager();
    this.LogicJoinTeam = new JoinTeam();
    this.LogicAgentAi = new AgentAi();
    this.LogicWeaponDamageSystem = new WeaponDamageSystem();
    this.LogicCombat = new Combat();
    this.LogicWeaponData = new WeaponData();
    this.LogicItems = new Items();
    this.LogicCarryAgents = new CarryAgents();
    this.LogicCamera = new Camera(false);
    this.LogicRespawnSteady = new RespawnSteady(false)
    {
      LogicWeaponDamageSystem = this.LogicWeaponDamageSystem,
      LogicWeaponAi = this.LogicAgentAi
    };
    this.BattlegroundsNetworkMessages = new BattlegroundsNetworkMessages();
    this.LogicAgentAi.LogicRespawnSteady = this.LogicRespawnSteady;
    this.LogicWeaponDamageSystem.LogicAgentAi = this.LogicAgentAi;
    this.IngameChatModular = new IngameChatModular();
    this.SoundSystem = new SoundSystem();
    this.VoiceCommands = new Battlegrounds.Logic.Commands.VoiceCommands();
    this.EmoteCommands = new Battlegrounds.Logic.Commands.EmoteCommands();
    // Player control, menus, camera and name display are only built where a visible client exists,
    // not on a dedicated server or in a hidden window.
    if (!Game.IsDedicatedServer && !BelroTo.HiddenWindow)
    {
      this.GeneralClientMessages = new GeneralClientMessages();
      this.ClientEntity = new global::BelroTo.Mod.DeathmatchClient();
      this.LogicShowPlayerName = new ShowPlayerName(agent => true, agent => GuiColor.Red.Value, null, null);
      this.LogicPlayerControl = new global::BelroTo.Mod.PlayerControl();
      this.DebugMessagesManager = new DebugMessage(1f, 1f, 40, 15.0, 2.3f, 90f, 1.3f);
      this.FollowCamera = new FollowCamera();
      global::BelroTo.Mod.DeathmatchMenus.CreateMenus();
      this.LogicDayNightCycle = new DayNightCycle();
    }
    this.LogicStamina = new Stamina();
    if (Network.IsServer && ManualConfig.MyConfig.RegisterServer)
      this.LogicRegisterServer = new RegisterServer();
    if (BelroTo.FakePlayer && !Game.IsDedicatedServer)
      this.LogicPlayerControl = new global::BelroTo.Mod.FakeDeathmatchPlayerController();
    if (!Game.IsDedicatedServer)
    {
      // The local player needs its duel data before the first automatic spawn.
      Network.MyPlayer.GetOrCreate<DuelPlayerData>();
      this.LogicRespawnSteady.InitialAutoSpawn();
    }
    // Runs last, because the tutorial reads the combat logic and the GUI created above.
    this.SetupTutorial();
  }

  /// <summary>
  /// Runs every battle frame once SetupTutorial registers it. Escape toggles the tutorial menu;
  /// Space only acts while the welcome screen is showing.
  /// </summary>
  private void CheckInput(float time)
  {
    if (InputHandler.KeyClicked(KeyCode.ESCAPE, false))
      this.SwitchMenu();
    if (!InputHandler.KeyClicked(KeyCode.Space, true) || !this._welcomeScreen.Visible)
      return;
    this.SwitchWelcomeScreen();
  }

  private void SwitchMenu()
  {
    if (this._escPanel.Visible)
      this.CloseMenu();
    else
      this.ShowMenu();
  }

  /// <summary>
  /// Locking game input and enabling the mouse lets the player click the menu without their
  /// character reacting. CloseMenu undoes both.
  /// </summary>
  private void ShowMenu()
  {
    this._escPanel.Visible = true;
    InputHandler.InputLocked = true;
    My.Gamemode.NewGui.MouseEnabled = true;
  }

  public void CloseMenu()
  {
    this._escPanel.Visible = false;
    InputHandler.InputLocked = false;
    My.Gamemode.NewGui.MouseEnabled = false;
  }

  private void SetupTutorial()
  {
    // Two-handed weapons lose their right-mouse move, so only the left-button actions this
    // tutorial teaches are available.
    WeaponData.MainCombatSystem.Weapons[WeaponType.TwoHand].RightMouseMove = MainCombatMoveType.None;
    this._escPanel = new TutorialEscMenu(this);
    this._escPanel.Visible = false;
    this.NewGui.Add(this._escPanel);
    this._welcomeScreen = new TutorialWelcomeScreen();
    this._welcomeScreen.Anchor = AnchorStyle.NONE;
    // Centers the screen. For example, a 1920 by 1080 UI with an 800 by 400 screen gives a
    // position of (560, 340).
    this._welcomeScreen.Position = new global::BelroTo.Sdk.Gui.Point((UI.Size.X - this._welcomeScreen.Size.Width) / 2f, (UI.Size.Y - this._welcomeScreen.Size.Height) / 2f);
    this.NewGui.Add(this._welcomeScreen);
    BattleEvent.BattleFrameStarted(new FrameEventHandler(this.CheckInput), true);
    // Input is locked one second after setup. The player can't act until Space dismisses the
    // welcome screen, which unlocks input.
    BattleEvent.TimedEvent(new FrameEventHandler(this.LockInput), 1f, true);
    SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_stage_one"].GetSound());
    this.SetupUi();
    this.HideObjectives();
    RemoveInvisibleObjects();
  }

  /// <summary>
  /// Re-issuing the timed event with false, from inside the handler, removes the registration made
  /// with true. The lock therefore happens once, not every second.
  /// </summary>
  private void LockInput(float time)
  {
    InputHandler.InputLocked = true;
    BattleEvent.TimedEvent(new FrameEventHandler(this.LockInput), 1f, false);
  }

  /// <summary>
  /// Reached from the first Space press. It shows this phase's instructions on the welcome screen
  /// and locks input again, so the phase really begins after the next Space press.
  /// </summary>
  private void ToCirclingPhase()
  {
    this._welcomeScreen.SetHeader("Blocking");
    this._welcomeScreen.SetContent("Hold the left mouse button. Move your mouse to cycle through 5 different stances.");
    this._welcomeScreen.Visible = true;
    this.SpawnPlayer();
    this.HideObjectives();
    this.actionCounter = 0;
    this.actionsToComplete = 5;
    this.tutorialHint.SetHeader("Blocking");
    this.tutorialHint.SetContent("Hold the left mouse button.");
    this.tutorialHint.SetObjectives("Move your mouse to cycle through 5 different stances.");
    // The counter reads "0/5" now and "1/5" after the first new stance.
    this.tutorialHint.SetCounter(string.Format("{0}/{1}", this.actionCounter, this.actionsToComplete));
    this._lastTutorialStage = TutorialGameMode_Old.TutorialStage.Circling;
    // Stance changes are counted in StanceSwitched until five distinct stances have been seen.
    this.LogicCombat.CombatEvents.AgentStanceSwitched += new AgentEventHandler(this.StanceSwitched);
    InputHandler.InputLocked = true;
  }

  private void CirclingPhaseCompleted()
  {
    this.LogicCombat.CombatEvents.AgentStanceSwitched -= new AgentEventHandler(this.StanceSwitched);
    this._lastTutorialStage = TutorialGameMode_Old.TutorialStage.Circling;
    // The two-second pause lets the completion sound play before the striking instructions appear.
    BattleEvent.TimedEvent(new FrameEventHandler(this.ToStrikingPhase), 2f, true);
  }

  private void ToStrikingPhase(float time)
  {
    // Takes back the registration that scheduled this call, so the phase is entered only once.
    BattleEvent.TimedEvent(new FrameEventHandler(this.ToStrikingPhase), 2f, false);
    this.HideObjectives();
    this._welcomeScreen.SetHeader("Attacking");
    this._welcomeScreen.SetContent("Release the left mouse button to attack. Attack from 5 different directions.");
    this._welcomeScreen.Visible = true;
    this.actionCounter = 0;
    this.actionsToComplete = 5;
    this.tutorialHint.SetHeader("Attacking");
    this.tutorialHint.SetContent("Release the left mouse button to attack.");
    this.tutorialHint.SetObjectives("Attack from 5 different directions.");
    this.tutorialHint.SetCounter(string.Format("{0}/{1}", this.actionCounter, this.actionsToComplete));
    this.LogicCombat.CombatEvents.AgentReleasedAttack += new AgentEventHandler(this.AgentStrikes);
    InputHandler.InputLocked = true;
  }

  private void StrikingPhaseCompleted()
  {
    this.LogicCombat.CombatEvents.AgentReleasedAttack -= new AgentEventHandler(this.AgentStrikes);
    this._lastTutorialStage = TutorialGameMode_Old.TutorialStage.Striking;
    BattleEvent.TimedEvent(new FrameEventHandler(this.ToFeintingPhase), 2f, true);
  }

  private void ToFeintingPhase(float time)
  {
    this.HideObjectives();
    this._welcomeScreen.SetHeader("Feinting");
    this._welcomeScreen.SetContent("Repeatedly click the left mouse button to feint. Feint 10 times in a row.");
    this._welcomeScreen.Visible = true;
    this.actionCounter = 0;
    this.actionsToComplete = 10;
    this.tutorialHint.SetHeader("Feinting");
    this.tutorialHint.SetContent("Repeatedly click the left mouse button to feint.");
    this.tutorialHint.SetObjectives("Feint 10 times in a row.");
    this.tutorialHint.SetCounter(string.Format("{0}/{1}", this.actionCounter, this.actionsToComplete));
    this.LogicCombat.CombatEvents.AgentFeinted += new AgentEventHandler(this.AgentFeinted);
    InputHandler.InputLocked = true;
    BattleEvent.TimedEvent(new FrameEventHandler(this.ToFeintingPhase), 0.0f, false);
  }

  /// <summary>
  /// Every feint by the local player counts, not just distinct ones. Ten feints in a row are needed
  /// to finish.
  /// </summary>
  private void AgentFeinted(Agent agent)
  {
    if (agent != Network.MyPlayer.Agent)
      return;
    ++this.actionCounter;
    SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_tut_act_compl"].GetSound());
    this.tutorialHint.SetCounter(string.Format("{0}/{1}", this.actionCounter, this.actionsToComplete));
    if (this.actionCounter < this.actionsToComplete)
      return;
    this.FeintingPhaseCompleted();
  }

  private void FeintingPhaseCompleted()
  {
    this.LogicCombat.CombatEvents.AgentFeinted -= new AgentEventHandler(this.AgentFeinted);
    this._lastTutorialStage = TutorialGameMode_Old.TutorialStage.Feinting;
    BattleEvent.TimedEvent(new FrameEventHandler(this.ToBlockingPhase), 2f, true);
  }

  /// <summary>
  /// Setting the stage to Blocking makes the next Space press spawn a sparring bot with health kept
  /// high, so the player can practise blocking without ending the fight.
  /// </summary>
  private void ToBlockingPhase(float time)
  {
    this.HideObjectives();
    this._welcomeScreen.SetHeader("Blocking practice");
    this._welcomeScreen.SetContent("Hold the left mouse button and move your mouse towards incoming attacks. Block 5 attacks.");
    this._welcomeScreen.Visible = true;
    this.actionCounter = 0;
    this.actionsToComplete = 5;
    this.tutorialHint.SetHeader("Blocking practice");
    this.tutorialHint.SetContent("Hold the left mouse button and move your mouse towards incoming attacks. ");
    this.tutorialHint.SetObjectives("Block 5 attacks.");
    this.tutorialHint.SetCounter(string.Format("{0}/{1}", this.actionCounter, this.actionsToComplete));
    this.LogicCombat.CombatEvents.AgentBlockedAgent += new CombatEvents.AgentBlockedHitFromAgentEventHandler(this.SuccessfullBlock);
    InputHandler.InputLocked = true;
    this._lastTutorialStage = TutorialGameMode_Old.TutorialStage.Blocking;
    BattleEvent.TimedEvent(new FrameEventHandler(this.ToBlockingPhase), 0.0f, false);
  }

  /// <summary>
  /// Reads the stance the player attacked from at release. Only a new stance raises the counter, so
  /// repeating the same direction doesn't help.
  /// </summary>
  private void AgentStrikes(Agent agent)
  {
    if (agent != Network.MyPlayer.Agent)
      return;
    MainCombatStance stance = ((MainAgentCombat) agent.Get<HumanAgentData>().Combat.SpecificCombat).Stance;
    if (!this._stances.Contains(stance))
    {
      this._stances.Add(stance);
      ++this.actionCounter;
      SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_tut_act_compl"].GetSound());
      this.tutorialHint.SetCounter(string.Format("{0}/{1}", this.actionCounter, this.actionsToComplete));
    }
    if (this.actionCounter < this.actionsToComplete)
      return;
    this.StrikingPhaseCompleted();
  }

  /// <summary>
  /// Counts each new stance the player switches into. Agents other than the local player are
  /// ignored, and events after the target has been reached go straight to completion.
  /// </summary>
  private void StanceSwitched(Agent agent)
  {
    if (agent != Network.MyPlayer.Agent)
      return;
    MainCombatStance stance = ((MainAgentCombat) agent.Get<HumanAgentData>().Combat.SpecificCombat).Stance;
    if (!this._stances.Contains(stance))
    {
      this._stances.Add(stance);
      ++this.actionCounter;
      SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_tut_act_compl"].GetSound());
      this.tutorialHint.SetCounter(string.Format("{0}/{1}", this.actionCounter, this.actionsToComplete));
    }
    if (this.actionCounter < this.actionsToComplete)
      return;
    // Clearing the list lets the striking phase start counting stances from zero.
    this._stances.Clear();
    this.CirclingPhaseCompleted();
  }

  private void BlockPhaseCompleted()
  {
    this.LogicCombat.CombatEvents.AgentBlockedAgent -= new CombatEvents.AgentBlockedHitFromAgentEventHandler(this.SuccessfullBlock);
    BattleEvent.TimedEvent(new FrameEventHandler(this.ToKillingPhase), 2f, true);
  }

  /// <summary>
  /// Every pair of agents is hostile, so the bot can fight the player even though only one playing
  /// team has colors set.
  /// </summary>
  public override bool AreEnemies(HumanAgentData agent1, HumanAgentData agent2) => true;

  /// <summary>
  /// Removes the blocking bot shortly after it starts. It sets the stage to Killing, so the next
  /// Space press spawns a bot that can be beaten.
  /// </summary>
  private void ToKillingPhase(float time)
  {
    this.HideObjectives();
    BattleEvent.TimedEvent(new FrameEventHandler(this.DespawnBot), 0.1f, true);
    this._welcomeScreen.SetHeader("Sparring");
    this._welcomeScreen.SetContent("Defeat the enemy player");
    this._welcomeScreen.Visible = true;
    this.actionCounter = 0;
    this.actionsToComplete = 5;
    this.tutorialHint.SetHeader("Sparring");
    this.tutorialHint.SetContent("");
    this.tutorialHint.SetObjectives("Defeat the enemy player");
    this.tutorialHint.SetCounter("");
    InputHandler.InputLocked = true;
    this._lastTutorialStage = TutorialGameMode_Old.TutorialStage.Killing;
    BattleEvent.TimedEvent(new FrameEventHandler(this.ToKillingPhase), 0.0f, false);
  }

  private void HideObjectives() => this.tutorialHint.Hide();

  private void ShowObjectives() => this.tutorialHint.Show();

  /// <summary>
  /// Called on Space while the welcome screen is visible. It hides the screen, shows the objectives
  /// and unlocks input, then acts on the stage the screen was announcing.
  /// </summary>
  public void SwitchWelcomeScreen()
  {
    this._welcomeScreen.Visible = false;
    this.ShowObjectives();
    InputHandler.InputLocked = false;
    My.Gamemode.NewGui.MouseEnabled = false;
    switch (this._lastTutorialStage)
    {
      case TutorialGameMode_Old.TutorialStage.Welcome:
        this.ToCirclingPhase();
        break;
      // These stages were already set up by their To…Phase methods, so the press only unlocks
      // input.
      case TutorialGameMode_Old.TutorialStage.Circling:
      case TutorialGameMode_Old.TutorialStage.Striking:
      case TutorialGameMode_Old.TutorialStage.Feinting:
        break;
      case TutorialGameMode_Old.TutorialStage.Blocking:
        this.SpawnBot(false);
        break;
      case TutorialGameMode_Old.TutorialStage.Killing:
        this.SpawnBot(true);
        break;
      case TutorialGameMode_Old.TutorialStage.Completed:
        BarracksGameMode.EnterBarracks(0.0f);
        break;
      default:
        // Any value outside the enum ends here.
        throw new ArgumentOutOfRangeException();
    }
  }

  private void SetupUi()
  {
    this.tutorialHint = new MainTutorialHint();
    this.NewGui.Add(this.tutorialHint);
  }

  private void SpawnPlayer()
  {
    Vector3 pos = World.Props.FirstOrDefault<Prop>(prop => prop.Name() == "spawn_point_team1").Position.Translation + new Vector3(0.0f, 0.0f, 10f);
    GeomHelper.ToGround(pos, false);
    RandomItems.AvailableWeapons.FindIndex(names => names.Any<string>(name => name.Contains("sword")));
    // Half a second after the spawn, the player's health is raised to 300.
    BattleEvent.TimedEvent(new FrameEventHandler(this.RestorePlayerHealth), 0.5f, true);
  }

  private void DespawnBot(float t)
  {
    this.LogicAgentAi.BotNumber = 0;
    BattleEvent.TimedEvent(new FrameEventHandler(this.DespawnBot), 0.1f, false);
  }

  /// <summary>
  /// Puts one AI bot on the second team's spawn point, lifted 10 units and snapped to the ground,
  /// with the first weapon whose name contains "sword". With win set, the bot's death ends the
  /// tutorial and its health is lowered to 100. Otherwise its health is raised to 300.
  /// </summary>
  private void SpawnBot(bool win)
  {
    Vector3 c = World.Props.FirstOrDefault<Prop>(prop => prop.Name() == "spawn_point_team2").Position.Translation + new Vector3(0.0f, 0.0f, 10f);
    c = GeomHelper.ToGround(c, false);
    this.LogicAgentAi.BotNumber = 1;
    int weaponIndex = RandomItems.AvailableWeapons.FindIndex(names => names.Any<string>(name => name.Contains("sword")));
    this.LogicRespawnSteady.RespawnBot(this.LogicAgentAi.BotPlayers[0], c, weaponIndex);
    if (win)
      this.LogicAgentAi.BotPlayers[0].Agent.Died += new AgentEventHandler(this.PlayerWon);
    if (win)
    {
      // Takes back any pending health-restore call left from the blocking phase before scheduling
      // the reduction.
      BattleEvent.TimedEvent(new FrameEventHandler(this.RestoreBotHealth), 0.1f, false);
      BattleEvent.TimedEvent(new FrameEventHandler(this.DecreaseBotHealt), 0.5f, true);
    }
    else
      BattleEvent.TimedEvent(new FrameEventHandler(this.RestoreBotHealth), 0.5f, true);
    // Switches the AI to the "tutorial" settings profile and applies it at once.
    ManualConfig.MyConfig.BotSettings = "tutorial";
    BelroTo.Game.LogicAgentAi.UpdateAiSettings();
  }

  /// <summary>
  /// Counts blocks in which the local player is the blocker. The attacker is not checked.
  /// </summary>
  private void SuccessfullBlock(Agent blocker, Agent attacker)
  {
    if (blocker != Network.MyPlayer.Agent)
      return;
    ++this.actionCounter;
    SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_tut_act_compl"].GetSound());
    this.tutorialHint.SetCounter(string.Format("{0}/{1}", this.actionCounter, this.actionsToComplete));
    if (this.actionCounter < this.actionsToComplete)
      return;
    this._stances.Clear();
    this.BlockPhaseCompleted();
  }

  /// <summary>
  /// Runs when the sparring bot dies. It shows the completion screen, removes the bot and saves the
  /// completed flag to the config. The next Space press then sends the player to the barracks.
  /// </summary>
  private void PlayerWon(Agent bot)
  {
    this._welcomeScreen.SetHeader("COMPLETED:");
    this._welcomeScreen.SetContent("You have completed the tutorial!");
    this._welcomeScreen.Visible = true;
    SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_stage_two"].GetSound());
    InputHandler.InputLocked = true;
    this._lastTutorialStage = TutorialGameMode_Old.TutorialStage.Completed;
    BattleEvent.TimedEvent(new FrameEventHandler(this.DespawnBot), 0.1f, true);
    ManualConfig.MyConfig.TutorialCompleted = true;
    ManualConfig.SaveConfig(null);
  }

  /// <summary>
  /// Does nothing once the bot count is zero, so a call after despawning doesn't touch a missing
  /// bot.
  /// </summary>
  private void RestoreBotHealth(float time)
  {
    if (this.LogicAgentAi.BotNumber < 1)
      return;
    HumanAgentData humanAgentData = this.LogicAgentAi.BotPlayers[0].Agent.Get<HumanAgentData>();
    humanAgentData.MaxHealth = 300;
    humanAgentData.Health = 300;
  }

  /// <summary>
  /// Sets both the maximum and the current health, so the bot starts sparring at 100. The call with
  /// false takes back its own registration.
  /// </summary>
  private void DecreaseBotHealt(float time)
  {
    if (this.LogicAgentAi.BotNumber < 1)
      return;
    HumanAgentData humanAgentData = this.LogicAgentAi.BotPlayers[0].Agent.Get<HumanAgentData>();
    humanAgentData.MaxHealth = 100;
    humanAgentData.Health = 100;
    BattleEvent.TimedEvent(new FrameEventHandler(this.DecreaseBotHealt), 0.5f, false);
  }

  private void RestorePlayerHealth(float time)
  {
    HumanAgentData humanAgentData = Network.MyPlayer.Agent.Get<HumanAgentData>();
    humanAgentData.MaxHealth = 300;
    humanAgentData.Health = 300;
  }

  public override void Battle_Ended() => base.Battle_Ended();

  /// <summary>
  /// Declared in the order the tutorial moves through. Welcome, the first member, is the default
  /// stage.
  /// </summary>
  private enum TutorialStage
  {
    Welcome,
    Circling,
    Striking,
    Feinting,
    Blocking,
    Killing,
    Completed,
  }
}
