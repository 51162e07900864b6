/*
 * Drives main-weapon combat for one agent. ClientInput turns attack, defend, kick and bash input,
 * plus the recent input angle, into an intended action and angle on the agent's combat data.
 * SetActionByAnimation maps the animation that is playing back to a CombatAction and, where one
 * applies, a Stance, NextStance or Parry. UpdateWeaponSpecificCombat ticks the handler for that
 * action. Incoming and outgoing hits are passed to the matching handler fetched through
 * GetHandler. CalculateBlockQuality scores how well the current or target stance covers an
 * attacker's angle, using Stance, NextStance and Action as the last SetActionByAnimation call left
 * them.
 */
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;
using System.Linq;
using static BelroTo.Common.Common.Bones;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;

namespace BelroTo.Mod
{
    internal class MainAgentCombat : AbstractWeaponSpecificCombat<MainCombatSystem, MainWeaponSystem, MainAgentCombat, MainHitProcessor, RangedHitProcessor>
    {
        public override CombatType SpecificCombatType => CombatType.Main;

        public override MainCombatSystem CombatSystem => WeaponData.MainCombatSystem;

        public MainCombatStance Stance;

        public MainCombatStance NextStance;

        public MainCombatParry Parry;

        public BlockState PreviousBlockState;

        /// <summary>
        /// World.Time after which PreviousBlockState falls back to None. SetBlockState sets it and
        /// each UpdateWeaponSpecificCombat checks it.
        /// </summary>
        private double block_state_reset;

        /// <summary>
        /// Added to World.Time when a block state is recorded: with World.Time at 12, the state is
        /// cleared on the first update after 15.
        /// </summary>
        private const float BLOCK_STATE_TIME = 3.0f;

        public bool CancelAttack;

        public bool AttackIntended;

        public double StunnedUntil;

        /// <summary>
        /// Accumulated 2D input point used to pick stances. ClientInput pulls it toward zero on
        /// every call except during a stance switch.
        /// </summary>
        public Vector2 InputPosition = Vector2.Zero;

        public Transform WeaponPosition;

        public enum BlockState { None, Bad, Good }

        public MainAgentCombat(Agent agent) : base(agent)
        {
            // In the barracks mode the idle handler is set at once. Movement physics is still
            // enabled below either way.
            if (Gamemode.SupressAnimationsForBarracks())
            {
                GetHandler<MainIdleHandler>(CombatAction.Idle).SetIdle();
            }

            Agent.MovementPhysics = true;
        }

        /// <summary>
        /// Null whenever Stance is missing or is not an attack stance, such as a defend stance or a
        /// block.
        /// </summary>
        public override CombatAttackMove GetAttackMove => ((Stance as MainCombatAttackStance)?.AttackMove);

        public override void SetIdleAction(int type, bool resetMove = true)
        {
            // CancelAttack keeps the resetMove flag of the most recent idle request.
            CancelAttack = resetMove;
            base.SetIdleAction(type, resetMove);
        }

        /// <summary>
        /// Records the outcome of a block and opens its BLOCK_STATE_TIME expiry window.
        /// </summary>
        public void SetBlockState(BlockState state)
        {
            PreviousBlockState = state;
            block_state_reset = World.Time + BLOCK_STATE_TIME;
        }

        public override AgentControlFlags UpdateWeaponSpecificInput(AgentControlFlags flags)
        {
            return base.UpdateWeaponSpecificInput(flags);
        }

        protected override void UpdateWeaponSpecificCombat(float time)
        {
            // Only the handler registered for the current Action is ticked on each update.
            GetHandler(Action).Update(time);

            // Until the first SetBlockState the reset time is 0, so any positive World.Time clears
            // the state.
            if (World.Time > block_state_reset) {
                PreviousBlockState = BlockState.None;
            }

            // Forward walking is stripped in every action except idle and the ready, release and
            // return phases of an attack. So blocking, staggering, kicking and the like cannot
            // walk forward.
            if (Action != CombatAction.Idle && Action != CombatAction.AttackReady && Action != CombatAction.AttackRelease && Action !=   CombatAction.AttackReturn)
            {
                AgentExtension.Get<HumanAgentData>(Agent).ControlFlags &= ~AgentControlFlags.WalkForward;
            }
        }

        public override bool ClientInput(float time)
        {
            // The Prev* fields hold the previous call's button states. Comparing them with
            // PlayerControl gives a press edge (now true, before false) and a release edge (now
            // false, before true).
            var combatData = AgentExtension.Get<HumanAgentData>(Agent).Combat;

            var density = 0.01f;
            var inputAttack_Pressed = PlayerControl.Attack;
            var inputAttack = combatData.PrevAttack;
            var inputDefend_Pressed = PlayerControl.Defend;
            var inputDefend = combatData.PrevDefend;
            var inputKick_Pressed = PlayerControl.Kick;
            var inputKick = combatData.PrevKick;
            var inputParry_Pressed = PlayerControl.Bash;
            var inputParry = combatData.PrevBash;

            if (Action != CombatAction.StanceSwitch)
            {
                // Moves InputPosition toward the origin by at most density per call. A length of
                // 0.025 becomes 0.015, then 0.005, then exactly 0, because the last step removes
                // the whole remaining length.
                var magnitude = InputPosition.Length();
                var slice = magnitude < density ? magnitude : density;
                InputPosition -= (InputPosition.Normalize() * slice);
            }

            // The angle is taken over the last three frames. angleDifference is how far it moved,
            // which decides below whether a direction change counts.
            var angle = CombatHelper.GetInputAngle(PlayerControl.GetAngleForLastFrames(3, out var angleDifference));
            var config = ManualConfig.MyConfig;
            // In toggle mode each click of the stance-lock key flips a persistent lock. Otherwise
            // the lock lasts only while the key is held.
            if(config.StanceLockToggle && MappedInputHandler.KeyClicked(MappedInputKey.Stance_Lock))          
            {
                PlayerControl.StanceLocked = !PlayerControl.StanceLocked;
            }
            var inputMod = config.StanceLockToggle ? PlayerControl.StanceLocked : MappedInputHandler.KeyDown(MappedInputKey.Stance_Lock);
            // StanceLockedDefault inverts the meaning, so with it set the stance is locked unless
            // the key is active. While inputMod is true, the retargeting branches for a held
            // attack or defend are skipped.
            inputMod = inputMod ^ config.StanceLockedDefault;
            var invertX = config.InvertAttackDirectionX;
            var invertY = config.InvertAttackDirectionY;
            var invertXDef = config.InvertBlockDirectionX;
            var invertYDef = config.InvertBlockDirectionY;
            // Attack and defence candidates use separate X/Y inversion settings. Each is picked by
            // CombatHelper from the inverted angle, InputPosition and the current stance of that
            // kind.
            var intentedAttack = CombatHelper.GetMainStanceRelativeToPoint<MainCombatAttackStance>(WeaponSystem.Attacks, Stance as MainCombatAttackStance, InputPosition, CombatHelper.Invert(angle, invertX, invertY), true);
            // A defence candidate exists only when the right mouse button is set to defensive
            // stances. Otherwise it is null, and a fresh defend press falls through to the
            // raw-angle branch further down.
            var intendedDefense = WeaponSystem.RightMouseMove == MainCombatMoveType.DefensiveStance 
                ? CombatHelper.GetMainStanceRelativeToPoint<MainCombatDefendStance>(WeaponSystem.RightMouseActions
                .ConvertAll(input => input as MainCombatDefendStance), Stance as MainCombatDefendStance, InputPosition, CombatHelper.Invert(angle, invertXDef, invertYDef), true) 
                : null;
            // While switching, comparisons use the stance being switched to, not the one being
            // left.
            var intendedStance = Action == CombatAction.StanceSwitch ? NextStance : Stance;

            // A direction change counts once the angle moved at least the dead zone. During a
            // switch the bar is (2 - progress) times the dead zone: a dead zone of 10 at progress
            // 0.5 needs 15.
            var offensive = Action == CombatAction.StanceSwitch 
                ? angleDifference >= (2 - Agent.GetActionProgress(1)) * config.StanceChangeDeadZone 
                : angleDifference >= config.StanceChangeDeadZone;

            // Branches are tested in order and only the first match sets an intent. So a fresh
            // attack press outranks everything, and a fresh defend press outranks retargeting and
            // releases.
            if (inputAttack_Pressed && !inputAttack && intentedAttack != null)
            {
                combatData.SetIntendedAction(CombatAction.AttackReady, intentedAttack.InputAngle);
            }
            else if (inputAttack_Pressed && intentedAttack != null && inputKick && !inputKick_Pressed)
            {
                // Holding attack as a kick is released re-issues the attack intent. Below the dead
                // zone it keeps the current stance's angle instead of the new one.
                if (Stance != null && !offensive)
                {
                    // No change to intent, set it to current stance
                    intentedAttack = CombatHelper.GetMoveByAngle(WeaponSystem.Attacks, Stance.InputAngle);
                }
                combatData.SetIntendedAction(CombatAction.AttackReady, intentedAttack.InputAngle);
            }
            else if (inputAttack_Pressed && intentedAttack != null && inputParry && !inputParry_Pressed)
            {
                // Same re-issue when a bash is released while attack is held.
                if (Stance != null && !offensive)
                {
                    // No change to intent, set it to current stance
                    intentedAttack = CombatHelper.GetMoveByAngle(WeaponSystem.Attacks, Stance.InputAngle);
                }
                combatData.SetIntendedAction(CombatAction.AttackReady, intentedAttack.InputAngle);
            }
            else if (inputDefend_Pressed && !inputDefend && intendedDefense != null)
            {
                combatData.SetIntendedAction(CombatAction.DefendRaise, intendedDefense.InputAngle);
            }
            else if (inputDefend_Pressed && intendedDefense != null && inputKick && !inputKick_Pressed)
            {
                // Defend counterpart of the kick-release case, keeping the current stance's angle
                // below the dead zone.
                if (Stance != null && !offensive)
                {
                    // No change to intent, set it to current stance
                    intendedDefense = (MainCombatDefendStance)CombatHelper.GetMoveByAngle<CombatMove>(WeaponSystem.RightMouseActions, Stance.InputAngle);
                }
                combatData.SetIntendedAction(CombatAction.DefendRaise, intendedDefense.InputAngle);
            }
            else if (inputDefend_Pressed && intendedDefense != null && inputParry && !inputParry_Pressed)
            {
                if (Stance != null && !offensive)
                {
                    // No change to intent, set it to current stance
                    intendedDefense = (MainCombatDefendStance)CombatHelper.GetMoveByAngle<CombatMove>(WeaponSystem.RightMouseActions, Stance.InputAngle);
                }
                combatData.SetIntendedAction(CombatAction.DefendRaise, intendedDefense.InputAngle);
            }
            else if (inputDefend_Pressed && !inputDefend)
            {
                // A fresh defend press with no defence candidate raises a defence at the inverted
                // raw input angle.
                combatData.SetIntendedAction(CombatAction.DefendRaise, CombatHelper.Invert(angle, invertXDef, invertYDef));
            }
            else if (inputAttack_Pressed && inputAttack && IntendedAction == CombatAction.AttackReady && !inputMod && offensive && (intentedAttack != intendedStance) && intentedAttack != null)
            {
                // A held attack retargets only if the intent is already AttackReady, the stance
                // lock is off, the dead zone was passed and the candidate differs from the current
                // or target stance.
                combatData.SetIntendedAction(CombatAction.AttackReady, intentedAttack.InputAngle);
            }
            else if (!inputAttack_Pressed && inputAttack)
            {
                // On attack release with defend still held, the intent falls back to a defence,
                // keeping the current angle below the dead zone. With defend not held, the intent
                // is cleared with angle -1.
                if (inputDefend_Pressed && intendedDefense != null)
                {
                    var intent = intendedStance == null || offensive ? intendedDefense : (MainCombatDefendStance)CombatHelper.GetMoveByAngle<CombatMove>(WeaponSystem.RightMouseActions, intendedStance.InputAngle);
                    // If no defence matches, the intent is cleared. If the match is the stance
                    // already in place, no new intent is set.
                    if (intent == null)
                    {
                        combatData.SetIntendedAction(CombatAction.Null, -1);
                    }
                    else if (intent != intendedStance)
                    {
                        combatData.SetIntendedAction(CombatAction.DefendRaise, intent.InputAngle);
                    }
                }
                else
                {
                    combatData.SetIntendedAction(CombatAction.Null, -1);
                }
            }
            else if (inputDefend_Pressed && inputDefend && intendedDefense != null && IntendedAction == CombatAction.DefendRaise && !inputMod && offensive && (intendedDefense != intendedStance))
            {
                combatData.SetIntendedAction(CombatAction.DefendRaise, intendedDefense.InputAngle);
            }
            else if (!inputDefend_Pressed && inputDefend)
            {
                // Mirror of the attack-release case: releasing defend while attack is held turns
                // the intent into an attack.
                if (inputAttack_Pressed)
                {
                    var intent = intendedStance == null || offensive ? intentedAttack : CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, intendedStance.InputAngle);
                    if (intent == null)
                    {
                        combatData.SetIntendedAction(CombatAction.Null, -1);
                    }
                    else if (intent != intendedStance)
                    {
                        combatData.SetIntendedAction(CombatAction.AttackReady, intent.InputAngle);
                    }
                }
                else
                {
                    combatData.SetIntendedAction(CombatAction.Null, -1);
                }
            }
            else if (inputKick_Pressed && !inputKick)
            {
                // Kick and bash carry no angle, so -1 is passed.
                combatData.SetIntendedAction(CombatAction.Kick, -1);
            }
            else if(inputParry_Pressed && !inputParry)
            {
                combatData.SetIntendedAction(CombatAction.Bash, -1);
            }

            // Stored only after the branch chain, so the next call's edge checks compare against
            // this call.
            combatData.PrevAttack = inputAttack_Pressed;
            combatData.PrevDefend = inputDefend_Pressed;
            combatData.PrevKick = inputKick_Pressed;
            combatData.PrevBash = inputParry_Pressed;
            return true;
        }

        public override void SetActionByAnimation(AgentAction animation)
        {
            // A null animation leaves all state untouched, including Stance and NextStance.
            if (animation == null) return;

            _ = WeaponData.Weapons[WeaponType];

            // Everything is cleared first, so only the matching branch below fills Stance,
            // NextStance or Parry. A hurt animation, for example, leaves all three null.
            Stance = null;
            NextStance = null;
            Parry = null;

            ActionFinished = false;
            MainCombatStance stance;
            MainCombatParry parry;
            // Match order matters: switch is tested before hold, and hurt and death before the
            // attack phases. An animation found in several tables resolves to the earliest one.
            if ((stance = WeaponSystem.Attacks.Find(x => x.SwitchAction == animation)) != null)
            {
                NextStance = stance;
                Action = CombatAction.StanceSwitch;
            }
            else if ((stance = WeaponSystem.Attacks.Find(x => x.HoldAction == animation)) != null)
            {
                Stance = stance;
                NextStance = null;
                Action = CombatAction.StanceHold;
            }
            else if (HitAnimations.HurtAnimations.Contains(animation))
            {
                Action = CombatAction.Hurt;
            }
            else if (HitAnimations.DeathAnimations.Contains(animation))
            {
                Action = CombatAction.Dead;
            }
            else if ((stance = WeaponSystem.Attacks.Find(x => x.ReadyAction == animation)) != null)
            {
                Stance = stance;
                Action = CombatAction.AttackReady;
            }
            else if ((stance = WeaponSystem.Attacks.Find(x => x.ReleaseAction == animation)) != null)
            {
                Stance = stance;
                Action = CombatAction.AttackRelease;
            }
            else if ((stance = WeaponSystem.Attacks.Find(x => x.ImpactAction == animation)) != null)
            {
                Stance = stance;
                Action = CombatAction.AttackImpact;
            }
            else if ((stance = WeaponSystem.Attacks.Find(x => x.ReturnAction == animation)) != null)
            {
                Stance = stance;
                Action = CombatAction.AttackReturn;
            }
            else if ((stance = WeaponSystem.Attacks.Find(x => x.ParriedAction == animation)) != null)
            {
                // The parried stance is found but not stored, so Stance stays null here.
                Action = CombatAction.Parried;
            }
            else if (WeaponSystem.Blocks.Find(x => x.Impact == animation) is MainCombatBlock block)
            {
                Action = CombatAction.Block;
                // A block impact maps back to the attack stance nearest the block's angle.
                // CalculateBlockQuality then scores follow-up hits against that stance.
                Stance = CombatHelper.GetMoveByAngle(WeaponSystem.Attacks, block.Angle);
            }
            else if (MainCombatMoveType.Parry == WeaponSystem.RightMouseMove
                && (parry = (MainCombatParry)WeaponSystem.RightMouseActions.Find(move => ((MainCombatParry)move).ParryAction == animation)) != null)
            {
                // Tested only when the right mouse button is set to parry. Every RightMouseActions
                // entry is cast to MainCombatParry during the search.
                Action = CombatAction.Parry;
                Parry = parry;
            }
            else if (animation == WeaponSystem.Kick)
            {
                Action = CombatAction.Kick;
            }
            else if (animation == WeaponSystem.KickStagger)
            {
                Action = CombatAction.KickedStagger;
            }
            else if (animation == WeaponSystem.Bash)
            {
                Action = CombatAction.Bash;
            }
            else if (animation == WeaponSystem.BashStagger)
            {
                Action = CombatAction.BashedStagger;
            }
            else if (animation == WeaponSystem.KickStaggerRecover)
            {
                Action = CombatAction.KickStaggerRecover;
            }
            else if (animation == WeaponSystem.BashStaggerRecover)
            {
                Action = CombatAction.BashStaggerRecover;
            }
            else if (SpecialActionHandler.SpecialActions.ContainsValue(animation))
            {
                Action = CombatAction.Special;
            }
            else if (WeaponSystem.Unsheathing == animation)
            {
                Action = CombatAction.Unsheathing;
            }
            else if (animation != null)
            {
                // Any other non-null animation counts as idle.
                Action = CombatAction.Idle;
            }
            else
            {
                throw new System.Exception("Null action");
            }
        }

        protected override void OnActionChanged(CombatAction action, AgentAction debugAnimationHack)
        {
        }

        public override float CalculateBlockQuality(HumanAgentData originData, Bones bone, bool isHitbox, Vector3 connectPosition, out bool mathBlock, out bool physblock)
        {
            // physblock is true whenever the contact was not on a hitbox. mathBlock becomes true
            // only when a stance scores above 0.
            mathBlock = false;
            physblock = isHitbox == false;
            var floor = -5;
            var move = originData.Combat.SpecificCombat.GetAttackMove;
            // A hit that did not connect scores -5, below any stance-based quality.
            if (!HitConnected(originData, connectPosition)) return floor;
            // Mirrors the attacker's angle into this agent's frame, so an attack at 90 is tested
            // as 270.
            var attackAngle = 360 - move.AttackAngle;
            // && binds tighter than ||, so each action pairs with its own progress threshold. Hold
            // counts at once, return from 0.4, impact from 0.5, block from 0.1 and kick from 0.7;
            // all of these are scored against the current Stance.
            if (Action == CombatAction.StanceHold || Action == CombatAction.AttackReturn && Progress >= 0.4f || Action == CombatAction.AttackImpact && Progress >= 0.5f || Action == CombatAction.Block && Progress >= 0.1f || Action == CombatAction.Kick && Progress >= 0.7f)
            {
                if (Stance == null) return 0;
                var quality = CalcBlockQualityForStance(attackAngle, Stance);
                if (float.IsNaN(quality)) throw new System.Exception();
                if (quality > 0) mathBlock = true;
                return quality;
            }
            else if (Action == CombatAction.StanceSwitch)
            {
                if (NextStance == null) throw new System.Exception("Stance not set, how?");
                // Mid-switch, the stance being switched to is the one that guards.
                var quality = CalcBlockQualityForStance(attackAngle, NextStance);
                if (quality > 0) mathBlock = true;
                return quality;
            }
            // Any other action, or a listed phase before its threshold, gives no block.
            return 0;
        }

        /// <summary>
        /// Full 10 inside the good arc; in the outer bands the score falls linearly from 10 at the
        /// good edge to 5 at the outer edge, and 0 outside. For BlockStart 0, GoodBlockStart 40 and
        /// an attack at 10, that is 10 - 30/40 * 5 = 6.25.
        /// </summary>
        private float CalcBlockQualityForStance(int attackAngle, MainCombatStance stance)
        {
            if (CombatHelper.BetweenAngles(attackAngle, stance.GoodBlockStart, stance.GoodBlockEnd))
            {
                return 10f;
            }
            else if (CombatHelper.BetweenAngles(attackAngle, stance.BlockStart, stance.GoodBlockStart))
            {
                // diff1 is measured from the good edge, so the ratio grows toward the outer edge
                // and the score drops toward 5.
                var diff1 = (float)CombatHelper.GetAngleDifference(attackAngle, stance.GoodBlockStart);
                var diff2 = (float)CombatHelper.GetAngleDifference(stance.BlockStart, stance.GoodBlockStart);
                var percentage = diff1 / diff2;
                return 10f - percentage * 5f;
            }
            else if (CombatHelper.BetweenAngles(attackAngle, stance.GoodBlockEnd, stance.BlockEnd))
            {
                // The upper band mirrors the lower one, measured outward from GoodBlockEnd.
                var diff1 = (float)CombatHelper.GetAngleDifference(stance.GoodBlockEnd, attackAngle);
                var diff2 = (float)CombatHelper.GetAngleDifference(stance.GoodBlockEnd, stance.BlockEnd);
                var percentage = diff1 / diff2;
                return 10f - percentage * 5f;
            }
            return 0f;
        }

        protected override void DealtImpactOnBlockInternal()
        {
            // Blocked, armoured and clashing hits all reuse the same impact reaction.
            GetHandler<MainAttackImpactHandler>(CombatAction.AttackImpact).StartImpact();
        }

        protected override void DealthImpactOnArmorInternal()
        {
            GetHandler<MainAttackImpactHandler>(CombatAction.AttackImpact).StartImpact();
        }

        protected override void ReceivedImpactOnWeaponClashInternal()
        {
            GetHandler<MainAttackImpactHandler>(CombatAction.AttackImpact).StartImpact();
        }

        protected override void ReceiveBlockHitInternal(int hitAngle, float blockQuality, Vector3 position)
        {
            // The contact position is not used; the block handler gets only the angle and the
            // quality.
            GetHandler<MainBlockHandler>(CombatAction.Block).StartBlock(hitAngle, blockQuality);
        }

        protected override void ReceivedDamageHitInternal(int damage, AgentAction action)
        {
            GetHandler<MainStanceHurtHandler>(CombatAction.Hurt).StartHurt(damage, action);
        }

        protected override void ReceivedKickStaggeringInternal(float progressToCancel, float strength, Vector3 direction)
        {
            // Only the bash stagger receives progressToCancel; the kick stagger is started without
            // it.
            GetHandler<MainKickStaggerHandler>(CombatAction.KickedStagger).StartStagger(strength, direction);
        }

        protected override void ReceivedBashStaggeringInternal(float progressToCancel, float strength, Vector3 direction)
        {
            GetHandler<MainBashStaggerHandler>(CombatAction.BashedStagger).StartStagger(progressToCancel, strength, direction);
        }

        public override void OnDamageDealt(DealtDamageHitResult result)
        {
            // Damage dealt without a stance is reported in-game and otherwise ignored.
            if (Stance == null)
            {
                Game.Message("Something is wrong! Dealt damage with action: " + Action);
                return;
            }
            ImpactOnHitRule hitRule;
            // The first impact rule whose condition matches the hit chooses the reaction
            // animation. If none matches, there is no reaction.
            if ((hitRule = ((MainCombatAttackStance)Stance).ImpactRules.FirstOrDefault(rule => rule.IsTrue(result))) != null)
            {
                GetHandler<MainDamageDealtHandler>(CombatAction.DamageDealt).StartDamageDealt(hitRule.Action);
            }
        }

        public override Dictionary<int, float> BendingBonesWeight
        {
            get
            {
                // Attack phases, stance holds and switches, and shield block phases use the attack
                // bone weights. Every other action uses the normal ones.
                if (Action == CombatAction.AttackRelease
                    || Action == CombatAction.AttackReturn
                    || Action == CombatAction.StanceHold
                    || Action == CombatAction.StanceSwitch
                    || Action == CombatAction.ShieldBlockRaise
                    || Action == CombatAction.ShieldBlockImpact
                    || Action == CombatAction.ShieldBlockHold
                    || Action == CombatAction.AttackReady)
                {
                    return AttackBendingWeights;
                }

                return BendingWeights;
            }
        }

        public override void AgentOnHitTerrain(Agent source, Vector3 position)
        {
            // Resetting attack move from collisions to not reset it during regular use
            // Worsens quality on attacks sometimes because all impacts results in reset
            GetHandler<MainIdleHandler>(CombatAction.Idle).SetIdle();
        }

        public override void AgentOnHitProp(Agent source, Prop prop, Vector3 position)
        {
            // Resetting attack move from collisions to not reset it during regular use
            // Worsens quality on attacks sometimes because all impacts results in reset
            GetHandler<MainIdleHandler>(CombatAction.Idle).SetIdle();
        }

        public override float BalanceRestoringModifier()
        {
            // Balance recovery shrinks the more committed the action is: full at idle, 0.1 while
            // blocking, parried or staggered, and 0 for any unlisted action such as Hurt or Dead.
            if (Action == CombatAction.Idle)
            {
                return 1.0f;
            }

            if (Action == CombatAction.StanceSwitch ||
                Action == CombatAction.StanceHold ||
                Action == CombatAction.AttackReturn)
            {
                return 0.8f;
            }

            if (Action == CombatAction.Kick ||
                Action == CombatAction.Bash)
            {
                return 0.5f;
            }

            if (Action == CombatAction.AttackReady ||
                Action == CombatAction.AttackRelease)
            {
                return 0.25f;
            }

            if (Action == CombatAction.AttackImpact ||
                Action == CombatAction.Parry)
            {
                return 0.2f;
            }

            if (Action == CombatAction.Block ||
                Action == CombatAction.Parried ||
                Action == CombatAction.KickedStagger || 
                Action == CombatAction.BashedStagger)
            {
                return 0.1f;
            }

            return 0;
        }

        public override void Destroy()
        {
            // The moved polearm is removed only if the idle handler recorded one, and this runs
            // before base.Destroy.
            if (GetHandler<MainIdleHandler>(CombatAction.Idle).move_2h_id != EntityModelId.Invalid)
            {
                GetHandler<MainIdleHandler>(CombatAction.Idle).RemoveMovedPolearm();
            }

            base.Destroy();
        }
    }
}
