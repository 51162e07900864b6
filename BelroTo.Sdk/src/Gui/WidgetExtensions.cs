/*
 * Extension methods that turn skins, text and textured rectangles into parts on a Widget.
 * AddSkinParts chooses a layout routine by skin type: one whole rectangle, nine slices, or three
 * slices along one axis. Each routine works out rectangles in widget units, with y growing upward,
 * and sends each piece to the float AddPart overload. That overload turns tiling flags into UV
 * ranges and passes them to the UV overload, which picks a shared unit-quad mesh and sets the
 * part's translation and scale. Rectangle meshes are shared through static fields, while AddText
 * builds a new mesh on every call.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;

namespace BelroTo.Sdk.Gui
{
    public static class WidgetExtensions
    {
        /// <summary>
        /// Must be declared before _defaultMesh, because static fields are initialised in textual
        /// order and CreateRectangularMesh logs through this logger.
        /// </summary>
        private static EpicLogger _logger = new EpicLogger(typeof(WidgetExtensions));
        /// <summary>
        /// Default UVs flip V: the bottom edge samples v=1 and the top edge v=0. AddPart compares
        /// against these two fields to decide when the shared default mesh can be used.
        /// </summary>
        private static Vector2 _defaultLowerLeftUV = new Vector2(0, 1);
        private static Vector2 _defaultUpperRightUV = new Vector2(1, 0);
        /// <summary>
        /// Unit quad from (0,0) to (1,1). Every part that uses the default UVs shares it, and
        /// AddPart sizes it through part scale.
        /// </summary>
        private static Mesh _defaultMesh = CreateRectangularMesh(0, 0, 1, 1, _defaultLowerLeftUV, _defaultUpperRightUV);
        /// <summary>
        /// Keyed by (lowerLeft.X, lowerLeft.Y, upperRight.X, upperRight.Y) using exact float
        /// equality. Tiled UVs depend on part size, so each distinct size ratio adds an entry, and
        /// entries are never removed.
        /// </summary>
        private static Dictionary<Vector4, Mesh> _uvMeshCache = new Dictionary<Vector4, Mesh>();

        /// <summary>
        /// bounds defaults to the full widget rectangle. scaleFactor scales only slice sizes,
        /// offsets and inner margins, not the bounds.
        /// </summary>
        public static void AddSkinParts(this Widget widget, Skin skin, Rect? bounds = null, bool clear = false, float scaleFactor = 1f)
        {
            if (clear) widget.ClearParts();
            // Runs after the optional clear, so clear=true with a null skin leaves the widget
            // empty.
            if (skin == null) return;
            if (!bounds.HasValue) bounds = new Rect(0f, 0f, widget.Size.X, widget.Size.Y);
            switch (skin.Type)
            {
                case SkinType.Simple:
                    AddSkinParts_Simple(widget, skin, bounds.Value, scaleFactor);
                    return;
                case SkinType.Tiled:
                    AddSkinParts_Tiled(widget, skin, bounds.Value, scaleFactor);
                    return;
                case SkinType.SlicedSimple:
                    AddSkinParts_Sliced(widget, skin, bounds.Value, scaleFactor, false);
                    return;
                case SkinType.SlicedTiled:
                    AddSkinParts_Sliced(widget, skin, bounds.Value, scaleFactor, true);
                    return;
                case SkinType.HorizontallySlicedSimple:
                    AddSkinParts_HorizontallySliced(widget, skin, bounds.Value, scaleFactor, false);
                    return;
                case SkinType.HorizontallySlicedTiled:
                    AddSkinParts_HorizontallySliced(widget, skin, bounds.Value, scaleFactor, true);
                    return;
                case SkinType.VerticallySlicedSimple:
                    AddSkinParts_VerticallySliced(widget, skin, bounds.Value, scaleFactor, false);
                    return;
                case SkinType.VerticallySlicedTiled:
                    AddSkinParts_VerticallySliced(widget, skin, bounds.Value, scaleFactor, true);
                    return;
                default:
                    // Any SkinType value not listed above fails here instead of being ignored.
                    throw new InvalidOperationException(string.Format("Unknown skin type {0}.", skin.Type));
            }
        }

        private static void AddSkinParts_Simple(Widget widget, Skin skin, Rect rect, float scaleFactor)
        {
            SkinPart inner = skin.Inner;
            if (inner == null || inner.Material == null) return;
            // The margin is multiplied by scaleFactor before it is taken off the rect, so a margin
            // of 4 with scaleFactor 2 removes 8 units.
            if (skin.InnerMargin.HasValue) rect -= skin.InnerMargin.Value * scaleFactor;
            AddPart(widget, inner.Material, inner.Tint, rect.X, rect.Y, rect.Width, rect.Height, 0f, 0f, false, false, 1f);
        }

        private static void AddSkinParts_Tiled(Widget widget, Skin skin, Rect rect, float scaleFactor)
        {
            SkinPart inner = skin.Inner;
            if (inner == null || inner.Material == null) return;
            if (skin.InnerMargin.HasValue) rect -= skin.InnerMargin.Value * scaleFactor;
            // Same as the simple layout, except UVs repeat on both axes, so the texture keeps its
            // pixel size instead of stretching.
            AddPart(widget, inner.Material, inner.Tint, rect.X, rect.Y, rect.Width, rect.Height, 0f, 0f, true, true, 1f);
        }

        private static void AddSkinParts_Sliced(Widget widget, Skin skin, Rect rect, float scaleFactor, bool tiled)
        {
            float x = rect.X;
            float y = rect.Y;
            float w = rect.Width;
            float h = rect.Height;
            SkinPart topLeft = skin.TopLeft;
            SkinPart top = skin.Top;
            SkinPart topRight = skin.TopRight;
            SkinPart right = skin.Right;
            SkinPart bottomRight = skin.BottomRight;
            SkinPart bottom = skin.Bottom;
            SkinPart bottomLeft = skin.BottomLeft;
            SkinPart left = skin.Left;
            SkinPart inner = skin.Inner;
            Padding? innerMargin = skin.InnerMargin;
            // A missing part gives zero size and offset, so the neighbouring slices grow to cover
            // its space.
            Vector2 sizeTl = GetSkinPartSize(topLeft) * scaleFactor;
            Vector2 sizeTm = GetSkinPartSize(top) * scaleFactor;
            Vector2 sizeTr = GetSkinPartSize(topRight) * scaleFactor;
            Vector2 sizeMr = GetSkinPartSize(right) * scaleFactor;
            Vector2 sizeBr = GetSkinPartSize(bottomRight) * scaleFactor;
            Vector2 sizeBm = GetSkinPartSize(bottom) * scaleFactor;
            Vector2 sizeBl = GetSkinPartSize(bottomLeft) * scaleFactor;
            Vector2 sizeMl = GetSkinPartSize(left) * scaleFactor;
            Vector2 offsetTl = GetSkinPartOffset(topLeft) * scaleFactor;
            Vector2 offsetTm = GetSkinPartOffset(top) * scaleFactor;
            Vector2 offsetTr = GetSkinPartOffset(topRight) * scaleFactor;
            Vector2 offsetMr = GetSkinPartOffset(right) * scaleFactor;
            Vector2 offsetBr = GetSkinPartOffset(bottomRight) * scaleFactor;
            Vector2 offsetBm = GetSkinPartOffset(bottom) * scaleFactor;
            Vector2 offsetBl = GetSkinPartOffset(bottomLeft) * scaleFactor;
            Vector2 offsetMl = GetSkinPartOffset(left) * scaleFactor;
            if (inner != null)
            {
                // With an inner margin the centre is placed from the margin alone and ignores the
                // slice sizes. Left and Bottom move the origin because y grows upward.
                if (innerMargin.HasValue)
                {
                    innerMargin = innerMargin * scaleFactor;
                    AddPart(widget, inner.Material, inner.Tint, x + innerMargin.Value.Left, y + innerMargin.Value.Bottom, w - innerMargin.Value.Left - innerMargin.Value.Right, h - innerMargin.Value.Top - innerMargin.Value.Bottom, 0f, 0f, tiled, tiled, 1f);
                }
                else
                {
                    // Without a margin the centre fills the space between the bottom-left and
                    // top-right corners. Example: rect (0,0,100,50), bottom-left 10x8, top-right
                    // 12x6, zero offsets gives a centre at (10,8) with size 78x36.
                    AddPart(widget, inner.Material, inner.Tint, x + sizeBl.X + offsetBl.X, y + sizeBl.Y + offsetBl.Y, w - sizeBl.X - offsetBl.X - sizeTr.X - offsetTr.X, h - sizeBl.Y - offsetBl.Y - sizeTr.Y - offsetTr.Y, 0f, 0f, tiled, tiled, 1f);
                }
            }
            // Border pieces use depth 0.3 and the centre uses 0, which keeps the border layer
            // apart from the fill. Top pieces sit at y+h minus their height.
            if (topLeft != null) AddPart(widget, topLeft.Material, topLeft.Tint, x + offsetTl.X, y + h - sizeTl.Y - offsetTl.Y, sizeTl.X, sizeTl.Y, 0f, 0.3f, false, false, 1f);
            // The top edge runs between the top-left and top-right corners and tiles only
            // horizontally, so its height is never repeated.
            if (top != null) AddPart(widget, top.Material, top.Tint, x + sizeTl.X + offsetTl.X, y + h - sizeTm.Y - offsetTm.Y, w - sizeTl.X - offsetTl.X - sizeTr.X - offsetTr.X, sizeTm.Y, 0f, 0.3f, tiled, false, 1f);
            if (topRight != null) AddPart(widget, topRight.Material, topRight.Tint, x + w - sizeTr.X - offsetTr.X, y + h - sizeTr.Y - offsetTr.Y, sizeTr.X, sizeTr.Y, 0f, 0.3f, false, false, 1f);
            // The left and right edges run between their bottom and top corners and tile only
            // vertically.
            if (right != null) AddPart(widget, right.Material, right.Tint, x + w - sizeMr.X - offsetMr.X, y + sizeBr.Y + offsetBr.Y, sizeMr.X, h - sizeBr.Y - offsetBr.Y - sizeTr.Y - offsetTr.Y, 0f, 0.3f, false, tiled, 1f);
            if (bottomRight != null) AddPart(widget, bottomRight.Material, bottomRight.Tint, x + w - sizeBr.X - offsetBr.X, y + offsetBr.Y, sizeBr.X, sizeBr.Y, 0f, 0.3f, false, false, 1f);
            // The bottom edge takes its x and width from the bottom corners, while its own offset
            // changes only its y.
            if (bottom != null) AddPart(widget, bottom.Material, bottom.Tint, x + sizeBl.X + offsetBl.X, y + offsetBm.Y, w - sizeBl.X - offsetBl.X - sizeBr.X - offsetBr.X, sizeBm.Y, 0f, 0.3f, tiled, false, 1f);
            if (bottomLeft != null) AddPart(widget, bottomLeft.Material, bottomLeft.Tint, x + offsetBl.X, y + offsetBl.Y, sizeBl.X, sizeBl.Y, 0f, 0.3f, false, false, 1f);
            if (left != null) AddPart(widget, left.Material, left.Tint, x + offsetMl.X, y + sizeBl.Y + offsetBl.Y, sizeMl.X, h - sizeBl.Y - offsetBl.Y - sizeTl.Y - offsetTl.Y, 0f, 0.3f, false, tiled, 1f);
        }

        /// <summary>
        /// Three slices side by side. The left and right caps take the full height and the centre
        /// tiles only along X.
        /// </summary>
        private static void AddSkinParts_HorizontallySliced(Widget widget, Skin skin, Rect rect, float scaleFactor, bool tiled)
        {
            float x = rect.X;
            float y = rect.Y;
            float w = rect.Width;
            float h = rect.Height;
            SkinPart left = skin.Left;
            SkinPart right = skin.Right;
            SkinPart inner = skin.Inner;
            Padding? innerMargin = skin.InnerMargin;
            Vector2 sizeLeft = GetSkinPartSize(left) * scaleFactor;
            Vector2 sizeRight = GetSkinPartSize(right) * scaleFactor;
            if (inner != null)
            {
                if (innerMargin.HasValue)
                {
                    innerMargin = innerMargin * scaleFactor;
                    AddPart(widget, inner.Material, inner.Tint, x + innerMargin.Value.Left, y + innerMargin.Value.Bottom, w - innerMargin.Value.Left - innerMargin.Value.Right, h - innerMargin.Value.Top - innerMargin.Value.Bottom, 0f, 0f, tiled, false, 1f);
                }
                else
                {
                    // Example: width 100 with caps of 10 and 12 gives a centre at x+10 that is 78
                    // wide and full height.
                    AddPart(widget, inner.Material, inner.Tint, x + sizeLeft.X, y, w - sizeLeft.X - sizeRight.X, h, 0f, 0f, tiled, false, 1f);
                }
            }
            if (left != null) AddPart(widget, left.Material, left.Tint, x, y, sizeLeft.X, h, 0f, 0f, false, false, 1f);
            if (right != null) AddPart(widget, right.Material, right.Tint, x + w - sizeRight.X, y, sizeRight.X, h, 0f, 0f, false, false, 1f);
        }

        /// <summary>
        /// The vertical version of the three-slice layout. Top and bottom caps take the full width,
        /// and the centre tiles only along Y.
        /// </summary>
        private static void AddSkinParts_VerticallySliced(Widget widget, Skin skin, Rect rect, float scaleFactor, bool tiled)
        {
            float x = rect.X;
            float y = rect.Y;
            float w = rect.Width;
            float h = rect.Height;
            SkinPart top = skin.Top;
            SkinPart bottom = skin.Bottom;
            SkinPart inner = skin.Inner;
            Padding? innerMargin = skin.InnerMargin;
            Vector2 sizeTop = GetSkinPartSize(top) * scaleFactor;
            Vector2 sizeBottom = GetSkinPartSize(bottom) * scaleFactor;
            if (inner != null)
            {
                if (innerMargin.HasValue)
                {
                    innerMargin = innerMargin * scaleFactor;
                    AddPart(widget, inner.Material, inner.Tint, x + innerMargin.Value.Left, y + innerMargin.Value.Bottom, w - innerMargin.Value.Left - innerMargin.Value.Right, h - innerMargin.Value.Top - innerMargin.Value.Bottom, 0f, 0f, false, tiled, 1f);
                }
                else
                {
                    // The centre starts above the bottom cap, and its height loses both cap
                    // heights.
                    AddPart(widget, inner.Material, inner.Tint, x, y + sizeBottom.Y, w, h - sizeTop.Y - sizeBottom.Y, 0f, 0f, false, tiled, 1f);
                }
            }
            if (top != null) AddPart(widget, top.Material, top.Tint, x, y + h - sizeTop.Y, w, sizeTop.Y, 0f, 0f, false, false, 1f);
            if (bottom != null) AddPart(widget, bottom.Material, bottom.Tint, x, y, w, sizeBottom.Y, 0f, 0f, false, false, 1f);
        }

        private static Vector2 GetSkinPartSize(SkinPart skinPart)
        {
            // A missing slice counts as zero size, so it takes no room.
            if (skinPart == null) return Vector2.Zero;
            return skinPart.Size;
        }
        
        private static Vector2 GetSkinPartOffset(SkinPart skinPart)
        {
            if (skinPart == null) return Vector2.Zero;
            return skinPart.Offset;
        }

        /// <summary>
        /// Builds UVs from the tiling flags and then hands the work to the UV overload.
        /// </summary>
        public static void AddPart(this Widget widget, Material material, Color tint, float x, float y, float w, float h, float rotation = 0f, float depth = 0f, bool useUVX = false, bool useUVY = false, float scaleFactor = 1f)
        {
            if (scaleFactor != 1)
            {
                x *= scaleFactor;
                y *= scaleFactor;
                w *= scaleFactor;
                h *= scaleFactor;
            }
            Vector2 lowerLeft = new Vector2(0f, 1f);
            Vector2 upperRight = new Vector2(1f, 0f);
            if (useUVX || useUVY)
            {
                // Tiling needs texture 0's size. With no textures the default UVs are used, so the
                // image is stretched.
                if (material.TextureCount > 0)
                {
                    Texture texture = material.GetTexture(0);
                    // Tiling sets the UV range to size divided by texture size. Example: w=200 on
                    // a 64-wide texture sets U to 0..3.125, and h=32 on a 64-high texture sets V
                    // to 0.5..0.
                    if (useUVY) lowerLeft.Y = h / texture.Size.Y;
                    if (useUVX) upperRight.X = w / texture.Size.X;
                }
            }
            // Passes scaleFactor 1 because the coordinates were already scaled above, and scaling
            // again would apply it twice.
            AddPart(widget, material, tint, x, y, w, h, lowerLeft, upperRight, rotation, depth, 1f);
        }

        /// <summary>
        /// Places a unit quad with the given UVs. Translation stays in widget units, while scale is
        /// set as a fraction of the widget size.
        /// </summary>
        public static void AddPart(this Widget widget, Material material, Color tint, float x, float y, float w, float h, Vector2 lowerLeftUV, Vector2 upperRightUV, float rotation = 0f, float depth = 0f, float scaleFactor = 1f)
        {
            if (scaleFactor != 1)
            {
                x *= scaleFactor;
                y *= scaleFactor;
                w *= scaleFactor;
                h *= scaleFactor;
            }
            // Example: w=50 on a widget 200 wide gives a scale of 0.25. On an axis where the
            // widget size is zero, the raw size is kept.
            if (widget.Size.X > 0) w /= widget.Size.X;
            if (widget.Size.Y > 0) h /= widget.Size.Y;
            Mesh mesh;
            if (lowerLeftUV == _defaultLowerLeftUV && upperRightUV == _defaultUpperRightUV) mesh = _defaultMesh;
            else
            {
                Vector4 key = new Vector4(lowerLeftUV.X, lowerLeftUV.Y, upperRightUV.X, upperRightUV.Y);
                // On first use of a UV combination the mesh is built and stored, and later calls
                // reuse it.
                if (!_uvMeshCache.TryGetValue(key, out mesh))
                {
                    mesh = CreateRectangularMesh(0, 0, 1, 1, lowerLeftUV, upperRightUV);
                    _uvMeshCache.Add(key, mesh);
                }
            }
            widget.AddPart(mesh, material, tint.Value);
            // The part just added is taken to be the last one, so its index is PartCount-1. The
            // transforms below depend on that index.
            int index = widget.PartCount - 1;
            // Rotation is only set when it is non-zero. Translation and scale are always set.
            if (rotation != 0) widget.SetPartRotation(index, WidgetPartRotationMode.Absolute, rotation);
            widget.SetPartTranslation(index, WidgetPartTranslationMode.Absolute, new Vector3(x, y, depth));
            widget.SetPartScale(index, WidgetPartScaleMode.Absolute, new Vector2(w, h));
        }

        /// <summary>
        /// Uses the whole widget rectangle as the text bounds.
        /// </summary>
        public static void AddText(this Widget widget, Font font, Color color, string text, Alignment alignment, TextSizing sizing, FontCharacterDrawInfo[] drawInfos = null)
        {
            AddText(widget, font, color, text, new Rect(0f, 0f, widget.Size.X, widget.Size.Y), alignment, sizing, drawInfos);
        }

        public static void AddText(this Widget widget, Font font, Color color, string text, Rect bounds, Alignment alignment, TextSizing sizing, FontCharacterDrawInfo[] drawInfos = null)
        {
            // Null text is drawn as an empty string, not treated as an error.
            if (text == null) text = string.Empty;
            Mesh mesh = new Mesh();
            Vector2 lowerLeft = new Vector2(bounds.X, bounds.Y);
            Vector2 upperRight = new Vector2(bounds.X2, bounds.Y2);
            // drawInfos indices are string indices. They are converted to UTF-8 positions for
            // DrawText and converted back afterwards, so the caller sees string indices again.
            FontCharacterDrawInfoExtensions.ConvertIndexToUtf8(drawInfos, text);
            // The colour is written into the text mesh itself, so the part below is added with a
            // white tint.
            font.GetInternal().DrawText(mesh, text, new Vector2(font.Size), color.Value, lowerLeft, upperRight, 0.3f, alignment.GetHorizontalTextAlignment(), alignment.GetVerticalTextAlignment(), sizing, drawInfos);
            FontCharacterDrawInfoExtensions.ConvertIndexToString(drawInfos, text);
            widget.AddPart(mesh, font.GetInternal().Material, Color.White.Value);
            widget.SetPartScale(widget.PartCount - 1, WidgetPartScaleMode.Multiply, new Vector2(1f, 1f));
        }

        /// <summary>
        /// Draws the text and returns drawing information for a single character position.
        /// </summary>
        public static FontCharacterDrawInfo AddText(this Widget widget, Font font, Color color, string text, Rect bounds, Alignment alignment, TextSizing sizing, int returnDrawInfoForCharacterIndex)
        {
            if (text == null) text = string.Empty;
            // The valid range includes text.Length, which is the position just past the last
            // character.
            if (returnDrawInfoForCharacterIndex < 0 || returnDrawInfoForCharacterIndex > text.Length) throw new ArgumentOutOfRangeException("returnDrawInfoForCharacterIndex", string.Format("Must be between 0 and {0}.Length", "text"));
            FontCharacterDrawInfo[] drawInfos = new FontCharacterDrawInfo[] {
                new FontCharacterDrawInfo()
                {
                    Index = returnDrawInfoForCharacterIndex
                }
            };
            AddText(widget, font, color, text, bounds, alignment, sizing, drawInfos);
            // Returns the single entry as it stands after the drawing call has run.
            return drawInfos[0];
        }

        /// <summary>
        /// Builds a flat quad. Its four vertices run counter-clockwise from (x,y): bottom-left,
        /// bottom-right, top-right, top-left.
        /// </summary>
        private static Mesh CreateRectangularMesh(float x, float y, float w, float h, Vector2 lowerLeftUV, Vector2 upperRightUV)
        {
            Mesh mesh = new Mesh();
            _logger.Debug("Created mesh: Create rectangular mesh");
            // Two triangles, 0-1-2 and 0-2-3, cover the quad with the same winding.
            uint[] indices = new uint[] { 0, 1, 2, 0, 2, 3 };
            MeshVertex[] vertices =
            {
                new MeshVertex()
                {
                    Position = new Vector3(x, y, 0),
                    Normal = Vector3.Up,
                    UV = new Vector2(lowerLeftUV.X, lowerLeftUV.Y),
                    Color = 0xFFFFFFFF
                },
                new MeshVertex()
                {
                    Position = new Vector3(x + w, y, 0),
                    Normal = Vector3.Up,
                    UV = new Vector2(upperRightUV.X, lowerLeftUV.Y),
                    Color = 0xFFFFFFFF
                },
                new MeshVertex()
                {
                    Position = new Vector3(x + w, y + h, 0),
                    Normal = Vector3.Up,
                    UV = new Vector2(upperRightUV.X, upperRightUV.Y),
                    Color = 0xFFFFFFFF
                },
                new MeshVertex()
                {
                    Position = new Vector3(x, y + h, 0),
                    Normal = Vector3.Up,
                    UV = new Vector2(lowerLeftUV.X, upperRightUV.Y),
                    Color = 0xFFFFFFFF
                }
            };
            mesh.Vertices.AddRange(vertices);
            mesh.Indices.AddRange(indices);
            // Flags which vertex data has changed. The normals are not among the listed flags.
            mesh.EndUpdate(MeshUpdateFlags.Position | MeshUpdateFlags.UV0 | MeshUpdateFlags.Indices | MeshUpdateFlags.Color);
            return mesh;
        }
    }
}
