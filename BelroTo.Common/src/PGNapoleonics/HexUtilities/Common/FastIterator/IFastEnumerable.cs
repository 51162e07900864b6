namespace PGNapoleonics.HexUtilities.Common.FastIterator {
	/// <summary>
	/// Interface for synchronous non-deferred yield-less iteration.
	/// </summary>
	/// <typeparam name="TItem">Type of what's being enumerated.</typeparam>
	public interface IFastEnumerable<TItem> {
		/// <summary>
		/// Returns a ref-based enumerator rather than IEnumerator.
		/// </summary>
		IFastEnumerator<TItem> GetEnumerator();
	}
}
