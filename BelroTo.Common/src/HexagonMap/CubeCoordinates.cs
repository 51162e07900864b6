/*
 * Represents hex cells in cube coordinates, where the three components of a valid cell sum to
 * zero, and converts them to and from row/column offset points. Conversions go through the same
 * offset formula whether the point is a DiscretePointDto (X is column, Y is row) or an IntVector2D
 * (X is row, Y is column). Neighbour, line, range and ring queries are built on the six unit
 * vectors in _directions together with the arithmetic operators and Round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using BelroTo.Common.Master.Dto.Epic;
using PGNapoleonics.HexUtilities;
using PGNapoleonics.HexUtilities.Common;

namespace BelroTo.Common.HexagonMap
{
    public struct CubeCoordinates : IEquatable<CubeCoordinates>
    {
        public static readonly CubeCoordinates Empty = new CubeCoordinates(0, 0, 0);

        /// <summary>
        /// Unit steps to the six neighbours, each summing to zero; the index in this array is the
        /// direction number used by Direction, Neighbour, Ring and DirectionHexside.
        /// </summary>
        private static CubeCoordinates[] _directions =
        {
            new CubeCoordinates(0, -1, 1),
            new CubeCoordinates(1, -1, 0),
            new CubeCoordinates(1, 0, -1),
            new CubeCoordinates(0, 1, -1),
            new CubeCoordinates(-1, 1, 0),
            new CubeCoordinates(-1, 0, 1)
        };

        public float X { get; } // C# 6.0 feature
        public float Y { get; }
        public float Z { get; }

        public CubeCoordinates([NotNull] DiscretePointDto epicCoords)
        {
            CubeCoordinates vector = (CubeCoordinates)epicCoords;

            X = vector.X;
            Y = vector.Y;
            Z = vector.Z;
        }

        /// <summary>
        /// Routes through the DiscretePointDto conversion, so row 3, column 2 becomes (0, -3, 3).
        /// </summary>
        public CubeCoordinates(int row, int column)
        {
            CubeCoordinates point = (CubeCoordinates)new DiscretePointDto { X = column, Y = row };

            X = point.X;
            Y = point.Y;
            Z = point.Z;
        }

        public CubeCoordinates(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static implicit operator IntVector2D([NotNull] CubeCoordinates v)
        {
            // Undoes the offset shift applied when converting in: for cube (0, -3, 3) this gives
            // (0 + (3 + 1) / 2) = 2, so row 3 and column 2 come back out.
            float col = v.X + (v.Z + ((int)v.Z & 1)) / 2;

            // Row comes first here, which is the opposite order to DiscretePointDto.
            return new IntVector2D((int)v.Z, (int)col);
        }

        public static implicit operator CubeCoordinates([NotNull] IntVector2D v)
        {
            int row = v.X;
            int col = v.Y;

            // Integer division shifts odd rows by one more than the even row below them: row 3,
            // column 2 gives x = 2 - 4 / 2 = 0.
            float x = col - (row + (row & 1)) / 2;
            float z = row;
            // y is derived so that x + y + z stays zero.
            float y = -x - z;

            return new CubeCoordinates(x, y, z);
        }

        public static explicit operator DiscretePointDto(CubeCoordinates v)
        {
            float col = v.X + (v.Z + ((int)v.Z & 1)) / 2;
            float row = v.Z;

            return new DiscretePointDto { X = (int)col, Y = (int)row };
        }

        public static explicit operator CubeCoordinates([NotNull] DiscretePointDto v)
        {
            int col = v.X;
            int row = v.Y;

            float x = col - (row + (row & 1)) / 2;
            float z = row;
            float y = -x - z;

            return new CubeCoordinates(x, y, z);
        }

        public static CubeCoordinates Direction(int direction) => _directions[direction];

        /// <summary>
        /// Returns -1 when neighbour is not exactly one step away, because the difference must
        /// exactly equal one of the unit vectors.
        /// </summary>
        internal int Direction(CubeCoordinates neighbour) => _directions.ToList().IndexOf(neighbour - this);

        public CubeCoordinates Neighbour(int direction) => this + Direction(direction);

        public float Distance([NotNull] CubeCoordinates b)
        {
            CubeCoordinates a = this;

            // Half the sum of absolute component differences: (0, 0, 0) to (2, -1, -1) gives (2 +
            // 1 + 1) / 2 = 2.
            return (Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y) + Math.Abs(a.Z - b.Z)) / 2;
        }

        public int IntDistance([NotNull] CubeCoordinates b)
        {
            CubeCoordinates a = this;

            // Truncates each component to int before subtracting, so fractional components give a
            // different result from Distance.
            return (Math.Abs((int)a.X - (int)b.X) + Math.Abs((int)a.Y - (int)b.Y) + Math.Abs((int)a.Z - (int)b.Z)) / 2;
        }

        private float Lerp(float a, float b, float t) => a + (b - a) * t;

        public CubeCoordinates Lerp([NotNull] CubeCoordinates b, float t)
        {
            CubeCoordinates a = this;

            return new CubeCoordinates(Lerp(a.X, b.X, t), Lerp(a.Y, b.Y, t), Lerp(a.Z, b.Z, t));
        }

        /// <summary>
        /// Yields distance + 1 cells from this cell to b by sampling evenly spaced interpolation
        /// points and rounding each to a cell; when both ends are the same it yields this cell
        /// once.
        /// </summary>
        public IEnumerable<CubeCoordinates> Linedraw([NotNull] CubeCoordinates b)
        {
            CubeCoordinates a = this;

            float distance = a.Distance(b);

            for (int i = 0; i <= distance; i++)
                yield return a.Lerp(b, distance == 0 ? 0f : 1f / distance * i).Round();
        }

        public IEnumerable<CubeCoordinates> CoordinatesInRange(int steps)
        {
            CubeCoordinates center = this;

            // Limiting y keeps z within ±steps, so the loops yield 3·steps·(steps + 1) + 1 cells,
            // including the centre (7 for steps = 1); a negative steps yields nothing.
            for (int x = -steps; x <= steps; x++)
            {
                for (int y = Math.Max(-steps, -x - steps); y <= Math.Min(steps, -x + steps); y++)
                {
                    int z = -x - y;
                    yield return center + new CubeCoordinates(x, y, z);
                }
            }
        }

        public CubeCoordinates Round()
        {
            CubeCoordinates _this = this;

            // Math.Round here rounds midpoints to the even number.
            float rndX = (float)Math.Round(_this.X);
            float rndY = (float)Math.Round(_this.Y);
            float rndZ = (float)Math.Round(_this.Z);

            float xDiff = Math.Abs(rndX - _this.X);
            float yDiff = Math.Abs(rndY - _this.Y);
            float zDiff = Math.Abs(rndZ - _this.Z);

            // Rebuilds the component with the largest rounding error from the other two so the sum
            // returns to zero. For (1.2, -0.6, -0.6) the rounded values are (1, -1, -1) and the
            // errors are 0.2, 0.4 and 0.4. The y and z errors tie, so z is rebuilt and the result
            // is (1, -1, 0).
            if (xDiff > yDiff && xDiff > zDiff)
            {
                rndX = -rndY - rndZ;
            }
            else if (yDiff > zDiff)
            {
                rndY = -rndX - rndZ;
            }
            else
            {
                rndZ = -rndX - rndY;
            }

            return new CubeCoordinates(rndX, rndY, rndZ);
        }

        public IEnumerable<CubeCoordinates> Ring(int radius)
        {
            CubeCoordinates position = this;
            // Starts radius steps out in direction 4, then walks radius steps along each of the
            // six directions in turn. This yields 6·radius cells, ending one step before the
            // start, and yields nothing for radius 0.
            CubeCoordinates returnValue = position + Direction(4) * radius;

            for (int direction = 0; direction < 6; direction++)
                for (int step = 0; step < radius; step++)
                {
                    yield return returnValue;
                    returnValue = returnValue.Neighbour(direction);
                }
        }

        /// <summary>
        /// Rotates the direction index by two before casting it to Hexside.
        /// </summary>
        public Hexside DirectionHexside(CubeCoordinates neighbour) =>
            (Hexside)((Direction(neighbour) + 2) % _directions.Length);

        #region Arithmetic

        public static CubeCoordinates operator +(int s, CubeCoordinates v) => v + s;

        /// <summary>
        /// Adds the scalar to every component, so the result's components no longer sum to zero
        /// unless s is 0.
        /// </summary>
        public static CubeCoordinates operator +(CubeCoordinates v, int s) => new CubeCoordinates(v.X + s, v.Y + s, v.Z + s);

        public static CubeCoordinates operator -(int s, CubeCoordinates v) => v - s;

        public static CubeCoordinates operator -(CubeCoordinates v, int s) => new CubeCoordinates(v.X - s, v.Y - s, v.Z - s);

        public static CubeCoordinates operator +(CubeCoordinates s, CubeCoordinates v) => new CubeCoordinates(v.X + s.X, v.Y + s.Y, v.Z + s.Z);

        public static CubeCoordinates operator -(CubeCoordinates s, CubeCoordinates v) => new CubeCoordinates(s.X - v.X, s.Y - v.Y, s.Z - v.Z);

        public static CubeCoordinates operator *(int s, CubeCoordinates v) => v * s;

        public static CubeCoordinates operator *(CubeCoordinates v, int s) => new CubeCoordinates(v.X * s, v.Y * s, v.Z * s);

        public static CubeCoordinates operator *(float s, CubeCoordinates v) => v * s;

        public static CubeCoordinates operator *(CubeCoordinates v, float s) => new CubeCoordinates(v.X * s, v.Y * s, v.Z * s);

        /// <summary>
        /// Divides each component as a float, then returns the result through the offset
        /// conversion, which truncates to int; Divide(v, int) converts that result back to cube
        /// coordinates.
        /// </summary>
        public static IntVector2D operator /(CubeCoordinates v, int i) => (CubeCoordinates)new CubeCoordinates(v.X / i, v.Y / i, v.Z / i);

        public static CubeCoordinates operator /(CubeCoordinates v, float s) =>
            new CubeCoordinates((int)Math.Floor(v.X / s), (int)Math.Floor(v.Y / s), (int)Math.Floor(v.Z / s));

        public static CubeCoordinates Multiply(int s, CubeCoordinates v) => v * s;

        public static CubeCoordinates Multiply(CubeCoordinates v, int s) => v * s;

        public static CubeCoordinates Divide(CubeCoordinates v, int i) => v / i;

        public static CubeCoordinates Divide(CubeCoordinates v, float s) => v / s;

        #endregion

        #region Comparison

        public override bool Equals(object obj) => obj is CubeCoordinates && this == (CubeCoordinates)obj;

        bool IEquatable<CubeCoordinates>.Equals(CubeCoordinates rhs) => this == rhs;

        public static bool operator !=(CubeCoordinates lhs, CubeCoordinates rhs) => !(lhs == rhs);

        /// <summary>
        /// Compares the float components for exact equality, so cells produced by Lerp only match
        /// after Round.
        /// </summary>
        public static bool operator ==(CubeCoordinates lhs, CubeCoordinates rhs) => (lhs.X == rhs.X) && (lhs.Y == rhs.Y) && (lhs.Z == rhs.Z);

        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();

        /// <summary>
        /// Prints the offset column/row form rather than the three cube components.
        /// </summary>
        public override string ToString() => ((DiscretePointDto)this).ToString();

        #endregion
    }
}
