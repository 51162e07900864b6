using System;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// A non-rectangled panel drawable. UI skins are used to define
    /// skins for widgets like buttons, progress bar, etc.
    /// </summary>
    public class Skin
    {
        /// <summary>
        /// Creates a simple <see cref="Skin"/> from the specified image
        /// that isn't tiled or sliced in any way.
        /// </summary>
        /// <param name="innerMaterialPath">The inner image file path.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateSimple(string innerMaterialPath)
        {
            return CreateSimple(innerMaterialPath, null);
        }

        /// <summary>
        /// Creates a simple <see cref="Skin"/> from the specified image
        /// that isn't tiled or sliced in any way.
        /// </summary>
        /// <param name="innerMaterialPath">The inner image file path.</param>
        /// <param name="innerMargin">The inner margin.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateSimple(string innerMaterialPath, Padding? innerMargin)
        {
            return new Skin
            {
                Type = SkinType.Simple,
                Inner = new SkinPart(innerMaterialPath),
                InnerMargin = innerMargin
            };
        }

        /// <summary>
        /// Creates a tiled <see cref="Skin"/> from the specified image.
        /// </summary>
        /// <param name="innerMaterialPath">The inner image file path.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateTiled(string innerMaterialPath)
        {
            return CreateTiled(innerMaterialPath, null);
        }

        /// <summary>
        /// Creates a tiled <see cref="Skin"/> from the specified image.
        /// </summary>
        /// <param name="innerMaterialPath">The inner image file path.</param>
        /// <param name="innerMargin">The inner margin.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateTiled(string innerMaterialPath, Padding? innerMargin)
        {
            return new Skin
            {
                Type = SkinType.Tiled,
                Inner = new SkinPart(innerMaterialPath),
                InnerMargin = innerMargin
            };
        }

        /// <summary>
        /// Creates a simple sliced <see cref="Skin"/> with sides of the specified
        /// size from the set of specified images.
        /// </summary>
        /// <param name="width">The width of the left and right parts.</param>
        /// <param name="height">The height of the top and bottom parts.</param>
        /// <param name="materialBasePath">Image directory path with trailing slash (optional).</param>
        /// <param name="setContentMargin">Adds margin equal to width and height to Skin.ContentMargin.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateSlicedSimple(float width, float height, string materialBasePath, bool setContentMargin = false)
        {
            return CreateSliced(SkinType.SlicedSimple, width, height, 0, 0, materialBasePath, setContentMargin);
        }

        /// <summary>
        /// Creates a tiled sliced <see cref="Skin"/> with sides of the specified
        /// size from the set of specified images.
        /// </summary>
        /// <param name="width">The width of the left and right parts.</param>
        /// <param name="height">The height of the top and bottom parts.</param>
        /// <param name="offsetX">The horizontal offset of the left and right parts.</param>
        /// <param name="offsetY">The vertical offset of the top and bottom parts.</param>
        /// <param name="materialBasePath">Image directory path with trailing slash (optional).</param>
        /// <param name="setContentMargin">Adds margin equal to width and height to Skin.ContentMargin.</param>
        /// <param name="skipInner">Skip inner part.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateSlicedTiled(float width, float height, string materialBasePath, bool setContentMargin = false, float offsetX = 0, float offsetY = 0, bool skipInner = false)
        {
            return CreateSliced(SkinType.SlicedTiled, width, height, offsetX, offsetY, materialBasePath, setContentMargin, skipInner);
        }

        private static Skin CreateSliced(SkinType type, float width, float height, float offsetX, float offsetY, string materialBasePath, bool setContentMargin, bool skipInner = false)
        {
            // A path ending in '/' names a directory, so part names are appended directly
            // ("ui/btn/" gives "ui/btn/tl"); any other base is treated as a file prefix and joined
            // with '_' ("ui/btn" gives "ui/btn_tl"). Last() throws on an empty or null path.
            var pathSeparator = materialBasePath.Last() == '/' ? "" : "_";
            // Edge parts carry only the offset on their own axis: top and bottom keep offsetY,
            // left and right keep offsetX, while corners keep both. The content margin uses width
            // for left and right and height for top and bottom.
            return new Skin
            {
                Type = type,
                ContentMargin = setContentMargin ? new Padding(width, height, width, height) : new Padding(0),
                TopLeft = new SkinPart(width, height, offsetX, offsetY, materialBasePath + pathSeparator + "tl"),
                Top = new SkinPart(width, height, 0, offsetY, materialBasePath + pathSeparator + "t"),
                TopRight = new SkinPart(width, height, offsetX, offsetY, materialBasePath + pathSeparator + "tr"),
                Right = new SkinPart(width, height, offsetX, 0, materialBasePath + pathSeparator + "r"),
                BottomRight = new SkinPart(width, height, offsetX, offsetY, materialBasePath + pathSeparator + "br"),
                Bottom = new SkinPart(width, height, 0, offsetY, materialBasePath + pathSeparator + "b"),
                BottomLeft = new SkinPart(width, height, offsetX, offsetY, materialBasePath + pathSeparator + "bl"),
                Left = new SkinPart(width, height, offsetX, 0, materialBasePath + pathSeparator + "l"),
                Inner = skipInner ? null : new SkinPart(materialBasePath + pathSeparator + "i")
            };
        }

        /// <summary>
        /// Creates a horizontally sliced <see cref="Skin"/> with sides of the specified
        /// size from the set of specified images.
        /// </summary>
        /// <param name="width">The width of the left and right parts.</param>
        /// <param name="height">The height of the top and bottom parts.</param>
        /// <param name="materialBasePath">Image directory path with trailing slash (optional).</param>
        /// <param name="setContentMargin">Adds margin equal to width and height to Skin.ContentMargin.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateHorizontallySlicedSimple(float width, float height, string materialBasePath, bool setContentMargin = false)
        {
            // Same directory-or-prefix rule as CreateSliced; only the left, right and inner images
            // are loaded here.
            var pathSeparator = materialBasePath.Last() == '/' ? "" : "_";
            // Only a horizontal content margin is set, since this skin has no top or bottom parts.
            return new Skin
            {
                Type = SkinType.HorizontallySlicedSimple,
                ContentMargin = setContentMargin
                    ? new Padding(width, 0, width, 0)
                    : new Padding(0),
                Right = new SkinPart(width, height, materialBasePath + pathSeparator + "r"),
                Left = new SkinPart(width, height, materialBasePath + pathSeparator + "l"),
                Inner = new SkinPart(materialBasePath + pathSeparator + "i")
            };
        }

        /// <summary>
        /// Creates a horizonally tiled sliced <see cref="Skin"/> with sides of the specified
        /// size from the set of specified images.
        /// </summary>
        /// <param name="width">The width of the left and right parts.</param>
        /// <param name="height">The height of the top and bottom parts.</param>
        /// <param name="materialBasePath">Image directory path with trailing slash (optional).</param>
        /// <param name="setContentMargin">Adds margin equal to width and height to Skin.ContentMargin.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateHorizontallySlicedTiled(float width, float height, string materialBasePath, bool setContentMargin = false)
        {
            return CreateHorizontallySlicedTiled(width, height, materialBasePath, Color.White, setContentMargin);
        }

        /// <summary>
        /// Creates a horizonally tiled sliced <see cref="Skin"/> with sides of the specified
        /// size from the set of specified images.
        /// </summary>
        /// <param name="width">The width of the left and right parts.</param>
        /// <param name="height">The height of the top and bottom parts.</param>
        /// <param name="materialBasePath">Image directory path with trailing slash (optional).</param>
        /// <param name="tint">The part tint.</param>
        /// <param name="setContentMargin">Adds margin equal to width and height to Skin.ContentMargin.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateHorizontallySlicedTiled(float width, float height, string materialBasePath, Color tint, bool setContentMargin = false)
        {
            // Same directory-or-prefix rule as CreateSliced; the tint is applied to all three
            // parts alike.
            var pathSeparator = materialBasePath.Last() == '/' ? "" : "_";
            return new Skin
            {
                Type = SkinType.HorizontallySlicedTiled,
                ContentMargin = setContentMargin
                    ? new Padding(width, 0, width, 0)
                    : new Padding(0),
                Right = new SkinPart(tint, width, height, materialBasePath + pathSeparator + "r"),
                Left = new SkinPart(tint, width, height, materialBasePath + pathSeparator + "l"),
                Inner = new SkinPart(tint, materialBasePath + pathSeparator + "i")
            };
        }

        /// <summary>
        /// Creates a vertically tiled sliced <see cref="Skin"/> with sides of the specified
        /// size from the set of specified images.
        /// </summary>
        /// <param name="width">The width of the left and right parts.</param>
        /// <param name="height">The height of the top and bottom parts.</param>
        /// <param name="materialBasePath">Image directory path with trailing slash (optional).</param>
        /// <param name="setContentMargin">Adds margin equal to width and height to Skin.ContentMargin.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateVerticallySlicedTiled(float width, float height, string materialBasePath, bool setContentMargin = false)
        {
            // Same directory-or-prefix rule as CreateSliced; only top, bottom and inner images are
            // loaded.
            var pathSeparator = materialBasePath.Last() == '/' ? "" : "_";
            // The content margin is vertical (height on top and bottom), matching the top and
            // bottom parts.
            return new Skin
            {
                Type = SkinType.VerticallySlicedTiled,
                ContentMargin = setContentMargin
                    ? new Padding(0, height, 0, height)
                    : new Padding(0),
                Top = new SkinPart(width, height, materialBasePath + pathSeparator + "t"),
                Bottom = new SkinPart(width, height, materialBasePath + pathSeparator + "b"),
                Inner = new SkinPart(materialBasePath + pathSeparator + "i")
            };
        }

        /// <summary>
        /// Creates a simple border <see cref="Skin"/> with a transparent inner part.
        /// </summary>
        /// <param name="borderWidth">The border width.</param>
        /// <param name="borderColor">The border color.</param>
        /// <returns>The skin.</returns>
        public static Skin CreateSimpleBorder(float borderWidth, Color borderColor)
        {
            return CreateSimpleBorder(borderWidth, borderColor, Color.Transparent);
        }

        /// <summary>
        /// Creates a simple border <see cref="Skin"/>.
        /// </summary>
        /// <param name="borderWidth">The border width.</param>
        /// <param name="borderColor">The border color.</param>
        /// <param name="innerColor">The inner part color.</param>
        /// <param name="innerMargin">
        /// The inner margin.
        /// Use it to fit content inside the border.
        /// </param>
        /// <returns>The skin.</returns>
        public static Skin CreateSimpleBorder(float borderWidth, Color borderColor, Color innerColor, Padding? innerMargin = null)
        {
            return CreateSimpleBorder(borderWidth, borderColor, borderColor, innerColor, innerMargin);
        }

        /// <summary>
        /// Creates a simple border <see cref="Skin"/>.
        /// </summary>
        /// <param name="borderWidth">The border width.</param>
        /// <param name="borderLightColor">The border light color.</param>
        /// <param name="borderShadowColor">The border shadow color.</param>
        /// <param name="innerColor">The inner part color.</param>
        /// <param name="innerMargin">
        /// The inner margin.
        /// Use it to fit content inside the border.
        /// </param>
        /// <returns>The skin.</returns>
        public static Skin CreateSimpleBorder(float borderWidth, Color borderLightColor, Color borderShadowColor, Color innerColor, Padding? innerMargin = null)
        {
            // Built as a sliced skin from coloured parts with no images: the top, top-left,
            // top-right and left parts take the light colour, the rest take the shadow colour. The
            // content margin equals the border width on all four sides.
            return new Skin
            {
                Type = SkinType.SlicedSimple,
                ContentMargin = new Padding(borderWidth),
                InnerMargin = innerMargin,

                TopLeft = new SkinPart(borderLightColor, borderWidth, borderWidth),
                Top = new SkinPart(borderLightColor, borderWidth, borderWidth),
                TopRight = new SkinPart(borderLightColor, borderWidth, borderWidth),
                Right = new SkinPart(borderShadowColor, borderWidth, borderWidth),
                BottomRight = new SkinPart(borderShadowColor, borderWidth, borderWidth),
                Bottom = new SkinPart(borderShadowColor, borderWidth, borderWidth),
                BottomLeft = new SkinPart(borderShadowColor, borderWidth, borderWidth),
                Left = new SkinPart(borderLightColor, borderWidth, borderWidth),
                Inner = new SkinPart(innerColor),
            };
        }

        /// <summary>
        /// Creates a simple outset border <see cref="Skin"/> with white background.
        /// </summary>
        /// <param name="borderWidth">The border width.</param>
        /// <param name="innerMargin">
        /// The inner margin.
        /// Use it to fit content inside the border.
        /// </param>
        /// <returns>The skin.</returns>
        public static Skin CreateSimpleOutsetBorder(float borderWidth, Padding? innerMargin = null)
        {
            return CreateSimpleOutsetBorder(borderWidth, Color.White, innerMargin);
        }

        /// <summary>
        /// Creates a simple outset border <see cref="Skin"/>.
        /// </summary>
        /// <param name="borderWidth">The border width.</param>
        /// <param name="innerColor">The inner part color.</param>
        /// <param name="innerMargin">
        /// The inner margin.
        /// Use it to fit content inside the border.
        /// </param>
        /// <returns>The skin.</returns>
        public static Skin CreateSimpleOutsetBorder(float borderWidth, Color innerColor, Padding? innerMargin = null)
        {
            // Outset means light on the top-left and dark on the bottom-right; the inset variant
            // below swaps the two colours.
            return CreateSimpleBorder(borderWidth, Color.LightGray, Color.DarkGray, innerColor, innerMargin);
        }

        /// <summary>
        /// Creates a simple inset border <see cref="Skin"/> with white background.
        /// </summary>
        /// <param name="borderWidth">The border width.</param>
        /// <param name="innerMargin">
        /// The inner margin.
        /// Use it to fit content inside the border.
        /// </param>
        /// <returns>The skin.</returns>
        public static Skin CreateSimpleInsetBorder(float borderWidth, Padding? innerMargin = null)
        {
            return CreateSimpleInsetBorder(borderWidth, Color.White, innerMargin);
        }

        /// <summary>
        /// Creates a simple inset border <see cref="Skin"/>.
        /// </summary>
        /// <param name="borderWidth">The border width.</param>
        /// <param name="innerColor">The inner part color.</param>
        /// <param name="innerMargin">
        /// The inner margin.
        /// Use it to fit content inside the border.
        /// </param>
        /// <returns>The skin.</returns>
        public static Skin CreateSimpleInsetBorder(float borderWidth, Color innerColor, Padding? innerMargin = null)
        {
            return CreateSimpleBorder(borderWidth, Color.DarkGray, Color.LightGray, innerColor, innerMargin);
        }

        /// <summary>
        /// Gets or sets the type of the skin.
        /// </summary>
        public SkinType Type { get; set; }

        /// <summary>
        /// Gets or sets the inner part margin.
        /// </summary>
        public Padding? InnerMargin { get; set; }

        /// <summary>
        /// Gets or sets the margin offsetting content within the
        /// skinned area.
        /// </summary>
        public Padding ContentMargin { get; set; }

        /// <summary>
        /// Gets or sets the inner part.
        /// </summary>
        public SkinPart Inner { get; set; }

        /// <summary>
        /// Gets or sets the top-left corner part.
        /// </summary>
        public SkinPart TopLeft { get; set; }

        /// <summary>
        /// Gets or sets the top part.
        /// </summary>
        public SkinPart Top { get; set; }

        /// <summary>
        /// Gets or sets the top-right corner part.
        /// </summary>
        public SkinPart TopRight { get; set; }

        /// <summary>
        /// Gets or sets the right part.
        /// </summary>
        public SkinPart Right { get; set; }

        /// <summary>
        /// Gets or sets the bottom-right corner part.
        /// </summary>
        public SkinPart BottomRight { get; set; }

        /// <summary>
        /// Gets or sets the bottom part.
        /// </summary>
        public SkinPart Bottom { get; set; }

        /// <summary>
        /// Gets or sets the bottom-left corner part.
        /// </summary>
        public SkinPart BottomLeft { get; set; }

        /// <summary>
        /// Gets or sets the left part.
        /// </summary>
        public SkinPart Left { get; set; }

        /// <summary>
        /// Returns a new filled <see cref="Skin"/> instance.
        /// </summary>
        /// <returns>The skin.</returns>
        public Skin Clone()
        {
            // MemberwiseClone copies the value-typed margins; each non-null part is then cloned so
            // that scaling the copy leaves the source skin unchanged.
            var other = (Skin)MemberwiseClone();
            if (Inner != null)
                other.Inner = Inner.Clone();
            if (TopLeft != null)
                other.TopLeft = TopLeft.Clone();
            if (Top != null)
                other.Top = Top.Clone();
            if (TopRight != null)
                other.TopRight = TopRight.Clone();
            if (Right != null)
                other.Right = Right.Clone();
            if (BottomRight != null)
                other.BottomRight = BottomRight.Clone();
            if (Bottom != null)
                other.Bottom = Bottom.Clone();
            if (BottomLeft != null)
                other.BottomLeft = BottomLeft.Clone();
            if (Left != null)
                other.Left = Left.Clone();
            return other;
        }

        /// <summary>
        /// Scales the skin.
        /// </summary>
        /// <param name="factor">The scaling factor.</param>
        public void Scale(float factor)
        {
            // InnerMargin is optional and stays null when unset; ContentMargin is always present
            // and is always scaled.
            if (InnerMargin != null)
                InnerMargin = InnerMargin.Value * factor;
            ContentMargin *= factor;
            // Parts that are null, such as the corners of a horizontally sliced skin, are skipped.
            if (Inner != null)
                Inner.Scale(factor);
            if (TopLeft != null)
                TopLeft.Scale(factor);
            if (Top != null)
                Top.Scale(factor);
            if (TopRight != null)
                TopRight.Scale(factor);
            if (Right != null)
                Right.Scale(factor);
            if (BottomRight != null)
                BottomRight.Scale(factor);
            if (Bottom != null)
                Bottom.Scale(factor);
            if (BottomLeft != null)
                BottomLeft.Scale(factor);
            if (Left != null)
                Left.Scale(factor);
        }
    }
}
