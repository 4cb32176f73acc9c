// Stand-in for the Unity engine (GameObjects and components): only the members the game calls; not the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Sprite : Object { }

    // Holds the values set on it; nothing is drawn.
    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new();
        readonly Dictionary<string, Color> colors = new();
        readonly HashSet<string> keywords = new();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            keywords = new HashSet<string>(source.keywords);
        }
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : default;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        // Never changed in place, so clones may share it.
        internal Material[] mats = new Material[0];
        [NonSerialized] internal bool own;

        // The renderer's own instance, made on first use from its first shared material.
        public Material material
        {
            get
            {
                if (!own || mats.Length == 0 || mats[0] is null)
                {
                    var src = mats.Length > 0 ? mats[0] : null;
                    SetFirst(src is null ? new Material() : new Material(src) { name = src.name + " (Instance)" });
                }
                return mats[0];
            }
            set => SetFirst(value);
        }
        void SetFirst(Material m)
        {
            var a = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1];
            a[0] = m;
            mats = a;
            own = true;
        }
        public void SetMaterials(List<Material> materials) { mats = materials.ToArray(); own = false; }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount
        {
            get => points.Length;
            set { var a = new Vector3[Math.Max(0, value)]; Array.Copy(points, a, Math.Min(points.Length, a.Length)); points = a; }
        }
        public void SetPositions(Vector3[] positions)
        {
            var a = (Vector3[])points.Clone();
            Array.Copy(positions, a, Math.Min(positions.Length, a.Length));
            points = a;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        /// <summary>
        /// Setting these only stores the value in this stub; in Unity it locks or hides the system
        /// cursor.
        /// </summary>
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// These drawing calls do nothing in this stub; in Unity they draw in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
        public float time { get; set; }
        public float value { get; set; }
    }

    // Piecewise linear between its keys, clamped to the first and last.
    public class AnimationCurve
    {
        readonly Keyframe[] k;
        public AnimationCurve(params Keyframe[] keys) { k = (keys ?? new Keyframe[0]).OrderBy(x => x.time).ToArray(); }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        public float Evaluate(float time)
        {
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            for (int i = 1; i < k.Length; i++)
                if (time <= k[i].time)
                {
                    float span = k[i].time - k[i - 1].time;
                    return span <= 0f ? k[i].value : k[i - 1].value + (k[i].value - k[i - 1].value) * (time - k[i - 1].time) / span;
                }
            return k[k.Length - 1].value;
        }
    }
}
