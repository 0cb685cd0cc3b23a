/*
 * Bundles player input for a character: two move axes, the camera rotation as a quaternion, and
 * bool flags for jump, crouch, sprint, cheer and scope.
 */
using UnityEngine;

namespace KinematicCharacterController.Examples
{
    public struct PlayerCharacterInputs
    {
        public float MoveAxisForward;
        public float MoveAxisRight;
        public Quaternion CameraRotation;
        public bool JumpDown;
        public bool CrouchDown;
        public bool CrouchUp;
        public bool sprintDown;
        public bool sprintUp;
        public bool cheer;
        public bool scopeBlock;
        public bool canScope;
    }
}
