/*
 * Tunable physics values and asset references for bow arrows. The damping values and force
 * coefficient are public and can be changed through the setters at runtime. The arrow model and
 * in-flight blueprint are loaded by static initializers, which run before the class is first used.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat
{
    internal static class BowSystemConstants
    {
        public static void SetForceCoeff(float m)
        {
            Coef = m;
        }
        public static void SetLinearDamping(float m)
        {
            LinearDamping = m;
        }

        public static void SetAngularDamping(float m)
        {
            AngularDamping = m;
        }

        public static string ArrowsModelPath = "/mod/equipment/weapons/ranged/projectiles/arrow/arrowset/";
        public static Model ArrowModel = Assets.Get<Model>("/mod/equipment/weapons/ranged/projectiles/arrow/arrow");
        public static string ArrowsInFlightBlueprintPath = "/mod/equipment/weapons/ranged/bow/arrows/";
        public static Blueprint ArrowInFlightBlueprint = Assets.Get<Blueprint>("/mod/equipment/weapons/ranged/bow/arrows/arrow");
        /// <summary>
        /// ShootArrow reads both damping values each time it spawns an arrow, so changes made
        /// through the setters only affect arrows fired afterwards.
        /// </summary>
        public static float LinearDamping = 0.0f;
        public static float AngularDamping = 0.01f;
        public static float Coef = 1;
    }
}
