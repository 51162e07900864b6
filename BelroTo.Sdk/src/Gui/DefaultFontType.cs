/*
 * Supplies the default font type used by DefaultAppearances: a fixed Name and a single variant,
 * the font asset loaded through Assets.Get and paired with 100 and the regular style.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

#endregion

namespace BelroTo.Sdk.Gui
{
    public class DefaultFontType : FontType
    {
        protected override string Name
        {
            get { return "Consolas"; }
        }

        protected override List<Tuple<Internals.Font, int, FontStyle>> GetAllVariants()
        {
            return new List<Tuple<Internals.Font, int, FontStyle>>
            {
                Tuple.Create(Assets.Get<Internals.Font>("/core/fonts/Consolas"), 100, FontStyle.Regular)
            };
        }
    }
}
