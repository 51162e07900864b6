/*
 * Map(WallDraft) flattens the corner and segment dictionaries into parallel id and value lists.
 * Map(WallDraftDto) walks those lists by a shared index to fill a new draft. It turns each saved
 * prop back into a PropDraft through the private Map. RestoreNextIds runs only after both
 * dictionaries are filled.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    /// <summary>
    /// Converts a settlement's wall draft to and from the master server's WallDraftDto: corners
    /// and segments keep their ids, and each segment's props are named by their grid tile id and
    /// prop type id.
    /// </summary>
    internal static class WallDraftMapper
    {
        /// <summary>
        /// Keys and Values are read from the same unchanged dictionary, so CornersIds[i] names
        /// Corners[i] and SegmentsIds[i] names Segments[i]; the reverse Map depends on this
        /// pairing.
        /// </summary>
        public static WallDraftDto Map(WallDraft draft)
        {
            return new WallDraftDto
            {
                CornersIds = draft.Corners.Keys.ToList(),
                Corners = draft.Corners.Values.Select(corner => corner.Map()).ToList(),
                SegmentsIds = draft.Segments.Keys.ToList(),
                Segments = draft.Segments.Values.Select(segment => new WallSegmentDto
                {
                    CornerA = segment.CornerA,
                    CornerB = segment.CornerB,
                    Props = segment.Props.Select(prop => new PropDraftDto
                    {
                        Prop = prop.PropObject.GridTileId(),
                        PropType = prop.Type.Id
                    }).ToList()
                }).ToList()
            };
        }

        public static WallDraft Map(WallDraftDto dto)
        {
            var draft = new WallDraft();
            // Both loops index the value list with the id list's count, so each pair of lists must
            // have the same length; a shorter value list throws.
            for (int i = 0; i < dto.CornersIds.Count; i++)
            {
                draft.Corners.Add(dto.CornersIds[i], dto.Corners[i].Map());
            }
            for (int i = 0; i < dto.SegmentsIds.Count; i++)
            {
                var segment = dto.Segments[i];
                draft.Segments.Add(dto.SegmentsIds[i], new WallSegment
                {
                    CornerA = segment.CornerA,
                    CornerB = segment.CornerB,
                    Props = segment.Props.Select(Map).ToList()
                });
            }
            draft.RestoreNextIds();
            return draft;
        }

        private static PropDraft Map(PropDraftDto dto)
        {
            // Model id and position are not saved; they are read from the grid object found by its
            // tile id, and First throws when no prop type has the saved id.
            var propObject = dto.Prop.GetProp();
            return new PropDraft
            {
                Type = EpicTypesClasses.Self.Props.First(type => type.Id == dto.PropType),
                PropObject = propObject,
                ModelId = propObject.ModelId,
                Position = propObject.Position.GetGlobalTransform()
            };
        }
    }
}
