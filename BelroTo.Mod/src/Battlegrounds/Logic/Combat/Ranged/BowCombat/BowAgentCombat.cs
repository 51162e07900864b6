/*
 * Drives one agent's bow combat each frame. The current animation is mapped back to a combat
 * action, that action's handler is updated, and control flags are cleared while aiming or while an
 * arrow is loaded. On the client it turns edge-triggered player input into intended actions. While
 * the bow is drawn it switches to a first-person aiming camera that blends in and out over a
 * quarter second, hides the head and swaps the arrow model for a half-size one. A draw held too
 * long is released on a timer set by the bow and the archery skill.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;


namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat
{
    internal class BowAgentCombat : AbstractWeaponSpecificCombat<BowCombatSystem, BowWeaponSystem, BowAgentCombat, BowHitProcessor, RangedHitProcessor>
    {
        /// <summary>
        /// Bending weights per bone, returned by BendingBonesWeight only during AttackHold,
        /// AttackReady and AttackRelease.
        /// </summary>
        public static Dictionary<int, float> RangedBendingWeights = new Dictionary<int, float>
        {
            [(int)Bones.elbow_l] = 0.7f,
            [(int)Bones.elbow_r] = 0.7f,
            [(int)Bones.clavicle_l] = 0.04f,
            [(int)Bones.clavicle_r] = 0.04f,
            [(int)Bones.head] = 0.04f,
            [(int)Bones.ankle_r] = 1.2f,
            [(int)Bones.ankle_l] = 1.2f
        };

        /// <summary>
        /// Offsets applied along forward, up and right of bone 15 when building the aiming camera.
        /// </summary>
        public static float _a = 0.01f;
        public static float _b = -0.1f;
        public static float _c = -0.1f;

        /// <summary>
        /// Field of view the aiming camera blends toward, unless the C key picks 45.
        /// </summary>
        readonly float _archerFOV = 60;
        bool _arrowReleased;
        /// <summary>
        /// World time when the bow camera last started or ended. The blend factor grows from it
        /// over BowCamFadeTime.
        /// </summary>
        float _bowCamTime;
        const float BowCamFadeTime = 0.25f;
        /// <summary>
        /// Set when the arrow model is removed. It starts the blend back to the normal view once
        /// first-person mode is off.
        /// </summary>
        float _arrowFiredTime;

        /// <summary>
        /// Invalid means no arrow model is attached. Add and remove check this so there is only one
        /// instance at a time.
        /// </summary>
        EntityModelId _arrowModelId = EntityModelId.Invalid;
        /// <summary>
        /// Starts true because the head and head armor are shown while not aiming.
        /// </summary>
        bool _headAttachmentsSpawned = true;

        /// <summary>
        /// Holds the bone 15 transform up to the moment the arrow is released.
        /// </summary>
        Transform _rHandPos = Transform.Identity;
        public bool ArrowLoaded { get; set; }
        /// <summary>
        /// While true, CheckBowHolding adds frame time toward the limit from DefineBowHoldingTime.
        /// </summary>
        bool _holdingBow;
        float _holdingBowTime;

        bool _bowCam;

        /// <summary>
        /// The agent starts in idle. The breathing sound plays only on a client, outside barracks
        /// mode, and only for the local player's agent.
        /// </summary>
        public BowAgentCombat(Agent agent) : base(agent)
        {
            Agent.MovementPhysics = true;
            GetHandler<BowIdleHandler>(CombatAction.Idle).SetIdle();

            if (!Game.IsDedicatedServer)
            {
                if (!(My.Gamemode is BarracksGameMode))
                {
                    if (Agent == Network.MyPlayer?.Agent)
                        SoundTrigger.PlayAgentBreathing(SoundRules.SoundRuleDict["_Breathing"].GetSound(), Agent);
                }
            }
        }

        public override CombatType SpecificCombatType => CombatType.Ranged;
        public override CombatAttackMove GetAttackMove { get; }
        public override BowCombatSystem CombatSystem => WeaponData.BowCombatSystem;

        private Vector3 positionOffset = new Vector3(-0.04869f, 0.013f, -0.006f); // attach to the bone

        /// <summary>
        /// Aiming actions use the ranged bone weights; all other actions use the base weights.
        /// </summary>
        public override Dictionary<int, float> BendingBonesWeight
        {
            get
            {
                if (Action == CombatAction.AttackHold || Action == CombatAction.AttackReady ||
                    Action == CombatAction.AttackRelease)
                    return RangedBendingWeights;

                return BendingWeights;
            }
        }

        protected override void UpdateWeaponSpecificCombat(float time)
        {
            // Progress is read from animation channel 1 before the handler update, so the handler
            // sees this frame's value.
            Progress = Agent.GetActionProgress(1);
            GetHandler(Action).Update(time);

            CheckBowHolding(time);

            // Releasing or aiming in first person clears the Combat control flag; a loaded arrow
            // also clears Moves.
            if (Action == CombatAction.AttackRelease || _bowCam)
            {
                Agent.Get<HumanAgentData>().ControlFlags &= ~AgentControlFlags.Combat;
            }

            if (ArrowLoaded)
            {
                Agent.Get<HumanAgentData>().ControlFlags &= ~AgentControlFlags.Moves;
            }

            if (Action == CombatAction.RangedPulling || Action == CombatAction.AttackHold || Action == CombatAction.RangedNocking ||
                Action == CombatAction.RangedUnNocking || Action == CombatAction.AttackReady)
            {
                Agent.Get<HumanAgentData>().ControlFlags &= ~AgentControlFlags.Combat;
            }
        }

        /// <summary>
        /// Maps the playing animation to a combat action by checking in order: hurt and death lists
        /// first, then each bow animation field. An animation that matches nothing leaves Action as
        /// it was.
        /// </summary>
        public override void SetActionByAnimation(AgentAction animation)
        {
            if (animation == null)
            {
                Action = CombatAction.Null;
                return;
            }

            var weaponName = WeaponData.Weapons[WeaponType];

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

            // Nocking from hold maps to the same action as ordinary nocking.
            if (animation == WeaponSystem.NockingFromHold)
            {
                Action = CombatAction.RangedNocking;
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

            if (SpecialActionHandler.SpecialActions.ContainsValue(animation))
            {
                Action = CombatAction.Special;
                return;
            }

            // Idle is checked last, after special actions.
            if (animation == WeaponSystem.Idle)
                Action = CombatAction.Idle;
        }

        public bool FirstPersonCamera => _bowCam;
        /// <summary>
        /// Turning is linear only during the aiming actions.
        /// </summary>
        public override bool LinearTurning => Action == CombatAction.AttackReady || Action == CombatAction.AttackRelease ||
                                              Action == CombatAction.AttackHold;

        /// <summary>
        /// Updates the camera and head state from the current action, then turns button transitions
        /// into intended actions. Each Prev value is the button state from the last call, so an
        /// action is queued only on press or release.
        /// </summary>
        public override bool ClientInput(float time)
        {
            var comb = Agent.Get<HumanAgentData>().Combat;

            if (comb.Action == CombatAction.AttackRelease) _arrowReleased = true;

            if (comb.Action == CombatAction.AttackReady || comb.Action == CombatAction.AttackRelease ||
                comb.Action == CombatAction.AttackHold)
            {
                // The first-person camera starts only once the AttackReady animation on channel 1
                // has reached 75 percent.
                if (Agent.GetAction(1) == WeaponSystem.AttackReady && Agent.GetActionProgress(1) >= 0.75f)
                    StartBowCam();
            }
            else
            {
                EndBowCam();
            }

            // Once the agent stops aiming, the head is shown again if it was hidden.
            if (!(comb.Action == CombatAction.AttackReady || comb.Action == CombatAction.AttackHold ||
                  comb.Action == CombatAction.AttackRelease) && !_headAttachmentsSpawned)
                SpawnHeadAttachments();

            var attack = PlayerControl.Attack;
            var prevAttack = comb.PrevAttack;
            var defend = PlayerControl.Defend;
            var prevDefend = comb.PrevDefend;
            var kick = PlayerControl.Kick;
            var prevKick = comb.PrevKick;
            var bash = PlayerControl.Bash;
            var prevBash = comb.PrevBash;

            // A press of attack wins over a press of defend. A release clears the intent only when
            // the other button is not held, so releasing attack while defending keeps the defend
            // intent.
            if (attack && !prevAttack)
                comb.SetIntendedAction(CombatAction.AttackReady);
            else if (defend && !prevDefend)
                comb.SetIntendedAction(CombatAction.DefendRaise);
            else if (!attack & prevAttack && !defend)
                comb.SetIntendedAction(CombatAction.Null);
            else if (!defend & prevDefend && !attack)
                comb.SetIntendedAction(CombatAction.Null);

            // Kick and bash are checked after attack and defend, so a press on the same frame
            // overrides them. Kick wins over bash.
            if (kick && !prevKick) comb.SetIntendedAction(CombatAction.Kick);
            else if (bash && !prevBash) comb.SetIntendedAction(CombatAction.Bash);

            comb.PrevAttack = attack;
            comb.PrevDefend = defend;
            comb.PrevKick = kick;
            comb.PrevBash = bash;

            return true; // always true because we inject this custom input also for AI agents
        }

        /// <summary>
        /// Does nothing unless the bow camera is on. A present arrow model is swapped back to full
        /// size, and the head is shown again.
        /// </summary>
        void EndBowCam()
        {
            if (!_bowCam) return;

            if (_arrowModelId != EntityModelId.Invalid)
            {
                RemoveArrowVisual();
                AddArrowVisual();
            }

            _bowCam = false;
            // Restarting the fade clock here lets ProcessFirstPersonCamera blend the view back
            // out.
            _bowCamTime = (float)World.Time;
            SpawnHeadAttachments();
            Camera.AimingCamera = false;
        }

        /// <summary>
        /// Last first-person transform. The fade-out blends from it toward the normal third-person
        /// aim transform.
        /// </summary>
        Transform last_bow_view;

        const float VIEW_FADE_TIME = 0.25f;

        /// <summary>
        /// Turns on the bow camera once. It resets the release state, swaps in a half-size arrow
        /// and starts the fade-in clock.
        /// </summary>
        void StartBowCam()
        {
            if (_bowCam)
                return;

            _bowCam = true;
            _arrowReleased = false;
            _rHandPos = Transform.Identity;
            RemoveArrowVisual();
            AddArrowVisual(true);
            _bowCamTime = (float)World.Time;
            // Removing before adding keeps the camera callback registered only once.
            Camera.CustomCamera -= ProcessFirstPersonCamera;
            Camera.CustomCamera += ProcessFirstPersonCamera;
            Camera.AimingCamera = true;
        }

        /// <summary>
        /// Camera callback. It builds a first-person transform from bones 15 and 8, blends it with
        /// the game camera by time since the bow camera changed, sets the camera and field of view,
        /// and returns the first-person transform. It returns null for any agent other than the
        /// local player's.
        /// </summary>
        Transform? ProcessFirstPersonCamera(Transform originalCamera, float frameTime)
        {
            var mod = true;
            // Offline with a valid Id, any agent counts; online, or with Id -1, only the local
            // player's agent does.
            if (!Gamemode.ModeIsOffline() || Agent.Id == -1)
            {
                mod = Network.MyPlayer?.Agent != null && Network.MyPlayer.Agent == Agent;
            }


            if (!mod)
                return null;

            var agEye = Agent.GetBonePosition(15);
            if (!_arrowReleased)
                _rHandPos = agEye;

            // Each Translate uses the axes of the transform it has just produced, so the three
            // offsets build on one another.
            agEye = agEye.Translate(agEye.Forward * _a);
            agEye = agEye.Translate(agEye.Up * _b);
            agEye = agEye.Translate(agEye.Right * _c);

            var agHead = Agent.GetBonePosition(8);
            agHead = agHead.Translate(agHead.Forward * positionOffset.Z);
            agHead = agHead.Translate(agHead.Up * positionOffset.Y);
            agHead = agHead.Translate(agHead.Right * positionOffset.X);
            // Points the head transform along bone 8's forward axis, scaled to a far distance.
            agHead = agHead.LookAt(Agent.GetBonePosition(8).Forward * 1000000);


            // Third-person aim transform: horizontal movement direction with the look direction's
            // vertical part.
            var cameraTransform = agEye.LookTo(new Vector3(Agent.MovementDir.XY, Agent.LookDir.Z));

            // The blend factor is clamped to 0 through 1. For example, 0.1 seconds after the
            // change gives 0.1 / 0.25 = 0.4.
            var blendFactor = Mathf.Saturate((float)(World.Time - _bowCamTime) / BowCamFadeTime);

            if (_arrowModelId != EntityModelId.Invalid && _bowCam) //Enable first-person camera
            {
                // The camera height never drops below the original camera's height.
                var zpos = Mathf.Max(agHead.Translation.Z, originalCamera.Translation.Z);
                var xypos = agHead.Translation;

                agEye = agHead.ReplaceTranslation(new Vector3(xypos.XY, zpos)).MergeTransform(agHead, blendFactor);
                last_bow_view = agEye;
            }
            else //Disable first-person camera
            {
                // After the arrow model is removed, the view fades from the last first-person
                // transform to the aim transform over BowCamFadeTime.
                var blendFac = Mathf.Saturate((float)(World.Time - _arrowFiredTime) / BowCamFadeTime);
                agEye = last_bow_view.MergeTransform(cameraTransform, blendFac);
            }

            // The head is hidden only once the fade-in passes 0.9, so it disappears when the view
            // is close to the head.
            if (blendFactor > .9f && _bowCam && _headAttachmentsSpawned)
            {
                DespawnHeadAttachments();
            }

            // When the camera is off, the factor is inverted to fade out: 0.1 seconds after
            // EndBowCam gives 1 - 0.4 = 0.6. After a full fade, the callback unregisters itself.
            if (!_bowCam)
            {
                if (blendFactor >= 1) Camera.CustomCamera -= ProcessFirstPersonCamera;
                blendFactor = 1 - blendFactor;
            }

            var result = originalCamera.MergeTransform(agEye, blendFactor);

            var zoomFov = Input.KeyDown(KeyCode.KEY_c) ? 45 : _archerFOV;
            // The field of view blends linearly: a configured 90, zoom 60 and factor 0.5 give 75.
            var defFov = ManualConfig.MyConfig.CameraFieldOfView * (1 - blendFactor) + zoomFov * blendFactor;

            World.View.SetCamera(result, defFov, 0.02f, ManualConfig.MyConfig.CameraViewDistanceFar);
            return agEye;
        }

        /// <summary>
        /// Client-only. It hides the head body part, and the head armor when one is equipped, then
        /// records that they are hidden.
        /// </summary>
        void DespawnHeadAttachments()
        {
            if (Game.IsDedicatedServer || !_headAttachmentsSpawned)
                return;

            {
                Agent.Get<HumanAgentData>().AgentBodyParts[BodyParts.Head].Despawn(Agent);

                if (Agent.Get<HumanAgentData>().Inventory.Armor.ContainsKey(ArmorSlot.Head))
                    Agent.Get<HumanAgentData>().Inventory.Armor[ArmorSlot.Head].Despawn();
            }
            _headAttachmentsSpawned = false;
        }


        /// <summary>
        /// Client-only counterpart of DespawnHeadAttachments. It spawns only if hidden, but always
        /// leaves the flag set to true.
        /// </summary>
        void SpawnHeadAttachments()
        {
            if (Game.IsDedicatedServer)
                return;

            if (!_headAttachmentsSpawned)
            {
                Agent.Get<HumanAgentData>().AgentBodyParts[BodyParts.Head].Spawn(Agent);

                if (Agent.Get<HumanAgentData>().Inventory.Armor.ContainsKey(ArmorSlot.Head))
                    Agent.Get<HumanAgentData>().Inventory.Armor[ArmorSlot.Head].Spawn();
            }

            _headAttachmentsSpawned = true;
        }

        protected override void OnActionChanged(CombatAction action, AgentAction debugAnimationHack)
        {
            // do nothing
        }

        /// <summary>
        /// Bow combat restores no balance and has no blocking: block quality is 0 and both block
        /// flags are false.
        /// </summary>
        public override float BalanceRestoringModifier()
        {
            return 0f;
        }

        public override float CalculateBlockQuality(HumanAgentData originData, Bones bone, bool isHitbox,
            Vector3 connectPosition,
            out bool mathBlock, out bool physBlock)
        {
            mathBlock = false;
            physBlock = false;
            return 0.0f;
        }

        /// <summary>
        /// Incoming staggers and hits go to the handler for the matching action.
        /// </summary>
        protected override void ReceivedKickStaggeringInternal(float progressToCancel, float strength, Vector3 direction)
        {
            GetHandler<BowKickStaggerHandler>(CombatAction.KickedStagger)
                .StartStagger(progressToCancel, strength, direction);
        }

        protected override void ReceivedBashStaggeringInternal(float progressToCancel, float strength, Vector3 direction)
        {
            GetHandler<BowBashStaggerHandler>(CombatAction.BashedStagger)
                .StartStagger(progressToCancel, strength, direction);
        }

        protected override void ReceivedDamageHitInternal(int damage, AgentAction action)
        {
            GetHandler<BowHurtHandler>(CombatAction.Hurt)
                .StartHurt(damage, action);
        }

        /// <summary>
        /// Client-only. It attaches the selected projectile's arrow model using the blueprint's
        /// first model transform, and does nothing if an arrow is already attached.
        /// </summary>
        public void AddArrowVisual(bool half_size = false)
        {
            if (_arrowModelId != EntityModelId.Invalid || Game.IsDedicatedServer)
                return;

            var projectile = Agent.Get<HumanAgentData>().Inventory.SelectedProjectile;
            var bp =
                AssetsHelper.Blueprint(BowSystemConstants.ArrowsInFlightBlueprintPath + projectile.Type.BlueprintName);

            var model = AssetsHelper.Model(BowSystemConstants.ArrowsModelPath + projectile.Type.ModelName);

            var transform = bp.GetModelTransform(0);
            if (half_size)
            {
                // Half size halves the X and Z scaling and keeps Y and the translation.
                var scale = new Vector3(transform.Scaling.X * .5f, transform.Scaling.Y, transform.Scaling.Z * .5f);
                transform = transform.ReplaceScaling(scale).ReplaceTranslation(transform.Translation);
                _arrowModelId = Agent.Entity.AddAnimatedModelInstance(model, 8, transform);
            }
            else
                _arrowModelId = Agent.Entity.AddAnimatedModelInstance(model, 8, transform);
        }

        /// <summary>
        /// Client-only. It removes the attached arrow model, marks it absent and records the time
        /// used for the fade-out blend.
        /// </summary>
        public void RemoveArrowVisual()
        {
            if (_arrowModelId == EntityModelId.Invalid || Game.IsDedicatedServer)
                return;

            Agent.Entity.RemoveModelInstance(Agent.Entity.FindModelInstance(_arrowModelId));

            _arrowModelId = EntityModelId.Invalid;

            _arrowFiredTime = (float)World.Time;
        }

        /// <summary>
        /// Release order: stop the hold timer, show the head, end the camera, then remove the
        /// arrow.
        /// </summary>
        public override void Destroy()
        {
            StopBowHolding();
            SpawnHeadAttachments();
            EndBowCam();
            RemoveArrowVisual();
        }

        /// <summary>
        /// Adds frame time while holding. At the limit it clears the intended action, resets the
        /// timer and ends the bow camera.
        /// </summary>
        void CheckBowHolding(float time)
        {
            if (!_holdingBow)
                return;

            _holdingBowTime = _holdingBowTime + time;

            if (_holdingBowTime >= DefineBowHoldingTime())
            {
                Agent.Get<HumanAgentData>().Combat.SetIntendedAction(CombatAction.Null);
                StopBowHolding();
                EndBowCam();
                _holdingBow = false;
            }
        }

        /// <summary>
        /// Base hold time is 4.2 seconds, 1.4 for "Long Bow" and 2.1 for "Flat Bow". It is scaled
        /// by 1 + (archery - 1) / 10, so a Long Bow at archery 6 gives 1.4 × 1.5 = 2.1.
        /// </summary>
        float DefineBowHoldingTime()
        {
            var humanAgent = Agent.Get<HumanAgentData>();

            var time = 4.2f;

            var rangedWeapon = humanAgent.Inventory.WeaponEquipped as RangedWeaponInstance;
            // A non-ranged weapon returns the base 4.2 seconds with no skill scaling.
            if (rangedWeapon == null)
                return time;

            var bowName = rangedWeapon?.Blueprint?.Parts[ItemPartEnum.Weapon_RangedRigidBody]?.Item1?.Name;

            if (bowName == "Long Bow")
                time = 1.4f;

            if (bowName == "Flat Bow")
                time = 2.1f;

            return time * (1 + (humanAgent.CombatSkills[CombatSkills.Archery] - 1) / 10f);
        }

        /// <summary>
        /// Hold timing runs only on clients. StopBowHolding also resets the accumulated time.
        /// </summary>
        public void StartBowHolding()
        {
            if (Game.IsDedicatedServer)
                return;

            _holdingBow = true;
        }

        public void StopBowHolding()
        {
            if (Game.IsDedicatedServer)
                return;

            _holdingBowTime = 0f;
            _holdingBow = false;
        }

        /// <summary>
        /// Sets the vertex animation time on the first part of the equipped ranged weapon when that
        /// part is a SimplePartInstance. Otherwise it does nothing.
        /// </summary>
        public void ProcessBowVertexAnimation(float animationProgress = 0)
        {
            var partInstance = Agent.Get<HumanAgentData>().Inventory.WeaponEquipped as RangedWeaponInstance;

            ((partInstance?.Parts[0] as SimplePartInstance))?.SetVertexAnimationTime(Agent, animationProgress);
        }
    }
}
