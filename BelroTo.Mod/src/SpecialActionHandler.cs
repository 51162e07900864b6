/*
 * Plays emotes and non-combat animations such as flag capture or chest opening in agent action
 * slot 1, and ends them again. EndNaturally marks a timed or play-once action: Update stops it
 * once its slot-1 progress reaches 1. StopSpecialAction and Interrupt then return the agent to
 * idle or unsheathing and restore the rotation modifier. Update also interrupts the action on any
 * control input or an intended attack-ready or defend-raise.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat;
namespace BelroTo.Mod
{
    class SpecialActionHandler : AbstractCommonActionHandler
	{
		public SpecialActionHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
		{

		}

		public override void Update(float time)
		{
			if (SpecialActions.ContainsValue(Agent.GetAction(1)) && Agent.GetActionProgress(1) >= 1 && this.EndNaturally)
			{
				StopSpecialAction();
			}
			// Captured after the stop above, which clears EndNaturally, so a natural finish leaves
			// this false.
			bool naturally = this.EndNaturally;
			if (!AgentExtension.Get<HumanAgentData>(Agent).ControlFlags.Equals(AgentControlFlags.None))
			{
				Interrupt();
				// For a natural action, Interrupt already picks idle or unsheathing, so idle is
				// set here only for the others.
				if (!naturally)
					GetHandler<IIdleActionHandler>(CombatAction.Idle).SetIdle();
			}
			else if (IntendedAction == CombatAction.AttackReady || IntendedAction == CombatAction.DefendRaise)
			{
				Interrupt();
				if (!naturally)
				{
					var handler = GetHandler<IIdleActionHandler>(CombatAction.Idle);
					handler.SetIdle();
					handler.Update(time);
				}
			}
		}
		public override void OnActionChangedNetwork()
		{
			SetRotationModifier(0f);
		}

		public enum SpecialActionsTypes
		{
			FlagActivation, Bow, Clap, Wave, No, OnMe,
			Salute, Stop, ChestOpening, Unique
		}

		/// <summary>
		/// Built once when the type is initialized. Unique has no entry, so passing it to the
		/// type-based overloads throws KeyNotFoundException.
		/// </summary>
		public static Dictionary<SpecialActionsTypes, AgentAction> SpecialActions 
			= new Dictionary<SpecialActionsTypes, AgentAction>()
		{
			{ SpecialActionsTypes.FlagActivation, WeaponData.GetAgentAction("/mod/characters/newmale/Animations/non_combat/capture_flag") },
			{ SpecialActionsTypes.ChestOpening, WeaponData.GetAgentAction("/mod/characters/newmale/Animations/non_combat/chest_open") },
			{ SpecialActionsTypes.Bow, WeaponData.GetAgentAction("/mod/characters/newmale/Animations/emotes/bow_down") },
			{ SpecialActionsTypes.Clap, WeaponData.GetAgentAction("/mod/characters/newmale/Animations/emotes/golf_clap") },
			{ SpecialActionsTypes.Wave, WeaponData.GetAgentAction("/mod/characters/newmale/Animations/emotes/hello_wave") },
			{ SpecialActionsTypes.No, WeaponData.GetAgentAction("/mod/characters/newmale/Animations/emotes/no") },
			{ SpecialActionsTypes.OnMe, WeaponData.GetAgentAction("/mod/characters/newmale/Animations/emotes/on_me") },
			{ SpecialActionsTypes.Salute, WeaponData.GetAgentAction("/mod/characters/newmale/Animations/emotes/salute") },
			{ SpecialActionsTypes.Stop, WeaponData.GetAgentAction("/mod/characters/newmale/Animations/emotes/stop")}
		};

		/// <summary>
		/// Uses network mode All and leaves EndNaturally unchanged, so Update ends it on completion
		/// only if EndNaturally was already set. Only player agents get a zero rotation modifier.
		/// </summary>
		public void StartSpecialActon(SpecialActionsTypes type)
		{
			if (Action == CombatAction.Special) //Clean interrupting
				GetHandler<SpecialActionHandler>(CombatAction.Special).Interrupt();
			SetCollisions(false, false);
			Agent.PlayAction(1, SpecialActions[type], AgentActionNetworkMode.All, 1f, 1f, 0f);
			Action = CombatAction.Special;
			if (Agent.Player != null)
				SetRotationModifier(0f);
		}


		public void StartSpecialActon(SpecialActionsTypes type, float time)
		{
			if (Action == CombatAction.Special) //Clean interrupting
				GetHandler<SpecialActionHandler>(CombatAction.Special).Interrupt();
			SetCollisions(false, false);
			// Stretches the clip to last the given time: duration 2 with time 4 plays at speed
			// 0.5.
			float progressSpeed = SpecialActions[type].Duration/time;
			Agent.PlayAction(1, SpecialActions[type], AgentActionNetworkMode.Remote, progressSpeed, 1f, 0f);
			Action = CombatAction.Special;
			EndNaturally = true;
			if (Agent.Player != null)
				SetRotationModifier(0f);
		}

		public void StartSpecialActon(AgentAction action, bool play_once = true)
		{
			// Ignored while a natural-ending action runs; play_once decides whether the new one
			// ends on completion.
			if(!EndNaturally)
			{ 
				if (Action == CombatAction.Special) //Clean interrupting
					GetHandler<SpecialActionHandler>(CombatAction.Special).Interrupt();
				SetCollisions(false, false);
				Agent.PlayAction(1, action, AgentActionNetworkMode.Remote, 1f, 1f, 0f);
				Action = CombatAction.Special;
				if (Agent.Player != null)
					SetRotationModifier(0f);
				EndNaturally = play_once;
			}
		}

		public void StopSpecialAction()
		{
			if (EndNaturally)
			{
				// Barracks mode and bow or crossbow combat go straight to idle; other agents
				// unsheathe.
				if (Gamemode.ModeIsBarracks() || AgentExtension.Get<HumanAgentData>(Agent).Combat.SpecificCombat as BowAgentCombat !=null|| AgentExtension.Get<HumanAgentData>(Agent).Combat.SpecificCombat as CrossbowAgentCombat != null)
				{
					GetHandler<IIdleActionHandler>(CombatAction.Idle).SetIdle();
				}
				else
				{
					GetHandler<UnsheathingHandler>(CombatAction.Unsheathing).StartUnsheathing();
				}
				SetRotationModifier(1f);
				EndNaturally = false;
			}
			else GetHandler<IIdleActionHandler>(CombatAction.Idle).SetIdle();
		}

		public void Interrupt()
		{
			if(EndNaturally)
			{
				// Same hand-back as StopSpecialAction, except that a missing unsheathing handler
				// is tolerated.
				if (Gamemode.ModeIsBarracks() || (AgentExtension.Get<HumanAgentData>(Agent).Combat.SpecificCombat as BowAgentCombat) != null || (AgentExtension.Get<HumanAgentData>(Agent).Combat.SpecificCombat as CrossbowAgentCombat) != null)
				{
					GetHandler<IIdleActionHandler>(CombatAction.Idle).SetIdle();
				}
				else
				{
					GetHandler<UnsheathingHandler>(CombatAction.Unsheathing)?.StartUnsheathing();
				}
				SetRotationModifier(1f);
				EndNaturally = false;
			}
			else
				AgentExtension.Get<HumanAgentData>(Agent).Combat.InterrupSpecialAction();

		}

		/// <summary>
		/// Set by the timed overload and by play_once; cleared when StopSpecialAction or Interrupt
		/// hands control back.
		/// </summary>
		public bool EndNaturally = false;
		}
}
