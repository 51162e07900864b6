/*
 * Integer X/Y point with value equality: both Equals overloads, the comparer methods and != all
 * route through operator ==, which compares X and Y and treats two nulls as equal. Hashing mixes
 * the same two fields, so equal points hash alike and can key dictionaries.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common.HexagonMap;

namespace BelroTo.Common.Master.Dto.Epic
{
    public class DiscretePointDto : IEquatable<DiscretePointDto>, IEqualityComparer<DiscretePointDto>
    {
        public int X;
        public int Y;

        public DiscretePointDto()
        {
        }

        public DiscretePointDto(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return $"({X}|{Y})";
        }

        public bool Equals(DiscretePointDto other)
        {
            return this == other;
        }

        public bool Equals(DiscretePointDto left, DiscretePointDto right)
        {
            return left == right;
        }

        public int GetHashCode(DiscretePointDto obj)
        {
            // A null obj throws NullReferenceException here.
            return obj.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this == obj as DiscretePointDto;
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing; e.g. (1,2) gives (17*23+1)*23+2 = 9018.
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + X.GetHashCode();
                hash = hash * 23 + Y.GetHashCode();
                return hash;
            }
        }

        public static bool operator ==(DiscretePointDto left, DiscretePointDto right)
        {
            if ((object) left == null)
            {
                return (object) right == null;
            }

            // left is non-null here; a null right makes right?.X null, so the comparison is false
            // before right.Y is read.
            return left.X == right?.X && left.Y == right.Y;
        }

        public static bool operator !=(DiscretePointDto left, DiscretePointDto right)
        {
            return !(left == right);
        }

        public int GetDistanceTo(CubeCoordinates cubeCoordinates)
        {
            return ((CubeCoordinates) this).IntDistance(cubeCoordinates);
        }
    }
}
