// Stand-in for the Unity engine (GameObjects and components): only the members the game calls; not the engine.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    // A pinhole camera over the fixed screen: vertical field of view, looking along transform.forward.
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public static Camera main
        {
            get
            {
                foreach (var c in EngineHost.comps)
                    if (c is Camera cam && cam.en && EngineHost.Alive(cam)) return cam;
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float h = (float)Math.Tan(fieldOfView * Math.PI / 360.0), aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((2f * pos.x / Screen.width - 1f) * h * aspect, (2f * pos.y / Screen.height - 1f) * h, 1f);
            return new Ray(transform.position, transform.rotation * local.normalized);
        }

        public Vector3 ScreenToViewportPoint(Vector3 pos) => new Vector3(pos.x / Screen.width, pos.y / Screen.height, pos.z);
    }
}
