/*
 * Builds a block move from JSON. It reads the base move fields, then adds a centre angle for the
 * arc and the impact action named by "Impact".
 */
using System;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainCombatBlock : CombatMove
{
    public static MainCombatBlock FromJToken(JToken token)
    {
        var block = new MainCombatBlock();
        block.ReadJson(token);
        // The centre angle is the midpoint of the arc. A span of 180 or more means the arc wraps
        // past 0, so 180 is added. Start 350 and end 30 give (190 + 180) % 360 = 10, while 45 and
        // 135 give 90.
        block.Angle = (Math.Abs(block.DegreeEnd - block.DegreeStart) < 180 ? (block.DegreeStart + block.DegreeEnd) / 2 : (block.DegreeStart + block.DegreeEnd) / 2 + 180) % 360;
        block.Impact = WeaponData.GetAgentAction((string)token["Impact"]);
        return block;
    }

    public AgentAction Impact;
    public int Angle;
}
