/*
 * Base for combat action handlers. All combat state lives on the weapon-specific combat object
 * returned by GetCombat, and these properties read and write that object directly, so handlers
 * switched through GetHandler share one intended action, action and progress. The movement helpers
 * write into the agent's movement logic, scaling speed, jump and acceleration by the modifier and
 * by carried load.
 */
using System;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal abstract class AbstractCombatActionHandler
    {
        private readonly AbstractCombatSystem _combatSystem;

        public abstract void Update(float time);
        public abstract void SetCombat(AbstractWeaponSpecificCombat combat);
        public abstract AbstractWeaponSpecificCombat GetCombat();
        
        public AbstractCombatActionHandler(AbstractCombatSystem combatSystem)
        {
            _combatSystem = combatSystem;
        }

        /// <summary>
        /// Asks the combat system for the handler of an action and binds it to this handler's
        /// current combat before returning it, so the next handler continues on the same combat
        /// state.
        /// </summary>
        public AbstractCombatActionHandler GetHandler(CombatAction action)
        {
            var handler = _combatSystem.GetCombatActionHandler(action);
            handler.SetCombat(GetCombat());
            return handler;
        }
        
        public CombatAction IntendedAction
        {
            get { return GetCombat().IntendedAction; }
            set { GetCombat().IntendedAction = value; }
        }
        
        public double IntendedActionSetTime
        {
            get { return GetCombat().IntendedActionSetTime; }
        }
        
        public int IntendedAngle
        {
            get { return GetCombat().IntendedAngle; }
        }

        public CombatAction Action
        {
            get { return GetCombat().Action; }
            set { GetCombat().Action = value; }
        }

        public Agent Agent
        {
            get { return GetCombat().Agent; }
        }

        /// <summary>
        /// Called with no arguments, this switches off both passive and active weapon collision.
        /// </summary>
        protected void SetCollisions(bool passive = false, bool active = false)
        {
            AgentExtension.Get<HumanAgentData>(Agent).SetWeaponCollision(passive, active);
        }

        protected void SetShieldCollisions(bool passive)
        {
            AgentExtension.Get<HumanAgentData>(Agent).SetShieldCollision(passive);
        }

        /// <summary>
        /// Speed = modifier × agent SpeedModifier × max(0, 1 − encumbrance^1.85 × 0.00021). For
        /// example, encumbrance 50 gives 50^1.85 ≈ 1390, a factor of about 0.71, and from about 97
        /// upward the load factor clamps to 0.
        /// </summary>
        public void SetSpeedModifier(float modifier)
        {
            var agentData = AgentExtension.Get<HumanAgentData>(Agent);
            agentData.MovementLogic.MovementSpeed = modifier * agentData.SpeedModifier *
                                                    Math.Max(0.0f, 1.0f - Mathf.Pow(agentData.GetEncumbrance(), 1.85f) * 0.00021f);
        }

        /// <summary>
        /// No agent SpeedModifier applies here, and the load factor never drops below 0.15. For
        /// example, encumbrance 50 gives 1 − 0.004 × 50^1.2 ≈ 0.56.
        /// </summary>
        public void SetJumpModifier(float modifier)
        {
            var agentData = AgentExtension.Get<HumanAgentData>(Agent);
            agentData.MovementLogic.JumpHeightMultiplier =
                modifier * Mathf.Max(0.15f, 1.0f - 0.004f * Mathf.Pow(agentData.GetEncumbrance(), 1.2f));
        }

        /// <summary>
        /// Acceleration scales by total inventory weight rather than by encumbrance. Weight 100
        /// gives 1 − 100^0.8/100 ≈ 0.60, and the factor reaches 0 at about weight 316.
        /// </summary>
        public void SetAccelModifier(float modifier)
        {
            var agentData = AgentExtension.Get<HumanAgentData>(Agent);
            agentData.MovementLogic.MovementAcceleration = modifier * agentData.SpeedModifier *
                                                           Math.Max(0.0f, 1.0f - Mathf.Pow(agentData.Inventory.GetTotalWeight(), 0.8f) / 100.0f);
        }

        /// <summary>
        /// Rotation speed is set to the modifier as given, with no load or agent speed factor.
        /// </summary>
        public void SetRotationModifier(float modifier)
        {
            var agentData = AgentExtension.Get<HumanAgentData>(Agent);
            agentData.MovementLogic.RotationSpeed = modifier;
        }
        
        public void SetRotationSpeedLimit(float limit)
        {
            var agentData = AgentExtension.Get<HumanAgentData>(Agent);
            agentData.MovementLogic.RotationSpeedLimit = limit;
        }

        public void ResetRotationSpeedLimit()
        {
            var agentData = AgentExtension.Get<HumanAgentData>(Agent);
            agentData.MovementLogic.RotationSpeedLimit = AgentMovementLogic.DEFAULT_ROTATION_SPEED;
        }

        protected AgentItems Inventory
        {
            get { return AgentExtension.Get<HumanAgentData>(Agent).Inventory; }
        }

        protected AgentStamina Stamina
        {
            get { return AgentExtension.Get<HumanAgentData>(Agent).Stamina; }
        }

        protected WeaponType WeaponType
        {
            get { return GetCombat().WeaponType; }
        }

        protected float Progress
        {
            get { return GetCombat().Progress; }
        }

        protected AgentCombat AgentCombat
        {
            get { return GetCombat().AgentCombat; }
        }

        /// <summary>
        /// Returns null when the handler for the action is not a T.
        /// </summary>
        public T GetHandler<T>(CombatAction action) where T : class
        {
            return GetHandler(action) as T;
        }

        public virtual void OnActionChangedNetwork()
        {
        }

        public virtual void UpdateVisualCombat()
        {
        }

        /// <summary>
        /// Defaults to false, so a handler must override this to let a new action start.
        /// </summary>
        public virtual bool CanStartNewAction
        {
            get { return false; }
        }
    }
}
