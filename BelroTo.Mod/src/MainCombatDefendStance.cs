/*
 * Defensive stance read from JSON, whose Position comes from the blade bone of its switch
 * animation rather than the lower right arm.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainCombatDefendStance : MainCombatStance
    {
        public override void ReadJson(JToken token)
        {
            base.ReadJson(token);
            // Runs after base.ReadJson, so it replaces the arm-based Position set there.
            Position = CombatHelper.GetBonePositionForAnimation((int)Bones.BLADE, SwitchAction);
        }

        public static new MainCombatDefendStance FromJToken(JToken token)
        {
            MainCombatDefendStance move = new MainCombatDefendStance();
            move.ReadJson(token);
            return move;
        }
    }
}
