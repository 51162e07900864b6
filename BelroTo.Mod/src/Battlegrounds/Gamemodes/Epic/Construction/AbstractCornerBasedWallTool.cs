/*
 * Base class for wall-tool modes that work on the draft's corners. Each frame, UpdateState moves a
 * cross marker to the cursor and finds the corner under it, recolouring corner markers as the
 * cursor enters or leaves. ProcessInput selects the hovered corner on the primary mouse click and
 * clears the selection on the secondary click. Subclasses react through four empty virtual hooks.
 * Start must run before UpdateState, because it creates the marker; Cancel removes it.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction
{
    abstract class AbstractCornerBasedWallTool : AbstractWallTool
    {
        /// <summary>
        /// Key of the corner in Draft.Corners that the cursor is currently over, or -1 when it is
        /// over none.
        /// </summary>
        protected int CursorInCorner;
        /// <summary>
        /// Key of the one selected corner, or -1 when nothing is selected.
        /// </summary>
        protected int SelectedCorner;
        /// <summary>
        /// Created by Start, moved on every UpdateState and removed by Cancel; CornerNearCursor
        /// measures from its position.
        /// </summary>
        protected Entity CursorMarker;

        public AbstractCornerBasedWallTool(WallTool.WallTool wallTool) : base(wallTool)
        { }

        public override void Start()
        {
            base.Start();
            this.CursorInCorner = -1;
            this.SelectedCorner = -1;
            this.CursorMarker = SuperKludge.CreateVisualEntityFromPropTemplate("/mod/props/cross/cross_a", Transform.Identity);
        }

        public override void UpdateState()
        {
            this.CursorMarker.Position = new Transform(MarkersHelper.CalculateCursorPosition(2f, true));

            int cornerNearCursor = this.CornerNearCursor();
            // Colours change only when the hovered corner changes, so markers are not repainted
            // every frame.
            if (this.CursorInCorner != cornerNearCursor)
            {
                if (this.CursorInCorner == -1)
                {
                    Helper.SetColor(this.WallTool.CornerMarkers[cornerNearCursor], Construction.WallTool.WallTool.CursorInCornerColor);
                    this.OnCursorEnterCorner(cornerNearCursor);
                }
                else
                {
                    // Leaving the selected corner restores the selected colour instead of the
                    // normal one.
                    Helper.SetColor(this.WallTool.CornerMarkers[this.CursorInCorner], (CursorInCorner == SelectedCorner) ? Construction.WallTool.WallTool.CornerSelectedColor : Construction.WallTool.WallTool.NormalCornerColor);
                    this.OnCursorLeaveCorner();
                }
                this.CursorInCorner = cornerNearCursor;
            }
        }

        public override void ProcessInput()
        {
            // A click on the already selected corner, or away from any corner, does nothing.
            if (InputHandler.KeyClicked(KeyCode.BattlegroundMouseAction1) && this.CursorInCorner != -1 && this.SelectedCorner != this.CursorInCorner)
            {
                if (this.SelectedCorner != -1)
                {
                    // The previous selection is painted back to normal before the new corner is
                    // highlighted.
                    Helper.SetColor(this.WallTool.CornerMarkers[this.SelectedCorner], Construction.WallTool.WallTool.NormalCornerColor);
                }
                Helper.SetColor(this.WallTool.CornerMarkers[this.CursorInCorner], Construction.WallTool.WallTool.CornerSelectedColor);
                // The hook runs before SelectedCorner is updated, so a subclass can still read the
                // previous selection there.
                this.OnCornerSelected(this.CursorInCorner);
                this.SelectedCorner = this.CursorInCorner;
            }

            if (InputHandler.KeyClicked(KeyCode.BattlegroundMouseAction2) && this.SelectedCorner != -1)
            {
                Helper.SetColor(this.WallTool.CornerMarkers[this.SelectedCorner], Construction.WallTool.WallTool.NormalCornerColor);
                // SelectedCorner still holds the old key while OnCornerDeselected runs.
                this.OnCornerDeselected();
                this.SelectedCorner = -1;
            }
        }

        public override void Cancel()
        {
            SuperKludge.RemoveEntity(this.CursorMarker);
        }

        /// <summary>
        /// Returns the key of the first corner closer than 2 units to the cursor marker on the 2D
        /// distance, or -1. If corners overlap, enumeration order decides. For example, with the
        /// marker at (0, 0) and a corner at (1.5, 1), the distance is about 1.80, so that corner
        /// matches.
        /// </summary>
        private int CornerNearCursor()
        {
            foreach (KeyValuePair<int, Vector3> corner in Draft.Corners)
            {
                if (GeomHelper.GetDistance2D(this.CursorMarker.Position.Translation, corner.Value) < 2f)
                {
                    return corner.Key;
                }
            }
            return -1;
        }

        /// <summary>
        /// Empty by default; subclasses override only the events they need.
        /// </summary>
        protected virtual void OnCursorEnterCorner(int corner)
        {
        }

        protected virtual void OnCursorLeaveCorner()
        {
        }

        protected virtual void OnCornerSelected(int corner)
        {
        }

        protected virtual void OnCornerDeselected()
        {
        }
    }
}
