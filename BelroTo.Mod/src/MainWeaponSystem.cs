/*
 * Turns a weapon's JSON description into tuned melee animation actions: idle, kick and bash with
 * their stagger pairs, attack stances, blocks, shield blocks and the right-mouse move set.
 * ReadJsonInternal parses each section and then immediately rewrites timing, wrap, network and
 * body-layer settings on the parsed actions, so the JSON supplies clip ranges while these methods
 * set the playback values. Attack phases are retimed to a shared frame rate derived from each
 * swing's length. Inconsistencies between phases are reported through Game.Message and do not stop
 * the load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainWeaponSystem : AbstractWeaponSystem
    {
        /// <summary>
        /// Stays None until FillActions parses a Type; ProcessRightMouseActions branches on it.
        /// </summary>
        public MainCombatMoveType RightMouseMove = MainCombatMoveType.None;

        public AgentAction Idle;

        public List<MainCombatAttackStance> Attacks = new List<MainCombatAttackStance>();
        
        public List<MainCombatBlock> Blocks = new List<MainCombatBlock>();

        public List<MainCombatBlock> ShieldBlocks = new List<MainCombatBlock>();

        public AgentAction Kick;

        public AgentAction KickStagger;

        public AgentAction KickStaggerRecover;

        public AgentAction Bash;

        public AgentAction BashStagger;

        public AgentAction BashStaggerRecover;

        /// <summary>
        /// Zero when the JSON has no BashRange.
        /// </summary>
        public float BashRange;

        /// <summary>
        /// These timings are assigned directly to the Duration and FadeInDuration fields of the
        /// processed actions.
        /// </summary>
        public const float StanceSwitchDuration = 0.6f;

        public const float StanceHoldDuration = 0.1f;

        public const float StanceHoldFadeIn = 0.02f;
        
        /// <summary>
        /// Fraction of the ready phase's duration used as its fade-in.
        /// </summary>
        public const float ReadyFadePercentage = 0.5f;
        
        public const float BlockDuration = 0.3f;

        public const float AttackImpactDuration = 0.45f;

        public const float NormalFadeDuration = 0.15f;
        
        public const float ReleaseFadeDuration = 0.05f;

        /// <summary>
        /// Null, not empty, when the JSON has no DefendStaggers.
        /// </summary>
        public List<MainCombatBlock> DefendStaggers;

        public List<CombatMove> RightMouseActions;
        
        protected override void ReadJsonInternal(JToken token)
        {
            BashRange = token["BashRange"] == null ? 0 : token["BashRange"].Value<float>();
            LoadIdle(token);
            // Idle, the kick and bash triples, Attacks, Blocks and RightMouseActions are required:
            // a missing key yields a null token, and the ToString or Select call on it throws.
            Kick = WeaponData.GetAgentAction(token["Kick"].ToString());
            KickStagger = WeaponData.GetAgentAction(token["KickStagger"].ToString());
            KickStaggerRecover = WeaponData.GetAgentAction(token["KickStaggerRecover"].ToString());
            
            Bash = WeaponData.GetAgentAction(token["Bash"].ToString());
            BashStagger = WeaponData.GetAgentAction(token["BashStagger"].ToString());
            BashStaggerRecover = WeaponData.GetAgentAction(token["BashStaggerRecover"].ToString());

            // ProcessAttacks must follow this assignment, because it retimes the actions in the
            // newly parsed list.
            Attacks = token["Attacks"].Select(MainCombatAttackStance.FromJToken).ToList();
            ProcessAttacks();

            Blocks = token["Blocks"].Select(MainCombatBlock.FromJToken).ToList();
            
            if (token["ShieldBlocks"] != null)
            {
                ShieldBlocks = token["ShieldBlocks"].Select(MainCombatBlock.FromJToken).ToList();   
            }
            // ShieldBlocks are read first, so their impacts get the timing overrides too.
            ProcessBlocks();

            // FillActions sets RightMouseMove through its out parameter, and
            // ProcessRightMouseActions switches on that value, so these two calls must stay in
            // this order.
            RightMouseActions = FillActions(token["RightMouseActions"], out RightMouseMove);
            ProcessRightMouseActions();

            if (token["DefendStaggers"] != null)
            {
                DefendStaggers = token["DefendStaggers"].Select(MainCombatBlock.FromJToken).ToList();
            }
        }

        private void LoadIdle(JToken token)
        {
            Idle = WeaponData.GetAgentAction(token["Idle"].ToString());
            // Any non-blank dontoverride metadata keeps the clip's JSON settings. Otherwise the
            // idle is forced into a local half-second loop with an equal fade-in.
            if (!string.IsNullOrWhiteSpace(Idle.GetMetadata("dontoverride"))) return;
            Idle.NetworkMode = AgentActionNetworkMode.Local;
            Idle.WrapMode = AnimatorWrapMode.Loop;
            Idle.Duration = 0.5f;
            Idle.FadeInDuration = 0.5f;
            AssetsHelper.SetStub(Idle);
        }

        private void ProcessAttacks()
        {
            foreach (var attack in Attacks)
            {
                // Switch and hold
                var switchAction = attack.SwitchAction;
                var holdAction = attack.HoldAction;
                ProcessSwitchAndHoldActions(switchAction, holdAction);
                
                // Ready and release
                var readyAction = attack.ReadyAction;
                // Ready, release and return play on the upper body only and stop on their last
                // frame.
                readyAction.NetworkMode = AgentActionNetworkMode.Local;
                readyAction.WrapMode = AnimatorWrapMode.Stop;
                AssetsHelper.SetUpperBody(readyAction);
                
                // The ready phase is expected to begin on the hold pose's frame; a gap over 0.0001
                // is only logged.
                if (Math.Abs(readyAction.StartTime - holdAction.StartTime) > 0.0001) Game.Message("ready starts now from hold: "+ readyAction.Path);
                
                var releaseAction = attack.ReleaseAction;
                releaseAction.NetworkMode = AgentActionNetworkMode.Local;
                releaseAction.WrapMode = AnimatorWrapMode.Stop;
                AssetsHelper.SetUpperBody(releaseAction);
                releaseAction.FadeInDuration = 0.035f;
                
                var returnAction = attack.ReturnAction;
                returnAction.NetworkMode = AgentActionNetworkMode.Local;
                returnAction.WrapMode = AnimatorWrapMode.Stop;
                AssetsHelper.SetUpperBody(returnAction);
                returnAction.FadeInDuration = 0.035f;

                // Phase lengths are clip ranges (EndTime minus StartTime).
                var readyLengthInFrames = readyAction.EndTime - readyAction.StartTime;
                var releaseLengthInFrames = releaseAction.EndTime - releaseAction.StartTime;
                var returnLengthInFrames = returnAction.EndTime - returnAction.StartTime;

                // The ssStart metadata marks where the swing begins and is made relative to the
                // release start. Missing or non-numeric ssStart makes float.Parse throw.
                var swordSwingStart = float.Parse(releaseAction.GetMetadata("ssStart"), System.Globalization.CultureInfo.InvariantCulture) -
                                      releaseAction.StartTime;

                var desiredAttackDuration =
                    attack.AttackAngle == 0 ? 0.36f : 0.4f;
                // The rate is chosen so that ready plus the release wind-up lasts 0.36 for angle 0
                // and 0.4 otherwise, clamped to 28–50. Example: ready 6 with swing start 6 at
                // angle 90 gives 12 / 0.4 = 30. Ready 10 with swing start 10 at angle 0 gives
                // 55.6, which is clamped to 50.
                var targetFps = Mathf.Clamp((readyLengthInFrames + swordSwingStart) / desiredAttackDuration, 28, 50);

                // All three phases share that rate. With rate 30 and lengths ready 6, release 10
                // and return 13, the durations become 0.2, 0.333 and 0.433, and the ready fade-in
                // is 0.1.
                readyAction.Duration = readyLengthInFrames / targetFps;
                releaseAction.Duration = releaseLengthInFrames / targetFps;
                returnAction.Duration = returnLengthInFrames / targetFps;

                readyAction.FadeInDuration = readyAction.Duration * ReadyFadePercentage;

                if (BelroTo.Verbose)
                    Game.Message("fps of " + releaseAction.Path + ": " + targetFps);

                // SkipPoint is the fraction of the return phase that fits into 0.75 × rate frames
                // after ready and release: 22.5 − 6 − 10 = 6.5, then 6.5 / 13 = 0.5. It is capped
                // at 1 but not floored, so long ready and release phases make it negative.
                var attackLengthToSkip = 0.75f * targetFps - readyLengthInFrames - releaseLengthInFrames;
                attack.SkipPoint = Math.Min(1f, attackLengthToSkip / returnLengthInFrames);

                // Impact
                var impactAction = attack.ImpactAction;
                // Impact is the only attack phase set to Synchronized; the other phases stay
                // Local.
                impactAction.NetworkMode = AgentActionNetworkMode.Synchronized;
                impactAction.WrapMode = AnimatorWrapMode.Stop;
                AssetsHelper.SetUpperBody(impactAction);
                impactAction.Duration = 0.5f;
                impactAction.FadeInDuration = StanceHoldDuration;
                impactAction.PlayFlags = AnimatorFlags.ResetTriggers;

                // Missing lower-body tables become empty, so the loops below run over nothing
                // instead of throwing.
                if (attack.ReadyLBAnimation == null) attack.ReadyLBAnimation = new Dictionary<MovementAction, AgentAction>();
                if (attack.ReleaseLBAnimation == null) attack.ReleaseLBAnimation = new Dictionary<MovementAction, AgentAction>();
                if (attack.ReturnLBAnimation == null) attack.ReturnLBAnimation = new Dictionary<MovementAction, AgentAction>();

                ProcessLBActions(attack.ReturnLBAnimation, attack.ReturnAction);
                // Must run after the ready fade-in is set above, because the lower-body ready
                // actions copy it.
                ProcessLBReadyActions(attack, attack.ReadyLBAnimation);
                ProcessLBActions(attack.ReleaseLBAnimation, attack.ReleaseAction);

                // Phases are expected to chain end to start within 0.01 and to share the switch
                // pose's animation; mismatches are logged, not rejected.
                if (Math.Abs(readyAction.EndTime - releaseAction.StartTime) > 0.01f) Game.Message("Ready and release are different for " + releaseAction.Path);
                if (Math.Abs(releaseAction.EndTime - returnAction.StartTime) > 0.01f) Game.Message("Release and return are different for " + returnAction.Path);
                
                if (switchAction.Animation != readyAction.Animation) Game.Message("Different animation for ready: "+ holdAction.Path);
                if (switchAction.Animation != releaseAction.Animation) Game.Message("Different animation for release: "+ holdAction.Path);
                if (switchAction.Animation != returnAction.Animation) Game.Message("Different animation for return: "+ holdAction.Path);
                if (switchAction.Animation != impactAction.Animation) Game.Message("Different animation for impact: "+ holdAction.Path);
            }
        }

        /// <summary>
        /// Lower-body variants play full body, are kept off the network and fade in as quickly as
        /// the hold pose.
        /// </summary>
        private void ProcessLBActions(Dictionary<MovementAction, AgentAction> lbActions, AgentAction ubAction)
        {
            foreach (var action in lbActions.Values)
            {
                AssetsHelper.SetFullBody(action);
                action.FadeInDuration = StanceHoldDuration;
                action.NetworkMode = AgentActionNetworkMode.NoNetwork;
            }
        }

        private void ProcessLBReadyActions(MainCombatAttackStance stance, Dictionary<MovementAction, AgentAction> lbActions)
        {
            foreach (var action in lbActions.Values)
            {
                AssetsHelper.SetFullBody(action);
                action.FadeInDuration = stance.ReadyAction.FadeInDuration;
                action.NetworkMode = AgentActionNetworkMode.NoNetwork;
            }
        }

        /// <summary>
        /// Block impacts last BlockDuration (0.3) and shield block impacts last 0.22. Both are
        /// synchronized and fade in over StanceHoldDuration.
        /// </summary>
        private void ProcessBlocks()
        {
            foreach (var block in Blocks)
            {
                AgentAction impactAction = block.Impact;
                impactAction.NetworkMode = AgentActionNetworkMode.Synchronized;
                impactAction.WrapMode = AnimatorWrapMode.Stop;
                AssetsHelper.SetUpperBody(impactAction);
                impactAction.Duration = BlockDuration;
                impactAction.FadeInDuration = StanceHoldDuration;
                impactAction.PlayFlags = AnimatorFlags.ResetTriggers;
            }

            if (ShieldBlocks != null) {
                foreach (var shieldBlock in ShieldBlocks)
                {
                    AgentAction impactAction = shieldBlock.Impact;
                    impactAction.NetworkMode = AgentActionNetworkMode.Synchronized;
                    impactAction.WrapMode = AnimatorWrapMode.Stop;
                    AssetsHelper.SetUpperBody(impactAction);
                    impactAction.Duration = 0.22f;
                    impactAction.FadeInDuration = StanceHoldDuration;
                    impactAction.PlayFlags = AnimatorFlags.ResetTriggers;
                }
            }
        }
        
        /// <summary>
        /// Switch and hold are single-frame poses, so each is checked for equal start and end times
        /// and for ending on the same frame. The switch blends in over its whole 0.6 duration. The
        /// hold fades in over 0.02 and uses Clamp so that it stays on its pose.
        /// </summary>
        private void ProcessSwitchAndHoldActions(AgentAction switchAction, AgentAction holdAction)
        {
            if (switchAction.Animation != holdAction.Animation) Game.Message("Different animation for hold: "+ holdAction.Path);

            switchAction.Duration = StanceSwitchDuration;
            switchAction.FadeInDuration = StanceSwitchDuration;
            switchAction.NetworkMode = AgentActionNetworkMode.Local;
            switchAction.WrapMode = AnimatorWrapMode.Stop;
            AssetsHelper.SetUpperBody(switchAction);
            if (Math.Abs(switchAction.StartTime - switchAction.EndTime) > 0.0001) Game.Message("Different frames for animation "+ switchAction.Path);
            
            holdAction.Duration = StanceHoldDuration;
            holdAction.FadeInDuration = StanceHoldFadeIn;
            holdAction.NetworkMode = AgentActionNetworkMode.Local;
            holdAction.WrapMode = AnimatorWrapMode.Clamp;
            AssetsHelper.SetUpperBody(holdAction);
            if (Math.Abs(holdAction.StartTime - holdAction.EndTime) > 0.0001) Game.Message("Different frames for animation "+ holdAction.Path);

            if (Math.Abs(switchAction.EndTime - holdAction.EndTime) > 0.0001) Game.Message("Switch and hold are different: "+ holdAction.Path);                
        }
        
        private void ProcessRightMouseActions()
        {
            // Only DefensiveStance moves are adjusted, and each is cast to MainCombatDefendStance.
            // The other listed types pass through unchanged, and an unlisted value throws.
            switch (RightMouseMove)
            {
                case MainCombatMoveType.DefensiveStance:
                    RightMouseActions.ForEach(move => ProcessDefensiveStance((MainCombatDefendStance)move));
                    break;
                
                case MainCombatMoveType.Stance:  break;
                case MainCombatMoveType.ShieldBlock: break;
                case MainCombatMoveType.Parry: break;
                case MainCombatMoveType.StrongAttack: break;
                case MainCombatMoveType.None: break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ProcessDefensiveStance(MainCombatDefendStance stance)
        {
            ProcessSwitchAndHoldActions(stance.SwitchAction, stance.HoldAction);
        }
        
        private List<CombatMove> FillActions(JToken token, out MainCombatMoveType type)
        {
            // Type is required and must name a MainCombatMoveType, or Enum.Parse throws. Parry,
            // DefensiveStance and ShieldBlock parse Actions into their matching move types, and
            // None yields an empty list without reading Actions. Stance, StrongAttack or any other
            // type throws here.
            type = (MainCombatMoveType)Enum.Parse(typeof(MainCombatMoveType), token["Type"].ToString());
           
            var actions = token["Actions"];

            switch (type)
            {
                case MainCombatMoveType.Parry:
                    return actions.Select(jToken => MainCombatParry.FromJToken(jToken)).ToList<CombatMove>();
                case MainCombatMoveType.DefensiveStance:
                    return actions.Select(jToken => MainCombatDefendStance.FromJToken(jToken)).ToList<CombatMove>();
                case MainCombatMoveType.ShieldBlock:
                    return actions.Select(jToken => MainShieldBlockMove.FromJToken(jToken)).ToList<CombatMove>();
                case MainCombatMoveType.None:
                    return new List<CombatMove>();
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
