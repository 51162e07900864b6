/*
 * Builds and keeps the strategic map's fixed UI styles and hands out emblem styles on demand. The
 * constructor creates three banner styles with differing padding, two medallion backings and a
 * crossed-swords attack style. GetEmblemStyle creates each heraldry style lazily, tints it by
 * colour, and caches it so that repeated calls with the same emblem and colour return the same
 * Style object.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod.Systems.StrategicMap
{
    public class StrategicMapUIStyles
    {
        public Style[] BannerStyle;
        public Style EmblemBacking;
        public Style EmblemBackingStronghold;

        public Style AttackStyle;

        /// <summary>
        /// Tuple compares by value, so equal emblem-and-colour pairs hit the same entry. Different
        /// colours of one emblem get separate styles.
        /// </summary>
        Dictionary<Tuple<string, uint>, Style> EmblemStyles = new Dictionary<Tuple<string, uint>, Style>();

        public StrategicMapUIStyles()
        {
            BannerStyle = new Style[]
{
                new Style
                {
                    Skin = Skin.CreateSimple("/mod/ui/strategic_map/banner01_m"),
                    Padding = new Padding(0, 0, 0, 80)
                },
                new Style
                {
                    Skin = Skin.CreateSimple("/mod/ui/strategic_map/banner02_m"),
                    Padding = new Padding(0, 0, 0, 20)
                },
                new Style
                {
                    Skin = Skin.CreateSimple("/mod/ui/strategic_map/banner03_m"),
                    Padding = new Padding(0, 50, 0, 0)
                }
};
            EmblemBacking = new Style
            {
                Skin = Skin.CreateSimple("/mod/ui/strategic_map/medallion_backing_m (1)")
            };
            EmblemBackingStronghold = new Style
            {
                Skin = Skin.CreateSimple("/mod/ui/strategic_map/medallion_stronghold_backing")
            };

            AttackStyle = new Style
            {
                Skin = Skin.CreateSimple("/mod/ui/strategic_map/crossed_swords_m")
            }; 
        }

        /// <summary>
        /// Returns null when emblem is null or empty, without touching the cache.
        /// </summary>
        public Style GetEmblemStyle(string emblem, uint colour)
        {
            Style result = null;

            if (!string.IsNullOrEmpty(emblem))
            {
                var key = new Tuple<string, uint>(emblem, colour);

                // On a miss, TryGetValue leaves result null, which triggers creation below.
                EmblemStyles.TryGetValue(key, out result);

                if (result == null)
                {
                    EmblemStyles[key] = result = new Style
                    {
                        Skin = Skin.CreateSimple("/mod/ui/heraldry/" + emblem)
                    };

                    // The tint is set once at creation from the colour key with Alpha(1) applied.
                    // Later calls reuse this tinted style unchanged.
                    result.Skin.Inner.Tint = new Color(key.Item2).Alpha(1);
                }
            }

            return result;
        }
         
    }
}
