using System;

namespace PGNapoleonics.HexUtilities.Common.FastIterator {
	/// <summary>
	/// Interface for single action applied over iteration rather than Item enumeration.
	/// </summary>
	/// <typeparam name="TItem"></typeparam>
	public interface IForEachable<TItem> {
		/// <summary>
		/// Runs the action once for each item, with no enumerator object.
		/// </summary>
		void ForEach(Action<TItem> action);
	}
	/// <summary>
	/// Interface for different actions depending of language binding rather than enumeration.
	/// </summary>
	/// <typeparam name="TItem"></typeparam>
	public interface IForEachable2<TItem> {
		/// <summary>
		/// The functor lets each language binding supply its own action.
		/// </summary>
		void ForEach(FastIteratorFunctor<TItem> functor);
	}
}
