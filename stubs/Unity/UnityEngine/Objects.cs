// Stand-in for the Unity engine (GameObjects and components): only the members the game calls; not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }

        internal static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) { if (!Dead(obj)) EngineHost.QueueDestroy(obj); }

        /// <summary>
        /// Unity applies this only to a root GameObject or a component on one, and otherwise logs a
        /// warning and does nothing; this stub instead marks the root of whatever hierarchy the
        /// object sits in.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.go;
            if (go is null || go.destroyed) return;
            var root = go.Root;
            if (root.kind != RootKind.Asset) root.kind = RootKind.DontDestroy;
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, false, default, default);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var c in EngineHost.comps)
                if (c is T t && !c.destroyed && c.go.IsLive && c.go.activeInHierarchy) return t;
            return null;
        }
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
    }

    internal enum RootKind { Scene, DontDestroy, Asset }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new();
        internal RootKind kind;
        internal bool active = true, dying;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            EngineHost.Attach(this, transform);
            EngineHost.objects.Add(this);
        }

        internal GameObject Root { get { var t = transform; while (t.parentT is not null) t = t.parentT; return t.go; } }
        internal bool IsLive => !destroyed && !dying && Root.kind != RootKind.Asset;

        public bool activeInHierarchy => active && (transform.parentT is null || transform.parentT.go.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineHost.RefreshTree(this);
        }

        /// <summary>
        /// A name containing '/' is compared literally here, whereas Unity treats it as a path down
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var g in EngineHost.objects)
                if (!g.destroyed && g.name == name && g.IsLive && g.activeInHierarchy) return g;
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return transform;
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (r != null && !r.IsAssignableFrom(componentType) && !r.IsAbstract && !comps.Any(r.IsInstanceOfType))
                        AddComponent(r);
            var c = (Component)Activator.CreateInstance(componentType, true);
            EngineHost.Attach(this, c);
            EngineHost.FillEvents(c);
            EngineHost.Refresh(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T t) return t;
            return default;
        }
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        internal T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var kid in transform.kids.ToArray())
            {
                var found = kid.go.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal int seq;
        internal bool awoken, enabledSent, started, dying;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go is null ? base.name : go.name; set { if (go is null) base.name = value; else go.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
    }

    public class Behaviour : Component
    {
        internal bool en = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            EngineHost.FillEvents(so);
            return so;
        }
    }

    // Instantiate: clones a hierarchy (or a plain object) with its fields, remapping inner references.
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

        static bool EngineBase(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component)
            || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

#pragma warning disable SYSLIB0050 // [NonSerialized] fields are not copied, as in the engine
        /// <summary>
        /// Unity copies only serialized fields; here every instance field not marked
        /// [NonSerialized] is copied, including private fields without [SerializeField] and
        /// auto-property backing fields.
        /// </summary>
        internal static FieldInfo[] OwnFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && !EngineBase(t); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => !x.IsNotSerialized));
            return fieldCache[type] = list.ToArray();
        }
#pragma warning restore SYSLIB0050

        /// <summary>
        /// Reference values other than Objects, events and one-dimensional Object arrays are
        /// returned as they are, so the clone shares them with the original; Unity gives the clone
        /// its own copy of serialized lists, arrays and serializable classes.
        /// </summary>
        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case UnityEventBase e: return e.CloneEvent(o => Remap(o, map));
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case Array a when map != null && a.Rank == 1 && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()):
                    var b = (Array)a.Clone();
                    for (int i = 0; i < b.Length; i++) b.SetValue(Remap(a.GetValue(i), map), i);
                    return b;
                default: return v;
            }
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in OwnFields(from.GetType())) f.SetValue(to, Remap(f.GetValue(from), map));
        }

        internal static T Clone<T>(T original, Transform parent, bool posed, Vector3 pos, Quaternion rot) where T : Object
        {
            if (Object.Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.go;
            if (src is null)
            {
                var copy = original is Material mat ? new Material(mat) : (Object)Activator.CreateInstance(original.GetType(), true);
                if (copy is not Material) CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var root = CloneTree(src, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                CopyFields(from, to, map);
                if (from is Behaviour fb) ((Behaviour)to).en = fb.en;
                EngineHost.FillEvents(to);
            }
            if (parent is not null) root.transform.Attach(parent);
            else if (posed) { root.transform.localPosition = pos; root.transform.localRotation = rot; }
            else if (src.transform.parentT is not null) { root.transform.localPosition = src.transform.position; root.transform.localRotation = src.transform.rotation; }
            EngineHost.RefreshTree(root);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name) { active = src.active };
            var st = src.transform;
            g.transform.localPosition = st.localPosition;
            g.transform.localRotation = st.localRotation;
            g.transform.localScale = st.localScale;
            map[src] = g;
            map[st] = g.transform;
            foreach (var c in src.comps)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                EngineHost.Attach(g, n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var kid in st.kids) CloneTree(kid.go, map, pairs).transform.Attach(g.transform);
            return g;
        }
    }
}
