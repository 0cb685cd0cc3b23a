/*
 * Draws terrain trees as camera-facing quads that use the terrain material's main texture. Start
 * checks its inputs, builds the material and a unit quad. LateUpdate then draws one quad for every
 * tree at least 50 units from the main camera.
 */
using UnityEngine;

public class CustomBillboardRenderer : MonoBehaviour
{
    public Terrain terrain;
    public Shader billboardShader;

    Mesh quadMesh;
    Material billboardMaterial;
    Texture billboardAtlas;

    void Start()
    {
        // Without both references the component switches itself off and draws nothing.
        if (!terrain || !billboardShader)
        {
            Debug.LogError("Assign Terrain and Billboard Shader.");
            enabled = false;
            return;
        }

        ExtractBillboardMaterial();
        quadMesh = GenerateQuad();
    }

    void LateUpdate()
    {
        Camera cam = Camera.main;
        if (!cam) return;

        TreeInstance[] trees = terrain.terrainData.treeInstances;
        Vector3 terrainPos = terrain.transform.position;
        Vector3 terrainSize = terrain.terrainData.size;

        foreach (TreeInstance tree in trees)
        {
            // Tree positions are stored as 0-1 fractions of the terrain; e.g. (0.5, 0, 0.25) on a
            // 1000 by 1000 terrain lands 500 and 250 units from its corner.
            Vector3 worldPos = Vector3.Scale(tree.position, terrainSize) + terrainPos;

            // 2500 is 50 squared, so only trees 50 or more units away are drawn; nearer ones are
            // skipped.
            if (!((cam.transform.position - worldPos).sqrMagnitude < 2500f))
            {
                // Turns each quad to face the same way as the camera and scales it by the tree's
                // height scale.
                Matrix4x4 matrix = Matrix4x4.TRS(
                    worldPos,
                    Quaternion.LookRotation(cam.transform.forward),
                    Vector3.one * tree.heightScale
                );

                Graphics.DrawMesh(
                    quadMesh,
                    matrix,
                    billboardMaterial,
                    0, cam, 0, null, UnityEngine.Rendering.ShadowCastingMode.Off,
                    receiveShadows: false
                );
            }
        }
    }

    void ExtractBillboardMaterial()
    {
        // Falls back to a new material on Unity's built-in billboard tree shader when the terrain
        // has none.
        Material terrainMat = terrain.materialTemplate;
        if (terrainMat == null)
        {
            terrainMat = new Material(Shader.Find("Hidden/TerrainEngine/BillboardTree"));
            Debug.LogWarning("Terrain had no material assigned; using default.");
        }

        billboardAtlas = terrainMat.GetTexture("_MainTex");
        // Disables the component when no texture is found, since nothing could be drawn.
        if (!billboardAtlas)
        {
            Debug.LogError("Could not find billboard atlas texture.");
            enabled = false;
            return;
        }

        billboardMaterial = new Material(billboardShader);
        billboardMaterial.SetTexture("_MainTex", billboardAtlas);
    }

    /// <summary>
    /// The quad is 1 unit wide and 1 high, with its pivot at the bottom centre so it stands on the
    /// tree's base point.
    /// </summary>
    Mesh GenerateQuad()
    {
        Mesh mesh = new Mesh();
        mesh.vertices = new Vector3[] {
            new Vector3(-0.5f, 0f, 0f),
            new Vector3(0.5f, 0f, 0f),
            new Vector3(-0.5f, 1f, 0f),
            new Vector3(0.5f, 1f, 0f)
        };
        mesh.uv = new Vector2[] {
            new Vector2(0f, 0f), new Vector2(1f, 0f),
            new Vector2(0f, 1f), new Vector2(1f, 1f)
        };
        mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
        mesh.RecalculateNormals();
        return mesh;
    }
}
