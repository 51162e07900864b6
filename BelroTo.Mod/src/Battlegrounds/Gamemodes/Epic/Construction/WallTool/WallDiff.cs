/*
 * Views a WallDraft with pending changes kept in separate collections. Only CornersToRemove
 * affects what it exposes. Corners leaves out the listed ids, while Segments is the initial
 * draft's own dictionary. Every command and query method throws NotSupportedException, so this
 * view is only usable through its Corners and Segments properties and its change collections.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    class WallDiff : IWallDraft
    {
        /// <summary>
        /// All change collections start empty, so Corners at first matches the initial draft's
        /// corners.
        /// </summary>
        public WallDiff(WallDraft draft)
        {
            InitialDraft = draft;
            CornersToRemove = new List<int>();
            CornersToAdd = new Dictionary<int, Vector3>();
            SegmentsToRemove = new List<int>();
            SegmentsToAdd = new List<int>();
            SegmentsToRebuild = new Dictionary<int, List<PropDraft>>();
        }

        // Aggregates

        public WallDraft InitialDraft { get; set; }

        public List<int> CornersToRemove { get; set; }
        public List<int> SegmentsToRemove { get; set; }
        public Dictionary<int, Vector3> CornersToAdd { get; set; }
        public List<int> SegmentsToAdd { get; set; }
        public Dictionary<int, List<PropDraft>> SegmentsToRebuild { get; set; }


        /// <summary>
        /// A new dictionary is built on every read, so edits to it never reach InitialDraft. For
        /// example, with corners 0, 1 and 2 and CornersToRemove holding 1, the result holds 0 and
        /// 2.
        /// </summary>
        public Dictionary<int, Vector3> Corners => InitialDraft.Corners
            .Where(pair => !CornersToRemove.Contains(pair.Key))
            .ToDictionary(pair => pair.Key, pair => pair.Value);

        /// <summary>
        /// This returns the same dictionary object, so edits made through it change InitialDraft.
        /// </summary>
        public Dictionary<int, WallSegment> Segments => InitialDraft.Segments;

        public int AddCorner(Vector3 vector)
        {
            throw new System.NotSupportedException();
        }

        public void AddSegment(int a, int b, List<PropDraft> props)
        {
            throw new System.NotSupportedException();
        }

        public void RemoveSegment(int segmentId)
        {
            throw new System.NotSupportedException();
        }

        public void RebuildSegment(int segmentId, List<PropDraft> props)
        {
            throw new System.NotSupportedException();
        }

        // Queries

        public bool SegmentExists(int a, int b)
        {
            throw new System.NotSupportedException();
        }

        public int SegmentForCorners(int a, int b, bool anyDir = false)
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable<int> SegmentsForCorner(int cornerId)
        {
            throw new System.NotSupportedException();
        }
    }
}
