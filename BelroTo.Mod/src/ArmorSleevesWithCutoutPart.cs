/*
 * Defines an armor sleeve item part. Its JSON gives armor stats per area, and each quality
 * variation carries a cutout model; its instances are created as BodyPaddedSleevesPartInstance.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    internal class ArmorSleevesWithCutoutPart :
        AbstractItemPart<ArmorSleevesWithCutoutStyle, ArmorSleevesWithCutoutVariation>,
        IArmorItemPart
    {
        public Dictionary<ArmorArea, ArmorStats> ArmorValues { get; private set; }

        public override AbstractPartInstance CreateInstance(int styleIndex)
        {
            return new BodyPaddedSleevesPartInstance(this, styleIndex);
        }

        /// <summary>
        /// Picks the style's variation for the given quality and returns that variation's cutout
        /// model.
        /// </summary>
        public Model GetCutoutModel(int styleIndex, int quality, int maxQuality)
        {
            return GetVariation(styleIndex, quality, maxQuality).CutoutModel;
        }

        public override void ParseJson(JToken token)
        {
            base.ParseJson(token);

            // ArmorValues must be present in the token; ToObject maps its entries to ArmorArea
            // keys.
            ArmorValues = token["ArmorValues"].ToObject<Dictionary<ArmorArea, ArmorStats>>();
        }
    }

    internal class ArmorSleevesWithCutoutStyle : ItemStyle<ArmorSleevesWithCutoutVariation> {}

    internal class ArmorSleevesWithCutoutVariation : QualityVariation
    {
        [JsonConverter(typeof (ItemBalancer.ModelBodyConverter))]
        public Model CutoutModel;

        public override void ParseJson(JToken token)
        {
            base.ParseJson(token);

            // CutoutModel.Path is required here, whereas the lower clothing variation treats its
            // cutouts as optional.
            CutoutModel = Assets.Get<Model>(token["CutoutModel"]["Path"].ToString());
        }
    }
}
