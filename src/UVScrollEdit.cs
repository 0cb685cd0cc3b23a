/*
 * Edit-mode tool that swaps the object's mesh for a copy whose UVs are scaled by UvTile and then
 * shifted by UvOffSet, and can restore the source mesh. Update captures the source mesh once and
 * rebuilds the copy only when the offset or tile changes by more than 0.0001.
 */
using UnityEngine;
[ExecuteInEditMode]
public class UVScrollEdit : MonoBehaviour
{
    public bool EditUv;
    public bool RestorOriginal;
    public Vector2 UvOffSet;
    public Vector2 UvTile = Vector2.one;
    [HideInInspector]
    public Vector2 lastUvTile;


    [HideInInspector]
    Vector2 LastUv;
    public Mesh originalmesh;
    public Mesh modifiedmesh;
    void UpdateUb()
    {
        // Recording the values first stops Update from rebuilding on the next frame. Each rebuild
        // starts from the original UVs, so edits do not compound: uv (0.5, 0.5) with tile (2, 2)
        // and offset (0.1, 0) becomes (1.1, 1).
        LastUv = UvOffSet;
        lastUvTile = UvTile;
        Vector2[] uvs;
        uvs = originalmesh.uv;
        for (int i = 0; i < uvs.Length; i++) {
            uvs[i] *= UvTile;
            uvs[i] += UvOffSet;
        }
        modifiedmesh = Instantiate(originalmesh);
        modifiedmesh.uv = uvs;
        gameObject.GetComponent<MeshFilter>().sharedMesh = modifiedmesh;
    }

    void Update()
    {
        if (RestorOriginal) {
            RestorOriginal = false;
            if (originalmesh != null) {
                gameObject.GetComponent<MeshFilter>().sharedMesh = originalmesh;
                modifiedmesh = null;
            }
        }
        if (EditUv) {
            if (originalmesh == null) {
                originalmesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
            }
            if (Vector3.Distance(LastUv, UvOffSet) > 0.0001f || Vector3.Distance(lastUvTile, UvTile) > 0.0001f) {

                UpdateUb();
            }
        }

    }
}
