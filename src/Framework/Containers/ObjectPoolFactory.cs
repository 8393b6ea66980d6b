/*
 * Keeps one object pool per exact runtime type and routes allocation, requests and returns to it.
 * Alloc must run for a type before RequestElement can yield anything: requesting an unknown type
 * returns null, and returning an object of an unknown type returns false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Framework.Containers
{
    public class ObjectPoolFactory
    {
        /// <summary>
        /// Keyed by exact Type, so a pool registered for a base class is never found for an
        /// instance of a derived class.
        /// </summary>
        private Dictionary<Type, IObjectPool> _ObjectPoolMap;

        public ObjectPoolFactory()
        {
            _ObjectPoolMap = new Dictionary<Type, IObjectPool>();
        }

        public void Clear()
        {
            _ObjectPoolMap.Clear();
        }

        /// <summary>
        /// Whether or not the object pool has the type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>true:exist, false:no</returns>
        private bool Exist<T>() where T : class, new()
        {
            var type = typeof(T);
            return _ObjectPoolMap.ContainsKey(type);
        }

        /// <summary>
        /// The first call for T creates a pool sized to count; later calls pass count to that
        /// pool's own Alloc to grow it.
        /// </summary>
        public void Alloc<T>(int count) where T : class, new()
        {
            IObjectPool objectPool;
            var type = typeof(T);

            // 不存在，创建指定对象池
            if (_ObjectPoolMap.TryGetValue(type, out objectPool) == false)
            {
                objectPool = new ObjectPool<T>(count);
                _ObjectPoolMap.Add(type, objectPool);
            }
            // 存在，扩充指定对象池
            else
            {
                objectPool.Alloc(count);
            }
        }

        public T RequestElement<T>() where T : class, new()
        {
            T elem = null;
            var type = typeof(T);
            IObjectPool objectPool;
            // 存在，直接返回对象池可用对象 
            if (_ObjectPoolMap.TryGetValue(type, out objectPool))
            {
                // The cast holds because Alloc only ever stores an ObjectPool<T> under typeof(T).
                var pool = objectPool as ObjectPool<T>;
                elem = pool.RequestElement();
            }
            return elem;
        }

        /// <summary>
        /// 返还
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool RemoveElement(object obj)
        {
            // obj must not be null, since GetType is called on it, and the lookup uses its runtime
            // type.
            var type = obj.GetType();
            IObjectPool objectPool;
            if (_ObjectPoolMap.TryGetValue(type, out objectPool))
            {
                return objectPool.RemoveElement(obj);
            }
            return false;
        }
    }
}
