/*
 * Wall draft model: corners and segments are each kept as an id list and a value list. Each
 * segment refers to two corners by int and lists the prop drafts placed along it.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class PropDraftDto
    {
        public GridTileIdDto Prop { get; set; }
        public int PropType { get; set; }
    }

    public class WallDraftDto
    {
        public List<int> CornersIds { get; set; }
        public List<Vector3Dto> Corners { get; set; }
        public List<int> SegmentsIds { get; set; }
        public List<WallSegmentDto> Segments { get; set; }
    }

    public class WallSegmentDto
    {
        /// <summary>
        /// Corner references are plain ints; nothing here checks that they match an entry in
        /// CornersIds.
        /// </summary>
        public int CornerA { get; set; }
        public int CornerB { get; set; }
        public List<PropDraftDto> Props { get; set; }
    }
}
