namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// A style for a specific <see cref="StyleState"/>.
    /// </summary>
    public class Style
    {
        /// <summary>
        /// Gets or sets the styled widget text foreground color.
        /// </summary>
        public Color? ForeColor { get; set; }

        /// <summary>
        /// Gets or sets the styled widget background color.
        /// </summary>
        public Color? BackColor { get; set; }

        /// <summary>
        /// Gets or sets the styled widget font.
        /// </summary>
        public Font? Font { get; set; }

        /// <summary>
        /// Gets or sets the styled widget size.
        /// </summary>
        public Size? Size { get; set; }

        /// <summary>
        /// Gets the styled widget width. 
        /// </summary>
        public float Width => Size == null ? 0 : Size.Value.Width;

        /// <summary>
        /// Gets the styled widget height.
        /// </summary>
        public float Height => Size == null ? 0 : Size.Value.Height;

        /// <summary>
        /// Gets or sets the outside spacing around the styled widget.
        /// </summary>
        public Padding? Margin { get; set; }

        /// <summary>
        /// Gets or sets the inside spacing of the widget.
        /// </summary>
        public Padding? Padding { get; set; }

        /// <summary>
        /// Gets or sets the skin of the widget.
        /// </summary>
        public Skin Skin { get; set; }

        /// <summary>
        /// Returns a new filled <see cref="Style"/> instance.
        /// </summary>
        /// <returns>The style.</returns>
        public Style Clone()
        {
            // The skin is deep-cloned so that scaling or merging into the copy does not change the
            // source style's skin.
            var other = (Style)MemberwiseClone();
            if (Skin != null)
                other.Skin = Skin.Clone();
            return other;
        }

        /// <summary>
        /// Merges the style with another one.
        /// </summary>
        /// <param name="other">The other style.</param>
        /// <returns>The style.</returns>
        public Style MergeWith(Style other)
        {
            // Only values that are set in other override this style; unset values keep their
            // current ones. The method mutates and returns this instance, so it can be chained
            // after Clone.
            if (other == null)
                return this;

            if (other.ForeColor.HasValue)
                ForeColor = other.ForeColor;

            if (other.BackColor.HasValue)
                BackColor = other.BackColor;

            if (other.Font != null)
                Font = other.Font;

            if (other.Size.HasValue)
                Size = other.Size;

            if (other.Margin.HasValue)
                Margin = other.Margin;

            if (other.Padding.HasValue)
                Padding = other.Padding;

            // The skin is cloned rather than shared, so later scaling of this style does not reach
            // other's skin.
            if (other.Skin != null)
                Skin = other.Skin.Clone();

            return this;
        }

        /// <summary>
        /// Scales the style.
        /// </summary>
        /// <param name="factor">The scaling factor.</param>
        public void Scale(float factor)
        {
            // Only values that are set are scaled; a font of size 10 at factor 1.5 becomes size
            // 15.
            if (Font.HasValue)
            {
                Font = Font.Value.Resized(Font.Value.Size * factor);
            }

            if (Size.HasValue)
                Size = Size.Value * factor;

            if (Margin.HasValue)
                Margin = Margin.Value * factor;

            if (Padding.HasValue)
                Padding = Padding.Value * factor;

            if (Skin != null)
                Skin.Scale(factor);
        }
    }
}
