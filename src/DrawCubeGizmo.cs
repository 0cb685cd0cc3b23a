/*
 * Draws a cube gizmo at the object's world position, sized by its local scale rather than its
 * world scale.
 */
using UnityEngine;
[ExecuteInEditMode]
public class DrawCubeGizmo : MonoBehaviour
{


    public Color Select;

    public bool SetSelect;
    public bool IsParent;
    public bool Bloody;

    public bool SaveVert;

    void Update()
    {
        
    }

    void OnDrawGizmos()
    {

        Gizmos.color = Select;
        Gizmos.DrawCube(transform.position, transform.localScale);
        // Resetting after drawing means green from OnDrawGizmosSelected shows only on a later
        // draw.
        Select = Color.yellow;


    }
     void OnDrawGizmosSelected()
    {
        Select = Color.green;
    }
}
