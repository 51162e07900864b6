/*
 * Holds a wall plan as corner positions and segments, each keyed by an int id. It grows through
 * AddCorner and AddSegment and is sent over the network as counts followed by id-value pairs. For
 * ownership, CalculateOwnershipParameters finds the corner circuit that encloses the settlement's
 * base prop. It keeps that circuit's corners only if every segment along it is finished.
 * CircuitIsCompleted reads Circuits, so it depends on that calculation having run first.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    class WallDraft : INetmsgTransmissionType, IWallDraft
    {
        /// <summary>
        /// Both elements are static and reused for every message. Their Value is read right after
        /// each MessageGet, before the next read overwrites it.
        /// </summary>
        static readonly GenericTransmissionTypeNetworkElement<WallSegment> SegmentElement = new GenericTransmissionTypeNetworkElement<WallSegment>(null);
        static readonly VectorNetworkElement VectorElement = new VectorNetworkElement(null);

        public Dictionary<int, Vector3> Corners { get; set; }
        public Dictionary<int, WallSegment> Segments { get; set; }

        /// <summary>
        /// The counters only go up, so removing a segment never frees its id for reuse.
        /// </summary>
        private int _nextCornerId;
        private int _nextSegmentId;

        public WallDraft()
        {
            Corners = new Dictionary<int, Vector3>();
            Segments = new Dictionary<int, WallSegment>();

            GateSegments = new List<int>();
        }

        // Queries

        public bool SegmentExists(int a, int b)
        {
            // HasCorners matches a and b in either order.
            return Segments.Any(pair => pair.Value.HasCorners(a, b));
        }

        // Commands

        public int AddCorner(Vector3 corner)
        {
            // Ids are handed out in sequence: the first call returns 0 and the next returns 1.
            int cornerId = _nextCornerId++;
            Corners.Add(cornerId, corner);
            return cornerId;
        }

        /// <summary>
        /// Corner ids are not checked. A duplicate pair makes a second segment.
        /// </summary>
        /// <summary>
        /// After corners and segments were filled in directly (WallDraftMapper), new ids continue
        /// after the highest ones present.
        /// </summary>
        internal void RestoreNextIds()
        {
            // FromNetmsg replaces the dictionaries but leaves these counters untouched. For
            // example, corner keys 0, 3 and 7 set the next corner id to 8.
            _nextCornerId = Corners.Count == 0 ? 0 : Corners.Keys.Max() + 1;
            _nextSegmentId = Segments.Count == 0 ? 0 : Segments.Keys.Max() + 1;
        }

        public void AddSegment(int a, int b, List<PropDraft> props)
        {
            // The caller's list is stored itself, so later changes to that list show up in the
            // segment.
            Segments.Add(_nextSegmentId++, new WallSegment() { CornerA = a, CornerB = b, Props = props });
        }

        public void RemoveSegment(int segmentId)
        {
            // An unknown id is ignored. The segment's corners stay in Corners.
            Segments.Remove(segmentId);
        }

        public void RebuildSegment(int segmentId, List<PropDraft> props)
        {
            // An unknown id throws KeyNotFoundException.
            Segments[segmentId].Props = props;
        }

        public IEnumerable<int> SegmentsForCorner(int cornerId)
        {
            // The query is lazy, so it reflects Segments at the time it is enumerated. Changing
            // Segments during that enumeration throws.
            return Segments
                .Where(pair => (pair.Value.CornerA == cornerId) || (pair.Value.CornerB == cornerId))
                .Select(pair => pair.Key);
        }

        public int SegmentForCorners(int a, int b, bool anyDir = false)
        {
            // Returns the key of the first match in dictionary order, accepting either order of a
            // and b. It returns -1 when no segment joins them.
            foreach (var pair in Segments.Where(wallSegment => wallSegment.Value.HasCorners(a, b)))
            {
                return pair.Key;
            }

            return -1;
        }

        public void NetmsgPut(Message message)
        {
            // Counts are sent in 8 bits, so they need to fit that width; ids, which only ever go
            // up, are sent whole. Gate and ownership fields are not sent.
            message.PutInt(Corners.Count, 8);
            // The write order is the corner count, then each corner's id and vector, then the
            // segment count, then each segment's id and segment. FromNetmsg reads the same order.
            foreach (var pair in Corners)
            {
                message.PutInt(pair.Key);
                VectorElement.MessagePut(message, pair.Value);
            }
            message.PutInt(Segments.Count, 8);
            foreach (var pair in Segments)
            {
                message.PutInt(pair.Key);
                SegmentElement.MessagePut(message, pair.Value);
            }
        }

        /// <summary>
        /// Builds fresh dictionaries instead of merging. An id repeated in the message would make
        /// Add throw.
        /// </summary>
        public void FromNetmsg(Message message, Player sender)
        {
            int cornerCount = message.TakeInt(8);
            Corners = new Dictionary<int, Vector3>();
            for (int i = 0; i < cornerCount; i++)
            {
                var id = message.TakeInt();
                VectorElement.MessageGet(message, sender);
                Corners.Add(id, VectorElement.Value);
            }

            int segmentCount = message.TakeInt(8);
            Segments = new Dictionary<int, WallSegment>();
            for (int i = 0; i < segmentCount; i++)
            {
                var id = message.TakeInt();
                SegmentElement.MessageGet(message, sender);
                Segments.Add(id, SegmentElement.Value);
            }
        }

        // Ownership calculations 

        static readonly ListNetworkElement<PropDraft> PropsNetworkElement
                = new ListNetworkElement<PropDraft>(null, 8, new GenericTransmissionTypeNetworkElement<PropDraft>(null));
        
        /// <summary>
        /// GateSegments starts empty. Circuits, BaseCircuit and CompletedOwnershipArea stay unset
        /// until CalculateOwnershipParameters runs.
        /// </summary>
        public List<int> GateSegments;
        public List<int[]> Circuits;
        public int BaseCircuit;
        public List<int> CompletedOwnershipArea;

        public bool CalculateIfSegmentIsCompleted(int segment)
        {
            // A segment counts as finished when none of its props is still a construction site. An
            // empty prop list also counts as finished.
            return Segments[segment].Props.All(draft => draft.PropObject.PropType != PropType.ConstructionSite);
        }

        public void CalculateOwnershipParameters(EpicSettlement settlement)
        {
            BaseCircuit = -1;
            Circuits = WallDraftCircuitsFinder.GetCircuits(this);

            for (int i = 0; i < Circuits.Count; i++)
            {
                // Each circuit becomes a polygon of corner positions in circuit order. The first
                // polygon that holds the base prop's origin wins.
                if (GeomHelper.PointInPolygon(settlement.BaseProp.Position.GlobalOrigin, Circuits[i].Select(i1 => Corners[i1]).ToArray()))
                {
                    BaseCircuit = i;
                    break;
                }
            }

            // When no circuit holds the base, or that circuit is unfinished, the ownership area is
            // an empty list rather than null.
            if ((BaseCircuit == -1) || (!CircuitIsCompleted(BaseCircuit)))
            {
                CompletedOwnershipArea = new List<int>();
                return;
            }
            // The area is a copy, so later changes to Circuits leave it alone.
            CompletedOwnershipArea = new List<int>(Circuits[BaseCircuit]);
        }

        public bool CircuitIsCompleted(int circuitId)
        {
            var circuit = Circuits[circuitId];

            // Checks each consecutive pair of corners and then the closing pair, and stops at the
            // first unfinished segment. For example, the circuit [4, 7, 9] checks 4-7, then 7-9,
            // then 9-4.
            for (int i = 0; i < circuit.Length - 1; i++)
            {
                if (!CalculateIfSegmentIsCompleted(SegmentForCorners(circuit[i], circuit[i + 1], true)))
                {
                    return false;
                }
            }

            return CalculateIfSegmentIsCompleted(SegmentForCorners(circuit[circuit.Length - 1], circuit[0], true));
        }
    }
}
