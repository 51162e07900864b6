/*
 * Corner-removing mode. Selecting a corner tints every segment attached to it red, and EscapeMenu
 * then deletes the corner, its marker, those segments' prop entities and their draft entries.
 * Deselecting, or cancelling the mode, restores the segments' colour. The Escape check runs before
 * the base input handling.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    class WallToolRemovingCorners : AbstractCornerBasedWallTool
    {
        private List<int> _markedSegments = new List<int>();

        public WallToolRemovingCorners(WallTool wallTool) : base(wallTool)
        {
        }

        public override void ProcessInput()
        {
            if (InputHandler.KeyClicked(KeyCode.EscapeMenu))
            {
                if (SelectedCorner != -1)
                {
                    Draft.Corners.Remove(SelectedCorner);
                    SuperKludge.RemoveEntity(WallTool.CornerMarkers[SelectedCorner]);
                    WallTool.CornerMarkers.Remove(SelectedCorner);
                    // Walks the marked ids from the end, so when they are in ascending order each
                    // RemoveAt leaves the lower ids still to be removed in place.
                    for (int i = _markedSegments.Count - 1; i >= 0; --i)
                    {
                        WallTool.PropEntities[_markedSegments[i]].ForEach(SuperKludge.RemoveEntity);
                        WallTool.PropEntities.RemoveAt(_markedSegments[i]);
                        Draft.RemoveSegment(_markedSegments[i]);
                    }
                    // Both corner fields are reset because the removed corner no longer exists in
                    // the draft.
                    SelectedCorner = -1;
                    CursorInCorner = -1;
                    _markedSegments.Clear();
                }
            }

            base.ProcessInput();
        }

        public override void UpdateState()
        {
            base.UpdateState();
        }

        protected override void OnCornerSelected(int corner)
        {
            // The list is kept so that Escape and deselection act on the same segments that were
            // tinted.
            _markedSegments = Draft.SegmentsForCorner(corner).ToList();
            foreach (var seg in _markedSegments)
            {
                foreach (var entity in WallTool.PropEntities[seg])
                {
                    Helper.SetColor(entity, GuiColor.Red.Value);
                }
            }
        }

        protected override void OnCornerDeselected()
        {
            foreach (var seg in _markedSegments)
            {
                foreach (var entity in WallTool.PropEntities[seg])
                {
                    Helper.SetColor(entity, uint.MaxValue);
                }
            }
            _markedSegments.Clear();
        }

        /// <summary>
        /// Clearing the marks on cancel keeps segments from staying red after a mode switch.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            OnCornerDeselected();
        }
    }
}
