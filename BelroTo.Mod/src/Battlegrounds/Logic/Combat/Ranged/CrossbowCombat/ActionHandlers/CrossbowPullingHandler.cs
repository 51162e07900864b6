/*
 * Pulls the crossbow string with a speed modifier of 0. PullString refuses to start without a
 * valid selected bolt type or once 30 bolts are used. Update bends the crossbow and shows the head
 * on clients during the pull. At completion it sets the shared StringPulled flag and either chains
 * into nocking or goes idle.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowPullingHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowPullingHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        public override void Update(float time)
        {
            if (!Sdk.Internals.Game.IsDedicatedServer)
            {
                // The bend goes from 0 to 0.5 over the pull; the release handler later runs it
                // back to 0.
                Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.ProcessBowVertexAnimation(Progress / 2f);
            }

            // Between 10% and 80% of the pull the client shows the head; from 90%, and again at
            // completion, it is hidden.
            if (Progress >= 0.1f && Progress < 0.8f)
            {
                if (Network.IsClient)
                {
                    Camera.ShowHeadOverride = true;
                }
            }
            if (Progress >= 0.9f && Network.IsClient)
            {
                Camera.ShowHeadOverride = false;
            }

            // AttackReady aborts the pull before completion is checked, so StringPulled stays
            // false and the next load pulls again.
            if (IntendedAction == CombatAction.AttackReady)
            {
                IdleHandler.SetIdle();
                IntendedAction = CombatAction.Null;
                return;
            }

            if (Progress >= 1)
            {
                if (Network.IsClient)
                {
                    Camera.ShowHeadOverride = false;
                }

                SetSpeedModifier(1);
                Combat.StringPulled = true;
                // A held DefendRaise chains straight into nocking. Otherwise the agent idles with
                // the string pulled, and a later DefendRaise in CheckForActions nocks without
                // pulling.
                if (IntendedAction == CombatAction.DefendRaise)
                {
                    NockingHandler.NockArrow();
                    return;
                }
                if (IntendedAction == CombatAction.Null)
                {
                    IdleHandler.SetIdle();
                }
            }
        }

        public void PullString()
        {
            var crossbow = Agent.Get<HumanAgentData>().Inventory;

            // Each check below sends its message only from the server and clears the intent, so
            // the refused request is dropped.
            if (crossbow.SelectedProjectile == null)
            {
                if (Network.IsServer)
                {
                    Helper.SendTextMessage(Agent.Player, "You have no bolts equipped");
                }
                IntendedAction = CombatAction.Null;
                return;
            }

            if (crossbow.ProjectilesUsed() >= 30)
            {
                if (Network.IsServer)
                {
                    Helper.SendTextMessage(Agent.Player, "You have no bolts left.");
                }
                IntendedAction = CombatAction.Null;
                return;
            }


            if (!crossbow.SelectedProjectileValid())
            {
                if (Network.IsServer)
                {
                    Helper.SendTextMessage(Agent.Player, "You have already used two bolt types.");
                }
                IntendedAction = CombatAction.Null;
                return;
            }

            SetSpeedModifier(0);
            Agent.PlayAction(1, WeaponSystem.Pulling, AgentActionNetworkMode.Full, CombatHelper.CalcCrossbowAttackSpeed(Agent.Get<HumanAgentData>()) * 1.2f);
            Action = CombatAction.RangedPulling;
        }
    }
}
