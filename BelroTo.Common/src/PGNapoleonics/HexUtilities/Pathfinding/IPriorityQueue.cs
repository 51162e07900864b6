/*
 * Priority queue contract keyed by a comparable value-type priority; items travel as
 * HexKeyValuePair, and dequeue and peek use the Try pattern, returning a bool with the item in an
 * out parameter.
 */
using System;

namespace PGNapoleonics.HexUtilities.Pathfinding
{
    public interface IPriorityQueue<TPriority, TValue>
        where TPriority : struct, IEquatable<TPriority>, IComparable<TPriority>, IComparable
    {
        #region Methods and Properties

        int Count { get; }
        bool Any();
        void Enqueue(TPriority priority, TValue value);
        void Enqueue(HexKeyValuePair<TPriority, TValue> item);
        bool TryDequeue(out HexKeyValuePair<TPriority, TValue> result);
        bool TryPeek(out HexKeyValuePair<TPriority, TValue> result);
        #endregion
    }
}
