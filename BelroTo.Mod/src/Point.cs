using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
	/// <summary>
	/// Simple class of two-dimensional point.
	/// </summary>
	internal class Point {
		/// <summary>
		/// Constructor for a two-dimensional point. At the very least provide the <c>x</c> and <c>y</c> coordinates.
		/// </summary>
		public Point() { }

		/// <summary>
		/// Constructor for a two-dimensional point. At the very least provide the <c>x</c> and <c>y</c> coordinates.
		/// </summary>
		/// <param name="x">X coordinate</param>
		/// <param name="y">Y coordinate</param>
		public Point(float x, float y) {
			X = x;
			Y = y;
		}

		public Point(Vector2 xy) : this(xy.X, xy.Y) { }

		public static implicit operator global::BelroTo.Sdk.Gui.Point(Point point) => new global::BelroTo.Sdk.Gui.Point(point.X, point.Y);

		public static implicit operator Point(global::BelroTo.Sdk.Gui.Point point) => new Point(point.X, point.Y);

		/// <summary>
		/// X coordinate of this point.
		/// </summary>
		public virtual float X { get; set; }

		/// <summary>
		/// Y coordinate of this point.
		/// </summary>
		public virtual float Y { get; set; }

		/// <summary>
		/// Resets this point to the coordinates of another point.
		/// </summary>
		/// <param name="point">Point to be copied</param>
		public void AssignFrom(Point point) {
			X = point.X;
			Y = point.Y;
		}

		/// <summary>
		/// Returns the distance between this point and another point.
		/// </summary>
		/// <param name="point">Another point to look the distance to</param>
		/// <returns>Distance to the point</returns>
		public float GetDistanceTo(Point point) =>
			Mathf.Sqrt(Mathf.Pow(X - point.X, 2) + Mathf.Pow(Y - point.Y, 2));
	}
}
