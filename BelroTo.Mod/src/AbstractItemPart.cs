/*
 * Item parts are loaded from JSON, and each part picks a model by quality. A non-generic base
 * holds the fields every part shares and the hooks that subclasses override. A generic subclass
 * adds a list of styles, and each style holds an ordered list of quality variations. ParseJson
 * reads the optional part fields first and then builds every style, which in turn builds its
 * variations. The part enum is parsed last. A model is picked by walking the chosen style's
 * variations in list order and taking the first one whose absolute and relative quality thresholds
 * are both met.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Linq;

namespace BelroTo.Mod
{
    using static Battlegrounds.Logic.ItemBalancer;
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Sdk.Internals.Network;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Kept non-generic so that code can hold parts of any style type. By default there is no
    /// attachment bone (-1), no body adjustment and physics reporting on; weapon and armor
    /// subclasses override these.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal abstract class AbstractItemPart
	{
        /// <summary>
        /// Enum values are read and written as their names rather than as numbers.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ItemPartEnum Part;
		public string Name;
        [JsonConverter(typeof(StringEnumConverter))]
        public SoundRules.SoundMaterial SoundMaterial;
        /// <summary>
        /// Excluded from JSON, so these are only set by code after loading.
        /// </summary>
        [JsonIgnore] public int MachineId;
        [JsonIgnore]  public string Key;

        public bool Tintable;

        [JsonConverter(typeof(ModelBodyConverter))]
        public Body Body;
        
        public Model RibbonModel;

        /// <summary>
        /// Not read from JSON; RangedWeaponItem sets it to true during parsing.
        /// </summary>
        [JsonIgnore] public bool CreateCopy;
        public bool ShortSleeves;

        public float Weight { get; set; }

        public float Encumbrance { get; set; }

        [JsonIgnore] public virtual int AttachmentBone => -1;

        [JsonIgnore] public virtual bool NeedBodyAdjustment => false;

        [JsonIgnore] public virtual bool PhysicsReportingEnabled => true;

        public abstract AbstractPartInstance CreateInstance(int styleIndex);

        public abstract Model GetDefaultModel(int styleId = 0);

        [JsonIgnore] public abstract int StylesCount { get; }

        public abstract void ParseJson(JToken token);
    }

    internal abstract class AbstractItemPart<TStyle, TQualityVariation> : AbstractItemPart
        where TStyle : ItemStyle<TQualityVariation>, new()
        where TQualityVariation : QualityVariation, new()
    {
        public List<TStyle> Styles;

        /// <summary>
        /// The relative quality is quality divided by maxQuality as a float. For example, 50 of 100
        /// gives 0.5: a variation needing MinAbsQuality 40 and MinRelativeQuality 0.6 is skipped,
        /// while one needing 0 and 0 matches. The first match in list order wins.
        /// </summary>
        protected TQualityVariation GetVariation(int styleIndex, int quality, int maxQuality)
        {
            var relativeQuality = (float)quality / maxQuality;

            foreach (var style in Styles[styleIndex].Variations)
                if (style.MinAbsQuality <= quality && style.MinRelativeQuality <= relativeQuality)
                    return style;

            // Reached when no variation's thresholds are both at or below the given values.
            throw new System.Exception($"No quality variation for q: {quality}, mq: {maxQuality}, style = {Styles[styleIndex].Name} of {Name}");
        }

        /// <summary>
        /// Optional keys are assigned only when present and non-empty; otherwise the current values
        /// stay. Tintable is read before Styles because it is handed to each style as its default.
        /// </summary>
        public override void ParseJson(JToken token)
        {
            if (!token["RibbonModel"].IsNullOrEmpty())
                RibbonModel = Assets.Get<Model>(token["RibbonModel"].ToString());

            if (!token["Tintable"].IsNullOrEmpty())
                Tintable = token["Tintable"].Value<bool>();

            // Clients skip loading the physics body, so Body stays unset there.
            if (!token["Body"].IsNullOrEmpty() && !Sdk.Internals.Network.Network.IsClient)
            {
                Body = Assets.Get<Body>(token["Body"]["Path"].ToString());
            }

            if (!token["ShortSleeves"].IsNullOrEmpty())
            {
                ShortSleeves = token["ShortSleeves"].Value<bool>();
            }

            if (!token["Weight"].IsNullOrEmpty())
                Weight = token["Weight"].Value<float>();

            if (!token["Encumbrance"].IsNullOrEmpty())
                Encumbrance = token["Encumbrance"].Value<System.Single>();

            // Styles is required: a missing key gives null, and Select then throws.
            Styles = token["Styles"].Select(jToken =>
            {
                var style = new TStyle();
                style.ParseJson(jToken, Tintable);
                return style;
            }).ToList();

            // Matched case-insensitively, so "shirt" parses to Shirt; an unknown name throws.
            Part = (ItemPartEnum) System.Enum.Parse(typeof(ItemPartEnum), token["Part"].ToString(), true);
        }
        
        /// <summary>
        /// With no styles, a fixed fallback model is returned. Otherwise quality 100 of 100
        /// (relative 1.0) is used, so any variation whose thresholds are at most 100 and 1.0 can
        /// match.
        /// </summary>
        public override Model GetDefaultModel(int styleId = 0)
        {
            if (Styles.Count == 0)
            {
                return Assets.Get<Model>("/mod/props/basket/basket_a");
            }

            return GetModel( styleId, 100, 100 );
        }

        public Model GetModel(int styleIndex, int quality, int maxQuality)
        {
            return GetVariation(styleIndex, quality, maxQuality).Model;
        }

        [JsonIgnore] public override int StylesCount => Styles.Count;
    }

    internal abstract class ItemStyle<TVariation> where TVariation : QualityVariation, new()
    {
        public string Name { get; set; }

        public bool Tintable = false;

        public List<TVariation> Variations { get; set; }

        public virtual void ParseJson(JToken token, bool tintable)
        {
            // A style-level Tintable key overrides the part's flag; when the key is absent, the
            // part's value is used.
            Tintable = token["Tintable"]?.Value<bool>() ?? tintable;
            // Name and Variations are required keys.
            Name = token["Name"].ToString();
            Variations = token["Variations"].Select(jToken =>
            {
                var variation = new TVariation();
                variation.ParseJson(jToken);
                return variation;
            }).ToList();
        }
    }

    internal class ItemStyle : ItemStyle<QualityVariation>
    {
    }

    /// <summary>
    /// One quality tier of a style, holding its two thresholds and the model shown when they are
    /// met. All three keys are required when parsing.
    /// </summary>
    internal class QualityVariation
    {
        public int MinAbsQuality { get; set; }
        public float MinRelativeQuality { get; set; }
        
        [JsonConverter(typeof(ModelBodyConverter))]
        public Model Model { get; set; }

        public virtual void ParseJson(JToken token)
        {
            MinAbsQuality = token["MinAbsQuality"].Value<int>();
            MinRelativeQuality = token["MinRelativeQuality"].Value<float>();
            Model = Assets.Get<Model>(token["Model"]["Path"].ToString());
        }
    }
}
