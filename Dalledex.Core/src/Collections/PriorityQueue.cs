/*
 * Keeps items in a list laid out as a binary min-heap: the item at index i has children at 2i+1
 * and 2i+2 and never compares greater than either. Enqueue appends an item and sifts it up.
 * Dequeue reads the head through Peek, moves the last item to the root and sifts it down. Both
 * sifts reorder the list through Swap.
 */
using System.Collections.Generic;
using Dalledex.Core;

namespace Dalledex.Collections
{
    /// <summary>
    /// A binary heap whose head is the smallest item by the comparer.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete)]
    public class PriorityQueue<T>
    {
        /// <summary>
        /// Index 0 holds the head. Order holds only between each parent and its children, not
        /// between siblings.
        /// </summary>
        private List<T> _heap;
        private IComparer<T> _comparer;

        public PriorityQueue(IComparer<T> comparer)
        {
            _heap = new List<T>();
            _comparer = comparer;
        }

        public int Count
        {
            get { return _heap.Count; }
        }

        public void Enqueue(T item)
        {
            _heap.Add(item);
            int child = _heap.Count - 1;
            while (child > 0)
            {
                // Integer division maps both children back to one parent: children 3 and 4 both
                // give parent 1.
                int parent = (child - 1) / 2;
                // Stopping on equal leaves a new item below an equal one already there, so ties
                // are never swapped.
                if (_comparer.Compare(_heap[parent], _heap[child]) <= 0)
                    break;
                Swap(parent, child);
                child = parent;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the queue is empty.
        /// </summary>
        public T Peek()
        {
            if (_heap.Count == 0)
                throw new System.InvalidOperationException("The queue is empty.");
            return _heap[0];
        }

        public T Dequeue()
        {
            T head = Peek();
            int last = _heap.Count - 1;
            // Copying the last item to the root before removing it keeps the list dense. With one
            // item, last is 0, so the root is written onto itself and then removed, leaving the
            // list empty.
            _heap[0] = _heap[last];
            _heap.RemoveAt(last);

            int parent = 0;
            while (true)
            {
                int smallest = parent;
                int left = 2 * parent + 1;
                int right = left + 1;
                // The checks use the shrunk Count, so with Count 5 a left index of 5 is skipped as
                // a missing child.
                if (left < _heap.Count && _comparer.Compare(_heap[left], _heap[smallest]) < 0)
                    smallest = left;
                if (right < _heap.Count && _comparer.Compare(_heap[right], _heap[smallest]) < 0)
                    smallest = right;
                // When neither child is smaller, the moved item has reached its place.
                if (smallest == parent)
                    break;
                Swap(parent, smallest);
                parent = smallest;
            }
            return head;
        }

        private void Swap(int a, int b)
        {
            T temp = _heap[a];
            _heap[a] = _heap[b];
            _heap[b] = temp;
        }
    }
}
