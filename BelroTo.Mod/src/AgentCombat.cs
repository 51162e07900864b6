/*
 * Holds the combat state of one human agent and delegates weapon-specific behaviour to a
 * replaceable SpecificCombat object, through which Action and Angle are read. SetCombatType
 * rebuilds that object from the equipped weapon and shield, and UpdateAgentCombat hands each tick
 * to it, unless the agent is dead, in which case it slides and tilts the body from the transform
 * Die recorded. Weapon switches from the mouse wheel go to the server as a message on clients and
 * straight to ReceivedWeaponSwitchMessage otherwise, each path with its own throttle. Hit
 * callbacks flag HitDetected and queue results with the gamemode's combat logic, and HandleHits
 * forwards a stored melee hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;


namespace BelroTo.Mod
{
    /// <summary>
    ///     About The AgentCombat class
    /// </summary>
    internal class AgentCombat
    {
        private readonly Agent _agent;
        private readonly HumanAgentData _data;
        /// <summary>
        /// Written only by SetWeaponCollision, always equal to its register flag.
        /// </summary>
        public bool ActiveWeapon;

        public Transform SavedBonePosition;

        /// <summary>
        /// Reads SpecificCombat without a null check, so SetCombatType must have run first; Action
        /// below falls back to CombatAction.Null instead.
        /// </summary>
        public int Angle
        {
            get { return SpecificCombat.Angle; }
        }

        /// <summary>
        /// -1 means no explicit angle; SetIntendedAction leaves this unchanged when called with -1.
        /// </summary>
        public int IntendedAngle = -1;
        public bool PrevAttack;
        public bool PrevDefend;
        public bool PrevDodge;
        public bool PrevKick;
        public bool PrevBash;
        public int PrevAngle;
        /// <summary>
        /// Target user transform for the death tilt, filled by Die and blended in from Identity by
        /// UpdateAgentCombat as the death animation progresses.
        /// </summary>
        public Transform DeadTransform = Transform.Identity;
        public CombatAction Action
        {
            get { return SpecificCombat?.Action ?? CombatAction.Null; }
        }

        /// <summary>
        /// Engine.Time of the last switch; the client path writes it on _data.Combat before
        /// sending, ReceivedWeaponSwitchMessage writes it here.
        /// </summary>
        public double LastWeaponSwitch;

        public double LastKickOrBash;
        public bool HitDetected;

        public bool InActiveAttack;

        /// <summary>
        /// Set to Null at the start of SetCombatType and to Idle at its end; SetIntendedAction
        /// stamps IntendedActionSetTime with World.Time on every call, even when nothing changed.
        /// </summary>
        public CombatAction IntendedAction;
        public double IntendedActionSetTime;

        public WeaponType CombatType;
        /// <summary>
        /// Replaced wholesale by SetCombatType, so per-weapon state does not survive a weapon
        /// change.
        /// </summary>
        public AbstractWeaponSpecificCombat SpecificCombat;

        /// <summary>
        /// Raised by InterrupSpecialAction, which runs before a weapon switch and at the start of
        /// Die when a special action is active.
        /// </summary>
        public event VoidEventHandler SpecialActionInterrupted;
        /// <summary>
        /// Both flags change only through SetWeaponCollision.
        /// </summary>
        public bool PhysicsPassive { get; private set; }
        public bool PhysicsActive { get; private set; }
        /// <summary>
        /// Item1 is the agent whose MeleeHitProcessor handles the hit, Item2 the bone, Item3 a flag
        /// and Item4 the position; HandleHits consumes it once and sets it back to null.
        /// </summary>
        public Tuple<global::BelroTo.Sdk.Internals.Agent,global::BelroTo.Common.Common.Bones , bool, Vector3> Hit;

        /// <summary>
        /// Clear empties these lists but keeps them, while HandleHits drops the projectile list by
        /// setting it to null.
        /// </summary>
        private List<Tuple<Agent, EntityBodyId, Vector3>> _hitCollection;
        private List<Tuple<Entity, EntityBodyId, Vector3>> _projectileHitCollection;
        /// <summary>
        /// Identity until Die; a ladder death stores (-1,-1,-1) instead, and UpdateAgentCombat
        /// skips the slide for either value.
        /// </summary>
        private Transform _startDeath = Transform.Identity;

        /// <summary>
        /// Null unless the current combat type built a BowAgentCombat; the crossbow accessor below
        /// works the same way.
        /// </summary>
        public BowAgentCombat BowCombat
        {
            get { return SpecificCombat as BowAgentCombat; }
        }

        public CrossbowAgentCombat CrosssbowCombat
        {
            get { return SpecificCombat as CrossbowAgentCombat; }
        }

        // Constructor //
        public AgentCombat(Agent agent, HumanAgentData data)
        {
            // Set agent data //
            _agent = agent;
            _data = data;

            // Register Callbacks //
            if (Network.IsClient)
            {
                // Only clients subscribe, because the handler rebuilds combat state from animation
                // changes sent over the network.
                agent.ActionChanged += agent_ActionChanged;
            }

            
            
        }

        public void Clear()
        {
            _hitCollection?.Clear();
            _projectileHitCollection?.Clear();
        }

        /// <summary>
        /// Terrain hits report false to HitObstacleResult, while prop and entity hits below pass
        /// true.
        /// </summary>
        public void AgentOnHitTerrain(Agent source, Vector3 position)
        {
            HitDetected = true;
            My.Gamemode.LogicCombat.AddHitResult(_data, new HitObstacleResult(_data, false));
        }

        public void AgentOnHitProp(Agent source, Prop prop, Vector3 position)
        {
            HitDetected = true;
            My.Gamemode.LogicCombat.AddHitResult(_data, new HitObstacleResult(_data, true));
        }

        public void AgentOnHitEntity(Agent source, Entity entity, Vector3 position)
        {
            HitDetected = true;
            My.Gamemode.LogicCombat.AddHitResult(_data, new HitObstacleResult(_data, true));
        }

        /// <summary>
        /// Knockback walls queue a WallKnockbackHitResult instead of an obstacle result.
        /// </summary>
        public void AgentOnHitKnockbackWall(Agent source, Entity entity, Vector3 position)
        {
            HitDetected = true;
            My.Gamemode.LogicCombat.AddHitResult(_data, new WallKnockbackHitResult(_data));
        }

        private void agent_ActionChanged(Agent agent, int channel, AgentAction action)
        {
            if (!agent.Valid || agent.IsDead)
                return;
            // Channel 0 changes are ignored here; combat reacts only to the other channels.
            if (channel == 0)
                return;
            if(CombatType== WeaponType.Unarmed)
                return;

            if (Network.IsClient)
            {
                // Order matters: the action is updated from the animation first, so
                // GetHandler(Action) below notifies the handler for the new action.
                SpecificCombat?.SetActionByAnimation(action);
                SpecificCombat?.GetHandler(Action).OnActionChangedNetwork();
            }
        }

        public void AgentHitByProjectile(Agent agent, Entity source, EntityBodyId bodyId, Vector3 position)
        {
       
        }

        public void agent_HitCollector(Agent agent, Agent source, Bones bone, bool isHitbox,
            Vector3 position)
        {
        }

        /// <summary>
        /// Proceeds input on client
        /// </summary>
        internal void ClientInput(float time)
        {
            // Wheel up switches forward and wheel down backward, but only when the current handler
            // can start a new action; otherwise the input falls through to
            // SpecificCombat.ClientInput.
            if (InputHandler.MouseDelta.Z > 0 && SpecificCombat.GetHandler(Action).CanStartNewAction)
            {
                // Client-side throttle of one second, for example a switch at 10.0 blocks
                // scrolling until Engine.Time reaches 11.0.
                if (Engine.Time - _data.Combat.LastWeaponSwitch < 1)
                    return;

                if (Network.IsClient)
                {
                    _data.Combat.LastWeaponSwitch = Engine.Time;
                    CombatNetworkMessages.WeaponSwitch.SendToServer(true);
                }
                else
                {
                    // Without the client flag the switch is applied locally, so only the 0.3
                    // second throttle in ReceivedWeaponSwitchMessage applies.
                    ReceivedWeaponSwitchMessage(true);
                }
            }
            else if (InputHandler.MouseDelta.Z < 0 && SpecificCombat.GetHandler(Action).CanStartNewAction)
            {
                if (Engine.Time - _data.Combat.LastWeaponSwitch < 1)
                    return;
                if (Network.IsClient)
                {
                    _data.Combat.LastWeaponSwitch = Engine.Time;
                    CombatNetworkMessages.WeaponSwitch.SendToServer(false);
                }
                else
                {
                    ReceivedWeaponSwitchMessage(false);
                }
            }
            else
            {
                SpecificCombat.ClientInput(time);
            }
        }

        public void ReceivedWeaponSwitchMessage(bool forward)
        {
            // Rejects switches closer than 0.3 seconds, for example last at 5.0 and now 5.2
            // returns without switching.
            if (Engine.Time - LastWeaponSwitch < 0.3) return;
            if (!SpecificCombat.GetHandler(Action).CanStartNewAction)
                return;
            LastWeaponSwitch = Engine.Time;
            // The special action is interrupted and the switch event raised before the inventory
            // changes weapon.
            InterrupSpecialAction();
            BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentSwitchedWeapon(SpecificCombat.Agent);
            
            if (forward)
                (SpecificCombat.Agent.Get<HumanAgentData>()).Inventory.SwitchToNextWeapon();
            else
                (SpecificCombat.Agent.Get<HumanAgentData>()).Inventory.SwitchToPreviousWeapon();
        }

        /// <summary>
        /// Set the intended action of the agent to the angle
        /// </summary>
        /// <param name="action">Specified attack</param>
        /// <param name="angle">The angle of the attack</param>
        public void SetIntendedAction(CombatAction action, int angle = -1)
        {

            // With an angle both action and angle are replaced; with -1 only the action is,
            // keeping the previous IntendedAngle.
            if (angle != -1)
            {
                if (IntendedAction != action || IntendedAngle != angle)
                {
                    IntendedAction = (action);
                    IntendedAngle = angle;
                }
            }
            else if (IntendedAction != action)
            {
                IntendedAction = (action);
            }
            
            IntendedActionSetTime = Sdk.Internals.World.Time;
            // The message carries the angle argument as passed, which may be -1, not
            // IntendedAngle.
            if (Network.IsClient)
                CombatNetworkMessages.SendCombatMoveAngle.SendToServerUnreliable(default(MessageReliability), 0.30f,
                    IntendedAction, angle);
        }

        public void HandleHits()
        {
            // At most one stored melee hit is processed per call, with Item1's processor receiving
            // this agent as the hit target.
            if (Hit != null)
            {
                Hit.Item1.Get<HumanAgentData>()
                    .Combat.SpecificCombat.MeleeHitProcessor.AgentHit(Hit.Item1, _agent, Hit.Item4,Hit.Item2, Hit.Item3);
            }
            Hit = null;
            if (_projectileHitCollection != null)
            {
                var sources = _projectileHitCollection.Select(tuple => tuple.Item1).Distinct();
                foreach (Entity distinctSource in sources)
                {
                    List<Tuple<Entity, EntityBodyId, Vector3>> list = _projectileHitCollection.Where(tuple => tuple.Item1 == distinctSource).ToList();
                }
                _projectileHitCollection = null;
            }
        }

        public void UpdateAgentCombat(float time)
        {
            // While dead, the specific combat is not updated; the body is instead moved by the
            // death animation's progress on channel 0.
            if (Action == CombatAction.Dead)
            {
                // Any transform with all coordinates at or below zero stops the slide, which
                // covers the Identity default and the (-1,-1,-1) ladder marker.
                if (_startDeath.Translation.X <= 0f && _startDeath.Translation.Y <= 0f &&
                    _startDeath.Translation.Z <= 0f)
                    return;

                var animIndex = _agent.GetAction(0);
                float actionProgress = _agent.GetActionProgress(0);
                // Once the animation completes the body stays where the last blend left it.
                if (actionProgress >= 1f)
                    return;

                // The end point is one Right vector from the start, snapped to the ground, and the
                // position is blended by progress, so at 0.5 the agent is halfway there.
                Transform position = _startDeath.Translate(_startDeath.Right);

                position = TransformHelper.GetAlignedToGround(position, true);

                position = TransformHelper.MergeTransform(_startDeath, position, actionProgress);

                _agent.Position = position;

                // Past 70 percent progress, movement physics is turned off so the body settles
                // where the blend puts it.
                if (actionProgress > 0.7f)
                    _agent.MovementPhysics = false;

                Transform userTransformMult =
                    TransformHelper.MergeTransform(Transform.Identity, DeadTransform, actionProgress);

                _agent.UserTransform = userTransformMult;
            }
            else
            {
                SpecificCombat?.UpdateCombat(time);
            }

            // The shield is hidden only during a Special action and shown again afterwards; the
            // flag checks avoid repeating the call every tick.
            var first = AgentExtension.Get<HumanAgentData>(_agent);

            if (first == null) return;
            if (Action == CombatAction.Special&&!first.ShieldInvisible)
                first.SetShieldInvisible();
            else if (Action != CombatAction.Special&& first.ShieldInvisible)
                first.SetShieldVisable();
        }

        private void StartLadderSink(Prop prop, bool interrupted)
        {
            // An interrupted action leaves the prop as it is; otherwise the prop gets a rotation
            // animation.
            if (interrupted) return;
            
                BelroTo.Game.LogicPropAnimation.SetRotation(prop, 3.0f, new Vector3(0.0f, -90.0f, 0.0f), 2.5f, new Vector3(1f, 0f, 0f),
                    9.8f);

        }

        public void SetUndefinedSpecialAction(CombatAction action, int angle = -1, int type = 0)
        {
            // A -1 angle is replaced by the current Angle, which again requires SpecificCombat.
            if (angle == -1)
            {
                angle = Angle;
            }
        }

        /// <summary>
        /// Try to get the movement from the list of movements specific to the weapon type (looking at the data)
        /// </summary>
        /// <param name="p">The movement intended</param>
        /// <returns>The agent action</returns>
        private AgentAction GetAnim(String p)
        {
            // Looks the name up in the movement table of the current CombatType; on a miss it
            // shows a GUI message and returns null.
            if (WeaponData.Weapons[CombatType].MovementReference.ContainsKey(p))
                return WeaponData.Weapons[CombatType].MovementReference[p];
            Gui.Message("Error: animation not found: " + p);
            return null;
        }

        private void RemoveCollision()
        {
            // Uses the body of the weapon's first part, cast to SimplePartInstance, then calls
            // SetPhysics on every part of every inventory item that holds that body.
            AbstractWeaponInstance weapon = _data.Inventory.WeaponEquipped;
            if (weapon == null)
                return;

            EntityBodyId body = ((SimplePartInstance) weapon.Parts[0]).BodyId;
            foreach (AbstractItemInstance item in _data.Inventory.AllItems)
            {
                foreach (AbstractPartInstance part in item.Parts)
                {
                    if (part.HasBody(body))
                        part.SetPhysics(_agent, true, PhysicsObjectFlags.None);
                }
            }
        }

        /// <summary>
        /// Keeps the local flags and the agent data's weapon collision in step; Die calls it with
        /// false, false.
        /// </summary>
        private void SetWeaponCollision(bool physics, bool register)
        {
            PhysicsActive = register;
            PhysicsPassive = physics;
            ActiveWeapon = register;
            _data.SetWeaponCollision(physics, register);
        }

        internal void SetCombatType()
        {
            // The previous type is kept to choose between an unsheathing animation and going
            // straight to idle.
            WeaponType oldType = CombatType;
            AbstractWeaponInstance weapon = _agent.Get<HumanAgentData>().Inventory.WeaponEquipped;
            ShieldInstance shield = _agent.Get<HumanAgentData>().Inventory.ShieldEquipped;
            _data.Combat.IntendedAction = CombatAction.Null;
            if (weapon != null)
            {
                if (shield != null)
                {
                    // With a shield the weapon type becomes its shield variant; without one, Spear
                    // is folded into Polearm.
                    CombatType = weapon.WeaponType.WithShield();
                }
                else
                {
                    CombatType = weapon.WeaponType;
                    if (CombatType == WeaponType.Spear)
                        CombatType = WeaponType.Polearm;
                }

                if (CombatType == WeaponType.Unarmed)
                {
                    SpecificCombat = new UselessAgentCombat(_agent);
                }
                else
                {
                    if (CombatType.Equals(WeaponType.Bow))
                    {
                        SpecificCombat = new BowAgentCombat(_agent);
                    }
                    else if (CombatType.Equals(WeaponType.Crossbow))
                    {
                        SpecificCombat = new CrossbowAgentCombat(_agent);
                    }
                    else if (CombatType.Equals(WeaponType.OneHandShield) || CombatType.Equals(WeaponType.SpearShield))
                    {
                        SpecificCombat = new MainShieldAgentCombat(_agent);
                        // Unsheathing plays when moving from a type without the same weapon drawn,
                        // for example Bow to OneHandShield; moving from OneHand to OneHandShield
                        // goes straight to idle unless SupressAnimationsForBarracks returns true.
                        if (Gamemode.SupressAnimationsForBarracks() ||
                            SpecificCombat != null && !oldType.Equals(WeaponType.TwoHand) &&
                            !oldType.Equals(WeaponType.Polearm) && !oldType.Equals(WeaponType.OneHand) &&
                            !oldType.Equals(WeaponType.Spear))
                        {
                            SpecificCombat.GetHandler<UnsheathingHandler>(CombatAction.Unsheathing)
                                .StartUnsheathing();
                        }
                        else
                        {
                            SpecificCombat.SetIdleAction();
                        }
                    }
                    else if (CombatType.Equals(WeaponType.TwoHand) || CombatType.Equals(WeaponType.Polearm) ||
                             CombatType.Equals(WeaponType.OneHand) ||
                             CombatType.Equals(WeaponType.Spear))
                    {
                        SpecificCombat = new MainAgentCombat(_agent);
                        // Mirror of the shield case: moving from a shield type to a plain melee
                        // type goes straight to idle, any other origin unsheathes.
                        if (Gamemode.SupressAnimationsForBarracks() ||
                            SpecificCombat != null && !oldType.Equals(WeaponType.OneHandShield) &&
                            !oldType.Equals(WeaponType.SpearShield))
                        {
                            SpecificCombat.GetHandler<UnsheathingHandler>(CombatAction.Unsheathing)
                                .StartUnsheathing();
                        }
                        else
                        {
                            SpecificCombat.SetIdleAction();
                        }

                    }

                    else
                    {
                        // Any other type throws, leaving IntendedAction at Null because the final
                        // reset below is never reached.
                        throw new Exception("Unimplemented combat type");
                    }
                }
            }
            else
            {
                CombatType = WeaponType.Unarmed;
                SpecificCombat = new UselessAgentCombat(_agent);
            }

            _data.Combat.IntendedAction = CombatAction.Idle;
        }

        public void Die(AgentAction deathAnim = null)
        {
            // An active special action is interrupted first so its subscribers react before the
            // death sequence.
            if (Action == CombatAction.Special)
            {
                InterrupSpecialAction();
            }

            if (BelroTo.Game.Name == "Development")
                _agent.Player = null;

            // A ladder restriction gives a ladder-specific death: AgentPos moves by 0.58 times
            // channel 0 progress, for example 0.29 at half progress, and the marker transform
            // blocks the ground slide.
            if (BelroTo.Game.LogicMovement != null && BelroTo.Game.LogicMovement.GetAgentRestriction(_agent) != null)
            {
                _agent.MovementPhysics = false;
                ((MovementRestrictionLadder) BelroTo.Game.LogicMovement.GetAgentRestriction(_agent)).AgentPos +=
                    0.58f * _agent.GetActionProgress(0);
                SetWeaponCollision(false, false);
                // The (-1,-1,-1) marker, kept below, stops the ground slide in UpdateAgentCombat.
                _startDeath = new Transform(new Vector3(-1, -1, -1));
                SuperKludge.PlayAgentAction(_agent, 0, "FighterSpecialLadderClimbDeath");
            }
            else
            {
                // Channels 0 and 1 are sped up and cancelled, and a given death animation is then
                // played on channels 0, 1 and 2.
                _agent.SetActionSpeed(0, 100f);
                _agent.CancelAction(0);
                _agent.SetActionSpeed(1, 100f);
                _agent.CancelAction(1);

                if (deathAnim != null)
                {
                    _agent.PlayAction(0, deathAnim);
                }

                if (deathAnim != null)
                {
                    _agent.PlayAction(1, deathAnim);
                }

                if (deathAnim != null)
                {
                    _agent.PlayAction(2, deathAnim);
                }
            }

            // Collision is removed from the weapon's body in every item and from the agent data
            // before the death sounds play.
            RemoveCollision();
            SetWeaponCollision(false, false);

            SoundSystem.PlaySound("polearm_impact_flesh", _agent);

            SoundSystem.PlaySound("male_death", _agent);

            // Only non-ladder deaths record the current position as the slide start, so the ladder
            // marker set above is kept.
            if (BelroTo.Game.LogicMovement == null || BelroTo.Game.LogicMovement.GetAgentRestriction(_agent) == null)
                _startDeath = _agent.Position;
            // The ground alignment computed here becomes the target of the tilt blended in by
            // UpdateAgentCombat.
            DeadTransform = TransformHelper.GetAgentAlignmentToGround(_agent, 0.3f, 0.3f);

            SpecificCombat.Die();
        }
        /// <summary>
        /// Only raises the event; nothing happens when no handler is attached.
        /// </summary>
        public void InterrupSpecialAction()
        {
            SpecialActionInterrupted?.Invoke();
        }
    }
}
