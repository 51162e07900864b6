/*
 * A melee weapon part parses damage per attack type, speed, balance, stability and impact type. On
 * non-clients, it then measures the loaded physics body along Y. It replaces that body with a new
 * one that holds a single box shaped from the measured length. ToString lists the positive damage
 * kinds for each attack type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System;

    using BelroTo.Sdk.Internals;
    using BelroTo.Sdk.Internals.Network;
namespace BelroTo.Mod
{

    internal class MeleeWeaponItem : AbstractWeaponItem
    {
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [JsonProperty(PropertyName = "damage")]
        public Dictionary<WeaponAttackType, WeaponDamage> DamageByAttackType;

        public int Balance { get; set; }

        public int Stability { get; set; }

        /// <summary>
        /// Not handled by the serializer; ParseJson computes it or reads it by hand.
        /// </summary>
        [JsonIgnore] public MeleeWeaponImpactType ImpactType { get; set; }

        [JsonIgnore] public float Length { get; set; }

        [JsonIgnore] public float EffectiveLength { get; set; }

        public override void ParseJson(JToken token)
        {
            base.ParseJson(token);
            // Speed, Balance and Stability are required keys.
            DamageByAttackType = token["damage"].ToObject<Dictionary<WeaponAttackType, WeaponDamage>>();
            Speed = token["Speed"].Value<int>();
            Balance = token["Balance"].Value<int>();
            Stability = token["Stability"].Value<int>();
            // Optional; it defaults to NonBlade, and the parse is case-sensitive.
            ImpactType = token["ImpactType"] == null 
                ? MeleeWeaponImpactType.NonBlade 
                : (MeleeWeaponImpactType) Enum.Parse(typeof(MeleeWeaponImpactType), token["ImpactType"].ToString());

            // Runs only where the base class loaded Body, that is, on non-clients.
            if (!Network.IsClient)
            {
                MeasureLength();

                // The loaded body is dropped after measuring, so MeasureLength must run before this
                // line.
                Body = new Body();
                // If no convex shape was measured, EffectiveLength stays at float.MinValue, so
                // this branch is skipped and only a warning is logged, leaving the body empty.
                if (EffectiveLength > 0)
                {
                    var capsuleGeometry = new CapsuleGeometry(0.05f, new Vector3(0f, 0.03f, 0),
                        new Vector3(0, EffectiveLength - 0.02f, 0));

                    // Both box vectors scale with EffectiveLength: for 1.0, their Y values are
                    // 0.515 and 0.575.
                    var holder = new Shape(
                        new BoxGeometry(new Vector3(0.03f, EffectiveLength / 2 + 0.015f, 0.03f),
                            new Vector3(0, EffectiveLength / 2 + 0.075f, 0)), true, true);
                    holder.EndUpdate(ShapeUpdateFlags.Shape);
                    Body.AddPart(holder, Assets.Get<PhysicsMaterial>("/core/default"));
                }
                else
                {
                    Engine.Log(LogType.Warning, "Invalid effective length for melee weapon");
                }
            }
        }

        /// <summary>
        /// Walks every shape of the loaded body. Non-convex ones are reported with a game message
        /// and skipped. EffectiveLength is the highest vertex Y, and Length is the span from the
        /// lowest to the highest. For example, vertices from Y -0.1 to 0.9 give EffectiveLength 0.9
        /// and Length 1.0.
        /// </summary>
        private void MeasureLength()
        {
            var maxLength = float.MinValue;
            var minLength = float.MaxValue;
            for (int i = 0; i < Body.PartCount; i++)
            {
                var convexMesh = Body.GetShape(i).Geometry as ConvexMeshGeometry;
                if (convexMesh == null)
                {
                    Game.Message("Geometry is not convex for: " + Body.Path, uint.MaxValue);
                    continue;
                }

                var vertices = new ConvexMeshGeometryVertex[convexMesh.VertexCount];
                convexMesh.GetVertices(0, convexMesh.VertexCount, vertices, 0);
                maxLength = Math.Max(maxLength, vertices.Max(vertex => vertex.Position.Y));
                minLength = Math.Min(minLength, vertices.Min(vertex => vertex.Position.Y));
            }
            EffectiveLength = maxLength;
            Length = maxLength - minLength;
        }

        /// <summary>
        /// Produces one line per attack type listing only the positive kinds, e.g. the key followed
        /// by ": 10 Cut, 2 Blunt".
        /// </summary>
        public override string ToString()
        {
            var s = "";
            foreach (var keyVal in DamageByAttackType)
            {
                var parts = new List<string>();
                if (keyVal.Value.Cut > 0) parts.Add(keyVal.Value.Cut + " Cut");
                if (keyVal.Value.Pierce > 0) parts.Add(keyVal.Value.Pierce + " Pierce");
                if (keyVal.Value.Blunt > 0) parts.Add(keyVal.Value.Blunt + " Blunt");
                s += keyVal.Key + ": " + String.Join(", ", parts) + "\n";
            }
            return Name + "\n" + this.WeaponType + "\n" + s;
        }

    }
}
