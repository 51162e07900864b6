/*
 * Builds the in-game menus as named GUI controls, and each button works by hiding, showing, adding
 * or removing controls by name. The bot-level menu is rebuilt whenever it opens or a level is
 * chosen, so its "(current)" label follows the saved setting. AnimationCheck spawns a line of bots
 * whose count comes from an angle step. It places and respawns them each frame until all exist,
 * then drives each one with an AI action every frame. Key presses change the step, the loadout,
 * walk or attack mode and the time scale.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
	class DeathmatchMenus
	{
		public static void CreateMenus()
		{
			BelroTo.Game.GuiManager.AddControl("mainMenu", CreateEnterMenu());
			BelroTo.Game.GuiManager.AddControl("joinTeam", JoinTeam.CreateJoinTeamMenu());
		}

		static GuiPanel CreateEnterMenu()
		{
			var menuBulder = new MenuBuilder(new MenuStyle() { HorizontalAlignment = GuiHorizontalAlignment.Center, VerticalAlignment = GuiVerticalAlignment.Center });
			menuBulder.SetTitle("Menu");
			// Hides the menu and then commits a suicide when a handler exists; the
			// null-conditional call skips it when Suicide is unset.
			menuBulder.AddButton("0. Respawn", () => 
			{ 
				BelroTo.Game.GuiManager.HideControl("mainMenu"); 
				BelroTo.Game.Suicide?.Commit(); 
			});
			menuBulder.AddButton("1. Select team", SelectTeamAction);
			// Adds or removes one bot by changing BotNumber; no bounds are checked here.
			menuBulder.AddButton("2. Add bot", () => { BelroTo.Game.LogicAgentAi.BotNumber++; });
			menuBulder.AddButton("3. Options", () => { My.MainMenu.OptionsAction(); });
			menuBulder.AddButton("3. Remove bot", () => { BelroTo.Game.LogicAgentAi.BotNumber--; });
			menuBulder.AddButton("4. Select bot level", ShowBotLevelMenuAction);
			// Clears menu_shown too, so LogicMenu's flag matches the hidden panel.
			menuBulder.AddButton("5. Close menu", () => { BelroTo.Game.GuiManager.HideControl("mainMenu"); BelroTo.Game.LogicMenu.menu_shown = false; });
			menuBulder.AddButton("6. Back to Main Menu", () => 
			{
				// Ends the running battle before the main menu is opened.
				BelroTo.End(false);
				My.MainMenu.MenuAction(false); 
			});

			return menuBulder.BuildMenu();
		}

		static void SelectTeamAction()
		{
			var player = Network.MyPlayer;
			// The cast requires the local player's PlayerData to exist, which Battle_Started
			// creates on non-dedicated instances.
			var playerData = (PlayerData)player.UserData;
			var unassignedTeam = BelroTo.Game.Teams[0];
			playerData.Team = unassignedTeam;
			BelroTo.Game.GuiManager.HideControl("mainMenu");
		}

		static void ShowBotLevelMenuAction()
		{
			BelroTo.Game.GuiManager.HideControl("mainMenu");
			// A new panel is built each time so the "(current)" label reflects the present
			// setting.
			BelroTo.Game.GuiManager.AddControl("botLevelMenu", CreateBotLevelMenu());
			BelroTo.Game.GuiManager.ShowControl("botLevelMenu", true);
		}

		static GuiPanel CreateBotLevelMenu()
		{
			var menuBulder = new MenuBuilder(new MenuStyle() { HorizontalAlignment = GuiHorizontalAlignment.Center, VerticalAlignment = GuiVerticalAlignment.Center });
			menuBulder.SetTitle("Bot level");
			foreach(var kvp in AgentAi.AvailableAiSettings)
			{
				// Each button's lambda captures its own level name.
				var botLevelName = kvp.Key;
				var buttonName = botLevelName.Equals(ManualConfig.MyConfig.BotSettings) ? botLevelName + " (current)" : botLevelName;
				menuBulder.AddButton(buttonName, () => { SelectBotLevel(botLevelName); });
			}
			menuBulder.AddButton("Back", BackToMainMenuFromBotLevel);

			return menuBulder.BuildMenu();
		}

		static void SelectBotLevel(string botLevel)
		{
			// Saves the choice and applies it to the AI, then re-adds and shows a rebuilt menu so
			// the "(current)" mark moves to the new level.
			ManualConfig.MyConfig.BotSettings = botLevel;
			BelroTo.Game.LogicAgentAi.UpdateAiSettings();
			BelroTo.Game.GuiManager.AddControl("botLevelMenu", CreateBotLevelMenu());
			BelroTo.Game.GuiManager.ShowControl("botLevelMenu", true);
		}

		static void BackToMainMenuFromBotLevel()
		{
			// Removed rather than hidden, because the panel is rebuilt whenever it is opened
			// again.
			BelroTo.Game.GuiManager.RemoveControl("botLevelMenu");
			BelroTo.Game.GuiManager.ShowControl("mainMenu", true);
		}		
	}

	partial class AnimationCheck
	{
		AgentAi _logicAgentAi;
		Transform _startPos;

		bool _walk = true;
		bool _attack = true; 

		/// <summary>
		/// Angle step between bots in degrees; the bot count is 360 / _divide + 1, so 10 gives 37.
		/// </summary>
		int _divide = 10;

		Dictionary<CombatAction, uint> _colorTable = new Dictionary<CombatAction, uint>();

		public AnimationCheck(AgentAi logicAgentAi)
		{
			_logicAgentAi = logicAgentAi;
			// Uses the first prop named spawn_point; First throws if there is none.
			_startPos = World.Props.First(x => Helper.Name(x) == "spawn_point").Position;
			SetAgents(10);

			_colorTable.Add(CombatAction.Null, 0xFF000000);
			_colorTable.Add(CombatAction.AttackReady, 0xFF00FF00);
			_colorTable.Add(CombatAction.AttackRelease, 0xFFFF0000);
			_colorTable.Add(CombatAction.AttackReturn, 0xFFFFFF00);
			_colorTable.Add(CombatAction.DefendRaise, 0xFF00FF00);
			_colorTable.Add(CombatAction.DefendKeep, 0xFFFF0000);
			_colorTable.Add(CombatAction.DefendLower, 0xFFFFFF00);
		}

		public void SetAgents(int divide)
		{
			// Clamps to 1–10 and steps past 7 when moving from 6 or 8. For example, pressing N at
			// 8 asks for 7 and gets 6.
			if (divide < 1) divide = 1;
			if (divide > 10) divide = 10;
			if (divide == 7)
			{
				if (_divide == 6) divide = 8;
				else if (_divide == 8) divide = 6;
			}

			_divide = divide;

			// A step of 6 gives 60 + 1 = 61 bots.
			_logicAgentAi.BotNumber = 360 / divide + 1;
			// StartFrame runs every frame until all bots have agents.
			BattleEvent.BattleFrameStarted(StartFrame);
		}

		void StartFrame(float time)
		{
			for (int i = 0; i < _logicAgentAi.BotNumber; i++)
			{
				var botData = _logicAgentAi.BotPlayers[i];
				// Stops at the first bot without an agent; the next frame tries again.
				if (botData.Agent == null) return;
				// Bots line up 3 units apart behind the spawn point, each named after its angle, i
				// * _divide.
				var sp = _startPos.TranslateForward(-i * 3f);
				botData.Agent.Position = sp;
				botData.Name = (i * _divide).ToString();
			}

			foreach (var agent in World.Agents)
			{
				agent.Get<HumanAgentData>().RemoveAllAttachments();
				agent.Get<HumanAgentData>().CharacterModel = ItemModels.ItemModelsListByName["human_male_alt"];
				agent.Get<HumanAgentData>().Spawn();
			}

			// Once every bot has an agent, per-frame setup is replaced by RunAi.
			if (World.Agents.Count() == _logicAgentAi.BotNumber)
			{
				BattleEvent.BattleFrameStarted(RunAi);
				BattleEvent.BattleFrameStarted(StartFrame, false);
			}
		}

		void RunAi(float time)
		{
			for (int i = 0; i < _logicAgentAi.BotNumber; i++)
			{
				var botData = _logicAgentAi.BotPlayers[i];
				if (botData.Agent != null)
					SetAiAction(botData.Agent, i * _divide, time);
			}
		}

		/// <summary>
		/// Clears attachments and respawns every agent with the human_male_alt model.
		/// </summary>
		void SetWeapons(string weapon, string item2 = null)
		{
			foreach (var agent in World.Agents)
			{
				agent.Get<HumanAgentData>().RemoveAllAttachments();
				agent.Get<HumanAgentData>().CharacterModel = ItemModels.ItemModelsListByName["human_male_alt"];
				agent.Get<HumanAgentData>().Spawn();
			}
		}

		/// <summary>
		/// Polled for key presses; returns help text whose agent count is 360 / _divide.
		/// </summary>
		internal string ContextualString()
		{
			if (InputHandler.KeyClicked(KeyCode.N, false))
			{
				SetAgents(_divide - 1);
			}

			if (InputHandler.KeyClicked(KeyCode.M, false))
			{
				SetAgents(_divide + 1);
			}

			if (InputHandler.KeyClicked(KeyCode.One, false))
			{
				SetWeapons("polearm");
			}

			if (InputHandler.KeyClicked(KeyCode.Two, false))
			{
				SetWeapons("twohand");
			}

			if (InputHandler.KeyClicked(KeyCode.Three, false))
			{
				SetWeapons("onehand", "onehand_shield");
			}

			if (InputHandler.KeyClicked(KeyCode.Four, false))
			{
				SetWeapons("bow");
			}

			if (InputHandler.KeyClicked(KeyCode.Five, false))
			{
				SetWeapons("crossbow");
			}

			if (InputHandler.KeyClicked(KeyCode.Multiply, false))
			{
				_walk = !_walk;
			}

			if (InputHandler.KeyClicked(KeyCode.Divide, false))
			{
				_attack = !_attack;
			}

			if (InputHandler.KeyClicked(KeyCode.Subtract, false))
			{
				// Subtract halves the time scale, Add doubles it and Decimal resets it to 1.
				World.TimeScale /= 2;
			}

			if (InputHandler.KeyClicked(KeyCode.Add, false))
			{
				World.TimeScale *= 2;
			}

			if (InputHandler.KeyClicked(KeyCode.Decimal, false))
			{
				World.TimeScale = 1;
			}

			return "agents: " + (360 / _divide) + "(plus/minus)" +
				"\n[LMB] Pause/Sync" +
				"\n[1] Polearm" +
				"\n[2] Twohand" +
				"\n[3] Onehand" +
				"\n[4] Bow" +
				"\n[5] Crossbow" +
				"\n[NUM min,plus,enter] timescale" +
				"\n[NUM nums] move direction" +
				"\n[NUM star] switch walk/run" +
				"\n[NUM slash] switch attack/defend" +
				"\n";
		}

	}

}
