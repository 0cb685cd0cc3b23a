/*
 * Holds a start position and a vertex index, with no behaviour of its own.
 */
using UnityEngine;

public class VertEdSingle : MonoBehaviour
{
    public Vector3 StartPos;
    public int VertIndex;
}
