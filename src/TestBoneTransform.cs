/*
 * Runs in edit mode and play mode, approximating skinning on the CPU with one bone per vertex.
 * Setting GatherMeshData captures, for each SkinnedMeshRenderer, a baked mesh, its vertices in
 * world space, its bone weights and every bone's world position and axes at that moment. Each
 * later Update expresses every vertex in the captured frame of its boneIndex0 bone through
 * GetLocalVertDirection and rebuilds it from that bone's current position and axes, so all other
 * weights are ignored. The result is written back into the baked mesh and drawn once per shared
 * material.
 */
using UnityEngine;
[ExecuteInEditMode]
public class TestBoneTransform : MonoBehaviour
{
    [System.Serializable]
    public class BoneVert
    {
        public Vector3 StartLocalPosition;
        public Vector3 StartLocalForward;
        public Vector3 StartLocalUp;
        public Vector3 StartLocalRight;
    }
    [System.Serializable]
    public class MeshInfo
    {
        public Mesh BakeMesh;
        public BoneVert[] BoneStart;
        public Vector3[] Verts;
        public Vector3[] VertsLocal;
        public Vector3[] VertsSkin;
        public BoneWeight[] BoneWeights;
        public Transform[] Bones;
    }
    public bool GatherMeshData = false;
    public SkinnedMeshRenderer[] Meshes;
    public MeshInfo[] BakeMeshes;
    void Start()
    {
        
    }
    /// <summary>
    /// Projects the offset from the bone onto its right, up and forward axes to give x, y and z;
    /// with orthonormal axes GetLocalVertPosition inverts it. Example: a bone at (0,1,0) with
    /// world-aligned axes and vertex (2,3,0) gives (2,2,0), and rebuilt at the bone moved to
    /// (5,1,0) it becomes (7,3,0).
    /// </summary>
    public static Vector3 GetLocalVertDirection(Vector3 Vert, Vector3 BonePosition, Vector3 BoneForward, Vector3 BoneRight, Vector3 BoneUp)
    {
        dir = Vert-BonePosition;
        return new Vector3(Vector3.Dot(dir,BoneRight), Vector3.Dot(dir,BoneUp), Vector3.Dot(dir, BoneForward));
    }
    public static Vector3 GetLocalVertPosition(Vector3 VertLocal, Vector3 BonePosition, Vector3 BoneForward, Vector3 BoneRight, Vector3 BoneUp)
    {
        return BonePosition + BoneForward*VertLocal.z+ BoneRight * VertLocal.x+ BoneUp * VertLocal.y;
    }
    static Vector3 dir;
    private void Update()
    {
        if (GatherMeshData) 
        {
            BakeMeshes = new MeshInfo[Meshes.Length];
            GatherMeshData = false;
            for (int i = 0; i < Meshes.Length; i++) 
            {
                // Resetting the local transform before baking means the baked vertices carry no
                // extra local offset, rotation or scale from this renderer.
                Meshes[i].transform.localPosition = Vector3.zero;
                Meshes[i].transform.localScale = Vector3.one;
                Meshes[i].transform.localRotation = Quaternion.identity;
                //put bakemesh, verts, local verts, bone weights/.bones
                Mesh m = new Mesh();
                BakeMeshes[i] = new MeshInfo();
                Meshes[i].BakeMesh(m);
                BakeMeshes[i].Verts = m.vertices;
                for (int v = 0; v < BakeMeshes[i].Verts.Length; v++)
                    BakeMeshes[i].Verts[v] = Meshes[i].transform.position + Meshes[i].transform.rotation * BakeMeshes[i].Verts[v];
                BakeMeshes[i].VertsLocal = new Vector3[m.vertices.Length];
                BakeMeshes[i].BoneWeights = Meshes[i].sharedMesh.boneWeights;
                Debug.Log("bone weight count " + Meshes[i].sharedMesh.boneWeights.Length);
                BakeMeshes[i].Bones = Meshes[i].bones;
                BakeMeshes[i].BoneStart = new BoneVert[Meshes[i].bones.Length];
                for (int b = 0; b < Meshes[i].bones.Length; b++) 
                {
                    BakeMeshes[i].BoneStart[b] = new BoneVert();
                    Transform t = Meshes[i].bones[b].parent;
                    // Bone position and axes are read in world space, matching the space of Verts.
                    BakeMeshes[i].BoneStart[b].StartLocalPosition = Meshes[i].bones[b].position;
                    BakeMeshes[i].BoneStart[b].StartLocalForward = Meshes[i].bones[b].forward;
                    BakeMeshes[i].BoneStart[b].StartLocalUp = Meshes[i].bones[b].up;
                    BakeMeshes[i].BoneStart[b].StartLocalRight = Meshes[i].bones[b].right;
                }
                BakeMeshes[i].BakeMesh = m;
            }
        }
        Vector3 pos = transform.position+Vector3.right;
        Quaternion rot = transform.rotation;
        // Skinning runs only once BakeMeshes has an entry for each renderer, as it does after a
        // capture.
        if (BakeMeshes.Length >= Meshes.Length) 
        {
            for (int i = 0; i < Meshes.Length; i++)
            {
                if (BakeMeshes[i].VertsSkin == null)
                    BakeMeshes[i].VertsSkin = new Vector3[BakeMeshes[i].Verts.Length];
                else if (BakeMeshes[i].VertsSkin.Length != BakeMeshes[i].Verts.Length)
                    BakeMeshes[i].VertsSkin = new Vector3[BakeMeshes[i].Verts.Length];
                Vector3 vl;
                
                for (int v = 0; v < BakeMeshes[i].Verts.Length; v++) 
                {
                    // Each vertex follows only its first-weight bone: its coordinates against the
                    // captured pose are rebuilt from that bone's current position and axes.
                    vl = GetLocalVertDirection(BakeMeshes[i].Verts[v], BakeMeshes[i].BoneStart[BakeMeshes[i].BoneWeights[v].boneIndex0].StartLocalPosition,
                        BakeMeshes[i].BoneStart[BakeMeshes[i].BoneWeights[v].boneIndex0].StartLocalForward,
                        BakeMeshes[i].BoneStart[BakeMeshes[i].BoneWeights[v].boneIndex0].StartLocalRight,
                        BakeMeshes[i].BoneStart[BakeMeshes[i].BoneWeights[v].boneIndex0].StartLocalUp);
                    BakeMeshes[i].VertsSkin[v] = Meshes[i].bones[BakeMeshes[i].BoneWeights[v].boneIndex0].position + 
                        vl.x*Meshes[i].bones[BakeMeshes[i].BoneWeights[v].boneIndex0].right+
                        vl.y * Meshes[i].bones[BakeMeshes[i].BoneWeights[v].boneIndex0].up +
                        vl.z*Meshes[i].bones[BakeMeshes[i].BoneWeights[v].boneIndex0].forward;
                }
                // VertsSkin is sized to Verts, so the baked mesh keeps its vertex count.
                BakeMeshes[i].BakeMesh.vertices = BakeMeshes[i].VertsSkin;
                for (int mats = 0; mats < Meshes[i].sharedMaterials.Length; mats++)
                {
                    if (BakeMeshes[i].VertsSkin == null)
                        BakeMeshes[i].VertsSkin = new Vector3[BakeMeshes[i].Verts.Length];
                    else if (BakeMeshes[i].VertsSkin.Length != BakeMeshes[i].Verts.Length)
                        BakeMeshes[i].VertsSkin = new Vector3[BakeMeshes[i].Verts.Length];
                    pos = Vector3.right;
                    rot = Quaternion.identity;
                    // DrawMesh queues the mesh for the current frame only, so it is reissued every
                    // Update, placed one unit along world x with no rotation.
                    Graphics.DrawMesh(BakeMeshes[i].BakeMesh, pos, rot, Meshes[i].sharedMaterials[mats], 0);
                }
            }
        }
    }
}
