// Stand-in for the Unity engine (ECS: EntityCommandBuffer and its parallel writer): only the members the game calls; not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    internal sealed class EcbPlayback
    {
        public EntityManager Em;
        readonly Dictionary<int, Entity> created = new();
        public Entity Resolve(Entity e)
        {
            if (e.Index >= 0) return e;
            return created.TryGetValue(e.Index, out var real) ? real
                : throw new InvalidOperationException($"Deferred entity {e} was used before the command that creates it.");
        }
        public void Map(Entity deferred, Entity real) => created[deferred.Index] = real;
    }

    internal sealed class EcbData
    {
        readonly List<Action<EcbPlayback>> main = new();
        readonly List<(int key, int seq, Action<EcbPlayback> cmd)> parallel = new();
        int deferred, seq;
        public bool Disposed;

        public Entity NewDeferred() { lock (this) return new Entity { Index = -(++deferred), Version = 0 }; }
        public void Add(Action<EcbPlayback> cmd) { Check(); lock (this) main.Add(cmd); }
        public void Add(int sortKey, Action<EcbPlayback> cmd) { Check(); lock (this) parallel.Add((sortKey, seq++, cmd)); }
        void Check() { if (Disposed) throw new ObjectDisposedException("EntityCommandBuffer", "The EntityCommandBuffer has been disposed."); }

        /// <summary>
        /// Nothing marks the buffer as played back, so a second Playback runs every command again;
        /// Unity's default single-playback policy throws on a second call.
        /// </summary>
        public void Playback(EntityManager em)
        {
            Check();
            if (em == null) throw new ArgumentNullException(nameof(em));
            var pb = new EcbPlayback { Em = em };
            foreach (var cmd in main.ToArray()) cmd(pb);
            foreach (var c in parallel.OrderBy(c => c.key).ThenBy(c => c.seq).ToArray()) c.cmd(pb);
        }

        static Exception Missing(Entity e) => new ArgumentException(
            $"{e} does not exist. All entities passed to EntityManager must exist; it was destroyed or never created.");
        static Entity Live(EcbPlayback pb, Entity e)
        {
            var real = pb.Resolve(e);
            return pb.Em.Exists(real) ? real : throw Missing(real);
        }

        public static Entity CreateEntity(Action<Action<EcbPlayback>> add, Entity d)
        {
            add(pb => pb.Map(d, pb.Em.CreateEntity()));
            return d;
        }
        public static Entity Instantiate(Action<Action<EcbPlayback>> add, Entity d, Entity prefab)
        {
            add(pb => pb.Map(d, pb.Em.Instantiate(Live(pb, prefab))));
            return d;
        }
        public static Action<EcbPlayback> Destroy(Entity e) => pb => pb.Em.DestroyEntity(Live(pb, e));
        /// <summary>
        /// The component value is stored as given, so an Entity field inside it that holds a
        /// deferred entity keeps its negative placeholder; Unity replaces such fields with the real
        /// entity during playback.
        /// </summary>
        public static Action<EcbPlayback> AddData<T>(Entity e, T v) where T : struct, IComponentData => pb => pb.Em.AddComponentData(Live(pb, e), v);
        public static Action<EcbPlayback> AddType<T>(Entity e) where T : struct => pb => pb.Em.AddComponent<T>(Live(pb, e));
        public static Action<EcbPlayback> Set<T>(Entity e, T v) where T : struct, IComponentData => pb => pb.Em.SetComponentData(Live(pb, e), v);
        public static Action<EcbPlayback> Remove<T>(Entity e) where T : struct => pb => pb.Em.RemoveComponent<T>(Live(pb, e));
        public static Action<EcbPlayback> Append<T>(Entity e, T v) where T : struct, IBufferElementData => pb => pb.Em.GetBuffer<T>(Live(pb, e)).Add(v);
    }

    public struct EntityCommandBuffer : IDisposable
    {
        internal EcbData data;
        public EntityCommandBuffer(Allocator allocator) { data = new EcbData(); }
        internal EntityCommandBuffer(EcbData data) { this.data = data; }
        public void Dispose() { if (data != null) data.Disposed = true; }
        public void Playback(EntityManager mgr) => data.Playback(mgr);
        public ParallelWriter AsParallelWriter() => new ParallelWriter(data);

        public Entity CreateEntity() => EcbData.CreateEntity(data.Add, data.NewDeferred());
        public Entity Instantiate(Entity e) => EcbData.Instantiate(data.Add, data.NewDeferred(), e);
        public void DestroyEntity(Entity e) => data.Add(EcbData.Destroy(e));
        public void AddComponent<T>(Entity e, T component) where T : struct, IComponentData => data.Add(EcbData.AddData(e, component));
        public void AddComponent<T>(Entity e) where T : struct => data.Add(EcbData.AddType<T>(e));
        public void SetComponent<T>(Entity e, T component) where T : struct, IComponentData => data.Add(EcbData.Set(e, component));
        public void AppendToBuffer<T>(Entity e, T element) where T : struct, IBufferElementData => data.Add(EcbData.Append(e, element));

        public struct ParallelWriter
        {
            readonly EcbData data;
            internal ParallelWriter(EcbData data) { this.data = data; }
            public Entity CreateEntity(int sortKey)
            {
                var d = data;
                return EcbData.CreateEntity(c => d.Add(sortKey, c), data.NewDeferred());
            }
            public Entity Instantiate(int sortKey, Entity e)
            {
                var d = data;
                return EcbData.Instantiate(c => d.Add(sortKey, c), data.NewDeferred(), e);
            }
            public void DestroyEntity(int sortKey, Entity e) => data.Add(sortKey, EcbData.Destroy(e));
            public void AddComponent<T>(int sortKey, Entity e, T component) where T : struct, IComponentData => data.Add(sortKey, EcbData.AddData(e, component));
            public void SetComponent<T>(int sortKey, Entity e, T component) where T : struct, IComponentData => data.Add(sortKey, EcbData.Set(e, component));
            public void RemoveComponent<T>(int sortKey, Entity e) where T : struct => data.Add(sortKey, EcbData.Remove<T>(e));
            public void AppendToBuffer<T>(int sortKey, Entity e, T element) where T : struct, IBufferElementData => data.Add(sortKey, EcbData.Append(e, element));
        }
    }
}
