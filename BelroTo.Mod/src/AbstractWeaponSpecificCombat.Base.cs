/*
 * Defines the shared base for per-weapon combat state on one agent, keeping local state such as
 * Action, Progress and WeaponType and forwarding intent, attack and kick/bash timing to the
 * agent's AgentCombat record. A frame calls UpdateCombat, which refreshes Progress from action
 * slot 1 and hands off to the subclass, and UpdateVisualCombat, which lets the current action's
 * handler update visuals and toggles the shield. Incoming hit and impact events share one pattern:
 * a public entry first interrupts a running Special action, then calls a virtual Internal hook for
 * the subclass. Subclasses also supply the handlers, hit processors, block quality and input
 * handling through the abstract members.
 */
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    abstract class AbstractWeaponSpecificCombat
    {
        /// <summary>
        /// Starts empty and nothing here fills it, so the default BendingBonesWeight yields an
        /// identity rotation for every bone unless a subclass overrides it or fills this table.
        /// </summary>
        public static Dictionary<int, float> BendingWeights = new Dictionary<int, float>();
        /// <summary>
        /// Per-bone bend fractions keyed by the Bones enum as int: equipment bones follow 5% of the
        /// bend and each spine bone 40%.
        /// </summary>
        public static Dictionary<int, float> AttackBendingWeights = new Dictionary<int, float>()
            { { (int)Bones.EquipmentR, 0.05f }, { (int)Bones.EquipmentL, 0.05f }, { (int)Bones.EquipmentTwoHanded, 0.05f }, { (int)Bones.Spine_2, 0.4f }, { (int)Bones.Spine_1, 0.4f } };

        public Agent Agent;
        public AgentCombat AgentCombat;
        public CombatAction Action { get; set; }

        /// <summary>
        /// Reads and writes go through AgentCombat, so several views of the same agent share one
        /// intended action.
        /// </summary>
        public CombatAction IntendedAction
        {
            get
            {
                return AgentCombat.IntendedAction;
            }
            set
            {
                // Setting the intent also stamps World.Time, so IntendedActionSetTime always gives
                // the time of the latest assignment, even one that repeats the same value.
                AgentCombat.IntendedAction = value;
                AgentCombat.IntendedActionSetTime = World.Time;
            }
        }

        public bool InActiveAttack
        {
            get
            {
                return AgentCombat.InActiveAttack;
            }
            set
            {
                AgentCombat.InActiveAttack = value;
            }
        }

        public double IntendedActionSetTime
        {
            get
            {
                return AgentCombat.IntendedActionSetTime;
            }
        }

        public int IntendedAngle
        {
            get
            {
                return AgentCombat.IntendedAngle;
            }
            set
            {
                AgentCombat.IntendedAngle = value;
            }
        }

        /// <summary>
        /// Gives 0 when the subclass has no current attack move, so callers need no null check.
        /// </summary>
        public int Angle
        {
            get
            {
                if (GetAttackMove == null)
                    return 0;
                else
                    return GetAttackMove.AttackAngle;
            }
        }

        /// <summary>
        /// Progress is refreshed from action slot 1 on each UpdateCombat call.
        /// </summary>
        public bool ActionFinished;
        public float Progress;

        protected CombatAction SoundAction;

        public WeaponType WeaponType;

        public double LastKickOrBash
        {
            get
            {
                return AgentCombat.LastKickOrBash;
            }

            set
            {
                AgentCombat.LastKickOrBash = value;
            }
        }

        public abstract CombatType SpecificCombatType { get; }
        public abstract CombatAttackMove GetAttackMove { get; }

        /// <summary>
        /// WeaponType is read from AgentCombat.CombatType once, here; a later change to the agent's
        /// combat type does not reach an existing instance.
        /// </summary>
        protected AbstractWeaponSpecificCombat(Agent agent)
        {
            Agent = agent;
            AgentCombat = agent.Get<HumanAgentData>().Combat;
            WeaponType = AgentCombat.CombatType;
        }

        public void UpdateCombat(float time)
        {
            // Progress is refreshed before the subclass update runs, so UpdateWeaponSpecificCombat
            // sees this frame's animation progress.
            Progress = Agent.GetActionProgress(1);
            UpdateWeaponSpecificCombat(time);
        }

        public void UpdateVisualCombat(float time)
        {
            // The handler is looked up from the current Action each call, so a change to Action
            // takes effect on the next visual update.
            var handler = GetHandler(Action);
            handler.UpdateVisualCombat();
            var humanAgentData = Agent.Get<HumanAgentData>();
            if (humanAgentData != null)
            {
                // Hides the shield for the whole of a Special action and shows it again after; the
                // ShieldInvisible checks make each call fire only on a change of state.
                if (Action == CombatAction.Special && !humanAgentData.ShieldInvisible)
                {
                    humanAgentData.SetShieldInvisible();
                }
                else if (Action != CombatAction.Special && humanAgentData.ShieldInvisible)
                {
                    humanAgentData.SetShieldVisable();
                }
            }
        }

        /// <summary>
        /// Returns true when the hit counts as coming from the front: either the attacker lies
        /// within 60 degrees of this agent's facing or the contact point within 45 degrees.
        /// Readings at or above 300 or 315 are the same cones on the other side. Example: attacker
        /// at 90 and contact point at 320 gives true through the second cone.
        /// </summary>
        public bool HitConnected(HumanAgentData hitter, Vector3 connectPosition)
        {
            float angleTargetToMe = GeomHelper.Get2DAngleDifferenceInDegrees(Agent.Position.Forward.XY,
                (hitter.Agent.Position.Translation - Agent.Position.Translation).XY.Normalize());

            float angleHitpointToMe = GeomHelper.Get2DAngleDifferenceInDegrees(Agent.Position.Forward.XY, (connectPosition - Agent.Position.Translation).XY.Normalize());

            bool inFront = false;
            if (angleTargetToMe <= 60 || angleTargetToMe >= 300 || angleHitpointToMe <= 45 || angleHitpointToMe >= 315)
                inFront = true;

            return inFront;
        }

        public virtual void Destroy()
        {

        }

        /// <summary>
        /// Passive and active are passed on unchanged to HumanAgentData.SetWeaponCollision.
        /// </summary>
        protected void SetCollisions(bool passive, bool active)
        {
            Agent.Get<HumanAgentData>().SetWeaponCollision(passive, active);
        }

        #region Hits

        public void ReceivedDamageHit(int damage, AgentAction action)
        {
            // Each public hit entry ends a running Special action first, so the special handler is
            // interrupted before the subclass hook reacts to the event.
            if (Action == CombatAction.Special)
                InterruptSpecialAction();

            // Any arrow shown on a bow is cleared on a damage hit; the ?. skips this when the
            // agent has no bow combat.
            Agent.Get<HumanAgentData>().Combat.BowCombat?.RemoveArrowVisual();

            ReceivedDamageHitInternal(damage, action);
        }

        /// <summary>
        /// Default reaction: enter Hurt, play the given hurt animation on slot 1 and turn off both
        /// weapon collisions.
        /// </summary>
        protected virtual void ReceivedDamageHitInternal(int damage, AgentAction action)
        {
            Action = CombatAction.Hurt;
            Agent.PlayAction(1, action, AgentActionNetworkMode.Init);
            SetCollisions(false, false);
        }

        public void DealtImpactOnBlock()
        {
            if (Action == CombatAction.Special)
                InterruptSpecialAction();

            DealtImpactOnBlockInternal();
        }

        protected virtual void DealtImpactOnBlockInternal()
        {
            BelroTo.NotImplemented();
        }

        public void DealtImpactOnArmor()
        {
            if (Action == CombatAction.Special)
                InterruptSpecialAction();
            DealthImpactOnArmorInternal();
        }

        protected virtual void DealthImpactOnArmorInternal()
        {
            BelroTo.NotImplemented();
        }

        public void ReceivedImpactOnWeaponclash()
        {
            if (Action == CombatAction.Special)
                InterruptSpecialAction();
            ReceivedImpactOnWeaponClashInternal();
        }

        protected virtual void ReceivedImpactOnWeaponClashInternal()
        {
            BelroTo.NotImplemented();
        }

        public void ReceiveStartKickStaggering(float progressToCancel, float strength, Vector3 direction)
        {
            if (Action == CombatAction.Special)
                InterruptSpecialAction();
            ReceivedKickStaggeringInternal(progressToCancel, strength, direction);
        }

        protected virtual void ReceivedKickStaggeringInternal(float progressToCancel, float strength, Vector3 direction)
        {
            BelroTo.NotImplemented();
        }

        public void ReceiveStartBashStaggering(float progressToCancel, float strength, Vector3 direction)
        {
            if (Action == CombatAction.Special)
                InterruptSpecialAction();
            ReceivedBashStaggeringInternal(progressToCancel, strength, direction);
        }

        protected virtual void ReceivedBashStaggeringInternal(float progressToCancel, float strength, Vector3 direction)
        {
            BelroTo.NotImplemented();
        }

        public void ReceivedBlockHit(int hitAngle, float blockQuality, Vector3 position)
        {
            if (Action == CombatAction.Special)
                InterruptSpecialAction();
            ReceiveBlockHitInternal(hitAngle, blockQuality, position);
        }

        protected virtual void ReceiveBlockHitInternal(int hitAngle, float blockQuality, Vector3 position)
        {
            BelroTo.NotImplemented();
        }
        #endregion

        #region Actions
        #region SpecialAction

        /// <summary>
        /// The StartSpecialAction overloads and the interrupt and stop methods all go to the
        /// handler registered for CombatAction.Special, cast with GetHandler&lt;T&gt;.
        /// </summary>
        public virtual void StartSpecialAction(SpecialActionHandler.SpecialActionsTypes type)
        {
            GetHandler<SpecialActionHandler>(CombatAction.Special).StartSpecialActon(type);
        }

        public virtual void StartSpecialAction(SpecialActionHandler.SpecialActionsTypes type, float time)
        {
            GetHandler<SpecialActionHandler>(CombatAction.Special).StartSpecialActon(type, time);
        }

        public virtual void StartSpecialAction(AgentAction action, bool play_once = true)
        {
            GetHandler<SpecialActionHandler>(CombatAction.Special).StartSpecialActon(action, play_once);
        }

        public virtual void InterruptSpecialAction()
        {
            GetHandler<SpecialActionHandler>(CombatAction.Special).Interrupt();
        }

        public virtual void StopSpecialAction()
        {
            GetHandler<SpecialActionHandler>(CombatAction.Special).StopSpecialAction();
        }
        #endregion

        #endregion

        public virtual AgentAction GetMovementAnim(MovementAction action)
        {
            AgentAction result;
            Dictionary<AgentAction, AgentAction> overrides;
            // An override applies only when this weapon has an override table for the movement and
            // the action now playing on slot 1 has an entry in it; otherwise the weapon's default
            // movement animation is used.
            if (WeaponData.Weapons[WeaponType].OverrideMovement.TryGetValue(action, out overrides) && TryGetOverridingMovement(Agent, overrides, out result))
                return result;

            return WeaponData.Weapons[WeaponType].MovementAnims[action];
        }

        private bool TryGetOverridingMovement(Agent agent, Dictionary<AgentAction, AgentAction> overrides, out AgentAction result)
        {
            AgentAction playingAction = agent.GetAction(1);

            // Nothing playing on slot 1 means no override.
            if (playingAction != null && overrides.TryGetValue(playingAction, out result))
                return true;

            result = null;
            return false;
        }

        public virtual void SetActionByAnimation(AgentAction animation)
        {

        }

        #region SetActions

        public void Die()
        {
            Action = CombatAction.Dead;
        }

        /// <summary>
        /// Null leaves passive collision on and active off, unlike Idle and Hurt, which turn both
        /// off.
        /// </summary>
        public void SetNullAction(bool resetMove = true)
        {
            Action = CombatAction.Null;

            SetCollisions(true, false);
        }

        public virtual void SetIdleAction(int type = 1, bool resetMove = true)
        {
            // A running Special action is interrupted before the state moves to Idle.
            if (Action == CombatAction.Special)
                InterruptSpecialAction();
            Action = CombatAction.Idle;
            // Slot 1 is cancelled locally before the return-to-idle animation starts.
            Agent.CancelAction(1, byte.MaxValue, AgentActionNetworkMode.Local);

            AgentAction action = null;
            // 0 picks the fast return, 2 the slow one, and 1 or any other value the medium one.
            switch (type)
            {
                case 0:
                    action = AnimationsHelper.GetAnim(WeaponType, "ReturnToIdleFast");
                    break;
                default:
                case 1:
                    action = AnimationsHelper.GetAnim(WeaponType, "ReturnToIdleMedium");
                    break;
                case 2:
                    action = AnimationsHelper.GetAnim(WeaponType, "ReturnToIdleSlow");
                    break;
            }

            // If the weapon has no animation under that name, the agent stays in Idle with slot 1
            // cancelled and nothing played.
            if (action != null)
                Agent.PlayAction(1, action, AgentActionNetworkMode.Init);

            SetCollisions(false, false);
        }

        #endregion

        public virtual AgentControlFlags UpdateWeaponSpecificInput(AgentControlFlags flags)
        {
            return flags;
        }

        /// <summary>
        /// Returns null when the handler for the action is not of type T, because of the as cast.
        /// </summary>
        public T GetHandler<T>(CombatAction action) where T : class
        {
            return GetHandler(action) as T;
        }

        public virtual void OnDamageDealt(DealtDamageHitResult result)
        {
            BelroTo.NotImplemented();
        }

        /// <summary>
        /// An angle of -1 keeps the last intended angle and changes only the intended action.
        /// </summary>
        public virtual void IntendedMoveReceived(CombatAction action, int angle)
        {
            IntendedAction = action;
            if (angle != -1)
                IntendedAngle = angle;
        }

        public virtual void AgentOnHitTerrain(Agent source, Vector3 position)
        {
            BelroTo.NotImplemented();
        }

        public virtual void AgentOnHitProp(Agent source, Prop prop, Vector3 position)
        {
            BelroTo.NotImplemented();
        }

        public virtual bool LinearTurning { get { return false; } }

        public virtual bool UseLocalBendingRotations { get { return false; } }

        public virtual Dictionary<int, float> BendingBonesWeight { get { return BendingWeights; } }

        /// <summary>
        /// Rotates about Vector3.Right by the bone's weight times the angle, or returns identity
        /// for a bone with no weight. With AttackBendingWeights, Spine_2 at an angle of 30 gives a
        /// 12 degree turn.
        /// </summary>
        public virtual Quaternion GetTargetBoneRotation(int bone, float angle)
        {
            float modifier;
            if (BendingBonesWeight.TryGetValue(bone, out modifier))
            {
                return Quaternion.FromAxisAngle(Vector3.Right, modifier * angle);
            }

            return Quaternion.Identity;
        }

        public abstract float BalanceRestoringModifier();

        public abstract float CalculateBlockQuality(HumanAgentData originData, Bones bone, bool isHitbox, Vector3 connectPosition, out bool mathBlock, out bool physblock);

        /// <summary>
        /// Reads GetAttackMove with no null check, unlike Angle.
        /// </summary>
        public virtual WeaponAttackType AttackType { get { return GetAttackMove.AttackType; } }

        /// <summary>
        /// Reads the live slot 1 progress rather than the cached Progress field, then compares it
        /// with the move's peak start, middle and end.
        /// </summary>
        public virtual float CalculateSweetspotPercentage
        {
            get
            {
                return CombatHelper.CalculateSweetSpotPercentage(Agent.GetActionProgress(1),
                GetAttackMove.AnimationPeakStart, GetAttackMove.AnimationPeakMiddle, GetAttackMove.AnimationPeakEnd);
            }
        }

        public abstract bool ClientInput(float time);
        /// <summary>
        /// The second parameter passes an AgentAction alongside the new combat action.
        /// </summary>
        protected abstract void OnActionChanged(CombatAction action, AgentAction debugAnimationHack);

        protected abstract void UpdateWeaponSpecificCombat(float time);
        public abstract AbstractCombatActionHandler GetHandler(CombatAction action);
        public abstract MeleeHitProcessor MeleeHitProcessor { get; }
        public abstract RangedHitProcessor RangedHitProcessor { get; }
    }
}
