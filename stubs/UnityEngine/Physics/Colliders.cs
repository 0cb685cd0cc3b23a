// Stand-in for part of the game engine (UnityEngine): colliders, physic materials and the character controller.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }

        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicMaterialCombine frictionCombine { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public class Collider : Component
    {
        private static readonly List<Collider> all = new List<Collider>();
        private PhysicMaterial m_Material;

        public Collider()
        {
            all.Add(this);
        }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public PhysicMaterial sharedMaterial { get; set; }

        public PhysicMaterial material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new PhysicMaterial((sharedMaterial != null ? sharedMaterial.name : "Default") + " (Instance)");
                    // The instance copies only dynamic friction, static friction and bounciness.
                    // Its frictionCombine and bounceCombine stay at Average, whereas Unity's
                    // instanced material copies every property of the shared one.
                    if (sharedMaterial != null)
                    {
                        m_Material.dynamicFriction = sharedMaterial.dynamicFriction;
                        m_Material.staticFriction = sharedMaterial.staticFriction;
                        m_Material.bounciness = sharedMaterial.bounciness;
                    }
                    sharedMaterial = m_Material;
                }
                return m_Material;
            }
            set { m_Material = value; sharedMaterial = value; }
        }

        public Rigidbody attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody>() : null;

        // Live colliders that queries may hit (enabled, on an active object, not destroyed).
        public static List<Collider> Active()
        {
            all.RemoveAll(c => c == null);
            List<Collider> r = new List<Collider>();
            foreach (Collider c in all)
            {
                if (c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy) r.Add(c);
            }
            return r;
        }

        public PhysicsShape GetShape()
        {
            Transform t = transform;
            return t == null ? null : GetShape(t.position, t.rotation, t.lossyScale);
        }

        public virtual PhysicsShape GetShape(Vector3 pos, Quaternion rot, Vector3 scale) => null;

        public Bounds bounds
        {
            get
            {
                PhysicsShape s = GetShape();
                return s != null ? s.bounds : new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
            }
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            PhysicsShape s = GetShape();
            return s != null ? s.Closest(position) : position;
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            PhysicsShape s = GetShape();
            if (s == null || !s.Raycast(ray.origin, ray.direction, maxDistance, ref hitInfo)) return false;
            hitInfo.collider = this;
            return true;
        }

        protected static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));

        protected static PhysicsShape CapsuleShape(Vector3 pos, Quaternion rot, Vector3 scale, Vector3 center, float radius, float height, int direction)
        {
            Vector3 c = pos + rot * Vector3.Scale(center, scale);
            Vector3 axis = direction == 0 ? Vector3.right : (direction == 2 ? Vector3.forward : Vector3.up);
            float axisScale = Math.Abs(scale[direction]);
            float r = radius * MaxAbs(scale[(direction + 1) % 3], scale[(direction + 2) % 3]);
            float halfSeg = Math.Max(0f, height * axisScale * 0.5f - r);
            Vector3 d = rot * axis * halfSeg;
            PhysicsShape s = PhysicsShape.Capsule(c - d, c + d, r);
            s.rot = rot;
            return s;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override PhysicsShape GetShape(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            return PhysicsShape.Box(pos + rot * Vector3.Scale(center, scale), rot, Vector3.Scale(size, scale) * 0.5f);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override PhysicsShape GetShape(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            Vector3 c = pos + rot * Vector3.Scale(center, scale);
            PhysicsShape s = PhysicsShape.Capsule(c, c, radius * Math.Max(MaxAbs(scale.x, scale.y), Math.Abs(scale.z)));
            s.rot = rot;
            return s;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        public override PhysicsShape GetShape(Vector3 pos, Quaternion rot, Vector3 scale) => CapsuleShape(pos, rot, scale, center, radius, height, direction);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        public override PhysicsShape GetShape(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            Mesh m = sharedMesh;
            if (m == null) return null;
            Bounds b = m.bounds;
            PhysicsShape s = PhysicsShape.Box(pos + rot * Vector3.Scale(b.center, scale), rot, Vector3.Scale(b.extents, scale));
            s.mesh = m;
            s.meshPos = pos;
            s.meshScale = scale;
            return s;
        }
    }

    public class TerrainCollider : Collider
    {
        private TerrainData m_Data;

        public TerrainData terrainData
        {
            get
            {
                if (m_Data != null || gameObject == null) return m_Data;
                Terrain t = GetComponent<Terrain>();
                return t != null ? t.terrainData : null;
            }
            set => m_Data = value;
        }

        public override PhysicsShape GetShape(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            TerrainData d = terrainData;
            return d == null ? null : PhysicsShape.Terrain(d, pos);
        }
    }

    public struct WheelHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float force { get; set; }
    }

    public class WheelCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float mass { get; set; } = 20f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        /// <summary>
        /// This is always 0 in this stub, since no wheel is simulated and motorTorque and
        /// brakeTorque are never read. Unity reports the wheel's rotation speed here.
        /// </summary>
        public float rpm => 0f;

        public bool isGrounded => GetGroundHit(out WheelHit h);

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit();
            if (transform == null) return false;
            Vector3 top = transform.TransformPoint(center);
            Vector3 down = -transform.up;
            RaycastHit[] hits = Physics.RaycastAll(top, down, suspensionDistance + radius);
            foreach (RaycastHit h in hits)
            {
                if (h.collider == this || h.collider.attachedRigidbody == attachedRigidbody && attachedRigidbody != null) continue;
                // force stays 0 in this stub, unlike Unity, which fills in the suspension force at
                // the contact.
                hit.collider = h.collider;
                hit.point = h.point;
                hit.normal = h.normal;
                return true;
            }
            return false;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.TransformPoint(center) - transform.up * suspensionDistance;
            if (GetGroundHit(out WheelHit h)) pos = h.point + transform.up * radius;
            // The rotation carries only the steer angle. Unity's pose also includes the wheel's
            // spin about its axle.
            quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public bool detectCollisions { get; set; } = true;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        public override PhysicsShape GetShape(Vector3 pos, Quaternion rot, Vector3 scale) => CapsuleShape(pos, Quaternion.identity, scale, center, radius, height, 1);

        // Moves by motion, sliding along what the capsule hits; grounded from a short downward probe.
        public CollisionFlags Move(Vector3 motion)
        {
            Transform t = transform;
            Vector3 start = t.position, pos = start;
            CollisionFlags flags = CollisionFlags.None;
            Vector3 rest = motion;
            // This stub never reads stepOffset, slopeLimit or detectCollisions, so the capsule
            // does not climb steps or limit slopes as Unity's controller does. It only slides
            // along up to three hits.
            for (int i = 0; i < 3 && rest.sqrMagnitude > 1e-12f; i++)
            {
                float len = rest.magnitude;
                Vector3 dir = rest / len;
                if (!Cast(pos, dir, len, out RaycastHit hit))
                {
                    pos += rest;
                    break;
                }
                float go = Math.Max(0f, hit.distance - 0.001f);
                pos += dir * go;
                if (hit.normal.y > 0.7f) flags |= CollisionFlags.Below;
                else if (hit.normal.y < -0.7f) flags |= CollisionFlags.Above;
                else flags |= CollisionFlags.Sides;
                rest = Vector3.ProjectOnPlane(rest - dir * go, hit.normal);
            }
            t.position = pos;
            if ((flags & CollisionFlags.Below) == 0 && Cast(pos, Vector3.down, skinWidth + 0.01f, out RaycastHit g) && g.normal.y > 0.3f)
            {
                flags |= CollisionFlags.Below;
            }
            isGrounded = (flags & CollisionFlags.Below) != 0;
            collisionFlags = flags;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (pos - start) / dt : Vector3.zero;
            return flags;
        }

        public bool SimpleMove(Vector3 speed)
        {
            float dt = Time.deltaTime;
            // Gravity adds only gravity times dt squared on each call, and no falling speed is
            // kept between calls. Unity's controller builds up fall speed while it is airborne.
            Move(new Vector3(speed.x, 0f, speed.z) * dt + Physics.gravity * dt * dt);
            return isGrounded;
        }

        private bool Cast(Vector3 pos, Vector3 dir, float dist, out RaycastHit hit)
        {
            hit = new RaycastHit();
            PhysicsShape me = GetShape(pos, Quaternion.identity, transform.lossyScale);
            bool found = false;
            foreach (Collider c in Active())
            {
                if (c == this || c.isTrigger || Physics.GetIgnoreCollision(this, c)) continue;
                if ((Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer))) continue;
                PhysicsShape s = c.GetShape();
                RaycastHit h = new RaycastHit();
                if (s != null && me.Sweep(dir, dist, s, ref h) && (!found || h.distance < hit.distance))
                {
                    h.collider = c;
                    hit = h;
                    found = true;
                }
            }
            return found;
        }
    }
}
