// Stand-in for the Unity engine (ECS: blob assets, kept in static managed tables behind int handles): only the members the game calls; not the engine.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    // Handles stay plain ints so blob references keep components unmanaged; 0 means "none".
    internal static class BlobTable<T>
    {
        static readonly List<T> items = new() { default };
        internal static int Add(T item) { lock (items) { items.Add(item); return items.Count - 1; } }
        internal static T Get(int handle)
        {
            lock (items)
                return handle > 0 && handle < items.Count ? items[handle] : throw new InvalidOperationException("The blob reference is not created.");
        }
    }

    public struct BlobArray<T> where T : struct
    {
        internal int handle;
        T[] Items => handle == 0 ? Array.Empty<T>() : BlobTable<T[]>.Get(handle);
        public int Length => Items.Length;
        public ref T this[int index] => ref Items[index];
    }

    public struct BlobBuilderArray<T> where T : struct
    {
        readonly T[] items;
        internal BlobBuilderArray(T[] items) { this.items = items; }
        public ref T this[int index] => ref items[index];
    }

    public struct BlobAssetReference<T> : IEquatable<BlobAssetReference<T>> where T : struct
    {
        internal int handle;
        public ref T Value => ref BlobTable<Box<T>>.Get(handle).Value;
        public static BlobAssetReference<T> Create(T value) => new BlobAssetReference<T> { handle = BlobTable<Box<T>>.Add(new Box<T> { Value = value }) };
        public bool Equals(BlobAssetReference<T> other) => handle == other.handle;
        public override bool Equals(object obj) => obj is BlobAssetReference<T> o && Equals(o);
        public override int GetHashCode() => handle;
    }

    public struct BlobBuilder : IDisposable
    {
        sealed class State { public object Root; }
        readonly State state;
        public BlobBuilder(Allocator allocator, int chunkSize = 65536) { state = new State(); }

        public ref T ConstructRoot<T>() where T : struct
        {
            var box = new Box<T>();
            state.Root = box;
            return ref box.Value;
        }
        /// <summary>
        /// The array is registered as soon as it is allocated and is shared by handle, so writes
        /// through the builder array after CreateBlobAssetReference still change the created blob
        /// here; Unity copies the data into a new blob at creation.
        /// </summary>
        public BlobBuilderArray<T> Allocate<T>(ref BlobArray<T> ptr, int length) where T : struct
        {
            var items = new T[Math.Max(0, length)];
            ptr.handle = BlobTable<T[]>.Add(items);
            return new BlobBuilderArray<T>(items);
        }
        public BlobAssetReference<T> CreateBlobAssetReference<T>(Allocator allocator) where T : struct =>
            BlobAssetReference<T>.Create(state.Root is Box<T> box ? box.Value : throw new InvalidOperationException($"The blob root is not a {typeof(T).Name}."));
        public void Dispose() { }
    }
}
