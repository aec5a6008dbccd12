using System;
using System.Collections.Generic;

namespace Dalnorex.Utility
{
    public static class ListExtensions
    {
        public static T PickRandom<T>(this List<T> _this, Random rng)
        {
            // An empty list returns default(T), which is null for reference types, instead of
            // throwing.
            if (_this.Count == 0)
            {
                MelravikDebug.Trace("PickRandom() called on empty List.");
                return default(T);
            }

            // The upper bound of Next is exclusive, so the index falls within 0..Count-1.
            int randomIndex = rng.Next(0, _this.Count);
            return _this[randomIndex];
        }

        /// <summary>
        /// Removes the element from the list.
        /// </summary>
        /// <remarks>
        /// Faster then List.Remove().  NOTE that it changes the order in the original list.
        /// </remarks>
        public static void OrderIndependentRemove<T>(this List<T> _this, T obj)
        {
            // Copy the last element to the slot used by the removed object.
            // Return the last lemented and remove it from the list.

            int swapWith = _this.Count-1;
            int removeFrom = -1;

            for (int i=0; i<_this.Count; ++i)
            {
                // Only the first match is removed. A null element in the list makes Equals throw.
                if (_this[i].Equals(obj))
                {
                    removeFrom = i;
                    break;
                }
            }

            if (removeFrom >= 0)
            {
                T tmp = _this[removeFrom];
                // Swaps the match with the last element, then removes the tail in O(1). When the
                // match is already last, it swaps with itself.
                _this[removeFrom] = _this[swapWith];
                _this[swapWith] = tmp;
                _this.RemoveAt(swapWith);
            }
        }
    }
}
