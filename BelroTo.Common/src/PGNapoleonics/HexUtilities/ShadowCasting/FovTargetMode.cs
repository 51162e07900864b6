using PGNapoleonics.HexUtilities.Common;
using PGNapoleonics.HexUtilities.Common.FastIterator;

namespace PGNapoleonics.HexUtilities.ShadowCasting {
	/// <summary>
	/// Specifies how <strong>Fov.IsHexVisible</strong> interprets the terrain height of the target hex.
	/// </summary>
	public enum FovTargetMode {
		/// <summary>
		/// Terrain heights of the target hex and the observer hex are considered equal and
		/// visibility is determined by the observer hex terrain height only.
		/// </summary>
		EqualHeights,
		/// <summary>
		/// Terrain height of the target hex is set to <strong>Zero</strong> and visibility
		/// is determined by the difference between the observer hex terrain height and <strong>Zero</strong>.
		/// </summary>
		TargetHeightEqualZero,
		/// <summary>
		/// Terrain height of the target hex is set to its actual height and visibility
		/// is determined by the difference between the observer hex terrain height its actual height.
		/// </summary>
		TargetHeightEqualActual
	}

  }
