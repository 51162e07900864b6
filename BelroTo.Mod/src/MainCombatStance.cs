/*
 * Base stance loaded from JSON: block arcs, switch and hold animations, and an input angle with
 * two positions derived from them. IsOffensive is false unless a subclass overrides it.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainCombatStance : CombatMove
    {
        public int BlockStart;
        public int BlockEnd;

        public int GoodBlockStart;
        public int GoodBlockEnd;

        public AgentAction SwitchAction;
        public AgentAction HoldAction;

        public Vector2 InputPosition;
        public Transform Position;

        public int InputAngle;

        public virtual bool IsOffensive => false;

        public override string ToString()
        {
            // The angle followed by the offensive flag, for example "90False".
            return $"{InputAngle}{IsOffensive}";
        }

        public override void ReadJson(JToken token)
        {
            base.ReadJson(token);
            BlockStart = token.Value<int>("BlockStart");
            BlockEnd = token.Value<int>("BlockEnd");

            GoodBlockStart = token.Value<int>("GoodBlockStart");
            GoodBlockEnd = token.Value<int>("GoodBlockEnd");

            SwitchAction = WeaponData.GetAgentAction(token["Switch"].ToString());
            HoldAction = WeaponData.GetAgentAction(token["Hold"].ToString());

            // Depends on SwitchAction, so it is read after the actions.
            Position = CombatHelper.GetBonePositionForAnimation((int)Bones.LOWER_RIGHT_ARM, SwitchAction);
            InputAngle = token.Value<int>("InputAngle");
            // Unit 2D direction for InputAngle, taken in degrees.
            InputPosition = GeomHelper.Get2DVectorByAngleInDegrees(InputAngle);
        }
    }
}
