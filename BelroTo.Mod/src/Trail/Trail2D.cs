/*
 * Keeps an ordered list of trail points, optionally closed into a loop, and turns each point and
 * its successor into drawable segments. Every walk pairs index i with i+1 and wraps the last point
 * to the first only when Loop is set, so an open trail of n points has n-1 pairs. Recalculation
 * runs either over all pairs or only over those touching one point. The angle variant also
 * searches each touched bi-arc point for the start angle that gives the shortest path.
 */
namespace BelroTo.Mod.Trail
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Trail2D
    {
        public string Name;

        private List<TrailPoint> _points = new List<TrailPoint>();
        public Dictionary<string,string> Metadata = new Dictionary<string, string>();

        public virtual List<TrailPoint> Points
        {
            get
            {
                return _points;
            }
            set
            {
                this._points = value;
            }
        }

        public bool Loop;
        public Trail2D()
        {
            
        }

        public Trail2D(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Maps the type names a point may be created under to their classes; a new dictionary is
        /// built on each read.
        /// </summary>
        public virtual Dictionary<string,Type> ValidPoints
        {
            get
            {
                return new Dictionary<string, Type>()
                {
                    {"BiArcPoint", typeof(TrailPointBiArc)},
                    {"LinePoint", typeof(TrailPoint)}
                };
            }
        }


        /// <summary>
        /// calculates, joins and returns all segments to draw the curve of the trail
        /// </summary>
        /// <returns>the line segments of the trail</returns>
        public IEnumerable<TrailSegment> CalculateLineSegments()
        {
            int index = 0;

            while (index < this._points.Count)
            {
                int toIndex = index+1;
                // In a loop the last point pairs with the first, so a single looped point is
                // paired with itself. The iterator reads the list only when it is enumerated.
                if (index == this._points.Count - 1)
                {
                    if (this.Loop)
                    {
                        toIndex = 0;
                    }
                    else
                    {
                        break;
                    }
                }

                TrailPoint currentPoint = this._points[index];
                foreach (TrailSegment segment in currentPoint.GetSegmentTo(this._points[toIndex]))
                {
                    yield return segment;
                }

                index++;
            }
        }

        
        /// <summary>
        /// Also fills a list parallel to the segments. It holds the start point at each pair's
        /// first segment, null at that pair's other segments, and one closing entry at the end.
        /// Three open points yielding two segments each give A, null, B, null, C. Fewer than two
        /// points return two empty lists.
        /// </summary>
        public List<TrailSegment> CalculateLineSegments(out List<TrailPoint> trailpoints)
        {
            List<TrailSegment> linePoints = new List<TrailSegment>();
            trailpoints = new List<TrailPoint>();
            int indexTo = 0;

            if(this._points.Count < 2)
            {
                return linePoints;
            }

            for (int index = 0; index < this._points.Count; index++)
            {
                indexTo = index + 1;
                if (index == this._points.Count - 1)
                {
                    if (this.Loop)
                    {
                        indexTo = 0;
                    }
                    else
                    {
                        // The closing entry is then the last point; in a loop indexTo ends at 0,
                        // so the first point is added again.
                        indexTo = index;
                        break;
                    }
                }

                TrailPoint fromPoint = this._points[index];
                TrailPoint lastPoint = this._points[index];
                foreach (TrailSegment segment in fromPoint.GetSegmentTo(this._points[indexTo]))
                {
                    linePoints.Add(segment);
                    trailpoints.Add(lastPoint);
                    lastPoint = null;
                }
            }
            trailpoints.Add(this._points[indexTo]);
            return linePoints;
        }

        /// <summary>
        /// Recalculates the points of this trail
        /// </summary>
        public virtual void Recalculate()
        {
            for (int i = 0; i < _points.Count; i++)
            {
                int indexTo = i + 1;
                if (i == this._points.Count - 1)
                {
                    if (this.Loop)
                    {
                        indexTo = 0;
                    }
                    else
                    {
                        // Open trails end here, since the last point has nothing to recalculate
                        // toward.
                        return;
                    }
                }

                this._points[i].Recalculate(this._points[indexTo]);
            }
        }

        /// <summary>
        /// Uses the same pair selection as Recalculate(TrailPoint). Each chosen bi-arc point first
        /// has its angle a swept from 0 to 2π in 0.015 steps, about 419 tries, keeping the angle
        /// with the smallest CalculateJointControlPoint length. Each try runs that full
        /// 720-candidate search. An unknown point recalculates the whole trail.
        /// </summary>
        public void RecalculateAngles(TrailPoint point2)
        {
            int index = this._points.IndexOf(point2);
            if (index == -1)
            {
                this.Recalculate();
                return;
            }

            for (int i = 0; i < _points.Count; i++)
            {
                int indexTo = i + 1;
                if (i == this._points.Count - 1)
                {
                    if (this.Loop)
                    {
                        indexTo = 0;
                    }
                    else
                    {
                        return;
                    }
                }

                if (index == i || index == indexTo)
                {
                    TrailPointBiArc p1 = this._points[i] as TrailPointBiArc;
                    if (p1 == null)
                    {
                        // A chosen point that is not a bi-arc stops the method, leaving later
                        // chosen pairs untouched.
                        return;
                    }

                    float bestAngle = float.MaxValue;
                    float bestLength = float.MaxValue;
                    for (float angle = 0; angle < 2 * Math.PI; angle += 0.015f)
                    {
                        p1.a = angle;
                        float candidateLength = p1.CalculateJointControlPoint(this._points[indexTo]);
                        if (candidateLength < bestLength)
                        {
                            bestLength = candidateLength;
                            bestAngle = p1.a;
                        }
                    }
                    // Each try overwrote a and c, so the best angle is put back and the pair is
                    // recalculated with it.
                    p1.a = bestAngle;
                    this._points[i].Recalculate(this._points[indexTo]);
                }
            }
        }
      

        public void Recalculate(TrailPoint point)
        {
            int index = this._points.IndexOf(point);
            if (index == -1)
            {
                this.Recalculate();
                return;
            }

            for (int i = 0; i < _points.Count; i++)
            {
                int indexTo = i + 1;
                if (i == this._points.Count - 1)
                {
                    if (this.Loop)
                    {
                        indexTo = 0;
                    }
                    else
                    {
                        return;
                    }
                }

                // Only the pair starting at the point and the pair ending at it match: for point 2
                // of five, pairs 1–2 and 2–3.
                if (index == i || index == indexTo)
                {
                    this._points[i].Recalculate(this._points[indexTo]);
                }
            }
        }

        /// <summary>
        /// Adds a new point to the trail
        /// </summary>
        /// <param name="point">the new point object</param>
        /// <param name="index">the index in wich to insert, -1 means last</param>
        public virtual void Add(TrailPoint point, int index = -1)
        {
            if (point == null)
            {
                return;
            }

            // Any negative or too-large index appends; a null point is ignored.
            if (index < 0 || index >= this._points.Count)
            {
                this._points.Add(point);
            }
            else
            {
                this._points.Insert(index, point);
            }
        }

        public virtual void RemovePoint(TrailPoint point)
        {
            // Remove drops only the first matching entry.
            if (this._points.Contains(point))
            {
                this._points.Remove(point);
            }
        }

        public virtual Trail2D Clone(string newName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Accepts -1 through Count so the neighbours of the ends can be asked for. With four
        /// points and Loop set, -1 gives Points[3] and 4 gives Points[0]; without Loop both give
        /// null. A point of another type also gives null through the as cast.
        /// </summary>
        protected virtual TPointType GetPoint<TPointType>(int i) where TPointType : TrailPoint
        {
            if (i < -1 || i > this.Points.Count)
            {
                throw new ArgumentOutOfRangeException("i is " + i + ", count is " + this.Points.Count);
            }
            if (i == -1)
            {
                return this.Loop ? this.Points.Last() as TPointType : null;
            }

            return i == this.Points.Count ? this.Loop ? Points[0] as TPointType: null : this.Points[i] as TPointType;
        }
    }
}
