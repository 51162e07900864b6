/*
 * Holds three shared presets, each pairing a spawning-while-contested flag with a PointsToCapture
 * count. The presets are single static instances with settable properties, so a change to one is
 * seen by every holder of it.
 */
namespace BelroTo.Mod;

internal class ReinforcementPointType
{
    public bool SpawningWhileContested { get; set; }
    public int PointsToCapture { get; set; }

    public static ReinforcementPointType MainReinforcementPoint = new ReinforcementPointType()
    {
        SpawningWhileContested = true,
        PointsToCapture = 30
    };


    public static ReinforcementPointType FortifiedReinforcementPoint = new ReinforcementPointType()
    {
        SpawningWhileContested = true,
        PointsToCapture = 10
    };

    public static ReinforcementPointType OrdinalReinforcementPoint = new ReinforcementPointType()
    {
        SpawningWhileContested = false,
        PointsToCapture = 3
    };
}
