/*
 * Defines a weapon stance read from a JSON token: its name, degree range, angle with the 2D
 * position derived from it, block and good-block ranges, and four animations looked up by name
 * through WeaponData. ReadJson creates an instance and fills it through ReadFromJToken. ToString
 * labels the stance with its name.
 */
using Newtonsoft.Json.Linq;

using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;
internal abstract class StanceCombatAngle : CombatMove
{
}

/// <summary>
/// Holds the appropriate idle animations and blocking angles for different stances
/// Used from within WeaponSystem
/// </summary>
internal class WeaponStance : CombatMove
{
    public string Name;
    public int BlockStart;
    public int BlockEnd;
    public int Angle;
    public Vector2 Position;
    public int GoodBlockStart;
    public int GoodBlockEnd;
    public AgentAction IdleAction;
    public AgentAction IdleActionUpperBody;
    public AgentAction SwitchAction;
    public AgentAction BlockImpact;

    public void ReadFromJToken(JToken token)
    {
        Name = token.Value<string>("Name");
        // DegreeStart and DegreeEnd are inherited from CombatMove, which this class extends.
        DegreeStart = token.Value<int>("DegreeStart");
        DegreeEnd = token.Value<int>("DegreeEnd");
        Angle = token.Value<int>("Angle");

        Position = GeomHelper.Get2DVectorByAngleInDegrees(Angle);

        // Only the presence of BlockStart decides the branch; when it is absent, the block range
        // copies the degree range.
        if (token["BlockStart"] == null)
        {
            BlockStart = DegreeStart;
            BlockEnd = DegreeEnd;
            // The good-block range is the block range widened by 45 on each side; for example,
            // 90..180 gives 45..225. Because C# % keeps the sign, a start of 30 gives -15, not
            // 345.
            GoodBlockStart = (BlockStart - 45) % 360;
            GoodBlockEnd = (BlockEnd + 45) % 360;
        }
        else
        {
            BlockStart = token.Value<int>("BlockStart");
            BlockEnd = token.Value<int>("BlockEnd");
            GoodBlockStart = token.Value<int>("GoodBlockStart");
            GoodBlockEnd = token.Value<int>("GoodBlockEnd");
        }

        IdleAction = WeaponData.GetAgentAction(token.Value<string>("IdleAction"));
        IdleActionUpperBody = WeaponData.GetAgentAction(token.Value<string>("IdleActionUpperBody"));
        SwitchAction = WeaponData.GetAgentAction(token.Value<string>("SwitchAction"));
        BlockImpact = WeaponData.GetAgentAction(token.Value<string>("BlockImpact"));
    }

    public static WeaponStance ReadJson(JToken token)
    {
        var stance = new WeaponStance();
        stance.ReadFromJToken(token);
        return stance;
    }

    public override string ToString()
    {
        return "STC:" + Name;
    }
}
