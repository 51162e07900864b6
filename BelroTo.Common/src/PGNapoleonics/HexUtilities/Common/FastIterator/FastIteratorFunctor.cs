namespace PGNapoleonics.HexUtilities.Common.FastIterator {
	/// <summary>
	/// Action applied to each item by <strong>IForEachable2.ForEach</strong>.
	/// </summary>
	public delegate void FastIteratorFunctor<TItem>(TItem item);
}
