/*
 * Each frame copies this object's position and yaw into whichever TransformSync the static
 * MySyncTrans holds, if any.
 */
using UnityEngine;

public class ControllerToTransform : MonoBehaviour
{
    public static TransformSync MySyncTrans;
    void Update()
    {
        if (MySyncTrans != null)
        {
            MySyncTrans.OwnerPos = transform.position;
            MySyncTrans.OwnerYRot = transform.eulerAngles.y;
        }
    }
}
