/*
 * Maps a requested size and style to one of the concrete fonts a subclass supplies. The
 * constructor calls GetAllVariants once, and PopulateLookup builds one list per style whose index
 * is the size minus one. Each slot holds the smallest supplied font of at least that size, and a
 * style the subclass omits reuses another style's list. GetInternalFont reads the list by index
 * and clamps the size into the list's range, while Create and the shortcuts wrap the family, size
 * and style in a Gui.Font.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Sdk.Gui
{
    public abstract class FontType
    {
        /// <summary>
        /// After construction none of these is null, and the field of a missing style refers to the
        /// same list instance as the style it falls back to.
        /// </summary>
        private List<Internals.Font> _lookupRegular;
        private List<Internals.Font> _lookupBold;
        private List<Internals.Font> _lookupItalic;
        private List<Internals.Font> _lookupBoldItalic;

        protected abstract string Name { get; }

        /// <summary>
        /// Each tuple holds a font, the size it serves and its style. It is called from the base
        /// constructor, so it runs before any derived constructor body.
        /// </summary>
        protected abstract List<Tuple<Internals.Font, int, FontStyle>> GetAllVariants();

        public FontType()
        {
            PopulateLookups(GetAllVariants());
        }

        public Gui.Font Create(float size, FontStyle style)
        {
            return new Font(this, size, style);
        }

        public Gui.Font Regular(float size)
        {
            return new Font(this, size, FontStyle.Regular);
        }

        public Gui.Font Bold(float size)
        {
            return new Font(this, size, FontStyle.Bold);
        }

        public Gui.Font Italic(float size)
        {
            return new Font(this, size, FontStyle.Italic);
        }

        public Gui.Font BoldItalic(float size)
        {
            return new Font(this, size, FontStyle.BoldItalic);
        }

        public Internals.Font GetInternalFont(float size, FontStyle style)
        {
            // The cast truncates toward zero, so 12.7 uses the size-12 slot, and anything below 1,
            // negatives included, is treated as size 1.
            int intSize = (int)size;
            if (intSize <= 0)
            {
                intSize = 1;
            }
            switch (style)
            {
                case FontStyle.Regular:
                    // With sizes 8 and 12 supplied, the list has 12 entries: size 10 reads index
                    // 9, which holds the size-12 font, and size 20 exceeds Count and gets the last
                    // entry.
                    if (_lookupRegular.Count >= intSize)
                    {
                        return _lookupRegular[intSize - 1];
                    }
                    return _lookupRegular[_lookupRegular.Count - 1];
                case FontStyle.Bold:
                    if (_lookupBold.Count >= intSize)
                    {
                        return _lookupBold[intSize - 1];
                    }
                    return _lookupBold[_lookupBold.Count - 1];
                case FontStyle.Italic:
                    if (_lookupItalic.Count >= intSize)
                    {
                        return _lookupItalic[intSize - 1];
                    }
                    return _lookupItalic[_lookupItalic.Count - 1];
                case FontStyle.BoldItalic:
                    if (_lookupBoldItalic.Count >= intSize)
                    {
                        return _lookupBoldItalic[intSize - 1];
                    }
                    return _lookupBoldItalic[_lookupBoldItalic.Count - 1];
                default:
                    throw new InvalidOperationException(string.Format("Unknown font style {0}.", style));
            }
        }

        private void PopulateLookups(List<Tuple<Internals.Font, int, FontStyle>> allVariants)
        {
            // The flags record only the styles that were actually supplied, and all four are set
            // before any fallback is assigned, so a fallback always points at a supplied list.
            bool hasRegular = PopulateLookup(ref _lookupRegular, allVariants, FontStyle.Regular);
            bool hasBold = PopulateLookup(ref _lookupBold, allVariants, FontStyle.Bold);
            bool hasItalic = PopulateLookup(ref _lookupItalic, allVariants, FontStyle.Italic);
            bool hasBoldItalic = PopulateLookup(ref _lookupBoldItalic, allVariants, FontStyle.BoldItalic);

            if (!hasRegular && !hasBold && !hasItalic && !hasBoldItalic)
            {
                throw new InvalidOperationException(string.Format("At least one font style must be provided for {0}.", Name));
            }

            // Regular falls back to Bold, Italic, then BoldItalic; Bold to BoldItalic, Regular,
            // Italic; Italic to Bold, BoldItalic, Regular; BoldItalic to Bold, Italic, Regular.
            // Because at least one style exists, each chain finds a list.
            if (!hasRegular)
            {
                if (hasBold)
                {
                    _lookupRegular = _lookupBold;
                }
                else if (hasItalic)
                {
                    _lookupRegular = _lookupItalic;
                }
                else if (hasBoldItalic)
                {
                    _lookupRegular = _lookupBoldItalic;
                }
            }

            if (!hasBold)
            {
                if (hasBoldItalic)
                {
                    _lookupBold = _lookupBoldItalic;
                }
                else if (hasRegular)
                {
                    _lookupBold = _lookupRegular;
                }
                else if (hasItalic)
                {
                    _lookupBold = _lookupItalic;
                }
            }

            if (!hasItalic)
            {
                if (hasBold)
                {
                    _lookupItalic = _lookupBold;
                }
                else if (hasBoldItalic)
                {
                    _lookupItalic = _lookupBoldItalic;
                }
                else if (hasRegular)
                {
                    _lookupItalic = _lookupRegular;
                }
            }

            if (!hasBoldItalic)
            {
                if (hasBold)
                {
                    _lookupBoldItalic = _lookupBold;
                }
                else if (hasItalic)
                {
                    _lookupBoldItalic = _lookupItalic;
                }
                else if (hasRegular)
                {
                    _lookupBoldItalic = _lookupRegular;
                }
            }
        }

        private bool PopulateLookup(ref List<Internals.Font> lookup, List<Tuple<Internals.Font, int, FontStyle>> allVariants, FontStyle filter)
        {
            // An ascending sort puts any non-positive size first, so it throws before any slot is
            // filled. OrderBy is stable, so among equal sizes the earliest supplied font is kept.
            List<Tuple<Internals.Font, int, FontStyle>> variants = allVariants.Where(e => e.Item3 == filter).OrderBy(e => e.Item2).ToList();
            if (variants.Count == 0)
            {
                return false;
            }
            lookup = new List<Internals.Font>(variants[variants.Count - 1].Item2);
            int lookupIndex = 0;
            foreach (Tuple<Internals.Font, int, FontStyle> variant in variants)
            {
                if (variant.Item2 <= 0)
                {
                    throw new InvalidOperationException(string.Format("Invalid font size of {0} for {1}.", variant.Item2, Name));
                }
                // Here lookupIndex equals the previous variant's size, so equality means a
                // repeated size.
                if (lookupIndex == variant.Item2)
                {
                    Engine.Log(LogType.Warning, "Font size {0} for {1} specified multiple times, skipping it.", variant.Item2, Name);
                    continue;
                }
                // After size 8, a size-12 font fills indexes 8 through 11 and serves requested
                // sizes 9 to 12.
                while (lookupIndex < variant.Item2)
                {
                    lookup.Add(variant.Item1);
                    lookupIndex++;
                }
            }
            return true;
        }
    }
}
