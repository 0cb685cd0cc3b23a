// Stand-in for the Kinematic Character Controller package: a small working motor that each fixed step
// calls its controller's callbacks in order, probes the ground and moves the transform by the velocity.
using UnityEngine;

namespace KinematicCharacterController
{
    public struct CharacterGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public bool SnappingPrevented;
        public Vector3 GroundNormal;
        public Vector3 InnerGroundNormal;
        public Vector3 OuterGroundNormal;
        public Collider GroundCollider;
        public Vector3 GroundPoint;
    }

    public struct HitStabilityReport
    {
        public bool IsStable;
    }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        public BaseCharacterController CharacterController;
        public float CapsuleRadius = 0.5f;
        public float CapsuleHeight = 2f;
        public float CapsuleYOffset = 1f;
        public float MaxStableSlopeAngle = 60f;
        public LayerMask CollidableLayers = -1;
        public bool allowGrounding = true;
        public CharacterGroundingReport GroundingStatus;
        public CharacterGroundingReport LastGroundingStatus;
        public Vector3 BaseVelocity;
        private float ungroundTime;

        public Vector3 TransientPosition { get; private set; }
        public Quaternion TransientRotation { get; private set; } = Quaternion.identity;
        public Vector3 Velocity { get { return BaseVelocity; } }
        public Vector3 CharacterUp { get { return TransientRotation * Vector3.up; } }
        public Vector3 CharacterForward { get { return TransientRotation * Vector3.forward; } }

        private void Awake()
        {
            TransientPosition = transform.position;
            TransientRotation = transform.rotation;
        }

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            CapsuleRadius = radius;
            CapsuleHeight = Mathf.Max(height, radius * 2f);
            CapsuleYOffset = yOffset;
        }

        /// <summary>
        /// The bypassInterpolation argument is ignored: this stub has no interpolation and writes
        /// the transform at once, while the package can interpolate between simulation steps.
        /// </summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true)
        {
            TransientPosition = position;
            TransientRotation = rotation;
            transform.position = position;
            transform.rotation = rotation;
        }

        public void ForceUnground(float time = 0.1f)
        {
            ungroundTime = Mathf.Max(ungroundTime, time);
        }

        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal)
        {
            Vector3 right = Vector3.Cross(direction, CharacterUp);
            return Vector3.Cross(surfaceNormal, right).normalized;
        }

        public int CharacterOverlap(Vector3 position, Quaternion rotation, Collider[] overlappedColliders, LayerMask layers, QueryTriggerInteraction triggerInteraction)
        {
            const float skin = 0.01f;
            Vector3 up = rotation * Vector3.up;
            Vector3 bottom = position + up * (CapsuleYOffset - CapsuleHeight * 0.5f + CapsuleRadius);
            Vector3 top = position + up * (CapsuleYOffset + CapsuleHeight * 0.5f - CapsuleRadius);
            int count = 0;
            foreach (Collider c in Physics.OverlapCapsule(bottom, top, CapsuleRadius - skin, layers, triggerInteraction))
            {
                if (count < overlappedColliders.Length && IsOther(c))
                {
                    overlappedColliders[count++] = c;
                }
            }
            return count;
        }

        /// <summary>
        /// The package's motors are stepped by its KinematicCharacterSystem; this stub steps itself
        /// in FixedUpdate and finds the controller with GetComponent when none is assigned.
        /// </summary>
        private void FixedUpdate()
        {
            if (CharacterController == null)
            {
                CharacterController = GetComponent<BaseCharacterController>();
                if (CharacterController == null)
                {
                    return;
                }
            }
            BaseCharacterController c = CharacterController;
            c.Motor = this;
            float dt = Time.deltaTime;
            if (dt <= 0f)
            {
                return;
            }
            TransientPosition = transform.position;
            TransientRotation = transform.rotation;

            c.BeforeCharacterUpdate(dt);
            LastGroundingStatus = GroundingStatus;
            ProbeGround(c, dt);
            c.PostGroundingUpdate(dt);

            Quaternion rotation = TransientRotation;
            c.UpdateRotation(ref rotation, dt);
            TransientRotation = rotation;

            Vector3 velocity = BaseVelocity;
            c.UpdateVelocity(ref velocity, dt);
            BaseVelocity = velocity;
            Move(c, dt);

            transform.position = TransientPosition;
            transform.rotation = TransientRotation;
            c.AfterCharacterUpdate(dt);
        }

        private void ProbeGround(BaseCharacterController c, float dt)
        {
            Vector3 up = CharacterUp;
            GroundingStatus = new CharacterGroundingReport { GroundNormal = up, InnerGroundNormal = up, OuterGroundNormal = up };
            if (ungroundTime > 0f || !allowGrounding)
            {
                ungroundTime -= dt;
                return;
            }
            float probe = LastGroundingStatus.IsStableOnGround ? CapsuleRadius : 0.05f;
            RaycastHit hit;
            if (!Cast(TransientPosition + up * CapsuleRadius, -up, CapsuleRadius + probe, out hit))
            {
                return;
            }
            HitStabilityReport report = new HitStabilityReport { IsStable = Vector3.Angle(up, hit.normal) <= MaxStableSlopeAngle };
            c.OnGroundHit(hit.collider, hit.normal, hit.point, ref report);
            c.ProcessHitStabilityReport(hit.collider, hit.normal, hit.point, TransientPosition, TransientRotation, ref report);
            GroundingStatus = new CharacterGroundingReport
            {
                FoundAnyGround = true,
                IsStableOnGround = report.IsStable,
                GroundNormal = hit.normal,
                InnerGroundNormal = hit.normal,
                OuterGroundNormal = hit.normal,
                GroundCollider = hit.collider,
                GroundPoint = hit.point
            };
            if (report.IsStable)
            {
                TransientPosition -= up * (hit.distance - CapsuleRadius);
            }
        }

        /// <summary>
        /// Unlike the package's repeated capsule sweeps, this casts one ray along the motion: on a
        /// hit the move stops extent short of it, and velocity into the surface is projected onto
        /// it.
        /// </summary>
        private void Move(BaseCharacterController c, float dt)
        {
            Vector3 move = BaseVelocity * dt;
            float length = move.magnitude;
            if (length <= 0f)
            {
                return;
            }
            Vector3 dir = move / length;
            Vector3 up = CharacterUp;
            float extent = CapsuleRadius + Mathf.Abs(Vector3.Dot(dir, up)) * (CapsuleHeight * 0.5f - CapsuleRadius);
            RaycastHit hit;
            if (Cast(TransientPosition + up * CapsuleYOffset, dir, length + extent, out hit))
            {
                HitStabilityReport report = new HitStabilityReport { IsStable = Vector3.Angle(up, hit.normal) <= MaxStableSlopeAngle };
                c.OnMovementHit(hit.collider, hit.normal, hit.point, ref report);
                c.ProcessHitStabilityReport(hit.collider, hit.normal, hit.point, TransientPosition, TransientRotation, ref report);
                length = Mathf.Max(0f, hit.distance - extent);
                if (Vector3.Dot(BaseVelocity, hit.normal) < 0f)
                {
                    BaseVelocity = Vector3.ProjectOnPlane(BaseVelocity, hit.normal);
                }
            }
            TransientPosition += dir * length;
        }

        private bool IsOther(Collider c)
        {
            return !c.transform.IsChildOf(transform) && (CharacterController == null || CharacterController.IsColliderValidForCollisions(c));
        }

        /// <summary>
        /// The package sweeps the character's capsule; this stub casts a single ray and takes the
        /// first listed hit that IsOther accepts.
        /// </summary>
        private bool Cast(Vector3 origin, Vector3 direction, float distance, out RaycastHit hit)
        {
            foreach (RaycastHit h in Physics.RaycastAll(origin, direction, distance, CollidableLayers, QueryTriggerInteraction.Ignore))
            {
                if (IsOther(h.collider))
                {
                    hit = h;
                    return true;
                }
            }
            hit = new RaycastHit();
            return false;
        }
    }
}
