/*
 * Holds the closed border of a settlement claim as a loop of BorderPoint vertices, which is
 * smoothed into a polygon and then into markers. Initialise seeds the points. Recalculate
 * refreshes each point from its neighbours and rebuilds Polygon. AddPoint and SetValidPoint change
 * the loop and use ValidatePoints to keep or undo each change. The Create methods build Polygon
 * when it is still null and pass it to MarkersHelper with the colour, height, UV and material held
 * here.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement.AreaBorder;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement
{
    public class SettlementArea : Trail2D
    {
        /// <summary>
        /// Callers set one flag per border point. After CalculatePolygon runs, this holds one flag
        /// per polygon vertex instead.
        /// </summary>
        public List<bool> HiddenPoints;
        private Entity _baseEntity;
        public Polygon Polygon;
        /// <summary>
        /// Number of subdivisions per curve segment. CalculatePolygon sets it to 5 at its start.
        /// </summary>
        private int _verticesPerLine;
        private uint _areaColor = 0x10FFFFFF;
        private uint _borderColor = 0x10FFFFFF;
        private Material _areaMaterial;
        private float _areaHeight;
        private float _areaUV;
        private Entity _areaEntity;
        private Entity _borderEntity;
        private Material _borderMaterial;
        private float _borderUv;
        private float _borderHeight;
        private float _borderSize = 1.0f;
        /// <summary>
        /// A private copy of the flags, one per border point, kept in the same order as Points by
        /// AddPoint.
        /// </summary>
        private List<bool> _pointHiddenFlags;
        /// <summary>
        /// The per-vertex list last written to HiddenPoints. It is compared by reference, so
        /// CalculatePolygon does not take its own output for new input.
        /// </summary>
        private List<bool> _builtHiddenPoints;

        /// <summary>
        /// Casts each point to BorderPoint and copies them into a new list on every access. A point
        /// of any other type makes Cast throw.
        /// </summary>
        public IReadOnlyList<AreaBorder.BorderPoint> BorderPoints => Points.Cast<AreaBorder.BorderPoint>().ToList().AsReadOnly();

        public uint AreaColor { get => _areaColor; set => _areaColor = value; }
        public uint BorderColor { get => _borderColor; set => _borderColor = value; }
        public Material AreaMaterial { get => _areaMaterial; set => _areaMaterial = value; }
        public float AreaHeight { get => _areaHeight; set => _areaHeight = value; }
        public float AreaUV { get => _areaUV; set => _areaUV = value; }
        public Entity AreaEntity { get => _areaEntity; set => _areaEntity = value; }
        public Entity BorderEntity { get => _borderEntity; set => _borderEntity = value; }
        public Material BorderMaterial { get => _borderMaterial; set => _borderMaterial = value; }
        public float BorderUV { get => _borderUv; set => _borderUv = value; }
        public float BorderHeight { get => _borderHeight; set => _borderHeight = value; }
        public float BorderSize { get => _borderSize; set => _borderSize = value; }

        public SettlementArea(Entity baseEntity)
        {
            // Marks the trail as a loop, which matches the wrap from the last point to the first
            // in Recalculate.
            Loop = true;
            _baseEntity = baseEntity;
        }

        public bool AddPoint(Vector2 position)
        {
            var newBorderPoint = new BorderPoint(position.XY);
            // With fewer than three points there is no outline to test, so the point is added at
            // index -1 with no checks.
            if (Points.Count < 3)
            {
                this.Add(newBorderPoint, -1);
                return true;
            }

            if (Points.Any(x => TrailHelper.CloserThanSqr(x, position, 0.5f)))
            {
                SettlementAreaEditor.ErrorMessage("Point is too close");
                return false;
            }


            TrailSegment trailSegment;
            AreaBorder.BorderPoint closestPoint;
            // Passing true makes the search fall back to the previous entry when needed, so the
            // new point goes right after an existing vertex.
            var minDistance = FindClosestSegmentAndPoint(position, true, out trailSegment, out closestPoint);

            int idx = Points.IndexOf(closestPoint);
            Helper.ShowArrowAtPoint(closestPoint.GetGroundTransform(), 0, -1);

            // The point is inserted before validation and taken out again when the outline is
            // reported invalid.
            Add(newBorderPoint, idx + 1);
            // The new vertex takes the hidden flag of the point it follows. For example, inserting
            // after index 2 copies flag 2 into slot 3.
            if (_pointHiddenFlags != null && idx >= 0 && idx < _pointHiddenFlags.Count)
            {
                _pointHiddenFlags.Insert(idx + 1, _pointHiddenFlags[idx]);
            }
            this.Recalculate();
            if (!ValidatePoints())
            {
                // Undoes the insert by removing the point and its flag, then recalculates so
                // Polygon matches the earlier outline again.
                this.RemovePoint(newBorderPoint);
                if (_pointHiddenFlags != null && idx + 1 < _pointHiddenFlags.Count)
                {
                    _pointHiddenFlags.RemoveAt(idx + 1);
                }
                this.Recalculate();
                SettlementAreaEditor.ErrorMessage("Polygon is not Valid");
                return false;
            }

            SettlementAreaEditor.InfoMessage("Successfully added Point");

            return true;
        }

        /// <summary>
        /// Keeps the segment nearest to position, and the first one wins a tie. It reports the
        /// point at the same index in the parallel points list. If that entry is not a BorderPoint,
        /// it steps one back, or one forward when forceGetPreviousPoint is false. With no segments
        /// it returns positive infinity and both outputs are null.
        /// </summary>
        private float FindClosestSegmentAndPoint(Vector2 position, bool forceGetPreviousPoint, out TrailSegment trailSegment, out AreaBorder.BorderPoint closestPoint)
        {
            List<TrailPoint> points = null;
            var list = this.CalculateLineSegments(out points);
            var minDistance = float.PositiveInfinity;
            trailSegment = null;
            closestPoint = null;
            for (int i = 0; i < list.Count; i++)
            {
                var dist = GeomHelper.DistanceSegmentPoint(list[i].p1, list[i].p2, position.XY);

                if (dist < minDistance)
                {
                    minDistance = dist;
                    trailSegment = list[i];
                    closestPoint = points[i] as AreaBorder.BorderPoint;
                    if (closestPoint == null)
                    {
                        closestPoint = points[forceGetPreviousPoint ? i - 1 : i + 1] as AreaBorder.BorderPoint;
                    }
                }
            }

            return minDistance;
        }

        private void SortClockwise(Vector3 center)
        {
            Points = Points.OrderBy(m => Math.Atan2(m.p.Y - center.Y, m.p.X - center.X)).ToList();
        }

        /// <summary>
        /// For each border point i, adds the point itself, 4 samples of segment 2i, the control c,
        /// then 4 samples of segment 2i+1. That is ten vertices per point, so six points give 60.
        /// The segment list must hold two entries per point.
        /// </summary>
        public Polygon CalculatePolygon()
        {
            _verticesPerLine = 5;
            Polygon polygon = new Polygon();
            var list = CalculateLineSegments().ToList();
            var hiddenPoints = this.HiddenPoints;
            // A HiddenPoints list other than the one produced last time is new per-point input, so
            // it is copied into _pointHiddenFlags.
            if (hiddenPoints != null && hiddenPoints != _builtHiddenPoints)
            {
                _pointHiddenFlags = new List<bool>(hiddenPoints);
            }
            if (hiddenPoints != null)
            {
                // hiddenPoints now reads the per-point flags, and HiddenPoints becomes a new
                // per-vertex list. _pointHiddenFlags needs at least Points.Count entries.
                hiddenPoints = _pointHiddenFlags;
                this.HiddenPoints = new List<bool>();
                _builtHiddenPoints = this.HiddenPoints;
            }

            for (int i = 0; i < Points.Count; i++)
            {
                var p = this.BorderPoints[i];
                polygon.Add(p.p.XYY);
                if (hiddenPoints != null)
                {
                    this.HiddenPoints.Add(hiddenPoints[i]);
                }

                for (int j = i * 2; j < i * 2 + 2; j++)
                {
                    var segment = list[j];
                    int vertices = _verticesPerLine;
                    if (vertices > 1)
                    {
                        // k runs from 1 to 4, giving samples at 0.2, 0.4, 0.6 and 0.8, so segment
                        // ends are not added twice.
                        for (int k = 1; k < vertices; k++)
                        {
                            // Do not calculate for 0.0f because we already have added that point to the polygon
                            if (k <= 100)
                            {

                                var percentage = (float)(k) / vertices;
                                var position = segment.fromPercentage(percentage).XYY;
                                polygon.Add(position);
                                if (hiddenPoints != null)
                                {
                                    this.HiddenPoints.Add(hiddenPoints[i]);
                                }
                            }
                        }
                    }
                    if (j == i * 2)
                    {
                        polygon.Add(p.c.XYY);
                        if (hiddenPoints != null)
                        {
                            this.HiddenPoints.Add(hiddenPoints[i]);
                        }
                    }
                }
            }

            return polygon;
        }

        /// <summary>
        /// last starts at the final index, so point 0 uses the final point as its previous
        /// neighbour, and the final point uses point 0 as its next.
        /// </summary>
        public override void Recalculate()
        {
            int last = BorderPoints.Count - 1;
            // The second pass recomputes each point after its next neighbour has been updated
            // once.
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < BorderPoints.Count; i++)
                {
                    int next = i + 1;
                    if (i == BorderPoints.Count - 1)
                    {
                        next = 0;
                    }

                    BorderPoints[i].Recalculate(BorderPoints[last], BorderPoints[next]);
                    last = i;
                }
            }

            ValidatePoints();
            this.Polygon = this.CalculatePolygon();
        }

        /// <summary>
        /// Requires the polygon through the raw positions to be simple, and the current Polygon too
        /// if one exists. It does not rebuild Polygon.
        /// </summary>
        public bool ValidatePoints()
        {
            Polygon definePolygon = new Polygon();
            for (int i = 0; i < Points.Count; i++)
            {
                var p = this.BorderPoints[i];
                definePolygon.Add(p.p.XYY);
            }

            return definePolygon.IsSimple() && (Polygon == null || Polygon.IsSimple());
        }

        /// <summary>
        /// Pushes the point away from the line through its neighbours, one normal step at a time,
        /// on the side it already lies. It returns true at the first valid step, so after 3 steps
        /// the point has moved three normal lengths. After 100 failed steps it removes the point
        /// and returns false.
        /// </summary>
        public bool SetValidPoint(BorderPoint borderPoint)
        {
            int index = this.Points.IndexOf(borderPoint);
            if (index == -1)
            {
                DebugMessage.Add("does not exist?");
                return false;
            }

            var prev = GetPoint<AreaBorder.BorderPoint>(index - 1);
            var next = GetPoint<AreaBorder.BorderPoint>(index + 1);
            var left = GeomHelper.IsLeft(prev.p, next.p, borderPoint.p);

            var normal = GeomHelper.GetNormal(prev.p, next.p);
            for (int i = 0; i < 100; i++)
            {
                borderPoint.p += normal * (left ? 1.0f : -1.0f);
                if (ValidatePoints())
                {
                    DebugMessage.Add("fixed position");
                    return true;
                }
            }

            DebugMessage.Add("removed position");
            this.RemovePoint(borderPoint);
            return false;
        }

        public override void RemovePoint(TrailPoint point)
        {
            base.RemovePoint(point);
        }

        /// <summary>
        /// Appends one BorderPoint per position, in order, without recalculating, so Polygon stays
        /// null until Recalculate runs.
        /// </summary>
        public void Initialise(List<Vector2> list, int verticesPerLine = 5)
        {
            _verticesPerLine = verticesPerLine;
            list.ForEach(x =>
            {
                Add(new AreaBorder.BorderPoint(x));
            });
        }

        /// <summary>
        /// Runs the same search as AddPoint without inserting, and marks and lists the index the
        /// new point would follow.
        /// </summary>
        public void DebugAddPoint(Vector3 position)
        {
            TrailSegment trailSegment;
            AreaBorder.BorderPoint closestPoint;
            var minDistance = FindClosestSegmentAndPoint(position.XY, true, out trailSegment, out closestPoint);
            int idx = Points.IndexOf(closestPoint);
            Helper.ShowArrowAtPoint("check", closestPoint.GetGroundTransform(), 0, -1);
            DebugMessage.List(idx);
        }

        public void ShowDebugPoints()
        {
            foreach (var p in Points)
            {
                var borderPoint = p as AreaBorder.BorderPoint;
                Helper.ShowArrowAtPoint(borderPoint.GetGroundTransform(), 0, 100);
                DebugMessage.List(borderPoint.c);

                // Each control-point arrow is keyed by the point's hash code, so every point gets
                // its own arrow.
                Helper.ShowArrowAtPoint("a" + borderPoint.GetHashCode(), GeomHelper.ToGround(borderPoint.c.XYY), 0, 40);
            }
        }

        public Entity CreateAreaEntity()
        {
            if (Polygon == null)
            {
                this.Recalculate();
                this.ValidatePoints();
            }

            var entity = MarkersHelper.CreateLandMarker(Polygon, AreaColor, AreaHeight, AreaUV);
            if (AreaMaterial != null)
            {
                // A set material is applied to the first model of the marker.
                entity.GetModelInstanceModel(0).SetMaterial(0, 0, AreaMaterial);
            }

            return entity;
        }

        public void CalculateBorderEntity()
        {
            if (Polygon == null)
            {
                this.Recalculate();
                this.ValidatePoints();
            }
        }

        public Entity CreateBorderEntity()
        {
            if (Polygon == null)
            {
                this.Recalculate();
                this.ValidatePoints();
            }

            // HiddenPoints is the per-vertex list from CalculatePolygon, or null when no flags
            // were given.
            var borderEntity = MarkersHelper.CreateBorderMarker<Entity>(Polygon, BorderColor, BorderHeight, BorderSize, BorderUV, true, this.HiddenPoints, 500);
            if (BorderMaterial != null)
            {
                borderEntity.GetModelInstanceModel(0).SetMaterial(0, 0, BorderMaterial);
            }

            return borderEntity;
        }

        public Mesh CreateBorderMesh()
        {
            if (Polygon == null)
            {
                this.Recalculate();
                this.ValidatePoints();
            }

            // Uses the same border settings as CreateBorderEntity but returns a Mesh and passes no
            // hidden flags.
            return MarkersHelper.CreateBorderMarker<Mesh>(Polygon, BorderColor , BorderHeight, BorderSize, BorderUV , true);
        }
    }
}
