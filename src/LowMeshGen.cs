using UnityEngine;

// mESH kISS Main Code runtime
// a simple script to reduce visual artefacts when swiching between a low poly mocel and high poly
[ExecuteInEditMode]
public class LowMeshGen : MonoBehaviour
{
    //VARIABLES
    public Mesh LowPoly;  //The LowPoly Mesh Object 
    public bool GenerateLow; //User can ping this from inspector
    public bool Restore; //Used to set back to whatever the original mesh was
    public Mesh Generated;// The final adapted mesh to be swappped into the meshFilter
    public Mesh BackUp;


    // Update is called once per frame
    void Update()
    {
        // User Pings Generate, this adapts the Low poly mesh to accommodate it's bind pose to avoid sudden jumps when swapping
        if (GenerateLow)
        {
            SkinnedMeshRenderer meshRendererTemp = this.gameObject.GetComponent<SkinnedMeshRenderer>();

            // Puts the original mesh back first, so repeated generation copies the high poly mesh
            // and not an earlier Generated one.
            if (BackUp != null)
            { 
                meshRendererTemp.sharedMesh = BackUp;
            }
            GenerateLow = false;
            Generated = new Mesh();
            // The clone keeps the original's bind poses. Only triangles, vertices, bone weights,
            // normals and uv are then replaced from LowPoly.
            Generated = Instantiate(meshRendererTemp.sharedMesh);
            Debug.Log("IN:    Tris = " + Generated.triangles.Length + " verts = " + Generated.vertices.Length + " norms = " + Generated.normals.Length + " bones = " + Generated.boneWeights.Length);
            // The earlier restore makes this the high poly original again.
            BackUp = meshRendererTemp.sharedMesh;
            Generated.triangles = new int[LowPoly.triangles.Length];
            Generated.triangles = LowPoly.triangles;
            Generated.vertices = new Vector3[LowPoly.vertexCount];
            Generated.vertices = LowPoly.vertices;

            Generated.boneWeights = LowPoly.boneWeights;
            Generated.normals = LowPoly.normals;
            Generated.uv = LowPoly.uv;
            Debug.Log("OUT:    Tris = " + Generated.triangles.Length + " verts = " + Generated.vertices.Length + " norms = " + Generated.normals.Length + " bones = " + Generated.boneWeights.Length);
            meshRendererTemp.sharedMesh = Generated;



        }
        
        // Use this to set back to whatever the original high poly mesh was
        if (Restore)
        {
            Restore = false;
            // If nothing was generated yet, BackUp is null and the renderer keeps its current
            // mesh.
            if (BackUp != null) this.gameObject.GetComponent<SkinnedMeshRenderer>().sharedMesh = BackUp;
        }
    }
}
