/*
 * Describes combat moves by the degree range they cover; attack moves add an attack angle, three
 * animation peak fractions and an attack type, all read from JSON.
 */
using System;
using Newtonsoft.Json.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class CombatMove
    {
        public int DegreeStart, DegreeEnd;

        public virtual void ReadJson(JToken token)
        {
            // Value<int> with a key yields 0 when the key is missing, so both degrees are optional
            // here.
            DegreeStart = token.Value<int>("DegreeStart");
            DegreeEnd = token.Value<int>("DegreeEnd");
        }
    }

    class CombatAttackMove : CombatMove
    {
        public int AttackAngle;

        public float AnimationPeakStart = 0.3f;
        public float AnimationPeakMiddle = 0.5f;
        public float AnimationPeakEnd = 0.7f;

        public const float LagCorrection = 0.1f;

        public WeaponAttackType AttackType;

        public virtual void FromJToken(JToken token)
        {
            // Unlike ReadJson, every key is required: a missing key gives a null token and the
            // conversion throws, and an AttackType name outside the enum throws in Enum.Parse.
            DegreeStart = token["DegreeStart"].Value<int>();
            DegreeEnd = token["DegreeEnd"].Value<int>();
            AttackAngle = token["AttackAngle"].Value<int>();
            AnimationPeakStart = token["AnimationPeakStart"].Value<float>();
            AnimationPeakMiddle = token["AnimationPeakMiddle"].Value<float>();
            AnimationPeakEnd = token["AnimationPeakEnd"].Value<float>();
            AttackType = (WeaponAttackType)Enum.Parse(typeof(WeaponAttackType), token["AttackType"].ToString());
        }
    }
}
