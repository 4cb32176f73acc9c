// Stand-in for the Unity engine (GameObjects and components): only the members the game calls; not the engine.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5 }

    // Integrates at each fixed step: no gravity, no collisions, every mass is 1.
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        [NonSerialized] Vector3 accel, dv, angAccel, dw;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) accel += force; else dv += force;
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) angAccel += torque; else dw += torque;
        }

        internal void Step(float dt)
        {
            velocity += accel * dt + dv;
            angularVelocity += angAccel * dt + dw;
            accel = dv = angAccel = dw = Vector3.zero;
            var t = transform;
            t.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0f) t.rotation = Transform.Norm(Quaternion.AngleAxis(w * dt * (float)(180.0 / Math.PI), angularVelocity / w) * t.rotation);
        }
    }

    // A sphere of the given radius around its transform's position.
    public class Collider : Component
    {
        public float radius = 0.5f;
        public bool isTrigger;
        public bool enabled { get; set; } = true;
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t is not null; t = t.parentT)
                    foreach (var c in t.go.comps) if (c is Rigidbody rb && !rb.destroyed) return rb;
                return null;
            }
        }
    }
}
