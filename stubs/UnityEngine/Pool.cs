// Stand-in for the Unity engine, written for this project (not Unity's code): UnityEngine.Pool.ObjectPool.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> _inactive = new Stack<T>();
        readonly Func<T> _create;
        readonly Action<T> _get, _release, _destroy;
        readonly bool _check;
        readonly int _maxSize;

        public int CountAll { get; private set; }
        public int CountInactive => _inactive.Count;
        public int CountActive => CountAll - CountInactive;

        /// <summary>
        /// defaultCapacity is ignored. Unity uses it only to size the stack's starting capacity, so
        /// pooling works the same.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
                          bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            _create = createFunc;
            _get = actionOnGet;
            _release = actionOnRelease;
            _destroy = actionOnDestroy;
            _check = collectionCheck;
            _maxSize = maxSize;
        }

        public T Get()
        {
            T item;
            if (_inactive.Count == 0) {
                item = _create();
                CountAll++;
            }
            else {
                item = _inactive.Pop();
            }
            _get?.Invoke(item);
            return item;
        }

        public void Release(T item)
        {
            if (_check && _inactive.Contains(item)) {
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            }
            _release?.Invoke(item);
            if (_inactive.Count < _maxSize) _inactive.Push(item);
            else _destroy?.Invoke(item);
        }
    }
}
