using System;
using System.Collections.Concurrent;

namespace Puzzle.Predefine
{
    /// <summary>
    /// Hands out one instance per key, created by the given function on the first Fetch of that key,
    /// even when several threads fetch it at once.
    /// </summary>
    public class ThreadSafeFactory<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, Lazy<TValue>> instances = new ConcurrentDictionary<TKey, Lazy<TValue>>();
        private readonly Func<TKey, TValue> create;

        public ThreadSafeFactory(Func<TKey, TValue> create)
        {
            this.create = create;
        }

        public TValue Fetch(TKey key)
        {
            return instances.GetOrAdd(key, k => new Lazy<TValue>(() => create(k))).Value;
        }
    }
}
