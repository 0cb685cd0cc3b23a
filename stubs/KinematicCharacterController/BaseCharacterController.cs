// Stand-in for the Kinematic Character Controller package: the base class of character controllers.
using UnityEngine;

namespace KinematicCharacterController
{
    public abstract class BaseCharacterController : MonoBehaviour
    {
        private KinematicCharacterMotor motor;

        /// <summary>
        /// This stub looks up the motor with GetComponent on the same GameObject the first time
        /// Motor is read, whereas the package's controller has its motor assigned during setup.
        /// </summary>
        public KinematicCharacterMotor Motor
        {
            get
            {
                if (motor == null)
                {
                    motor = GetComponent<KinematicCharacterMotor>();
                }
                return motor;
            }
            set { motor = value; }
        }

        public abstract void BeforeCharacterUpdate(float deltaTime);
        public abstract void PostGroundingUpdate(float deltaTime);
        public abstract void UpdateRotation(ref Quaternion currentRotation, float deltaTime);
        public abstract void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime);
        public abstract void AfterCharacterUpdate(float deltaTime);
        public abstract bool IsColliderValidForCollisions(Collider coll);
        public abstract void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        public abstract void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        public abstract void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport);
    }
}
