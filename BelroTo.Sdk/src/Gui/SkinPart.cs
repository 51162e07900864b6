using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// A skin part.
    /// </summary>
    public class SkinPart
    {
        /// <summary>
        /// Resolved once per process and shared by every part built through the parameterless
        /// chain, unless a later constructor step replaces it.
        /// </summary>
        static readonly Material CoreDefaultMaterial = Assets.Get<Material>(new Guid("cda8bf21-5b86-4607-a4a5-4524f62a4f67"));

        /// <summary>
        /// Initializes a new SkinPart.
        /// </summary>
        public SkinPart()
        {
            // Every constructor chains here, so a part made from a colour alone draws this default
            // material tinted.
            Material = CoreDefaultMaterial;
        }

        /// <summary>
        /// Initializes a new SkinPart.
        /// </summary>
        /// <param name="tint">The part tint.</param>
        public SkinPart(Color tint)
            : this()
        {
            Tint = tint;
        }

        /// <summary>
        /// Initializes a new SkinPart.
        /// </summary>
        /// <param name="tint">The part tint.</param>
        /// <param name="width">The width of the part.</param>
        /// <param name="height">The height of the part.</param>
        public SkinPart(Color tint, float width, float height)
            : this(tint)
        {
            Size = new Vector2(width, height);
        }

        /// <summary>
        /// Initializes a new SkinPart.
        /// </summary>
        /// <param name="tint">The part tint.</param>
        /// <param name="width">The width of the part.</param>
        /// <param name="height">The height of the part.</param>
        /// <param name="material">The material.</param>
        public SkinPart(Color tint, float width, float height, Material material)
            : this(tint, width, height)
        {
            Material = material;
        }

        /// <summary>
        /// Initializes a new SkinPart.
        /// </summary>
        /// <param name="tint">The part tint.</param>
        /// <param name="width">The width of the part.</param>
        /// <param name="height">The height of the part.</param>
        /// <param name="materialPath">The material file path.</param>
        public SkinPart(Color tint, float width, float height, string materialPath)
            : this(tint, width, height)
        {
            Material = Assets.Get<Material>(materialPath);
        }

        /// <summary>
        /// Initializes a new SkinPart.
        /// </summary>
        /// <param name="width">The width of the part.</param>
        /// <param name="height">The height of the part.</param>
        /// <param name="materialPath">The material file path.</param>
        public SkinPart(float width, float height, string materialPath)
            : this(Color.White, width, height)
        {
            Material = Assets.Get<Material>(materialPath);
        }

        /// <summary>
        /// Initializes a new SkinPart.
        /// </summary>
        /// <param name="width">The width of the part.</param>
        /// <param name="height">The height of the part.</param>
        /// <param name="offsetX">The horizontal offset of the part.</param>
        /// <param name="offsetY">The vertical offset of the part.</param>
        /// <param name="materialPath">The material file path.</param>
        public SkinPart(float width, float height, float offsetX, float offsetY, string materialPath)
            : this(Color.White, width, height)
        {
            Material = Assets.Get<Material>(materialPath);
            // Offset is set only by this constructor; every other constructor leaves it at zero.
            Offset = new Vector2(offsetX, offsetY);
        }

        /// <summary>
        /// Initializes a new SkinPart.
        /// </summary>
        /// <param name="materialPath">The material file path.</param>
        public SkinPart(string materialPath)
            : this(Color.White)
        {
            Material = Assets.Get<Material>(materialPath);
        }

        /// <summary>
        /// Initializes a new SkinPart.
        /// </summary>
        /// <param name="tint">The part tint.</param>
        /// <param name="materialPath">The material file path.</param>
        public SkinPart(Color tint, string materialPath)
            : this(tint)
        {
            Material = Assets.Get<Material>(materialPath);
        }

        /// <summary>
        /// Gets or sets the skin material.
        /// </summary>
        public Material Material { get; set; }

        /// <summary>
        /// Gets or sets the skin part tint.
        /// </summary>
        public Color Tint { get; set; }

        /// <summary>
        /// Gets or sets the desired part size.
        /// </summary>
        public Vector2 Size { get; set; }

        /// <summary>
        /// Gets or sets the offset start within a part.
        /// </summary>
        public Vector2 Offset { get; set; }

        /// <summary>
        /// Returns a filled <see cref="SkinPart"/> instance.
        /// </summary>
        /// <returns>The skin part.</returns>
        public SkinPart Clone()
        {
            // A shallow copy: Material is shared, while Tint, Size and Offset are value copies.
            return (SkinPart)MemberwiseClone();
        }

        /// <summary>
        /// Scales the skin part.
        /// </summary>
        /// <param name="factor">The scaling factor.</param>
        public void Scale(float factor)
        {
            // Size and offset scale together, so a 4x4 part with offset 2,0 becomes 8x8 with
            // offset 4,0 at factor 2.
            Size *= factor;
            Offset *= factor;
        }
    }
}
