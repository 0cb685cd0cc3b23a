using UnityEngine;

/// <summary>
/// Keeps the local collision plane (ThreadManager's "Local collision") on the ground under
/// ObjectFollow. The ground lives on the GPU as NavGrid's height texture, so the plane asks NavGrid
/// for the block of cells around the followed object (UpdateGridArea, then GetGridSection). NavGrid
/// reads the heights back in its LateUpdate, and on the next frame the plane turns them into a
/// height-field mesh for its collider, one vertex a cell. A new block is asked for when the object
/// crosses into another cell, and every half second for ground that changed under it.
/// </summary>
public class TestGridToCpu : MonoBehaviour
{
    public Transform ObjectFollow;

    // Cells a side of the block: 16 x 16 cells cover 15 x 15 units.
    const int Res = 16;
    const float RefreshTime = 0.5f;

    Mesh mesh;
    MeshCollider meshCollider;
    Vector2 corner;
    bool pending;
    int requestFrame;
    float sinceRequest;
    bool built;

    void Awake()
    {
        mesh = new Mesh();
        mesh.name = "Local collision";
        meshCollider = GetComponent<MeshCollider>();
        if (meshCollider == null)
        {
            meshCollider = gameObject.AddComponent<MeshCollider>();
        }
        // The plane is for collision only.
        Renderer rend = GetComponent<Renderer>();
        if (rend != null)
        {
            rend.enabled = false;
        }
    }

    void Update()
    {
        if (ObjectFollow == null || NavGrid.navGpu == null || NavGrid.GroundDepthTex == null)
        {
            return;
        }
        // NavGrid read the block back in the LateUpdate of the frame it was asked for.
        if (pending && Time.frameCount > requestFrame)
        {
            pending = false;
            if (NavGrid.GhReturn != null && NavGrid.GhReturn.Length == Res * Res)
            {
                Build(NavGrid.GhReturn);
            }
        }
        sinceRequest += Time.deltaTime;
        Vector3 pos = ObjectFollow.position;
        Vector2 wanted = new Vector2(Mathf.RoundToInt(pos.x) - Res / 2, Mathf.RoundToInt(pos.z) - Res / 2);
        if (!pending && (!built || wanted != corner || sinceRequest >= RefreshTime))
        {
            corner = wanted;
            NavGrid.UpdateGridArea(new Vector2(corner.x - NavGrid.gpos.x, corner.y - NavGrid.gpos.z), new Vector2(Res, Res));
            NavGrid.GetGridSection(Res, corner);
            pending = true;
            requestFrame = Time.frameCount;
            sinceRequest = 0;
        }
    }

    /// <summary>
    /// Heights come in rows of Res cells along x, one row a step along z, starting at the corner.
    /// </summary>
    void Build(float[] heights)
    {
        Vector3[] verts = new Vector3[Res * Res];
        for (int i = 0; i < verts.Length; i++)
        {
            verts[i] = new Vector3(i % Res, heights[i], i / Res);
        }
        int[] tris = new int[(Res - 1) * (Res - 1) * 6];
        int t = 0;
        for (int z = 0; z < Res - 1; z++)
        {
            for (int x = 0; x < Res - 1; x++)
            {
                int v = z * Res + x;
                // Clockwise seen from above, so the faces point up.
                tris[t++] = v;
                tris[t++] = v + Res;
                tris[t++] = v + Res + 1;
                tris[t++] = v;
                tris[t++] = v + Res + 1;
                tris[t++] = v + 1;
            }
        }
        mesh.triangles = new int[0];
        mesh.vertices = verts;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        transform.SetPositionAndRotation(new Vector3(corner.x, 0, corner.y), Quaternion.identity);
        transform.localScale = Vector3.one;
        // The collider is handed the mesh again so it rebuilds its shape.
        meshCollider.sharedMesh = null;
        meshCollider.sharedMesh = mesh;
        built = true;
    }

    void OnDestroy()
    {
        if (mesh != null)
        {
            Destroy(mesh);
        }
    }
}
