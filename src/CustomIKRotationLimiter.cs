/*
 * Each LateUpdate, including in edit mode, this clamps a bone's local rotation per axis to offsets
 * from the pose the bone had at Start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CustomIKRotationLimiter : MonoBehaviour
{
    public Transform bone; // Child bone to be limited
    public Vector3 minEulerAngles; // Minimum Euler angles for rotation
    public Vector3 maxEulerAngles; // Maximum Euler angles for rotation

    private Quaternion initialLocalRotation;

    void Start()
    {
        if (bone == null)
        {
            Debug.LogWarning("Bone not assigned. Please assign a bone to apply rotation limits.");
            return;
        }

        // If bone was null at Start, this stays the identity rotation, so limits are measured from
        // zero.
        initialLocalRotation = bone.localRotation;
    }

    void LateUpdate()
    {
        if (bone == null)
        {
            return;
        }

        Vector3 eulerAngles = bone.localRotation.eulerAngles;

        // Apply rotation limits
        for (int i = 0; i < 3; i++)
        {
            // The offset is wrapped to -180..180 before clamping: start y 10, current y 80 and max
            // y 45 give an offset of 70, clamped to 45, so y becomes 55.
            float angleOffset = Mathf.DeltaAngle(0, eulerAngles[i] - initialLocalRotation.eulerAngles[i]);
            float clampedOffset = Mathf.Clamp(angleOffset, minEulerAngles[i], maxEulerAngles[i]);

            eulerAngles[i] = initialLocalRotation.eulerAngles[i] + clampedOffset;
        }

        // Set limited rotation
        bone.localRotation = Quaternion.Euler(eulerAngles);
    }
}
