/*
 * Defines font families for the GUI by subclassing FontType. Each subclass supplies a display name
 * and a list of variants, and each variant pairs a font asset loaded by path through Assets.Get
 * with an integer size and a FontStyle. The Font alias among the usings pins Font to the Sdk
 * Internals type, so the name cannot be ambiguous with another type imported under the same name.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Font = BelroTo.Sdk.Internals.Font;

namespace BelroTo.Mod.Gui1
{
    /// <summary>
    /// Gondola offers only two variants, regular and bold, and both are listed at size 30.
    /// </summary>
    class GondolaFontType : FontType
    {
        protected override string Name => "Gondola";

        /// <summary>
        /// Builds a new list on every call, so each call runs Assets.Get once per entry. Keeping
        /// the returned list avoids repeating those lookups.
        /// </summary>
        protected override List<System.Tuple<Font, int, FontStyle>> GetAllVariants()
        {
            return new List<System.Tuple<Font, int, FontStyle>>
            {
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/gondola/regular"), 30, FontStyle.Regular),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/gondola/bold"), 30, FontStyle.Bold)
            };
        }
    }

    class CambriaFontType : FontType
    {
        protected override string Name => "Cambria";
         
        // ReSharper disable once BuiltInTypeReferenceStyle
        protected override List<System.Tuple<Font, int, FontStyle>> GetAllVariants()
        {
            // Int32 is the same type as int, so this list type matches the declared return type
            // exactly and needs no conversion.
            return new List<System.Tuple<Font, Int32, FontStyle>>
            {
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/cambria/regular"), 30, FontStyle.Regular),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/cambria/bold"), 30, FontStyle.Bold)
            };
        }
    }

    class MyriadProFontType : FontType
    {
        protected override string Name => "Myriad Pro";
         
        // ReSharper disable once BuiltInTypeReferenceStyle
        protected override List<System.Tuple<Font, int, FontStyle>> GetAllVariants()
        {
            return new List<System.Tuple<Font, Int32, FontStyle>>
            {
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/myriad_pro/regular"), 30, FontStyle.Regular),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/myriad_pro/bold"), 30, FontStyle.Bold)
            };
        }
    }

    /// <summary>
    /// Unlike the other three families, this one lists several sizes. It has 15, 20, 25, 30, 35, 40
    /// and 60 for both regular and bold, which is fourteen entries, plus italic and bold italic at
    /// 30 only, for sixteen in all. The paths use one subfolder per size.
    /// </summary>
    class SongStdFontType : FontType
    {
        protected override string Name => "Song Std";
         
        // ReSharper disable once BuiltInTypeReferenceStyle
        protected override List<System.Tuple<Font, int, FontStyle>> GetAllVariants()
        {
            // The last entry joins Italic and Bold with a bitwise OR, so FontStyle is used as a
            // set of flags and that one entry carries both styles at once.
            return new List<System.Tuple<Font, Int32, FontStyle>>
            {
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/15/regular"), 15, FontStyle.Regular),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/20/regular"), 20, FontStyle.Regular),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/25/regular"), 25, FontStyle.Regular),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/30/regular"), 30, FontStyle.Regular),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/35/regular"), 35, FontStyle.Regular),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/40/regular"), 40, FontStyle.Regular),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/60/regular"), 60, FontStyle.Regular),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/15/bold"), 15, FontStyle.Bold),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/20/bold"), 20, FontStyle.Bold),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/25/bold"), 25, FontStyle.Bold),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/30/bold"), 30, FontStyle.Bold),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/35/bold"), 35, FontStyle.Bold),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/40/bold"), 40, FontStyle.Bold),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/60/bold"), 60, FontStyle.Bold),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/italic"), 30, FontStyle.Italic),
                System.Tuple.Create(Assets.Get<Font>("/mod/ui/fonts/libertine/bold_italic"), 30, FontStyle.Italic | FontStyle.Bold)
            };
        }
    }
}
