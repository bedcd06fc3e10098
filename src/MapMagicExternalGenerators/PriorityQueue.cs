using System;
using System.Collections.Generic;
using System.Linq;

namespace MapMagicExternalGenerators
{
    /// <summary>
    /// A collection that supplies items based on their respective priority,
    /// sorted ascending.
    /// </summary>
    /// <typeparam name="T">The type of the items in the queue.</typeparam>
    public class PriorityQueue<T> where T : IItem<T>
    {
        /// <summary>
        /// Internal collection storing all items for this queue.
        /// </summary>
        internal IList<T> items;

        /// <summary>
        /// Initializes a new instance of the <see cref="PriorityQueue{T}"/> class.
        /// </summary>
        public PriorityQueue()
        {
            // Slots are used as a binary heap: slot i has its parent at i / 2 and its children at
            // 2 * i and 2 * i + 1.
            items = new List<T>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PriorityQueue{T}"/> class with a fixed initial size.
        /// </summary>
        /// <param name="size">The size of the initial collection.</param>
        public PriorityQueue(uint size)
        {
            // size only presets the list capacity; the queue still starts empty.
            items = new List<T>((int)size);
        }

        /// <summary>
        /// Puts the specified item into the queue. This is an ascending queue!
        /// </summary>
        /// <param name="item">The item.</param>
        public void Enqueue(T item)
        {
            if (items == null)
            {
                throw new ArgumentNullException("The item is invalid!");
            }

            // Membership is read from the item's own Index, so Contains also throws on a null item
            // before anything is stored.
            if (Contains(item))
            {
                throw new InvalidOperationException("The item is already enqueued!");
            }

            // Each item carries its slot number, and the queue keeps items[item.Index] == item for
            // every stored item; Contains, Swap and Remove all depend on this.
            item.Index = items.Count;
            items.Add(item);

            // The new item starts in the last slot and climbs while it compares smaller than its
            // parent.
            SortUp(item);
        }
        /// <summary>
        /// Gets the element with the highest priority and removes the item from the queue.
        /// </summary>
        /// <returns>The item with the highest priority.</returns>
        public T Dequeue()
        {
            if (items.Count == 0)
            {
                throw new InvalidOperationException("The queue is empty!");
            }

            // Slot 0 holds the item with the smallest CompareTo result, so items come out in
            // ascending order.
            T item = items[0];
            Remove(item);

            return item;
        }
        /// <summary>
        /// Returns the next element with the highest priority (or lowest cost, depending on the comparison) without
        /// removing it.
        /// </summary>
        /// <returns>The item with the highest priority.</returns>
        public T Peek()
        {
            if (items.Count == 0)
            {
                throw new InvalidOperationException("The queue is empty!");
            }

            return items[0];
        }
        /// <summary>
        /// Updates an item in case its priority has changed.
        /// </summary>
        /// <param name="item">The item to update.</param>
        public void Update(T item)
        {
            if (items.Count == 0)
            {
                throw new InvalidOperationException("The queue is empty!");
            }

            if (items.Count > 1)
            {
                // An item smaller than its parent climbs; otherwise it may have to sink below a
                // smaller child.
                if (IsParentBigger(item.Index))
                {
                    SortUp(item);
                }
                else
                {
                    SortDown(item);
                }
            }
        }

        /// <summary>
        /// Gets the number of elements in the queue.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Determines whether an element is in the queue.
        /// </summary>
        /// <param name="item">The item to look for.</param>
        public bool Contains(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("The item is invalid!");
            }

            // An Index at or past Count (left by a Dequeue, Remove or Clear) names no slot, so no
            // stored item can sit there.
            if (items.Count == 0 || item.Index >= items.Count)
            {
                return false;
            }

            if (item.Index > items.Count || item.Index < 0)
            {
                throw new IndexOutOfRangeException("The item index is corrupted!");
            }

            // The slot is compared with object.Equals, so an item whose Index names a slot held by
            // another item reports false.
            return object.Equals(items[item.Index], item);
        }
        /// <summary>
        /// Removes all elements from this queue.
        /// </summary>
        public void Clear()
        {
            items.Clear();
        }
        /// <summary>
        /// Removes the specified item from the queue.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        public void Remove(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("The item is invalid!");
            }
            if (items.Count == 0)
            {
                throw new InvalidOperationException("The queue is empty!");
            }

            if (!Contains(item))
            {
                throw new InvalidOperationException("Item not found!");
            }

            // Taking away the last slot leaves every other slot in place, so no re-sorting is
            // needed.
            if (item.Index == Count - 1)
            {
                items.RemoveAt(Count - 1);
            }
            else
            {
                T lastItem = items[Count - 1];
                // The last item moves into the freed slot so the list stays contiguous, then is
                // re-sorted because it may belong above or below that position.
                Swap(lastItem, item);
                items.RemoveAt(Count - 1);
                Update(lastItem);
            }
        }

        /// <summary>
        /// Sorts up the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        protected void SortUp(T item)
        {
            // The parent index uses integer division; for example, slot 5 has parent 2 and slot 2
            // has parent 1.
            for (var i = item.Index; IsParentBigger(i); i /= 2)
            {
                T parent = items[i / 2];
                T child = items[i];
                Swap(parent, child);
            }
        }
        /// <summary>
        /// Sorts down the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        protected void SortDown(T item)
        {
            var index = item.Index;

            // The loop ends once neither child compares smaller, or once the item has no children
            // left.
            while (IsChildSmaller(index, true) || IsChildSmaller(index, false))
            {
                var childResult = CompareChilds(index);
                if (childResult == -1)
                {
                    T child = items[index];
                    T leftChild = items[2 * index];
                    Swap(child, leftChild);
                    index = 2 * index;
                }
                else if (childResult == 1)
                {
                    T child = items[index];
                    T rightChild = items[2 * index + 1];
                    Swap(child, rightChild);
                    index = 2 * index + 1;
                }
            }
        }

        /// <summary>
        /// Swaps the specified items.
        /// </summary>
        /// <param name="itemA">The item a.</param>
        /// <param name="itemB">The item b.</param>
        protected void Swap(T itemA, T itemB)
        {
            // The Index fields are swapped along with the slots so that items[x.Index] == x still
            // holds afterwards.
            items[itemA.Index] = itemB;
            items[itemB.Index] = itemA;
            var temp = itemA.Index;
            itemA.Index = itemB.Index;
            itemB.Index = temp;
        }
        /// <summary>
        /// Determines whether if the parent-element of the specified item is bigger.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        /// <returns><code>true</code> if the parent-element of the specified item is bigger.</returns>
        protected bool IsParentBigger(int index)
        {
            if (index == 0)
            {
                return false;
            }

            return items[index].CompareTo(items[index / 2]) < 0;
        }
        /// <summary>
        /// Determines whether if the child-element of the specified item is smaller.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        /// <param name="left">
        /// <code>true</code> to get the left child.
        /// <code>false</code> to get the right child.
        /// </param>
        /// <returns><code>true</code> if the child-element of the specified item is smaller.</returns>
        protected virtual bool IsChildSmaller(int index, bool left)
        {
            // There is no child when 2 * index is past the end. The right child is checked on its
            // own because it can be missing while the left child exists.
            if (2 * index >= this.Count)
            {
                return false;
            }

            var child = 0;
            if (left)
            {
                child = 2 * index;
            }
            else
            {
                child = 2 * index + 1;
                if (child >= this.Count)
                {
                    return false;
                }
            }

            return items[child].CompareTo(items[index]) < 0;
        }
        /// <summary>
        /// Compares the childs of the specified item.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        /// <returns>
        /// <code>-1 </code>if the left child is the smaller, <code>0</code> if neither child is smaller than the item,
        /// <code>1</code> if the right child is the smaller one.
        /// </returns>
        protected int CompareChilds(int index)
        {
            bool smallerLeft = IsChildSmaller(index, true);
            bool smallerRight = IsChildSmaller(index, false);

            if (smallerLeft || smallerRight)
            {
                if (smallerLeft && smallerRight)
                {
                    var leftIndex = 2 * index;
                    var rightIndex = 2 * index + 1;
                    T leftChild = items[leftIndex];
                    T rightChild = items[rightIndex];
                    // When both children are smaller, the item moves toward the smaller of the
                    // two; ties go left.
                    return leftChild.CompareTo(rightChild) <= 0 ? -1 : 1;
                }
                else if (smallerLeft)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }

            return 0;
        }
    }
}
