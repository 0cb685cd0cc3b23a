/*
 * Draws many copies of meshes cheaply by collecting, per registered material, a list of
 * mesh-plus-transform entries during Update and merging them into one mesh that LateUpdate draws.
 * The registry AllRenders is static, so every instance shares it; RegisterRender returns the list
 * index that RenderMesh then takes as its id. RegisterRender must run before any RenderMesh call
 * for that id, and submissions only appear after the following LateUpdate, which also empties the
 * lists. This component also places TestCount copies of its test mesh at random points and submits
 * them every frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshManualInstance : MonoBehaviour
{
    [System.Serializable]
    public class RenderClass
    {
        public Material mat;
        public CombineInstance[] InstanceList;
        public CombineInstance[] InstanceFinal;
        public Mesh GeneratedMesh;
        public int RenderCount;
    }

    public Renderer TestRender;
    Mesh msh;
    int myrender;

    public static List<RenderClass> AllRenders;

    public bool StopCombine;
    static RenderClass tmprender;
    static Matrix4x4 tempmat;
    static Vector3 scl;

    public int TestCount = 100;

    Matrix4x4 zer;

    Vector3[] Positions;

    void Start()
    {

        Positions = new Vector3[TestCount];
        var cpos = transform.position;
        for (int i = 0; i < TestCount; i++)
        {
            // Each position lies within 50 units of this object on every axis.
            Positions[i] = cpos + new Vector3((Random.value - 0.5f) * 100f, (Random.value - 0.5f) * 100f, (Random.value - 0.5f) * 100f);
        }
        scl = new Vector3(1, 1, 1);
        zer = new Matrix4x4();
        zer.SetTRS(Vector3.zero, Quaternion.identity, scl);

        if (TestRender != null)
        {
            var mi = new RenderClass();
            msh = TestRender.GetComponent<MeshFilter>().sharedMesh;
            myrender = RegisterRender(TestRender.sharedMaterial);
        }

    }

    public static int RegisterRender(Material mat)
    {
        if (AllRenders == null)
        {
            AllRenders = new List<RenderClass>();
        }

        var ml = new RenderClass();
        ml.mat = mat;

        // Caps what one material can take between two LateUpdate calls at 100000 entries; the
        // UInt32 index format lets the merged mesh exceed 65535 vertices.
        ml.InstanceList = new CombineInstance[100000];
        ml.GeneratedMesh = new Mesh();
        ml.GeneratedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        

        AllRenders.Add(ml);

        // Entries are only ever appended, so this index stays the id for this material.
        return AllRenders.Count - 1;

    }

    void Update()
    {
        Quaternion rot = Quaternion.identity;

        for (int i = 0; i < TestCount; i++)
        {
            RenderMesh(myrender, msh, Positions[i], rot, 0);
        }


    }


    void LateUpdate()
    {
        Quaternion rot = Quaternion.identity;

        for (int i = 0; i < AllRenders.Count; i++)
        {
            if (AllRenders[i].RenderCount > 0)
            {

                // Only the filled prefix is copied, because CombineMeshes takes the whole array it
                // is given.
                AllRenders[i].InstanceFinal = new CombineInstance[AllRenders[i].RenderCount];
                System.Array.Copy(AllRenders[i].InstanceList, AllRenders[i].InstanceFinal, AllRenders[i].RenderCount);
                if (!StopCombine)
                {
                    AllRenders[i].GeneratedMesh.CombineMeshes(AllRenders[i].InstanceFinal);
                }
                // Drawn at the origin with identity rotation because each entry's transform is
                // already baked into the merged vertices; with StopCombine set, the last merged
                // mesh is drawn again unchanged.
                Graphics.DrawMesh(AllRenders[i].GeneratedMesh, Vector3.zero, rot, AllRenders[i].mat, 0, null, 0, null, false);
                // Resetting the count lets the next frame's submissions overwrite the list from
                // index 0.
                AllRenders[i].RenderCount = 0;

            }
        }

    }


    public static void RenderMesh(int RenderId, Mesh mesh, Vector3 position, Quaternion rotation, int submesh)
    {
        // The shared scale set to one in Start is applied, so every copy keeps its mesh's own
        // size.
        tempmat.SetTRS(position, rotation, scl);

        tmprender = AllRenders[RenderId];

        tmprender.InstanceList[tmprender.RenderCount].mesh = mesh;
        tmprender.InstanceList[tmprender.RenderCount].transform = tempmat;
        tmprender.InstanceList[tmprender.RenderCount].subMeshIndex = submesh;

        tmprender.RenderCount++;
    }

}
