/*
 * Holds a wall draft as corners (Vector3 positions) and segments, each in a dictionary keyed by an
 * int id; segments join two corner ids and are built from PropDraft lists.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    internal interface IWallDraft
    {
        Dictionary<int, Vector3> Corners { get; }
        Dictionary<int, WallSegment> Segments { get; }

        int AddCorner(Vector3 vector);
        void AddSegment(int a, int b, List<PropDraft> props);
        void RemoveSegment(int segmentId);
        void RebuildSegment(int segmentId, List<PropDraft> props);

        bool SegmentExists(int a, int b);
        int SegmentForCorners(int a, int b, bool anyDir = false);
        IEnumerable<int> SegmentsForCorner(int cornerId);
    }
}
