/*
 * Holds bolt asset paths and preloaded assets; the two folder strings are prefixes that
 * CrossbowAgentCombat completes with the selected projectile type's model or blueprint name, and
 * the two assets load when the class is first initialized.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat
{
    internal static class CrossbowSystemConstants
    {
        public static string BoltsModelPath = "/mod/equipment/weapons/ranged/projectiles/bolt/BoltSet/";
        public static Model BoltModel = AssetsHelper.Model("/mod/equipment/weapons/ranged/crossbow/xbows_modular/xbow_bolt");
        public static string BoltsInFlightBlueprintPath = "/mod/equipment/weapons/ranged/projectiles/bolt/";
        public static Blueprint BoltInFlightBlueprint = AssetsHelper.Blueprint("/mod/equipment/weapons/ranged/projectiles/bolt/bolt_prop");
    }
}
