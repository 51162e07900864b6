/*
 * Builds one attack stance from a JSON entry that names an attack move template by "Key". ReadJson
 * looks the template up in MainCombatSystem.AttackMoves, copies its actions, block windows,
 * position and animation data, then reads the stance's own degree range and input angle. From both
 * it assembles a CombatAttackMove describing this stance's attack. The templates therefore have to
 * be loaded before any attack stance is read.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    internal class MainCombatAttackStance : MainCombatStance
    {
        public int AttackAngle;
        
        public AgentAction ReadyAction;
        public AgentAction ReleaseAction;
        public AgentAction ReturnAction;

        public AgentAction ParriedAction;
        public AgentAction ImpactAction;

        public Dictionary<MovementAction, AgentAction> ReadyLBAnimation;
        public Dictionary<MovementAction, AgentAction> ReleaseLBAnimation;
        public Dictionary<MovementAction, AgentAction> ReturnLBAnimation;

        public List<ImpactOnHitRule> ImpactRules;

        /// <summary>
        /// Holds the template's ReturnSkipPoint under a different name.
        /// </summary>
        public float SkipPoint;
        /// <summary>
        /// A new CombatAttackMove is built on every ReadJson, so each stance owns its own instance
        /// even when several stances share one template.
        /// </summary>
        public CombatAttackMove AttackMove;

        public override bool IsOffensive => true;

        public override void ReadJson(JToken token)
        {
            // Checking the key first gives an error naming the missing key instead of a bare
            // KeyNotFoundException.
            if(!MainCombatSystem.AttackMoves.ContainsKey(token["Key"].ToString()))
                throw new System.Exception($"MainCombatSystem.AttackMoves does not contain key: {token["Key"]}");
            var atk = MainCombatSystem.AttackMoves[token["Key"].ToString()];

            AttackAngle = atk.AttackAngle;

            ReadyAction = atk.ReadyAction;
            ReleaseAction = atk.ReleaseAction;
            ReturnAction = atk.ReturnAction;

            ImpactAction = atk.ImpactAction;

            BlockStart = atk.BlockStart;
            BlockEnd = atk.BlockEnd;

            GoodBlockStart = atk.GoodBlockStart;
            GoodBlockEnd = atk.GoodBlockEnd;

            SwitchAction = atk.SwitchAction;
            HoldAction = atk.HoldAction;

            ParriedAction = atk.ParriedAction;
            Position = atk.Position;

            SkipPoint = atk.ReturnSkipPoint;

            // Dictionaries and the rule list are reference types, so these assignments share the
            // template's instances; changing one here changes it for every stance built from the
            // same template.
            ReadyLBAnimation = atk.ReadyLBAnimation;
            ReleaseLBAnimation = atk.ReleaseLBAnimation;
            ReturnLBAnimation = atk.ReturnLBAnimation;

            ImpactRules = atk.ImpactRules;

            // The degree range and input angle come from the stance entry, not the template, so
            // two stances using one template can cover different angle ranges.
            DegreeStart = (int)token["DegreeStart"];
            DegreeEnd = (int)token["DegreeEnd"];
            InputAngle = (int)token["InputAngle"];
            InputPosition = GeomHelper.Get2DVectorByAngleInDegrees(InputAngle);


            AttackMove = new CombatAttackMove();
            AttackMove.AttackType = atk.AttackType;

            // The attack move takes this stance's degree range but the template's angle, type and
            // peak points.
            AttackMove.DegreeStart = DegreeStart;
            AttackMove.DegreeEnd = DegreeEnd;

            AttackMove.AttackAngle = AttackAngle;

            AttackMove.AnimationPeakStart = atk.AnimationPeakStart;
            AttackMove.AnimationPeakMiddle = atk.AnimationPeakMiddle;
            AttackMove.AnimationPeakEnd = atk.AnimationPeakEnd;
        }
        /// <summary>
        /// Creates a stance and fills it through ReadJson; it throws in the same cases ReadJson
        /// does.
        /// </summary>
        public static MainCombatAttackStance FromJToken(JToken token)
        {
            var attack = new MainCombatAttackStance();
            attack.ReadJson(token);

            return attack;
        }
    }
}
