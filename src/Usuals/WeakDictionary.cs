using System;
using System.Collections.Generic;

namespace Usuals
{
    /// <summary>
    /// A dictionary that holds its values weakly: an entry whose value has been collected reads as
    /// missing until Cleanup drops it. It is not thread-safe; callers lock around it.
    /// </summary>
    public class WeakDictionary<TKey, TValue> where TValue : class
    {
        private Dictionary<TKey, WeakReference<TValue>> mEntries = new Dictionary<TKey, WeakReference<TValue>>();

        public bool TryGetValue(TKey _key, out TValue _value)
        {
            _value = null;
            return mEntries.TryGetValue(_key, out var reference) && reference.TryGetTarget(out _value);
        }

        /// <summary>
        /// Adds the entry, or replaces one under the same key.
        /// </summary>
        public void Add(TKey _key, TValue _value)
        {
            mEntries[_key] = new WeakReference<TValue>(_value);
        }

        public void Cleanup()
        {
            var dead = new List<TKey>();
            foreach (var entry in mEntries)
            {
                if (!entry.Value.TryGetTarget(out _))
                    dead.Add(entry.Key);
            }
            foreach (var key in dead)
                mEntries.Remove(key);
        }
    }
}
