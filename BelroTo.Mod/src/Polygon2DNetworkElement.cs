using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <inheritdoc />
	/// <summary>
	/// Generic "two-dimensional" polygon network element in the custom bit format. That means, that
	/// every polygon point has 2 coordinates (X, Y). The Z coordinate is set to 0 by default.
	/// </summary>
	internal class Polygon2DNetworkElement : AbstractNetworkElement<Polygon> {
		/// <summary>
		/// Constructor for generic "two-dimensional" polygon network element
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		public Polygon2DNetworkElement(AbstractNetmsgAction action) : base(action) { }

		/// <inheritdoc />
		public override void MessagePut(Message message, Polygon value) {
			// The vertex count uses 8 bits, so at most 255 vertices fit.
			message.PutInt(value.Vertices.Count, 8);
			for (int i = 0; i < value.Vertices.Count; i++) {
				// X and Y are written within the map corner bounds with a 0.01 step. Z is never
				// sent.
				message.PutFloatInRange(value.Vertices[i].X, MapHelper.MinCorner.X, MapHelper.MaxCorner.X, 0.01f);
				message.PutFloatInRange(value.Vertices[i].Y, MapHelper.MinCorner.Y, MapHelper.MaxCorner.Y, 0.01f);
			}
		}

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) {
			// Must mirror MessagePut: the 8-bit count, then X and Y per vertex with the same
			// ranges and step. Z reads back as 0.
			int count = message.TakeInt(8);
			Value = new Polygon {Vertices = new List<Vector3>(count)};
			for (int i = 0; i < count; i++) {
				float x = message.TakeFloatInRange(MapHelper.MinCorner.X, MapHelper.MaxCorner.X, 0.01f);
				float y = message.TakeFloatInRange(MapHelper.MinCorner.Y, MapHelper.MaxCorner.Y, 0.01f);
				Value.Vertices.Add(new Vector3(x, y, 0));
			}
		}
	}
}
