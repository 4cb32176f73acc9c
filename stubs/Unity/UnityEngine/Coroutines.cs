// Stand-in for the Unity engine (GameObjects and components): only the members the game calls; not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal CoKind kind;
        internal int frame;
        internal long stamp;
        internal double resumeAt;
        internal List<Coroutine> waiters;
        internal Coroutine() { }
    }

    internal enum CoKind { Running, Frame, EndOfFrame, Fixed, Waiting }

    // Each phase resumes only coroutines that yielded before the phase began (stamp), in start order.
    internal static class Coroutines
    {
        static readonly List<Coroutine> all = new();
        static long stamp;

        internal static void Clear() { all.Clear(); stamp = 0; }

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine is null) { Debug.LogError("Coroutine couldn't be started: the routine is null."); return null; }
            if (!mb.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine };
            all.Add(c);
            Step(c);
            return c;
        }

        internal static void StopAll(MonoBehaviour mb)
        {
            foreach (var c in all) if (ReferenceEquals(c.owner, mb)) c.done = true;
        }

        static void Step(Coroutine c)
        {
            if (c.done) return;
            c.kind = CoKind.Running;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.done) return;
            if (!more) { Finish(c); return; }
            c.kind = CoKind.Frame;
            c.frame = Time.frameCount;
            c.stamp = stamp;
            c.resumeAt = double.NegativeInfinity;
            switch (c.routine.Current)
            {
                case WaitForSeconds w: c.resumeAt = Time.timeD + w.seconds; break;
                case WaitForEndOfFrame: c.kind = CoKind.EndOfFrame; break;
                case WaitForFixedUpdate: c.kind = CoKind.Fixed; break;
                case Coroutine inner: WaitOn(c, inner); break;
                case IEnumerator nested: WaitOn(c, Start(c.owner, nested)); break;
            }
        }

        static void WaitOn(Coroutine c, Coroutine inner)
        {
            if (inner is null || inner.done) return;
            c.kind = CoKind.Waiting;
            (inner.waiters ??= new List<Coroutine>()).Add(c);
        }

        // A coroutine waiting on another resumes as soon as that one ends.
        static void Finish(Coroutine c)
        {
            c.done = true;
            if (c.waiters == null) return;
            foreach (var w in c.waiters.ToArray())
                if (!w.done && w.kind == CoKind.Waiting) Step(w);
        }

        internal static void RunPhase(CoKind kind)
        {
            long phase = ++stamp;
            all.RemoveAll(c => c.done);
            foreach (var c in all.ToArray())
                if (!c.done && c.kind == kind && c.stamp < phase
                    && (kind != CoKind.Frame || (Time.frameCount > c.frame && Time.timeD + 1e-9 >= c.resumeAt)))
                    Step(c);
        }
    }
}
