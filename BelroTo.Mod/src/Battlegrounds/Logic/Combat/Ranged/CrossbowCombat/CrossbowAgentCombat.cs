/*
 * Drives one agent's crossbow combat on top of the shared weapon-combat base. SetActionByAnimation
 * maps the playing animation to a CombatAction, and each update dispatches that action to its
 * handler and then relaxes sprint and jump restrictions. On the client, ClientInput turns input
 * presses and releases into intended actions and switches an aiming camera on and off. The camera
 * callback registered with Camera.CustomCamera fades between the normal view and a view built from
 * hand bones, hiding head models while the view is close. The bolt visuals keep their model
 * instance ids in fields, so repeated adds or removes do nothing, and Destroy undoes the camera,
 * head and model changes.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Sdk.Internals;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat
{
    internal class CrossbowAgentCombat : AbstractWeaponSpecificCombat<CrossbowCombatSystem, CrossbowWeaponSystem, CrossbowAgentCombat, CrossbowHitProcessor,RangedHitProcessor>
    {
        /// <summary>
        /// Offsets along the right-hand bone's forward, up and right axes, in that order, used to
        /// place the aiming view in ProcessFirstPersonCamera; they are static and settable, so a
        /// change affects every crossbow agent at once.
        /// </summary>
        public static float _a { get; set; } = -0.27f;
        public static float _b { get; set; } = 0.15f;
        public static float _c { get; set; } = 0f;

        /// <summary>
        /// _a2, _b2 and _c2 form the local position of the bolt on the crossbow in
        /// AddBoltToCrossbowVisual; _a3, _b3 and _c3 are the extra up, right and forward rotations
        /// applied to the hand view in ProcessFirstPersonCamera.
        /// </summary>
        public static float _a2 { get; set; } = 0f;
        public static float _b2 { get; set; } = 0f;
        public static float _c2 { get; set; } = 0.05f;
        public static float _a3 { get; set; } = 0f;
        public static float _b3 { get; set; } = 0f;
        public static float _c3 { get; set; } = 0f;

        /// <summary>
        /// Field of view reached when the aiming camera has fully faded in, unless the key checked
        /// in ProcessFirstPersonCamera is held.
        /// </summary>
        private readonly float _archerFOV = 60.0f;
        /// <summary>
        /// Model instance ids stay Invalid while nothing is attached; the add and remove methods
        /// test them, so a second add or remove in a row does nothing.
        /// </summary>
        private EntityModelId _boltHandModelId = EntityModelId.Invalid;
        private EntityModelId _boltChargedModelId = EntityModelId.Invalid;
        private EntityModelId additional_xbow_id = EntityModelId.Invalid;
        /// <summary>
        /// Starts true; DespawnHeadAttachments and SpawnHeadAttachments flip it and return early
        /// when it already has the value they would set.
        /// </summary>
        private bool _headAttachmentsSpawned = true;
        public bool StringPulled;
        /// <summary>
        /// Used for bending in the three aim states instead of the base weights; it is static, so
        /// one table is shared by every crossbow agent.
        /// </summary>
        public static Dictionary<int, float> RangedBendingWeights = new Dictionary<int, float>
        {
            { (int)Bones.Clavicle_R, 0.04f },
            { (int)Bones.Clavicle_L, 0.04f },
            { (int)Bones.UpperArm_L, 0.04f },
            { (int)Bones.UpperArm_R, 0.4f },
            { (int)Bones.Forearm_L, 0.4f },
            { (int)Bones.Forearm_R, 0.4f },
            { (int)Bones.Hand_D_L, 0.4f },
            { (int)Bones.Hand_U_L, 0.04f },
            { (int)Bones.Hand_U_R, 0.04f },
        };
        /// <summary>
        /// _bowCam says whether the aiming camera is wanted; _bowCamTime is when it last switched,
        /// and the fade in ProcessFirstPersonCamera is measured from it.
        /// </summary>
        private bool _bowCam;
        private float _bowCamTime;
        private const float BowCamFadeTime = 0.25f;
        /// <summary>
        /// Time the bolt on the crossbow was last removed; after aiming ends, the view fades from
        /// last_xbow_view to the hand view over VIEW_FADE_TIME, measured from this moment.
        /// </summary>
        private float bolt_removed_time;
        /// <summary>
        /// Aiming view saved on every camera frame while aiming, so the fade-out starts from where
        /// the view last was.
        /// </summary>
        private Transform last_xbow_view;
        private const float VIEW_FADE_TIME = 0.5f;

        public CrossbowAgentCombat(Agent agent)
            : base(agent)
        {
            // Enables movement physics and puts the idle handler into its idle state; breathing
            // plays only on a client outside the barracks mode, and only for the locally
            // controlled agent.
            Agent.MovementPhysics = true;

            var idleHandler = GetHandler<CrossbowIdleHandler>(CombatAction.Idle);
            idleHandler.SetIdle();

            if (!Game.IsDedicatedServer && !(My.Gamemode is BarracksGameMode))
            {
                if (Agent == Network.Network.MyPlayer?.Agent)
                {
                    SoundTrigger.PlayAgentBreathing(
                        SoundRules.SoundRuleDict["_Breathing"].GetSound(),
                        null);
                }
            }
        }

        #region Plain Properties

        public override CombatType SpecificCombatType => CombatType.Ranged;
        public override CombatAttackMove GetAttackMove { get; }
        public override CrossbowCombatSystem CombatSystem => WeaponData.CrossbowCombatSystem;

        /// <summary>
        /// During AttackHold, AttackReady and AttackRelease the shared ranged table is used; any
        /// other action falls back to the base weights.
        /// </summary>
        public override Dictionary<int, float> BendingBonesWeight
        {
            get
            {
                if (Action == CombatAction.AttackHold ||
                    Action == CombatAction.AttackReady ||
                    Action == CombatAction.AttackRelease) return RangedBendingWeights;
                return BendingWeights;
            }
        }

        /// <summary>
        /// True only when both aim offset tables were loaded and the agent is in one of the three
        /// aim states, the same case that GetTargetBoneRotation handles itself.
        /// </summary>
        public override bool UseLocalBendingRotations =>
            WeaponSystem.AimUpBones != null && WeaponSystem.AimDownBones != null && (Action == CombatAction.AttackHold ||
                                                                                     Action == CombatAction.AttackReady ||
                                                                                     Action == CombatAction.AttackRelease);

        /// <summary>
        /// Positive angles blend from identity toward the bone's aim-up rotation and negative ones
        /// toward its aim-down rotation by the absolute value, so with angle -0.3 the aim-down pose
        /// is applied at 0.3. Bones missing from the table get identity; outside the aim states, or
        /// without both tables, the base rotation is used.
        /// </summary>
        public override Quaternion GetTargetBoneRotation(int bone, float angle)
        {
            if (WeaponSystem.AimUpBones != null && WeaponSystem.AimDownBones != null)
                if (Action == CombatAction.AttackHold ||
                    Action == CombatAction.AttackReady ||
                    Action == CombatAction.AttackRelease)
                {
                    if (angle > 0.0f)
                    {
                        if (WeaponSystem.AimUpBones.TryGetValue(bone, out var aimUpRotation))
                            return Quaternion.Identity.NLerp(aimUpRotation, angle);
                        return Quaternion.Identity;
                    }

                    if (WeaponSystem.AimDownBones.TryGetValue(bone, out var aimDownRotation))
                        return Quaternion.Identity.NLerp(aimDownRotation, -angle);
                    return Quaternion.Identity;
                }

            return base.GetTargetBoneRotation(bone, angle);
        }

        #endregion

        #region UpdatingLogic

        protected override void UpdateWeaponSpecificCombat(float time)
        {
            // Progress comes from the action on channel 1, the same channel ClientInput checks for
            // AttackReady.
            Progress = Agent.GetActionProgress(1);
            
            GetHandler(Action).Update(time);
            // These run after the handler update, so the sprint and jump bits cleared here stay
            // cleared even if the handler set them. Sprint is allowed during release, while the
            // aiming camera is on, and in the pulling, nocking and aim states; jump is allowed
            // only while nocked.
            if (Action == CombatAction.AttackRelease || _bowCam)
                AgentExtension.Get<HumanAgentData>(Agent).ControlFlags &= ~AgentControlFlags.DisableSprint;
            if (Action == CombatAction.RangedNocked)
                AgentExtension.Get<HumanAgentData>(Agent).ControlFlags &= ~AgentControlFlags.DisableJump;

            if (Action == CombatAction.RangedPulling ||
                Action == CombatAction.AttackHold ||
                Action == CombatAction.RangedNocking ||
                Action == CombatAction.RangedUnNocking ||
                Action == CombatAction.AttackReady)
                AgentExtension.Get<HumanAgentData>(Agent).ControlFlags &= ~AgentControlFlags.DisableSprint;
        }

        #endregion

        #region Attacks

        /// <summary>
        /// Checks run in order and the first match wins, so hurt and death animations take priority
        /// over weapon animations. A null animation gives Null, and an animation matching nothing
        /// leaves Action unchanged.
        /// </summary>
        public override void SetActionByAnimation(AgentAction animation)
        {
            if (animation == null)
            {
                Action = CombatAction.Null;
                return;
            }

            var list = WeaponData.Weapons[WeaponType];
            if (HitAnimations.HurtAnimations.Contains(animation))
            {
                Action = CombatAction.Hurt;
                return;
            }

            if (HitAnimations.DeathAnimations.Contains(animation))
            {
                Action = CombatAction.Dead;
                return;
            }

            if (animation == WeaponSystem.AttackHold)
            {
                Action = CombatAction.AttackHold;
                return;
            }

            if (animation == WeaponSystem.AttackReady)
            {
                Action = CombatAction.AttackReady;
                return;
            }

            if (animation == WeaponSystem.AttackRelease)
            {
                Action = CombatAction.AttackRelease;
                return;
            }

            if (animation == WeaponSystem.AttackReturn)
            {
                Action = CombatAction.AttackReturn;
                return;
            }

            if (animation == WeaponSystem.Nocking)
            {
                Action = CombatAction.RangedNocking;
                return;
            }

            // Both nocking animations map to the same RangedNocking action.
            if (animation == WeaponSystem.NockingFromHold)
            {
                Action = CombatAction.RangedNocking;
                return;
            }

            if (animation == WeaponSystem.Pulling)
            {
                Action = CombatAction.RangedPulling;
                return;
            }

            if (animation == WeaponSystem.UnNocking)
            {
                Action = CombatAction.RangedUnNocking;
                return;
            }

            if (animation == WeaponSystem.Nocked)
            {
                Action = CombatAction.RangedNocked;
                return;
            }

            if (animation == WeaponSystem.AttackHold)
            {
                Action = CombatAction.AttackHold;
                return;
            }

            if (animation == WeaponSystem.Kick)
            {
                Action = CombatAction.Kick;
                return;
            }

            if (animation == WeaponSystem.KickStagger)
            {
                Action = CombatAction.KickedStagger;
                return;
            }

            if (animation == WeaponSystem.Bash)
            {
                Action = CombatAction.Bash;
                return;
            }

            if (animation == WeaponSystem.BashStagger)
            {
                Action = CombatAction.BashedStagger;
                return;
            }

            if (animation == WeaponSystem.KickStaggerRecover)
            {
                Action = CombatAction.KickStaggerRecover;
                return;
            }

            if (animation == WeaponSystem.BashStaggerRecover)
            {
                Action = CombatAction.BashStaggerRecover;
                return;
            }

            // Any animation registered as a special action maps to Special.
            if (SpecialActionHandler.SpecialActions.ContainsValue(animation))
            {
                Action = CombatAction.Special;
                return;
            }

            if (animation == WeaponSystem.Idle) Action = CombatAction.Idle;
        }

        #endregion

        #region OtherMovement

        /// <summary>
        /// Turning is linear in the three aim states.
        /// </summary>
        public override bool LinearTurning =>
            Action == CombatAction.AttackReady || Action == CombatAction.AttackRelease ||
            Action == CombatAction.AttackHold;

        #endregion

        #region Client

        /// <summary>
        /// The aiming camera starts once channel 1 plays AttackReady at 75% progress or more. Once
        /// started, it stays on through hold and release, and leaving the aim states ends it.
        /// </summary>
        public override bool ClientInput(float time)
        {
            var agentCombat = AgentExtension.Get<HumanAgentData>(Agent).Combat;
            if (agentCombat.Action == CombatAction.AttackReady ||
                agentCombat.Action == CombatAction.AttackRelease ||
                agentCombat.Action == CombatAction.AttackHold)
            {
                if (Agent.GetAction(1) == WeaponSystem.AttackReady && Agent.GetActionProgress(1) >= 0.75f)
                    StartCrossbowCam();
            }
            else
            {
                EndCrossbowCam();
            }

            // Inputs are compared with last frame's values, so only presses and releases act. An
            // attack press wins over a defend press. Releasing attack clears the intent only if
            // defend isn't held, and releasing defend clears it too. For example, with attack held
            // and defend newly pressed, the result is DefendRaise.
            var attack = PlayerControl.Attack;
            var prevAttack = agentCombat.PrevAttack;
            var defend = PlayerControl.Defend;
            var prevDefend = agentCombat.PrevDefend;
            var kick = PlayerControl.Kick;
            var prevKick = agentCombat.PrevKick;
            var bash = PlayerControl.Bash;
            var prevBash = agentCombat.PrevBash;

            if (attack && !prevAttack)
                agentCombat.SetIntendedAction(CombatAction.AttackReady, -1);
            else if (defend && !prevDefend)
                agentCombat.SetIntendedAction(CombatAction.DefendRaise, -1);
            else if (!attack && prevAttack && !defend)
                agentCombat.SetIntendedAction(CombatAction.Null, -1);
            else if (!defend && prevDefend)
                agentCombat.SetIntendedAction(CombatAction.Null, -1);

            // Kick and bash are checked in a separate chain, so a kick or bash press calls
            // SetIntendedAction a second time in the same frame as an attack or defend edge.
            if (kick && !prevKick)
                agentCombat.SetIntendedAction(CombatAction.Kick, -1);
            else if (bash && !prevBash)
                agentCombat.SetIntendedAction(CombatAction.Bash, -1);

            // Stored after all checks so the next call sees this frame's state.
            agentCombat.PrevAttack = attack;
            agentCombat.PrevDefend = defend;
            agentCombat.PrevKick = kick;
            agentCombat.PrevBash = bash;
            return true;
        }

        /// <summary>
        /// Turns aiming off and restarts the fade timer; the camera callback stays registered until
        /// the fade-out is complete and then removes itself.
        /// </summary>
        public void EndCrossbowCam()
        {
            if (_bowCam)
            {
                _bowCam = false;
                _bowCamTime = (float)World.Time;
                Camera.AimingCamera = false;
            }
        }

        private void StartCrossbowCam()
        {
            if (!_bowCam)
            {
                _bowCam = true;
                _bowCamTime = (float)World.Time;
                // Removing before adding keeps the callback registered only once, even if it is
                // still attached from a camera that is fading out.
                Camera.CustomCamera -= ProcessFirstPersonCamera;
                Camera.CustomCamera += ProcessFirstPersonCamera;
                Camera.AimingCamera = true;
            }
        }

        /// <summary>
        /// Returns null for any agent other than the local player's, except offline with a valid
        /// agent id. Otherwise it builds two views: one offset from the right-hand bone, and one
        /// from the left clavicle looking along the right hand.
        /// </summary>
        private Transform? ProcessFirstPersonCamera(Transform originalCamera, float frameTime)
        {
            if (!Gamemode.ModeIsOffline() || Agent.Id == -1)
                if (Network.Network.MyPlayer?.Agent == null || Network.Network.MyPlayer.Agent != Agent)
                    return null;

            var xbowViewTransform = Agent.GetBonePosition((int)Bones.Hand_U_R);
            xbowViewTransform = xbowViewTransform.Translate(xbowViewTransform.Forward * _a);
            xbowViewTransform = xbowViewTransform.Translate(xbowViewTransform.Up * _b);
            xbowViewTransform = xbowViewTransform.Translate(xbowViewTransform.Right * _c);

            var handViewTransform = Agent.GetBonePosition((int)Bones.Clavicle_L);
            handViewTransform = handViewTransform.Translate(handViewTransform.Forward * 0.05f);
            handViewTransform = handViewTransform.Translate(handViewTransform.Up * -0.08f);
            handViewTransform = handViewTransform.Translate(handViewTransform.Right * 0.1f);
            handViewTransform = handViewTransform.LookTo(Agent.GetBonePosition((int)Bones.Hand_U_R).Forward);
            handViewTransform = handViewTransform.RotateUp(_a3);
            handViewTransform = handViewTransform.RotateRight(_b3);
            handViewTransform = handViewTransform.RotateForward(_c3);

            // camFac rises from 0 to 1 over BowCamFadeTime after the last switch, so 0.1 s after
            // aiming starts it is 0.4. When aiming has ended it is inverted, so 0.1 s after ending
            // it is 0.6. Once the raw value reaches 1, the callback unsubscribes.
            var camFac = Mathf.Saturate((float)(World.Time - _bowCamTime) / BowCamFadeTime);
            if (!_bowCam)
            {
                if (camFac >= 1.0f)
                    Camera.CustomCamera -= ProcessFirstPersonCamera;
                camFac = 1.0f - camFac;
            }

            if (_bowCam)
            {
                // The height is raised to at least the normal camera's. The clamped and unclamped
                // views are merged by camFac, the same factor as the final blend with the original
                // camera.
                var fixedZ = Mathf.Max(xbowViewTransform.Translation.Z, originalCamera.Translation.Z);
                var xy     = xbowViewTransform.Translation.XY;
                xbowViewTransform =
                    TransformHelper.MergeTransform(
                        xbowViewTransform.ReplaceTranslation(new Vector3(xy, fixedZ)),
                        xbowViewTransform, camFac);
                last_xbow_view = xbowViewTransform;
            }
            else
            {
                // After aiming ends, the view moves from the saved aiming view to the hand view
                // over VIEW_FADE_TIME since the bolt left the crossbow; 0.25 s after removal the
                // factor is 0.5.
                var fixedFreeTime = Mathf.Saturate((float)(World.Time - bolt_removed_time) / VIEW_FADE_TIME);
                xbowViewTransform =
                    TransformHelper.MergeTransform(last_xbow_view, handViewTransform,
                                                   fixedFreeTime);
                var fixedZz = Mathf.Max(xbowViewTransform.Translation.Z, originalCamera.Translation.Z);
                var xy = xbowViewTransform.Translation.XY;
                xbowViewTransform =
                    TransformHelper.MergeTransform(
                        xbowViewTransform.ReplaceTranslation(new Vector3(xy, fixedZz)),
                        xbowViewTransform, camFac);
            }

            // Head models are hidden once the fade-in passes 0.7 (0.175 s after starting) and
            // shown again when the fade-out drops below 0.8 (0.05 s after ending); the flag stops
            // repeated calls.
            if (camFac > 0.7f && _bowCam && _headAttachmentsSpawned)
                DespawnHeadAttachments();

            if (camFac < 0.8f && !_bowCam && !_headAttachmentsSpawned)
                SpawnHeadAttachments();

            var transform = TransformHelper.MergeTransform(originalCamera, xbowViewTransform, camFac);
            // The field of view blends linearly: with a configured 90 and camFac 0.5, the result
            // is 0.5*90 + 0.5*60 = 75. Holding key code 160 uses 30 instead of 60.
            var fov = Input.KeyDown((KeyCode)160) ? 30.0f : _archerFOV;
            var cameraFieldOfView = ManualConfig.MyConfig.CameraFieldOfView * (1.0f - camFac) + fov * camFac;

            // The camera is set here directly with a near plane of 0.05, and the computed view is
            // also returned.
            World.View.SetCamera(transform, cameraFieldOfView, 0.05f,
                                 ManualConfig.MyConfig.CameraViewDistanceFar);
            return xbowViewTransform;
        }

        /// <summary>
        /// Skipped on a dedicated server or when the head is already hidden; head armor is
        /// despawned only if the inventory has a head slot entry.
        /// </summary>
        private void DespawnHeadAttachments()
        {
            if (Game.IsDedicatedServer || !_headAttachmentsSpawned) return;

            AgentExtension.Get<HumanAgentData>(Agent).AgentBodyParts[BodyParts.Head].Despawn(Agent);

            if (AgentExtension.Get<HumanAgentData>(Agent).Inventory.Armor.ContainsKey(ArmorSlot.Head))
                AgentExtension.Get<HumanAgentData>(Agent).Inventory.Armor[ArmorSlot.Head].Despawn();

            _headAttachmentsSpawned = false;
        }

        private void SpawnHeadAttachments()
        {
            if (Game.IsDedicatedServer || _headAttachmentsSpawned) return;

            AgentExtension.Get<HumanAgentData>(Agent).AgentBodyParts[BodyParts.Head].Spawn(Agent);
            if (AgentExtension.Get<HumanAgentData>(Agent).Inventory.Armor.ContainsKey(ArmorSlot.Head))
                AgentExtension.Get<HumanAgentData>(Agent).Inventory.Armor[ArmorSlot.Head].Spawn();
            _headAttachmentsSpawned = true;
        }

        #endregion

        #region UnimplementedMethods

        /// <summary>
        /// These give no reaction to action changes and no balance restoration, and block quality
        /// is 0 with both block outputs false.
        /// </summary>
        protected override void OnActionChanged(CombatAction action, AgentAction debugAnimationHack)
        {
        }

        public override float BalanceRestoringModifier()
        {
            return 0;
        }

        public override float CalculateBlockQuality(HumanAgentData originData,
                                                    Bones                 bone,
                                                    bool                  isHitbox,
                                                    Vector3               connectPosition,
                                                    out bool              mathBlock,
                                                    out bool              physBlock)
        {
            mathBlock = physBlock = false;
            return 0.0f;
        }

        /// <summary>
        /// Stagger and hurt reactions are forwarded to the handler registered for the matching
        /// action.
        /// </summary>
        protected override void ReceivedKickStaggeringInternal(float progressToCancel, float strength,
                                                               Vector3 direction)
        {
            var handler = GetHandler<CrossbowKickStaggerHandler>(CombatAction.KickedStagger);
            handler.StartStagger(progressToCancel, strength, direction);
        }

        protected override void ReceivedBashStaggeringInternal(float progressToCancel, float strength,
                                                               Vector3 direction)
        {
            var handler = GetHandler<CrossbowBashStaggerHandler>(CombatAction.BashedStagger);
            handler.StartStagger(progressToCancel, strength, direction);
        }

        protected override void ReceivedDamageHitInternal(int damage, AgentAction action)
        {
            var handler = GetHandler<CrossbowHurtHandler>(CombatAction.Hurt);
            handler.StartHurt(damage, action);
        }

        #endregion

        #region Weaponhandling

        /// <summary>
        /// Skipped if a bolt is already in hand or on a dedicated server. Paths are built by
        /// appending the selected projectile type's names to the constant folders. The bolt uses
        /// the first model transform of its in-flight blueprint and is attached to the left hand.
        /// </summary>
        public void AddBoltToHandVisual()
        {
            if (_boltHandModelId != EntityModelId.Invalid || Game.IsDedicatedServer) return;

            var projectileGroup = AgentExtension.Get<HumanAgentData>(Agent).Inventory.SelectedProjectile;

            var bp = AssetsHelper.Blueprint(CrossbowSystemConstants.BoltsInFlightBlueprintPath +
                                            projectileGroup.Type.BlueprintName);
            var boltModel =
                AssetsHelper.Model(CrossbowSystemConstants.BoltsModelPath + projectileGroup.Type.ModelName);

            _boltHandModelId =
                Agent.Entity.AddAnimatedModelInstance(boltModel, (int)Bones.Hand_U_L, bp.GetModelTransform(0));
        }

        public void RemoveBoltFromHandVisual()
        {
            if (_boltHandModelId == EntityModelId.Invalid || Game.IsDedicatedServer) return;

            Agent.Entity.RemoveModelInstance(Agent.Entity.FindModelInstance(_boltHandModelId));
            _boltHandModelId = EntityModelId.Invalid;
        }

        /// <summary>
        /// Hides the equipped crossbow and attaches a new model from its blueprint to the left
        /// hand; the id is kept so RemoveAdditionalCrossbow can remove it.
        /// </summary>
        public void SwitchCrossbowHands()
        {
            AgentExtension.Get<HumanAgentData>(Agent).Inventory.RangedWeapon.Despawn();
            var blueprintModel = AgentExtension.Get<HumanAgentData>(Agent).Inventory.RangedWeapon.Blueprint.CreateModel();
            additional_xbow_id = Agent.Entity.AddAnimatedModelInstance(blueprintModel, (int)Bones.Hand_U_L, Transform.Identity);
        }

        public void RemoveAdditionalCrossbow()
        {
            if (additional_xbow_id == EntityModelId.Invalid || Game.IsDedicatedServer) return;

            Agent.Entity.RemoveModelInstance(Agent.Entity.FindModelInstance(additional_xbow_id));
            additional_xbow_id = EntityModelId.Invalid;
        }


        /// <summary>
        /// Attaches the bolt to the projectile attachment bone at (_a2, _b2, _c2), moved forward by
        /// the blueprint model's translation and given its scaling.
        /// </summary>
        public void AddBoltToCrossbowVisual()
        {
            if (_boltChargedModelId != EntityModelId.Invalid || Game.IsDedicatedServer) return;

            var projectileGroup = AgentExtension.Get<HumanAgentData>(Agent).Inventory.SelectedProjectile;

            var bp = AssetsHelper.Blueprint(CrossbowSystemConstants.BoltsInFlightBlueprintPath +
                                            projectileGroup.Type.BlueprintName);
            var boltModel =
                AssetsHelper.Model(CrossbowSystemConstants.BoltsModelPath + projectileGroup.Type.ModelName);

            var bpModelTransform = bp.GetModelTransform(0);
            _boltChargedModelId = Agent.Entity.AddAnimatedModelInstance(boltModel,
                                                                        (int)Bones.Attach_Projectile,
                                                                        new Transform(new Vector3(_a2, _b2, _c2))
                                                                           .TranslateForward(bpModelTransform
                                                                                                .Translation)
                                                                           .ReplaceScaling(bpModelTransform
                                                                                                .Scaling));
        }

        /// <summary>
        /// Also records the time, which starts the view fade in ProcessFirstPersonCamera.
        /// </summary>
        public void RemoveBoltFromCrossbowVisual()
        {
            if (_boltChargedModelId == EntityModelId.Invalid || Game.IsDedicatedServer) return;

            Agent.Entity.RemoveModelInstance(Agent.Entity.FindModelInstance(_boltChargedModelId));
            _boltChargedModelId = EntityModelId.Invalid;
            bolt_removed_time = (float)World.Time;
        }

        #endregion

        /// <summary>
        /// Restores head models and ends the aiming camera, then removes each visual this class
        /// attached; the guards make each call do nothing if there is nothing to undo.
        /// </summary>
        public override void Destroy()
        {
            SpawnHeadAttachments();
            EndCrossbowCam();
            RemoveBoltFromHandVisual();
            RemoveBoltFromCrossbowVisual();
            RemoveAdditionalCrossbow();
        }

        /// <summary>
        /// Sets the vertex animation time on the first part of the equipped weapon; it does nothing
        /// if the weapon isn't a RangedWeaponInstance or that part isn't a SimplePartInstance.
        /// </summary>
        public void ProcessBowVertexAnimation(float animationProgress = 0)
        {
            ((AgentExtension.Get<HumanAgentData>(Agent).Inventory.WeaponEquipped as RangedWeaponInstance)?.Parts[0]
                as SimplePartInstance)?.SetVertexAnimationTime(Agent, animationProgress);
        }
    }
}
