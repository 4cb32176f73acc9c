// Stand-in for the Unity engine (GameObjects and components; the Input System package): only the members the game calls; not the engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            maps.Add(map);
            return map;
        }
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // This matches map names only, ignoring case. Unity also accepts a map's ID here, and
            // this stub never finds a map by ID.
            var map = maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}'");
            return map;
        }
        // "Action" searches every map; "Map/Action" only that map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            var action = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (action == null && throwIfNotFound) throw new ArgumentException($"Cannot find action '{actionNameOrId}'");
            return action;
        }
        public void Enable() { foreach (var m in maps) m.Enable(); }
        public void Disable() { foreach (var m in maps) m.Disable(); }
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> list = new();
        internal InputActionMap(string name) { this.name = name; }
        public string name { get; }

        public InputAction AddAction(string name)
        {
            var action = new InputAction(name) { actionMap = this };
            list.Add(action);
            return action;
        }
        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            var action = list.FirstOrDefault(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound) throw new ArgumentException($"Cannot find action '{nameOrId}' in map '{name}'");
            return action;
        }
        public void Enable() { foreach (var a in list) a.Enable(); }
        public void Disable() { foreach (var a in list) a.Disable(); }
    }

    public sealed class InputAction
    {
        internal static readonly List<InputAction> registry = new();
        object value;
        internal bool inProgress;

        public InputAction(string name = null) { this.name = name; registry.Add(this); }
        public string name { get; }
        internal InputActionMap actionMap { get; set; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started, performed, canceled;

        public void Enable() => enabled = true;
        // As in the engine, disabling an action in progress cancels it.
        public void Disable()
        {
            if (enabled && inProgress) Release();
            enabled = false;
        }

        internal void Press(object v)
        {
            bool begin = !inProgress;
            inProgress = true;
            value = v;
            if (begin) Raise(started, 1);
            Raise(performed, 2);
        }
        internal void Release()
        {
            inProgress = false;
            value = value?.GetType().IsValueType == true ? Activator.CreateInstance(value.GetType()) : null;
            Raise(canceled, 3);
        }
        void Raise(Action<CallbackContext> handlers, int phase)
        {
            if (handlers == null) return;
            var ctx = new CallbackContext(this, value, phase);
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
                try { h(ctx); } catch (Exception e) { Debug.LogException(e); }
        }

        static bool IsNumber(Type t) => t == typeof(float) || t == typeof(double) || t == typeof(int);
        internal static T Read<T>(object v)
        {
            if (v is null) return default;
            if (v is T t) return t;
            if (IsNumber(v.GetType()) && IsNumber(typeof(T))) return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
            throw new InvalidOperationException($"Cannot read value of type '{typeof(T).Name}' from an action whose value is a '{v.GetType().Name}'");
        }

        public struct CallbackContext
        {
            readonly object value;
            readonly int phase;
            internal CallbackContext(InputAction action, object value, int phase) { this.action = action; this.value = value; this.phase = phase; }
            public InputAction action { get; }
            public bool canceled => phase == 3;
            public TValue ReadValue<TValue>() where TValue : struct => Read<TValue>(value);
        }
    }

    public class Mouse
    {
        /// <summary>
        /// This is always a device in this stub. In Unity, Mouse.current is null when no mouse is
        /// present, so code run against this stub never meets that case.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
    }

    // The device side, for the host and tests: feeds named actions as a device would.
    public static class InputSystem
    {
        static InputAction[] Named(string actionName)
        {
            int slash = actionName.IndexOf('/');
            string map = slash >= 0 ? actionName.Substring(0, slash) : null, act = slash >= 0 ? actionName.Substring(slash + 1) : actionName;
            return InputAction.registry.Where(a => string.Equals(a.name, act, StringComparison.OrdinalIgnoreCase)
                && (map == null || string.Equals(a.actionMap?.name, map, StringComparison.OrdinalIgnoreCase))).ToArray();
        }
        // Every enabled action of that name: started (unless already in progress), then performed with the value.
        public static void Press(string actionName, object value) { foreach (var a in Named(actionName)) if (a.enabled) a.Press(value); }
        // Every enabled action of that name in progress: canceled, its value back to zero.
        public static void Release(string actionName) { foreach (var a in Named(actionName)) if (a.enabled && a.inProgress) a.Release(); }
        public static void MoveMouse(Vector2 screenPoint) => Mouse.current.position.value = screenPoint;
        internal static void Clear() { InputAction.registry.Clear(); Mouse.current.position.value = default; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }
}
