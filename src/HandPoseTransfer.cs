/*
 * An edit-mode component with no fields or behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HandPoseTransfer : MonoBehaviour
{
}
