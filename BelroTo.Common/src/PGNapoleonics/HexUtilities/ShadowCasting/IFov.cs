/*
 * Field-of-view result, queried by hex coordinates through a read-only bool indexer.
 */
using PGNapoleonics.HexUtilities.Common;

namespace PGNapoleonics.HexUtilities.ShadowCasting {
	public interface IFov {
		#region Methods and Properties
		bool this[HexCoords coords] { get; }
		#endregion
	}
}
