/*
 * Builds a parry move from a JSON token. It reads the shared move fields, resolves the parry
 * action by name, and takes the parry window's end from that action's "end" metadata. It then
 * reads the frame and riposte values and sets up the action to play once on the upper body and
 * hold its last frame.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class MainCombatParry : CombatMove
{
    public static MainCombatParry FromJToken(JToken token)
    {
        var parry = new MainCombatParry();
        parry.ReadJson(token);
        parry.ParryAction = WeaponData.GetAgentAction((string)token["Parry"]);
        // The parry window always opens at the very start of the action's progress, so only its
        // end comes from data.
        parry.ParryProgressStart = 0;
        // The end metadata must parse as a float or loading throws.
        parry.ParryProgressEnd = float.Parse(parry.ParryAction.GetMetadata("end"), CultureInfo.InvariantCulture);
        parry.ParryStart = token["ParryStart"].Value<int>();
        parry.ParryEnd = token["ParryEnd"].Value<int>();
        parry.RiposteAngle = token["RiposteAngle"].Value<int>();
        parry.RiposteProgress = token["RiposteProgress"].Value<float>();
        // These settings change the shared action object that every holder of this action sees.
        var parryAction = parry.ParryAction;
        parryAction.FadeInDuration = 0.15f;
        parryAction.NetworkMode = AgentActionNetworkMode.NetworkMode_Me;
        parryAction.WrapMode = AnimatorWrapMode.Once_HoldLastFrame;
        AssetsHelper.SetUpperBody(parryAction);
        // Frame count converted to seconds at 30 frames per second, e.g. frames 0 to 45 last 1.5
        // seconds.
        parryAction.Duration = (parryAction.EndTime - parryAction.StartTime) / 30.0f;
        return parry;
    }

    public AgentAction ParryAction;

    public float ParryProgressStart;

    public float ParryProgressEnd;

    public int ParryStart;

    public int ParryEnd;

    public int RiposteAngle;

    public float RiposteProgress;
}
