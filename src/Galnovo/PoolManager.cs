/*
 * Keeps one pool of reusable objects for each concrete type. Each pool holds reset, idle instances
 * in a list used as a stack, so Acquire returns the most recently released object or builds a new
 * one. Pools are created lazily, either through the generic Instance getter or by reflection from
 * a runtime Type. Each new pool registers itself in s_pools, which is how release by runtime type
 * finds it. One shared lock guards every pool and the registry, and the NoLock variants expect the
 * caller to hold it already. Objects are reset both when built and when released, so anything
 * acquired starts reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galnovo
{
    public static class PoolManager
    {
        public interface IObject
        {
            void Reset();
        }

        public interface IPool
        {
            T Acquire<T>() where T : class, IObject, new();
            T AcquireNoLock<T>() where T : class, IObject, new();
            T AcquireNoLockNoExpand<T>() where T : class, IObject, new();
            T Acquire<T>(Type type) where T : class, IObject;
            void Release<T>(ref T obj) where T : class, IObject;
            void Release<T>(T obj) where T : class, IObject;
            void ReleaseNoLock<T>(T obj) where T : class, IObject;
            void ReleaseNoLockNoCheck<T>(T obj) where T : class, IObject;
            void Reserve<T>(int size) where T : class, IObject, new();
            void Clear();
        }

        /// <summary>
        /// There is one pool per T_OBJECT: s_instance is static in a generic class, so
        /// Pool&lt;A&gt; and Pool&lt;B&gt; each keep their own.
        /// </summary>
        public class Pool<T_OBJECT> : IPool where T_OBJECT : class, IObject, new()
        {
            private static Pool<T_OBJECT> s_instance = null;

            private class DebugInfo
            {
                public bool Used { get; set; }
                public string Stack { get; set; } = null;
            }

            /// <summary>
            /// This list holds idle objects only; objects that have been handed out are not tracked
            /// by the pool.
            /// </summary>
            private List<IObject> m_list = new List<IObject>();
            private Type m_type = null;

            /// <summary>
            /// The pool is created on first use; the constructor stores itself in s_instance, so
            /// later calls return that same pool.
            /// </summary>
            public static Pool<T_OBJECT> Instance { get { return s_instance ?? new Pool<T_OBJECT>(); } }

            /// <summary>
            /// Protected, so outside code gets a pool through Instance or through the reflection
            /// path in FindPoolNoLock(Type), which passes nonPublic true. Taking s_lock here is
            /// fine when the caller already holds it, because C# lock is reentrant on the same
            /// thread. Dictionary.Add throws if a pool for this type is already registered.
            /// </summary>
            protected Pool()
            {
                lock(s_lock)
                {
                    m_type = typeof(T_OBJECT);
                    s_instance = this;
                    s_pools.Add(m_type, this);
                }
            }

            public T Acquire<T>() where T : class, IObject, new()
            {
                lock (s_lock)
                {
                    return AcquireNoLock<T>();
                }
            }

            public T Acquire<T>(Type type) where T : class, IObject
            {
                lock (s_lock)
                {
                    return AcquireNoLock<T>(type);
                }
            }

            /// <summary>
            /// Pops from the end when idle objects exist and otherwise builds a fresh, reset
            /// object, so this path never runs out of stock.
            /// </summary>
            public T AcquireNoLock<T>() where T : class, IObject, new()
            {
                if (m_list.Count > 0)
                {
                    return AcquireNoLockNoExpand<T>();
                }

                return CreateObject<T>();
            }

            /// <summary>
            /// Takes the last idle object without checking stock. On an empty list the index is -1
            /// and List throws ArgumentOutOfRangeException, so callers must first ensure stock, for
            /// example with Reserve. The as cast yields null if the stored object is not a T.
            /// </summary>
            public T AcquireNoLockNoExpand<T>() where T : class, IObject, new()
            {
                var obj = m_list[m_list.Count - 1] as T;
                m_list.RemoveAt(m_list.Count - 1);

                return obj;
            }

            /// <summary>
            /// Uses the same pop-or-create logic as the generic path, for callers that only know
            /// the type at run time and so cannot use new().
            /// </summary>
            private T AcquireNoLock<T>(Type type) where T : class, IObject
            {
                T obj = null;

                if (m_list.Count > 0)
                {
                    obj = m_list[m_list.Count - 1] as T;
                    m_list.RemoveAt(m_list.Count - 1);
                }
                else
                {
                    obj = CreateObject<T>(type) as T;
                }
                
                return obj;
            }

            /// <summary>
            /// Resets and stores the object under the lock, then nulls the caller's variable so it
            /// does not keep using the pooled instance.
            /// </summary>
            public void Release<T>(ref T obj) where T : class, IObject
            {
                lock (s_lock)
                {
                    ReleaseNoLock(obj);
                }

                obj = null;
            }

            /// <summary>
            /// Passes its own parameter by ref, so only that local copy is nulled; the caller's
            /// variable still points at the pooled object.
            /// </summary>
            public void Release<T>(T obj) where T : class, IObject
            {
                Release(ref obj);
            }

            public void ReleaseNoLock<T>(T obj) where T : class, IObject
            {
                ReleaseNoLockNoCheck(obj);
            }

            /// <summary>
            /// Reset runs before storing, so every idle object is already reset. A null obj throws
            /// on Reset. Nothing checks for an object already in the list, so releasing one object
            /// twice stores it twice, and two later Acquire calls return that same object.
            /// </summary>
            public void ReleaseNoLockNoCheck<T>(T obj) where T : class, IObject
            {
                obj.Reset();
                m_list.Add(obj);
            }

            /// <summary>
            /// Tops idle stock up to at least size. With 3 idle and size 10, it sets capacity 10
            /// and builds 7 objects; with 12 idle, it does nothing, so the pool never shrinks.
            /// Capacity is set first so the adds in the loop do not regrow the list.
            /// </summary>
            public void Reserve<T>(int size) where T : class, IObject, new()
            {
                lock (s_lock)
                {
                    if (m_list.Count < size)
                    {
                        m_list.Capacity = size;
                        while (m_list.Count < size)
                        {
                            T obj = CreateObject<T>();
                            m_list.Add(obj);
                        }
                    }
                }
            }

            /// <summary>
            /// Drops idle objects only; objects already handed out can still be released back, and
            /// the pool stays registered.
            /// </summary>
            public void Clear()
            {
                lock (s_lock)
                {
                    m_list.Clear();
                }
            }

            private T CreateObject<T>() where T : class, IObject, new()
            {
                T obj = new T();
                obj.Reset();
                
                return obj;
            }

            private IObject CreateObject<T>(Type type) where T : class, IObject
            {
                // Builds the object from m_type with nonPublic true, so a parameterless
                // constructor that is not public still works.
                IObject obj = Activator.CreateInstance(m_type, true) as IObject;
                obj.Reset();
                
                return obj;
            }

            /// <summary>
            /// A weak reference that can serve as a hash key. The hash is the target's identity
            /// hash, taken when the target is set, so it stays the same after the target is
            /// collected. Equals compares the current targets by reference, so two references whose
            /// targets were both collected compare equal, since both read as null.
            /// </summary>
            private class EquatableWeakReference : IEquatable<EquatableWeakReference>
            {
                private System.WeakReference<IObject> m_reference = new System.WeakReference<IObject>(null);

                private int m_targetHashCode = 0;

                public bool IsAlive { get { return Target != null; } }

                private IObject Target
                {
                    get
                    {
                        IObject target;
                        return m_reference.TryGetTarget(out target) ? target : null;
                    }

                    set
                    {
                        m_targetHashCode = value != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(value) : 0;
                        m_reference.SetTarget(value);
                    }
                }

                public EquatableWeakReference(IObject target)
                {
                    Target = target;
                }

                /// <summary>
                /// Re-points an existing instance and returns it, so one object can be reused as a
                /// lookup key without allocating.
                /// </summary>
                public EquatableWeakReference Setup(IObject target)
                {
                    Target = target;
                    return this;
                }

                public override int GetHashCode()
                {
                    return m_targetHashCode;
                }

                public override bool Equals(object other)
                {
                    return Equals(other as EquatableWeakReference);
                }

                public bool Equals(EquatableWeakReference other)
                {
                    return other != null && other.Target == Target;
                }
            }
        }

        public static bool CheckEnabled { get { return s_checkEnabled; } set { s_checkEnabled = value; } }

        private static bool s_checkEnabled = true;
        private static bool s_stackEnabled = false;

        /// <summary>
        /// A single lock is shared by every pool and by s_pools, so operations on pools of
        /// different types also wait for each other.
        /// </summary>
        private static object s_lock = new object();

        /// <summary>
        /// Keyed by the concrete type of the pooled objects. Entries are added only by the Pool
        /// constructor and never removed.
        /// </summary>
        private static Dictionary<Type, IPool> s_pools = new Dictionary<Type, IPool>();

        public static Pool<T> FindPool<T>() where T : class, IObject, new()
        {
            lock(s_lock)
            {
                return FindPoolNoLock<T>();
            }
        }

        /// <summary>
        /// Returns the pool for the runtime type, creating Pool&lt;type&gt; by reflection if
        /// needed; T constrains the caller but does not choose the pool.
        /// </summary>
        public static IPool FindPool<T>(Type type) where T : class, IObject
        {
            lock (s_lock)
            {
                return FindPoolNoLock<T>(type);
            }
        }

        public static T Acquire<T>() where T : class, IObject, new()
        {
            return FindPool<T>().Acquire<T>();
        }

        public static T Acquire<T>(Type type) where T : class, IObject
        {
            return FindPool<T>(type).Acquire<T>(type);
        }

        public static void OnDeserialized<T>(T obj) where T : class, IObject
        {
        }

        public static void Release<T>(T obj) where T : class, IObject
        {
            Release(ref obj);
        }

        /// <summary>
        /// Looks the pool up by the object's runtime type without creating one. An object whose
        /// type has no pool is reported through Log.Error, and the caller's variable is left
        /// unchanged. A null obj is ignored.
        /// </summary>
        public static void Release<T>(ref T obj) where T : class, IObject
        {
            if(obj != null)
            {
                Type type = obj.GetType();
                IPool pool = FindPoolNoCreate<T>(type);
                if (pool != null)
                {
                    pool.Release(ref obj);
                }
                else
                {
                    Log.Error("PoolManager: " + type.FullName + " was released but was not pooled in the first place");
                }
            }
        }

        public static void Reserve<T>(int size, Type type = null) where T : class, IObject, new()
        {
            FindPool<T>().Reserve<T>(size);
        }

        public static void Clear<T>(Type type) where T : class, IObject
        {
            FindPool<T>(type).Clear();
        }

        public static void Clear<T>() where T : class, IObject, new()
        {
            FindPool<T>().Clear();
        }

        /// <summary>
        /// Empties every registered pool while holding the lock once; the pools stay registered.
        /// </summary>
        public static void Clear()
        {
            lock(s_lock)
            {
                foreach(var pool in s_pools)
                {
                    pool.Value.Clear();
                }
            }
        }


        /// <summary>
        /// Takes a pooled list and raises its capacity only if it is smaller, so a reused list
        /// keeps any larger capacity. With prefill, it first reserves capacity idle items and then
        /// pops exactly that many, which is why the unchecked NoExpand pop cannot find an empty
        /// pool. Example: capacity 4 with 1 idle item builds 3 more and then moves all 4 into the
        /// list. The whole sequence runs inside one lock hold.
        /// </summary>
        public static AList<T> AcquireListWithCapacity<T>(int capacity, bool prefill = false) where T : class, IObject, new()
        {
            lock(s_lock)
            { 
                AList<T> list = FindPoolNoLock<AList<T>>().AcquireNoLock<AList<T>>();

                if (list.Capacity < capacity)
                {
                    list.Capacity = capacity;
                }

                if (prefill)
                {
                    Pool<T> pool = FindPoolNoLock<T>();
                    pool.Reserve<T>(capacity);

                    for(int i = 0; i < capacity; ++i)
                    {
                        T item = pool.AcquireNoLockNoExpand<T>();
                        list.Add(item);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Same as the overload above but without prefill. A call that passes only a capacity
        /// resolves to this one, since C# prefers the overload that needs no default argument.
        /// </summary>
        public static AList<T> AcquireListWithCapacity<T>(int capacity)
        {
            lock (s_lock)
            {
                AList<T> list = FindPoolNoLock<AList<T>>().AcquireNoLock<AList<T>>();

                if (list.Capacity < capacity)
                {
                    list.Capacity = capacity;
                }
                return list;
            }
        }

        /// <summary>
        /// Resets each item and returns it to its pool, then does the same for the list itself,
        /// with no null or duplicate checks. The items are walked before the list's own Reset runs,
        /// so that Reset cannot change which items go back.
        /// </summary>
        public static void ReleaseListAndContent<T>(AList<T> list) where T:class, IObject, new()
        {
            lock (s_lock)
            {
                Pool<T> pool = FindPoolNoLock<T>();

                foreach (T item in list)
                {
                    pool.ReleaseNoLockNoCheck<T>(item);
                }

                FindPoolNoLock<AList<T>>().ReleaseNoLockNoCheck<AList<T>>(list);
            }
        }

        /// <summary>
        /// Unity calls this at startup. It copies the two preference flags and registers listeners
        /// that re-read them whenever the preferences change.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void Initialize()
        {
            s_checkEnabled = GamePreferences.PoolManagerCheck.Value;
            s_stackEnabled = GamePreferences.PoolManagerStack.Value;

            GamePreferences.PoolManagerCheck.RegisterStateListener(OnSlowAssertionChanged);
            GamePreferences.PoolManagerStack.RegisterStateListener(OnPoolStackChanged);
        }

        /// <summary>
        /// Goes through Instance, which creates and registers the pool if it is absent; s_pools is
        /// not consulted.
        /// </summary>
        private static Pool<T> FindPoolNoLock<T>() where T: class, IObject, new()
        {
            return Pool<T>.Instance;
        }

        private static IPool FindPoolNoLock<T>(Type type) where T : class, IObject
        {
            IPool pool = FindPoolNoLockNoCreate<T>(type);
            if (pool == null)
            {
                // Closes Pool<> over the runtime type and calls its protected constructor, which
                // registers the new pool. MakeGenericType throws if type does not meet Pool's
                // constraints.
                pool = Activator.CreateInstance(typeof(Pool<>).MakeGenericType(type), true) as IPool;
            }

            return pool;
        }

        private static IPool FindPoolNoLockNoCreate<T>(Type type) where T : class, IObject
        {
            IPool pool = null;
            s_pools.TryGetValue(type, out pool);

            return pool;
        }

        /// <summary>
        /// Locking form of the lookup above. Release uses it so that releasing never creates a
        /// pool.
        /// </summary>
        private static IPool FindPoolNoCreate<T>(Type type) where T : class, IObject
        {
            IPool pool = null;

            lock(s_lock)
            {
                s_pools.TryGetValue(type, out pool);
                return pool;
            }
        }

        private static void OnPoolStackChanged()
        {
            s_stackEnabled = GamePreferences.PoolManagerStack.Value;
        }

        private static void OnSlowAssertionChanged()
        {
            s_checkEnabled = GamePreferences.PoolManagerCheck.Value;
        }
    }
}
