/*
 * JSON-backed stance template. ReadJson fills the key, the full and good block arcs, and the
 * switch and hold animations, then takes Position from the lower right arm bone in the switch
 * animation.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainCombatMoveTemplate
    {
        public string Key;
        public AgentAction SwitchAction;
        public AgentAction HoldAction;
        public AgentAction ParriedAction;
        public Transform Position;

        public int BlockStart;
        public int BlockEnd;

        public int GoodBlockStart;
        public int GoodBlockEnd;

        public void ReadJson(JToken token)
        {
            // Key, the four angles, Switch and Hold must all be present in the token.
            Key = token["Key"].ToString();
            BlockStart = token["BlockStart"].Value<int>();
            BlockEnd = token["BlockEnd"].Value<int>();
            GoodBlockStart = token["GoodBlockStart"].Value<int>();
            GoodBlockEnd = token["GoodBlockEnd"].Value<int>();

            SwitchAction = WeaponData.GetAgentAction(token["Switch"].ToString());
            HoldAction = WeaponData.GetAgentAction(token["Hold"].ToString());

            Position = CombatHelper.GetBonePositionForAnimation((int)Bones.LOWER_RIGHT_ARM, SwitchAction);
        }
    }
}
