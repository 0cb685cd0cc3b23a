using UnityEngine;
using System.Collections.Generic;

namespace KinematicCharacterController.Examples
{
    /// <summary>
    /// The possession camera, on a child of the player character prefab. ExamplePlayer hands it the
    /// follow point once it possesses a unit and then drives it each frame with the look, zoom and
    /// turret input. It orbits the follow point (yaw freely, pitch within limits), zooms between
    /// first person (distance 0) and a far third person, keeps walls out from between itself and the
    /// character, and after every move tells the character where it looks and how far into first
    /// person it is (0 third person, 1 full first person; the zoom between the follow distance and
    /// 0 blends the two).
    /// </summary>
    public class ExampleCharacterCamera : MonoBehaviour
    {
        public Camera Camera { get; private set; }
        public List<Collider> IgnoredColliders = new List<Collider>();

        /// <summary>
        /// Passing shake on top of the view, in degrees: x raises the view, y turns it right, z
        /// rolls it. CameraOffsetManager sets it every frame.
        /// </summary>
        public Vector3 DynamicOffset { get; set; }

        // Degrees of turn for one unit of look input.
        const float RotationSpeed = 1f;
        const float MinVerticalAngle = -80f;
        const float MaxVerticalAngle = 80f;
        // Metres for one unit of zoom input (a wheel notch gives 0.1).
        const float ZoomSpeed = 5f;
        // The third-person view starts this far beyond the follow distance and zooms out to
        // MaxExtraDistance beyond it.
        const float DefaultExtraDistance = 1.5f;
        const float MaxExtraDistance = 6f;
        const float DistanceSharpness = 10f;
        const float ObstructionRadius = 0.2f;
        const float ObstructionMargin = 0.1f;
        // Field of view is divided by this at full scope.
        const float ScopeZoom = 1.6f;

        Transform followTransform;
        ExampleCharacterController followCharacter;
        float followDistance;
        AnimationCurve smoothLerp;
        bool lockedFirstPerson;
        bool lockedThirdPerson;
        bool forcedThirdPerson;
        bool zoomAllowed = true;
        bool hasDistanceBeforeLock;
        float distanceBeforeLock;
        float targetDistance;
        float currentDistance;
        Vector3 planarDirection = Vector3.forward;
        // Degrees, positive looks down.
        float verticalAngle;
        float baseFieldOfView = 60f;

        void Awake()
        {
            Camera = GetComponent<Camera>();
            if (Camera == null)
            {
                Camera = GetComponentInChildren<Camera>();
            }
            if (Camera != null)
            {
                baseFieldOfView = Camera.fieldOfView;
            }
        }

        /// <summary>
        /// Starts following: the camera looks along the follow point's forward, at the start of
        /// third person (or in first person when locked there).
        /// </summary>
        public void SetFollowTransform(Transform followPoint, ExampleCharacterController character, float distance, AnimationCurve smoothLerp, bool lockedFP, bool lockedTP)
        {
            followTransform = followPoint;
            followCharacter = character;
            followDistance = Mathf.Max(0.01f, distance);
            this.smoothLerp = smoothLerp;
            lockedFirstPerson = lockedFP;
            lockedThirdPerson = lockedTP && !lockedFP;
            forcedThirdPerson = false;
            zoomAllowed = true;
            hasDistanceBeforeLock = false;
            DynamicOffset = Vector3.zero;

            planarDirection = Vector3.ProjectOnPlane(followPoint.forward, Vector3.up).normalized;
            if (planarDirection.sqrMagnitude == 0f)
            {
                planarDirection = Vector3.forward;
            }
            verticalAngle = 0f;
            targetDistance = lockedFirstPerson ? 0f : followDistance + DefaultExtraDistance;
            currentDistance = targetDistance;
            if (Camera != null)
            {
                Camera.enabled = true;
                Camera.fieldOfView = baseFieldOfView;
            }
            PlaceCamera();
        }

        /// <summary>
        /// Ends the possession: the camera lets go of the character and stops drawing.
        /// </summary>
        public void StopPossession()
        {
            followTransform = null;
            followCharacter = null;
            IgnoredColliders.Clear();
            DynamicOffset = Vector3.zero;
            if (Camera != null)
            {
                Camera.fieldOfView = baseFieldOfView;
                Camera.enabled = false;
            }
        }

        /// <summary>
        /// rotationInput.x turns right, rotationInput.y looks up; zoomInput above 0 moves out (ZoomIn reads the wheel negated).
        /// </summary>
        public void UpdateWithInput(float deltaTime, float zoomInput, Vector3 rotationInput, Vector3 turretForward)
        {
            if (followTransform == null)
            {
                return;
            }
            planarDirection = Quaternion.AngleAxis(rotationInput.x * RotationSpeed, Vector3.up) * planarDirection;
            verticalAngle = Mathf.Clamp(verticalAngle - rotationInput.y * RotationSpeed, MinVerticalAngle, MaxVerticalAngle);

            float minDistance = (forcedThirdPerson || lockedThirdPerson) ? followDistance : 0f;
            float maxDistance = followDistance + MaxExtraDistance;
            if (zoomAllowed && (!lockedFirstPerson || forcedThirdPerson))
            {
                targetDistance += zoomInput * ZoomSpeed;
            }
            targetDistance = Mathf.Clamp(targetDistance, minDistance, maxDistance);
            float wantedDistance = (lockedFirstPerson && !forcedThirdPerson) ? 0f : targetDistance;

            currentDistance = Mathf.Lerp(currentDistance, wantedDistance, 1f - Mathf.Exp(-DistanceSharpness * deltaTime));
            // The blend would never quite arrive, and the character tells full first and third
            // person apart by exact 1 and 0.
            if (Mathf.Abs(currentDistance - wantedDistance) < 0.001f)
            {
                currentDistance = wantedDistance;
            }

            PlaceCamera();
            if (followCharacter != null)
            {
                followCharacter.CombatCameraUpdate(followTransform.position, transform.forward, FirstPersonRatio());
            }
        }

        /// <summary>
        /// Forces third person while the body must be seen (ragdoll, death); allowZoom says whether
        /// the player may still zoom. Lifting the lock goes back to the zoom from before it.
        /// </summary>
        public void LockThirdPerson(bool locked, bool allowZoom)
        {
            zoomAllowed = allowZoom;
            if (locked)
            {
                if (!forcedThirdPerson)
                {
                    hasDistanceBeforeLock = true;
                    distanceBeforeLock = targetDistance;
                }
                forcedThirdPerson = true;
                if (targetDistance < followDistance + DefaultExtraDistance)
                {
                    targetDistance = followDistance + DefaultExtraDistance;
                }
            }
            else
            {
                forcedThirdPerson = false;
                if (hasDistanceBeforeLock)
                {
                    targetDistance = distanceBeforeLock;
                    hasDistanceBeforeLock = false;
                }
            }
        }

        /// <summary>
        /// Aims down the sights: 0 is the normal view, 1 the full scope zoom.
        /// </summary>
        public void Scope(float ratio)
        {
            if (Camera != null)
            {
                Camera.fieldOfView = Mathf.Lerp(baseFieldOfView, baseFieldOfView / ScopeZoom, Mathf.Clamp01(ratio));
            }
        }

        /// <summary>
        /// Turns the view with the vehicle, by the turn its hull gave the turret.
        /// </summary>
        public void VehicleTurn(Quaternion turn)
        {
            Vector3 turned = Vector3.ProjectOnPlane(turn * planarDirection, Vector3.up);
            if (turned.sqrMagnitude > 0f)
            {
                planarDirection = turned.normalized;
            }
        }

        /// <summary>
        /// Keeps an offset for good (e.g. the last of a recoil kick), in the same degrees as
        /// DynamicOffset; roll is not kept.
        /// </summary>
        public void ApplyOffset(Vector3 offset)
        {
            planarDirection = Quaternion.AngleAxis(offset.y, Vector3.up) * planarDirection;
            verticalAngle = Mathf.Clamp(verticalAngle - offset.x, MinVerticalAngle, MaxVerticalAngle);
        }

        float FirstPersonRatio()
        {
            float ratio = 1f - Mathf.Clamp01(currentDistance / followDistance);
            if (ratio > 0f && ratio < 1f && smoothLerp != null && smoothLerp.length > 0)
            {
                ratio = Mathf.Clamp01(smoothLerp.Evaluate(ratio));
            }
            return ratio;
        }

        void PlaceCamera()
        {
            Quaternion rotation = Quaternion.LookRotation(planarDirection, Vector3.up) * Quaternion.Euler(verticalAngle, 0f, 0f);
            rotation = rotation * Quaternion.Euler(-DynamicOffset.x, DynamicOffset.y, DynamicOffset.z);
            Vector3 forward = rotation * Vector3.forward;
            Vector3 origin = followTransform.position;

            float distance = currentDistance;
            if (distance > 0f)
            {
                RaycastHit[] hits = Physics.SphereCastAll(origin, ObstructionRadius, -forward, distance, -1, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < hits.Length; i++)
                {
                    if (hits[i].collider == null || IgnoredColliders.Contains(hits[i].collider) || hits[i].distance <= 0f)
                    {
                        continue;
                    }
                    distance = Mathf.Min(distance, Mathf.Max(0f, hits[i].distance - ObstructionMargin));
                }
            }
            transform.SetPositionAndRotation(origin - forward * distance, rotation);
        }
    }
}
