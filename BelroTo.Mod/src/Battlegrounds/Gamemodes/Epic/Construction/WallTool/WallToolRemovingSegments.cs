/*
 * Wall tool mode for deleting segments from the current draft with the mouse. Each UpdateState
 * colors the segment under the cursor yellow. A left click selects the focused segment in red, and
 * a second left click removes the selected segment with its prop entities; a right click
 * deselects. Colors are set back to uint.MaxValue, and Cancel does that for any focused or
 * selected segment.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    internal class WallToolRemovingSegments : AbstractWallTool
    {
        private int _focusedSegment;
        private int _selectedSegment;

        public WallToolRemovingSegments(WallTool wallTool) : base(wallTool)
        {
        }

        public override void Start()
        {
            Draft = WallTool.Draft;

            // -1 means no segment is focused or selected.
            _focusedSegment = -1;
            _selectedSegment = -1;
        }

        public override void ProcessInput()
        {
            if (InputHandler.KeyClicked(KeyCode.MouseLeft))
            {
                // A left click while a segment is selected removes it, even when the cursor is
                // over a different segment.
                if (_selectedSegment != -1)
                {
                    RemoveSelectedSegment();
                }
                else if (_focusedSegment != -1)
                {
                    SelectSegment(_focusedSegment);
                }
            }

            if (InputHandler.KeyClicked(KeyCode.MouseRight) && _selectedSegment != -1)
            {
                DeselectSegment();
            }
        }

        public override void UpdateState()
        {
            Vector3 _;

            var focusedSegment = WallHelper.GetFocusedSegment(Draft, out _);

            if (_focusedSegment != focusedSegment)
            {
                // The selected segment keeps its red. Only a previous focus that is not selected
                // is reset, and only a new focus that is not selected turns yellow.
                if (_focusedSegment != -1 && _focusedSegment != _selectedSegment)
                {
                    WallTool.SetColor(_focusedSegment, uint.MaxValue);
                }

                if (focusedSegment != -1 && focusedSegment != _selectedSegment)
                {
                    WallTool.SetColor(focusedSegment, GuiColor.Yellow.Value);
                }

                _focusedSegment = focusedSegment;
            }
        }

        public override void Cancel()
        {
            if (_focusedSegment != -1)
            {
                WallTool.SetColor(_focusedSegment, uint.MaxValue);
            }

            if (_selectedSegment != -1)
            {
                WallTool.SetColor(_selectedSegment, uint.MaxValue);
            }
        }

        private void SelectSegment(int segment)
        {
            // Clears the previous selection's color before the new one is colored red.
            if (_selectedSegment != -1)
            {
                DeselectSegment();
            }

            _selectedSegment = segment;

            WallTool.SetColor(segment, GuiColor.Red.Value);
        }

        private void DeselectSegment()
        {
            WallTool.SetColor(_selectedSegment, uint.MaxValue);
            _selectedSegment = -1;
        }

        private void RemoveSelectedSegment()
        {
            Draft.RemoveSegment(_selectedSegment);

            // PropEntities holds one list of entities per segment, so removing the entry at the
            // same index keeps it matched index for index with the draft's segments.
            foreach (var propEntity in WallTool.PropEntities[_selectedSegment])
            {
                SuperKludge.RemoveEntity(propEntity);
            }

            WallTool.PropEntities.RemoveAt(_selectedSegment);

            // A focus on the removed index is dropped, so the next UpdateState sees a change and
            // highlights whatever is under the cursor.
            if (_focusedSegment == _selectedSegment)
            {
                _focusedSegment = -1;
            }

            _selectedSegment = -1;
        }
    }
}
