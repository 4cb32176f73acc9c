// Stand-in for the Unity engine (ECS: job handles and IJobEntity, run at once on the calling thread): only the members the game calls; not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Unity.Jobs;

namespace Unity.Jobs
{
    // Jobs run when scheduled, so a handle is always complete.
    public struct JobHandle
    {
        public void Complete() { }
    }
}

namespace Unity.Entities
{
    public interface IJobEntity { }

    internal sealed class JobEntityInfo
    {
        enum Kind { Entity, Index, Component, Buffer, RW, RO }
        static readonly Dictionary<Type, JobEntityInfo> cache = new();

        readonly MethodInfo execute;
        readonly Kind[] kinds;
        readonly Type[] comps;
        readonly bool[] writeBack;
        readonly Type[] queryTypes;

        JobEntityInfo(Type job)
        {
            execute = job.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == "Execute") ?? throw new InvalidOperationException($"{job} has no Execute method.");
            var ps = execute.GetParameters();
            kinds = new Kind[ps.Length];
            comps = new Type[ps.Length];
            writeBack = new bool[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                var p = ps[i];
                var t = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                var def = t.IsGenericType ? t.GetGenericTypeDefinition() : null;
                if (p.IsDefined(typeof(EntityIndexInQueryAttribute))) kinds[i] = Kind.Index;
                else if (t == typeof(Entity)) kinds[i] = Kind.Entity;
                else if (def == typeof(DynamicBuffer<>)) { kinds[i] = Kind.Buffer; comps[i] = t.GetGenericArguments()[0]; }
                else if (def == typeof(RefRW<>)) { kinds[i] = Kind.RW; comps[i] = t.GetGenericArguments()[0]; }
                else if (def == typeof(RefRO<>)) { kinds[i] = Kind.RO; comps[i] = t.GetGenericArguments()[0]; }
                else
                {
                    kinds[i] = Kind.Component;
                    comps[i] = t;
                    writeBack[i] = p.ParameterType.IsByRef && !p.IsIn && !p.IsOut;
                }
            }
            queryTypes = comps.Where(c => c != null)
                .Concat(job.GetCustomAttributes<WithAllAttribute>().SelectMany(a => a.Types ?? Type.EmptyTypes)).Distinct().ToArray();
        }

        internal static JobEntityInfo Of(Type job)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(job, out var info)) cache[job] = info = new JobEntityInfo(job);
                return info;
            }
        }

        internal void Run(object job, EntityQuery query)
        {
            var em = query?.EntityManager ?? (SystemState.Current?.World ?? World.DefaultGameObjectInjectionWorld)?.EntityManager
                ?? throw new InvalidOperationException("IJobEntity scheduled with no world.");
            var entities = (query ?? new EntityQuery(em, queryTypes, null, EntityQueryOptions.Default)).Matching();
            var args = new object[kinds.Length];
            for (int n = 0; n < entities.Count; n++)
            {
                var e = entities[n];
                if (!em.Exists(e)) continue;
                bool ok = true;
                for (int i = 0; i < kinds.Length && ok; i++)
                {
                    switch (kinds[i])
                    {
                        case Kind.Entity: args[i] = e; break;
                        case Kind.Index: args[i] = n; break;
                        default:
                            var st = em.StoreOf(e, comps[i]);
                            if (st == null) { ok = false; break; }
                            args[i] = kinds[i] switch { Kind.RW => st.Ref(true), Kind.RO => st.Ref(false), _ => st.Get() };
                            break;
                    }
                }
                if (!ok) continue;
                // An exception from Execute comes out of the Schedule call itself here; in Unity a
                // job's exception is logged rather than thrown back to the code that scheduled it.
                try { execute.Invoke(job, args); }
                catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
                for (int i = 0; i < kinds.Length; i++)
                    if (writeBack[i]) em.StoreOf(e, comps[i])?.Set(args[i]);
            }
        }
    }

    // Every schedule runs Execute at once, on this thread, over the matching entities.
    public static class JobEntityExtensions
    {
        static JobHandle Go<T>(T job, EntityQuery query) where T : struct, IJobEntity
        {
            JobEntityInfo.Of(typeof(T)).Run(job, query);
            return default;
        }
        /// <summary>
        /// dependsOn is never read; Unity would start the job only after that handle completes, and
        /// here every earlier job has already finished when it was scheduled.
        /// </summary>
        public static JobHandle Schedule<T>(this T job, JobHandle dependsOn) where T : struct, IJobEntity => Go(job, null);
        public static JobHandle Schedule<T>(this T job, EntityQuery query, JobHandle dependsOn) where T : struct, IJobEntity => Go(job, query);
        public static JobHandle ScheduleParallel<T>(this T job, JobHandle dependsOn) where T : struct, IJobEntity => Go(job, null);
        public static JobHandle ScheduleParallel<T>(this T job, EntityQuery query, JobHandle dependsOn) where T : struct, IJobEntity => Go(job, query);
        public static JobHandle ScheduleParallelByRef<T>(ref this T job, JobHandle dependsOn) where T : struct, IJobEntity => Go(job, null);
    }
}
