/*
 * Stores a grid position as two signed bytes, with an int constructor that clamps each axis into
 * -128..127 and with value equality over both axes.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid {
	using System;

	internal struct GridCoordinate {
		#region Variables Declaration
		public sbyte X;
		public sbyte Y;
		#endregion

		public GridCoordinate(sbyte x, sbyte y) {
			this.X = x;
			this.Y = y;
		}

		/// <summary>
		/// Out-of-range values are clamped, not wrapped, so (200, -300) becomes (127, -128).
		/// </summary>
		public GridCoordinate(int x, int y) {
			if (x < -128) {
				x = -128;
			}

			if (x > 127) {
				x = 127;
			}

			if (y < -128) {
				y = -128;
			}

			if (y > 127) {
				y = 127;
			}

			this.X = (sbyte)x;
			this.Y = (sbyte)y;
		}

		public override String ToString() {
			return "(" + this.X + "," + this.Y + ")";
		}

		#region Equality
		public Boolean Equals(GridCoordinate other) {
			return this.X == other.X && this.Y == other.Y;
		}

		public static Boolean operator ==(GridCoordinate left, GridCoordinate right) {
			return left.Equals(right);
		}

		public static Boolean operator !=(GridCoordinate left, GridCoordinate right) {
			return !left.Equals(right);
		}

		public override Boolean Equals(Object obj) {
			// Null or any object that is not a GridCoordinate gives false.
			return obj is GridCoordinate && this == (GridCoordinate)(obj);
		}

		public override int GetHashCode() {
			Int32 seed = 17;
			Int32 multiplier = 23;

			// Multiplies between the axes so that swapping X and Y usually changes the hash.
			return ((((seed * multiplier) + this.X.GetHashCode()) * multiplier) + this.Y.GetHashCode());
		}
		#endregion
	}
}
