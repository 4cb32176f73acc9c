// Stand-in for the Unity engine (GameObjects and components; UnityEvents): only the members the game calls; not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new();
        // Instantiate copies an event with its own list of the same listeners; a listener on an
        // object inside the cloned hierarchy is pointed at that object's clone, as a scene's wiring is.
        internal UnityEventBase CloneEvent(Func<object, object> remap)
        {
            var e = (UnityEventBase)MemberwiseClone();
            e.calls = calls.ConvertAll(d => d.Target is Object o && remap(o) is var t && t != (object)o ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d);
            return e;
        }
    }

    // Invoke calls a snapshot of the listeners, so listeners may add or remove others.
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { if (call != null) calls.Add(call); }
        public void RemoveListener(UnityAction call) => calls.RemoveAll(d => d.Equals(call));
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { if (call != null) calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) => calls.RemoveAll(d => d.Equals(call));
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
}
