namespace PGNapoleonics.HexUtilities.Common.FastIterator {
	/// <summary>
	/// Interface for synchronous non-deferred iteration.
	/// </summary>
	/// <typeparam name="T">Type to iterate over.</typeparam>
	public interface IFastEnumerator<T> {
		/// <summary>
		/// Writes the next item into item and returns false when no items remain.
		/// </summary>
		bool MoveNext(ref T item);
	}
}
