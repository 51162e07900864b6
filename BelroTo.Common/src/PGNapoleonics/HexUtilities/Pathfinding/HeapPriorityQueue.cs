/*
 * Keeps entries in a List laid out as an implicit binary tree: the children of index i sit at 2i +
 * 1 and 2i + 2, and no parent's key is greater than its children's. Enqueue appends and sifts up.
 * TryDequeue moves the last entry to the root and sifts down. TryPeek reads index 0 without
 * changing anything. Entries with equal keys are not guaranteed to leave in insertion order.
 */
using System;
using System.Collections.Generic;

namespace PGNapoleonics.HexUtilities.Pathfinding
{
    /// <summary>
    /// Binary min-heap: TryDequeue returns the entry with the smallest priority.
    /// </summary>
    internal sealed class HeapPriorityQueue<TPriority, TValue> : IPriorityQueue<TPriority, TValue>
        where TPriority : struct, IEquatable<TPriority>, IComparable<TPriority>, IComparable
    {
        private readonly List<HexKeyValuePair<TPriority, TValue>> _heap = new List<HexKeyValuePair<TPriority, TValue>>();

        public int Count => _heap.Count;

        public bool Any() => _heap.Count > 0;

        public void Enqueue(TPriority priority, TValue value) => Enqueue(new HexKeyValuePair<TPriority, TValue>(priority, value));

        public void Enqueue(HexKeyValuePair<TPriority, TValue> item)
        {
            _heap.Add(item);
            int i = _heap.Count - 1;
            // The parent of i is (i - 1) / 2, so an entry appended at index 4 is compared with
            // index 1 and then with 0. Because Less is strict, sifting stops at a parent with an
            // equal key.
            while (i > 0 && Less(i, (i - 1) / 2))
            {
                Swap(i, (i - 1) / 2);
                i = (i - 1) / 2;
            }
        }

        public bool TryDequeue(out HexKeyValuePair<TPriority, TValue> result)
        {
            if (!TryPeek(out result))
                return false;

            int last = _heap.Count - 1;
            // Copying the last entry over the root before removing it also covers a one-entry
            // heap: index 0 is copied onto itself and removed, so the loop finds no child and
            // returns true.
            _heap[0] = _heap[last];
            _heap.RemoveAt(last);
            int i = 0;
            while (true)
            {
                int smallest = i, left = 2 * i + 1, right = left + 1;
                if (left < _heap.Count && Less(left, smallest)) smallest = left;
                if (right < _heap.Count && Less(right, smallest)) smallest = right;
                if (smallest == i) return true;
                Swap(i, smallest);
                i = smallest;
            }
        }

        public bool TryPeek(out HexKeyValuePair<TPriority, TValue> result)
        {
            result = _heap.Count > 0 ? _heap[0] : default(HexKeyValuePair<TPriority, TValue>);
            return _heap.Count > 0;
        }

        private bool Less(int a, int b) => _heap[a].Key.CompareTo(_heap[b].Key) < 0;

        private void Swap(int a, int b)
        {
            var t = _heap[a];
            _heap[a] = _heap[b];
            _heap[b] = t;
        }
    }
}
