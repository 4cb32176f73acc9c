// Stand-in for the Unity engine (ECS: native containers and job attributes, backed by managed memory): only the members the game calls; not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Temp = 2, TempJob = 3, Persistent = 4 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)] public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class DeallocateOnJobCompletionAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        T[] array;
        public NativeArray(T[] array, Allocator allocator) { this.array = (T[])array.Clone(); }
        public int Length => array.Length;
        public T this[int index] { get => array[index]; set => array[index] = value; }
        /// <summary>
        /// Only this copy's field is cleared, so other copies of the struct keep reading the array;
        /// in Unity every copy shares one buffer, and all of them become invalid after Dispose.
        /// </summary>
        public void Dispose() { array = null; }
        public T[] ToArray() => (T[])array.Clone();
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)array).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeParallelMultiHashMapIterator<TKey> where TKey : struct
    {
        internal TKey key;
        internal int next;
    }

    // A struct over a shared class, so every copy (e.g. one handed to a job) sees the same data.
    public struct NativeParallelMultiHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        sealed class Data
        {
            public readonly Dictionary<TKey, List<TValue>> Map = new();
            public int Count, Capacity;
            public bool Disposed;
        }
        readonly Data data;

        public NativeParallelMultiHashMap(int capacity, Allocator allocator) { data = new Data { Capacity = Math.Max(0, capacity) }; }

        Data D => data != null && !data.Disposed ? data : throw new ObjectDisposedException("NativeParallelMultiHashMap", "The container is not created or has been disposed.");
        public bool IsCreated => data != null && !data.Disposed;
        public int Capacity { get => D.Capacity; set => D.Capacity = Math.Max(value, D.Count); }
        public void Clear() { D.Map.Clear(); D.Count = 0; }
        public void Add(TKey key, TValue item)
        {
            var d = D;
            lock (d)
            {
                if (!d.Map.TryGetValue(key, out var list)) d.Map[key] = list = new List<TValue>();
                list.Add(item);
                if (++d.Count > d.Capacity) d.Capacity = d.Count;
            }
        }
        public bool TryGetFirstValue(TKey key, out TValue item, out NativeParallelMultiHashMapIterator<TKey> it)
        {
            it = new NativeParallelMultiHashMapIterator<TKey> { key = key, next = 0 };
            return TryGetNextValue(out item, ref it);
        }
        public bool TryGetNextValue(out TValue item, ref NativeParallelMultiHashMapIterator<TKey> it)
        {
            // Values of a key come back in insertion order here, while Unity gives no guaranteed
            // order for values under one key.
            if (D.Map.TryGetValue(it.key, out var list) && it.next < list.Count) { item = list[it.next++]; return true; }
            item = default;
            return false;
        }
        public void Dispose() { if (data != null) { data.Disposed = true; data.Map.Clear(); data.Count = 0; } }
        public ParallelWriter AsParallelWriter() => new ParallelWriter(this);

        public struct ParallelWriter
        {
            readonly NativeParallelMultiHashMap<TKey, TValue> map;
            internal ParallelWriter(NativeParallelMultiHashMap<TKey, TValue> map) { this.map = map; }
            /// <summary>
            /// Adds through this writer grow the capacity as needed, whereas Unity's parallel
            /// writer throws once the map is full.
            /// </summary>
            public void Add(TKey key, TValue item) => map.Add(key, item);
        }
    }
}
