/*
 * Stores values under a pair of keys by keeping an inner dictionary per outer key. Reading an
 * outer key through the indexer creates its inner dictionary on first use. The two-key ContainsKey
 * checks both levels without adding anything.
 */
using System.Collections.Generic;

namespace LogReporter
{
    public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
    {
        public MultiKeyDictionary()
        {

        }

        new public Dictionary<T2, T3> this[T1 key]
        {
            get
            {
                // Reading an unseen key adds an empty entry, so the count grows on lookups.
                if (!this.ContainsKey(key))
                {
                    // the inner dictionary is null, so we need to instantiate
                    // a new one for the given key
                    base.Add(key, new Dictionary<T2, T3>());
                }

                Dictionary<T2, T3> inner;
                base.TryGetValue(key, out inner);

                return inner;
            }
        }

        public bool ContainsKey(T1 key1, T2 key2)
        {
            Dictionary<T2, T3> inner;

            // This uses TryGetValue rather than the indexer, so a missing outer key yields false
            // instead of being added.
            base.TryGetValue(key1, out inner);

            if (inner == null)
                return false;

            return inner.ContainsKey(key2);
        }
    }
}
