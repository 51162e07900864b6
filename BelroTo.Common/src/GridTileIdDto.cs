/*
 * Represents a three-part integer key (grid, tile, local) with value equality, so instances with
 * the same three numbers compare equal and hash alike.
 */
namespace BelroTo.Common
{
    public class GridTileIdDto
    {
        public GridTileIdDto()
        {
                
        }

        public GridTileIdDto(int gridId, int tileId, int localId)
        {
            this.GridId = gridId;
            this.TileId = tileId;
            this.LocalId = localId;
        }
        public int GridId { get; set; }
        public int TileId { get; set; }
        public int LocalId { get; set; }

        /// <summary>
        /// Compares all three fields; the public Equals calls it only after ruling out null and a
        /// differing runtime type.
        /// </summary>
        protected bool Equals(GridTileIdDto other)
        {
            return GridId == other.GridId && TileId == other.TileId && LocalId == other.LocalId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means a subclass instance never equals a base instance, even
            // when the fields match.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((GridTileIdDto)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap on overflow instead of throwing; for (1, 2,
            // 3): (1*397)^2=399, then (399*397)^3=158400.
            unchecked
            {
                var hashCode = GridId;
                hashCode = (hashCode * 397) ^ TileId;
                hashCode = (hashCode * 397) ^ LocalId;
                return hashCode;
            }
        }

        public static bool operator ==(GridTileIdDto left, GridTileIdDto right)
        {
            // The static object.Equals returns true for two nulls and false when only one is null,
            // and otherwise uses the override, so the operator never recurses into itself.
            return Equals(left, right);
        }

        public static bool operator !=(GridTileIdDto left, GridTileIdDto right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return "GridTileIdDto(" + this.GridId + ", " + this.TileId + ", " + this.LocalId + ")";
        }
    }
}
