/*
 * Defines the lower body clothing item part. Its JSON adds armor stats per area to the base part
 * data, and each quality variation may name neck and sleeve cutout models, which are loaded from
 * asset paths. The getters pick the variation for a style and quality and return its cutouts,
 * which are null when a cutout was not given.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Logic;

namespace BelroTo.Mod
{
    internal class BodyLowerClothingPart : AbstractItemPart<LowerClothingStyle, LowerClothingQualityVariation>,
        IArmorItemPart
    {
        public Dictionary<ArmorArea, ArmorStats> ArmorValues { get; private set; } 

        public override AbstractPartInstance CreateInstance(int styleIndex)
        {
            return new BodyLowerClothingPartInstance(this, styleIndex);
        }
        
        /// <summary>
        /// Null when the chosen variation had no NeckCutout key in its JSON.
        /// </summary>
        [CanBeNull]
        public Model GetNeckCutoutModel(int styleIndex, int quality, int maxQuality)
        {
            return GetVariation(styleIndex, quality, maxQuality).NeckCutout;
        }
        [CanBeNull]
        public Model GetSleevesCutoutModel(int styleIndex, int quality, int maxQuality)
        {
            return GetVariation(styleIndex, quality, maxQuality).SleevesCutout;
        }

        public override void ParseJson(JToken token)
        {
            base.ParseJson(token);

            // Parsed after the base data; the ArmorValues key must be present.
            ArmorValues = token["ArmorValues"].ToObject<Dictionary<ArmorArea, ArmorStats>>();
        }
    }


    internal class LowerClothingStyle : ItemStyle<LowerClothingQualityVariation> {}

    internal class LowerClothingQualityVariation : QualityVariation
    {
        [JsonConverter(typeof (ItemBalancer.ModelBodyConverter))]
        public Model NeckCutout { [CanBeNull] get; set; }

        [JsonConverter(typeof (ItemBalancer.ModelBodyConverter))]
        public Model SleevesCutout { [CanBeNull] get; set; }

        public override void ParseJson(JToken token)
        {
            base.ParseJson(token);

            // Each cutout is loaded only when its key exists, so a variation may have either
            // cutout, both or none.
            if (token["NeckCutout"] != null)
                NeckCutout = Assets.Get<Model>(token["NeckCutout"]["Path"].ToString());
            if (token["SleevesCutout"] != null)
                SleevesCutout = Assets.Get<Model>(token["SleevesCutout"]["Path"].ToString());
        }
    }
}
