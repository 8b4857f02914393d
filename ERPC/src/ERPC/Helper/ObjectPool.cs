/*
 * A thread-safe pool backed by ConcurrentBag: Allocate reuses a freed item when one is there and
 * otherwise calls the factory. Freed items are not reset, and an item freed twice can be handed
 * out twice.
 */
using System;
using System.Collections.Concurrent;

namespace ERPC.ERPC.Helper
{
    public class ObjectPool<T>
    {
        private readonly ConcurrentBag<T> _objects = new ConcurrentBag<T>();
        private readonly Func<T> _factory;

        public ObjectPool(Func<T> factory)
        {
            _factory = factory;
        }

        public T Allocate()
        {
            return _objects.TryTake(out var item) ? item : _factory();
        }

        public void Free(T item)
        {
            _objects.Add(item);
        }
    }
}
