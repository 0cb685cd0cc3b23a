// Stand-in for part of the game engine (UnityEngine): rigid bodies. There is no simulation: the body keeps its
// values, forces and torques change its velocities, MovePosition/MoveRotation move the transform.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private bool m_Sleeping;
        private Vector3 m_CenterOfMass;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e10f;
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;

        public Vector3 centerOfMass
        {
            get => m_CenterOfMass;
            set => m_CenterOfMass = value;
        }

        public void ResetCenterOfMass() => m_CenterOfMass = Vector3.zero;

        public Vector3 worldCenterOfMass => transform != null ? transform.TransformPoint(m_CenterOfMass) : m_CenterOfMass;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        public void Sleep() { m_Sleeping = true; velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() => m_Sleeping = false;
        public bool IsSleeping() => m_Sleeping;

        private static Vector3 Change(Vector3 f, float m, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: return f * (dt / m);
                case ForceMode.Acceleration: return f * dt;
                case ForceMode.Impulse: return f / m;
                default: return f;
            }
        }

        private Vector3 Mask(Vector3 v, int shift)
        {
            int c = (int)constraints >> shift;
            return new Vector3((c & 2) != 0 ? 0f : v.x, (c & 4) != 0 ? 0f : v.y, (c & 8) != 0 ? 0f : v.z);
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic || mass <= 0f) return;
            m_Sleeping = false;
            velocity += Mask(Change(force, mass, mode), 0);
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic || mass <= 0f) return;
            m_Sleeping = false;
            Vector3 local = Quaternion.Inverse(transform.rotation) * torque;
            Vector3 it = inertiaTensor;
            local = new Vector3(it.x > 0f ? local.x / it.x : 0f, it.y > 0f ? local.y / it.y : 0f, it.z > 0f ? local.z / it.z : 0f);
            Vector3 w = angularVelocity + Mask(Change(transform.rotation * local, 1f, mode), 3);
            if (freezeRotation) w = Vector3.zero;
            angularVelocity = Vector3.ClampMagnitude(w, maxAngularVelocity);
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 c = worldCenterOfMass;
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = c - from;
            float dist = (c - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float k = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up;
            AddForce(dir * (explosionForce * k), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Collider c = GetComponent<Collider>();
            return c != null ? c.ClosestPointOnBounds(position) : position;
        }
    }
}
