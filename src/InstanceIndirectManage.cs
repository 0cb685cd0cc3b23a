/*
 * Batches instanced drawing through Graphics.DrawMeshInstancedIndirect, keeping GPU buffers per
 * material slot that persist across frames. A caller hands RenderInstanceIndirect a mesh, a matrix
 * array, a material and a count. FindMeshIndex maps the material to a slot, then the slot's next
 * matrix and argument buffers are sized and filled and the draw is issued; small counts fall back
 * to one Graphics.DrawMesh per matrix. Static per-call options such as MeshId, RenderLayer,
 * MatrixStart and ManualBuffer are reset after every call, so they must be set right before each
 * one. LateUpdate publishes and clears the frame's counters and rewinds every slot's draw index,
 * while Update mirrors inspector settings into the statics and can drive a random-matrix test
 * scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class InstanceIndirectManage : MonoBehaviour
{
    public bool ShowFps;
    public int RemoveCount;
    public bool UpdateRotation;
    public bool TestInstancing;
    public bool NormalInstance;
    public bool DrawIndividual;
    public Mesh instanceMesh;
    public Mesh instanceMesh2;
    public Mesh[] ArrayMesh;
    public Renderer TestMesh1;
    public Material[] instanceMaterial;
    public Material instanceMaterial22;
    public Material instanceMaterial2;
    public int subMeshIndex = 0;
    /// <summary>
    /// These lists are static, shared by every instance of this component and rebuilt in Start, so
    /// a second instance's Start discards the first one's lists.
    /// </summary>
    static List<ComputeBuffer> positionBuffer;
    static List<ComputeBuffer> argsBuffer;
    static List<Mesh> Meshes;
    static List<Material> Materials;
    static List<Material> MaterialsClone;
    /// <summary>
    /// One MeshProps per slot, indexed in step with Materials, Meshes and MaterialsClone.
    /// </summary>
    static List<MeshProps> meshProps;
    public List<Material> Materials2; 
    Vector3 mypos;
    public bool UpdateBuffer = true;
    Matrix4x4[] IMats;
    Matrix4x4[] IMats2;
    public int InstanceMin = 4;
    public static int FoundMeshId = 0;
    static bool cast = false;
    bool found = false;
    public bool DoChunks = true;
    public List<Matrices> AllMatss = new List<Matrices>();
    public static int instanceMin = 4;
   
    /// <summary>
    /// Largest number of matrices copied per SetData call; Update overwrites it with 65000 every
    /// frame.
    /// </summary>
    public static int chunkAmount = 1000;
    static int msh;
    public static int SubMesh = 0;
    static bool CloneMat = false;
    public static bool ManualBuffer = false;
    public static ComputeBuffer BufferOverRide;
    public static int MaterialsCloned = 0;
    public int materialsCloned = 0;
    public static int DrawCalls = 0;
    public static int BufferSets = 0;
    public static int ModelCount = 0;
    public static int MatrixCount = 0;
    public static int SavedSearches = 0;
    public static int DrawMeshCalls = 0;
    public int drawCalls = 0;
    public int bufferSets = 0;
    public int modelCount = 0;
    public int matrixCount = 0;
    public int savedSearches = 0;
    public int drawMeshCalls = 0;

    static uint[] args = new uint[5];

    public bool Render = true;
    int cachedInstanceCount = -1;
    int cachedSubMeshIndex = -1;
    public int instanceCount = 100000;
    public int instanceCount2 = 100000;


    void Start()
    {
        // The static lists outlive any one component, so the previous ones are dropped and
        // collected before new ones are built below.
        positionBuffer = null;
        argsBuffer = null;
        Meshes = null;
        MaterialsClone = null;
        meshProps = null;
        System.GC.Collect();
        instanceMin = InstanceMin;
        if (TestMesh1 != null) 
        {
            instanceMesh = TestMesh1.GetComponent<MeshFilter>().sharedMesh;
            // With no materials assigned, the renderer's shared materials are copied with
            // Instantiate, so later edits leave the renderer's own assets untouched.
            if (instanceMaterial.Length == 0)
            {
                instanceMaterial = new Material[TestMesh1.sharedMaterials.Length];
                for (int i = 0; i < TestMesh1.sharedMaterials.Length; i++) 
                {
                    instanceMaterial[i] = Instantiate(TestMesh1.sharedMaterials[i]);
                }
            }
        }
        else
        {
            instanceMaterial = new Material[1];
            instanceMaterial[0] = instanceMaterial2;
        }
        MeshId = -1;
        argsBuffer = new List<ComputeBuffer>();
        positionBuffer = new List<ComputeBuffer>();
        Materials = new List<Material>();
        Meshes = new List<Mesh>();
        MaterialsClone = new List<Material>();
        meshProps = new List<MeshProps>();
        mypos = transform.position;
        // Initial draw bounds; Update recenters them on the main camera every frame.
        bnd = new Bounds(new Vector3(0, 999f, 0), new Vector3(4000f, 4000f, 4000f));
    }
    void OnDestroy()
    {
        for (int i = 0; i < positionBuffer.Count; i++) 
        {
            positionBuffer[i].Dispose();
        }
        for (int i = 0; i < argsBuffer.Count; i++)
        {
            argsBuffer[i].Dispose();
        }
        // Each slot can own several buffer sets, one per draw made in a frame, and every one of
        // them is released here.
        for (int i = 0; i < meshProps.Count; i++) 
        {
            for (int argc = 0; argc < meshProps[i].argsBuffers.Count; argc++) 
            {
                meshProps[i].argsBuffers[argc].Dispose();
            }
            for (int argc = 0; argc < meshProps[i].positionBuffer.Count; argc++) 
            {
                meshProps[i].positionBuffer[argc].Dispose();
            }
        }
        positionBuffer = null;
        argsBuffer = null;
        Meshes = null;
        MaterialsClone = null;
        meshProps = null;
        System.GC.Collect();
    }
    /// <summary>
    /// Matches on material reference alone and returns the first slot whose material is mat; the
    /// mesh is only recorded when a new slot is made. A new slot gets arguments for submesh SubMesh
    /// with instance count 0, one args buffer, a position buffer of startCount + 100 matrices at 64
    /// bytes each (the size of a Matrix4x4) unless ManualBuffer is set, and one property block.
    /// Example: with two slots present, an unseen material returns index 2.
    /// </summary>
    static int FindMeshIndex(Mesh mesh, Material mat, int startCount)
    {
        CloneMat = false;
        //add a new instanced unique mesh if needed
        for (int i = 0; i < Materials.Count; i++) 
        {
            if (mat == Materials[i])
            {
                CloneMat = true;
                return i;
            }
        }
        {
            Meshes.Add(mesh);
            Materials.Add(mat);
            if (CloneMat)
            {
                MaterialsClone.Add(new Material(mat.shader));
                MaterialsClone[MaterialsClone.Count - 1].CopyPropertiesFromMaterial(mat);
                MaterialsCloned += 1;
                MaterialsClone[MaterialsClone.Count - 1].SetFloat("culldist", mat.GetFloat("culldist")+0.1f);
            }
            else
                MaterialsClone.Add(mat);
            uint[] args = new uint[5];
            args[0] = mesh.GetIndexCount(SubMesh);
            args[1] = 0;
            args[2] = mesh.GetIndexStart(SubMesh);
            args[3] = mesh.GetBaseVertex(SubMesh);
            MeshProps m = new MeshProps();
            m.argsBuffers = new List<ComputeBuffer>();
            // Indirect arguments are five 4-byte uints: index count, instance count, start index,
            // base vertex and start instance, the last left at 0.
            m.argsBuffers.Add(new ComputeBuffer(1, args.Length * 4, ComputeBufferType.IndirectArguments));
            m.args = args;
            m.positionBuffer = new List<ComputeBuffer>();
            if (!ManualBuffer)
            {
                m.positionBuffer.Add(new ComputeBuffer(startCount + 100, 64));
            }
            m.blk = new List<MaterialPropertyBlock>();
            m.blk.Add(new MaterialPropertyBlock());
            meshProps.Add(m);
            return Materials.Count - 1;
        }
    }
    /// <summary>
    /// Copies the static counters into the instance fields shown in the inspector, then zeroes them
    /// and rewinds every DrawCount so the next frame's draws reuse each slot's buffers from index
    /// 0. Clearing LastMat and LastBuff makes the first draw of a frame upload its matrices.
    /// </summary>
    void LateUpdate() 
    {
        LastMat = null;
        LastBuff = null;
        drawCalls = DrawCalls;
        modelCount = ModelCount;
        matrixCount = MatrixCount;
        savedSearches = SavedSearches;
        drawMeshCalls = DrawMeshCalls;
        bufferSets = BufferSets;
        SavedSearches = 0;
        BufferSets = 0;
        ModelCount = 0;
        DrawCalls = 0;
        MatrixCount = 0;
        DrawMeshCalls = 0;
        for (int i = 0; i < meshProps.Count; i++) 
        {
            meshProps[i].DrawCount = 0;
        }
    }
    public static bool stopBufferSet = false;
    public bool StopBufferSet = false;
    public static bool stopMeshData = false;
    public bool StopMeshData = false;
    public static int RenderLayer = 0;
    public static bool Disable = false;
    public bool disable = false;
    public static int MeshId = -1;
    /// <summary>
    /// Matrix array and buffer from the previous call; a repeat call with the same array rebinds
    /// LastBuff instead of uploading again.
    /// </summary>
    static Matrix4x4[] LastMat = null;
    static int LastMatStart = 0;
    static ComputeBuffer LastBuff;
    public static int MatrixStart = 0;
    public static float MinRenderDist = 0.0f;

    /// <summary>
    /// A count above instanceMin takes the indirect path; a count from 1 to instanceMin draws each
    /// matrix with Graphics.DrawMesh, casting shadows only for ShadowCastingMode.On; a count of 0
    /// or less, or Disable, draws nothing. FoundMeshId reports the slot that was drawn, or -1 when
    /// no indirect draw happened.
    /// </summary>
    public static void RenderInstanceIndirect(Mesh Mesh, Matrix4x4[] Mats, Material Mat, ShadowCastingMode Shadows, int Count)
    {
        FoundMeshId = -1;
        if (!Disable && Count > 0) 
        {
            if (Count > instanceMin)
            {
                // Keeps the upload within the array: a count of 120 with 100 matrices draws 100.
                Count = Mathf.Min(Count, Mats.Length);
                DrawCalls += 1;
                ModelCount += Count;
                // A caller that sets MeshId to a known slot skips the material search and counts a
                // saved search instead.
                if (MeshId < 0)
                {
                    msh = FindMeshIndex(Mesh, Mat, Count);
                }
                else
                {
                    SavedSearches += 1;
                    msh = MeshId;
                }
                if (!ManualBuffer) 
                {
                    // DrawCount is this slot's draw index within the frame; a second draw of the
                    // same material in one frame gets its own buffers and property block, so draws
                    // queued earlier this frame keep their data.
                    if (meshProps[msh].positionBuffer.Count < (meshProps[msh].DrawCount + 1))
                    {
                        Debug.Log("added block");
                        meshProps[msh].positionBuffer.Add(new ComputeBuffer(100+Count, 64));
                        meshProps[msh].blk.Add(new MaterialPropertyBlock());
                        meshProps[msh].argsBuffers.Add(new ComputeBuffer(1, meshProps[msh].args.Length * 4, ComputeBufferType.IndirectArguments));
                    }
                    // Grows with 1000 spare entries: a 2100-entry buffer asked to hold 5000
                    // matrices is replaced by one of 6000.
                    if (meshProps[msh].positionBuffer[meshProps[msh].DrawCount].count < Count) 
                    {
                        meshProps[msh].positionBuffer[meshProps[msh].DrawCount].Dispose();
                        meshProps[msh].positionBuffer[meshProps[msh].DrawCount] = new ComputeBuffer(1000+Count, 64);
                    }
                }
                // Arguments are refreshed on every call because a slot can be drawn with a
                // different mesh or submesh than the one it was made with.
                meshProps[msh].args[0] = Mesh.GetIndexCount(SubMesh);
                meshProps[msh].args[2] = Mesh.GetIndexStart(SubMesh);
                meshProps[msh].args[3] = Mesh.GetBaseVertex(SubMesh);
                meshProps[msh].args[1] = (uint)Count;
                meshProps[msh].argsBuffers[meshProps[msh].DrawCount].SetData(meshProps[msh].args);
                // Uploads only when Mats differs from the previous call's array and the previous
                // call's MatrixStart equals this one.
                if (!stopBufferSet && !ManualBuffer && LastMat != Mats && LastMatStart == MatrixStart)
                {
                    BufferSets += 1;
                    if (Count <= chunkAmount)
                    {
                        meshProps[msh].positionBuffer[meshProps[msh].DrawCount].SetData(Mats, 0, 0, Count);
                    }
                    else
                    {
                        // With chunkAmount 65000 and Count 150000 this makes 3 iterations at
                        // offsets 0, 65000 and 130000, copying 65000, 65000 and 20000 matrices.
                        int iterations = Mathf.CeilToInt((float)Count / (float)chunkAmount);
                        int iterator = 0;
                        for (int i = 0; i < iterations; i++)
                        {
                            iterator = i * chunkAmount;
                            meshProps[msh].positionBuffer[meshProps[msh].DrawCount].SetData(Mats, iterator, iterator, Mathf.Min(chunkAmount, Count - iterator));
                        }
                    }
                }
                // Shaders read the matrices from a buffer named positionBuffer; when no upload
                // happened, the buffer bound last time is rebound instead.
                if (LastMat != Mats && LastMatStart == MatrixStart)
                {
                    MatrixCount += Mats.Length;
                    if (!ManualBuffer)
                        meshProps[msh].blk[meshProps[msh].DrawCount].SetBuffer("positionBuffer", meshProps[msh].positionBuffer[meshProps[msh].DrawCount]);
                    else
                        meshProps[msh].blk[meshProps[msh].DrawCount].SetBuffer("positionBuffer", BufferOverRide);
                    if (!ManualBuffer)
                        LastBuff = meshProps[msh].positionBuffer[meshProps[msh].DrawCount];
                    else
                        LastBuff = BufferOverRide;
                }
                else
                {
                    if (!ManualBuffer)
                        meshProps[msh].blk[meshProps[msh].DrawCount].SetBuffer("positionBuffer", LastBuff);
                    else
                        meshProps[msh].blk[meshProps[msh].DrawCount].SetBuffer("positionBuffer", BufferOverRide);
                }
                LastMat = Mats;
                // The GPU reads the instance count from the args buffer, and culling tests only
                // the shared bounds bnd.
                Graphics.DrawMeshInstancedIndirect(Mesh, SubMesh, MaterialsClone[msh], bnd,
                    meshProps[msh].argsBuffers[meshProps[msh].DrawCount], 0, meshProps[msh].blk[meshProps[msh].DrawCount],
                    Shadows, true, RenderLayer, null, LightProbeUsage.BlendProbes);
                FoundMeshId = msh;
                meshProps[msh].DrawCount++;
            }
            else 
            {
                cast = false;
                if (Shadows == ShadowCastingMode.On)
                    cast = true;
                for (int i = 0; i < Count; i++) 
                {
                    DrawMeshCalls += 1;
                    Graphics.DrawMesh(Mesh, Mats[i], Mat, RenderLayer, null, SubMesh, null,cast, true);
                }
            }
        }
        // Per-call options revert to defaults here; LastMatStart keeps this call's MatrixStart for
        // the next call's comparison.
        MeshId = -1;
        RenderLayer = 0;
        LastMatStart = MatrixStart;
        MatrixStart = 0;
        MinRenderDist = 0.0f;
        if (ManualBuffer)
            ManualBuffer = false;
    }
    /// <summary>
    /// Pushes inspector values into the statics every frame, so inspector edits take effect on the
    /// next draw.
    /// </summary>
    void Update()
    {
        instanceMin = InstanceMin;
        Disable = disable;
        // Indirect draws are culled against this box alone, not their instances' real positions,
        // so it is kept as a 4000-unit cube around the main camera.
        bnd = new Bounds(Camera.main.transform.position + Vector3.up, new Vector3(4000, 4000, 4000));
        stopBufferSet = StopBufferSet;
        stopMeshData = StopMeshData;
        chunkAmount = 65000;
        materialsCloned = MaterialsCloned;
        Materials2 = MaterialsClone;
        if (TestInstancing)
        {
            // Re-randomises both test arrays within ±50 units per axis once per toggle.
            if (UpdateRotation) {
                UpdateRotation = false;
                Quaternion r = transform.rotation;
                for (int i = 0; i < IMats.Length; i++)
                {
                    IMats[i].SetTRS(new Vector3((UnityEngine.Random.value - 0.5f) * 100f, (UnityEngine.Random.value - 0.5f) * 100f, (UnityEngine.Random.value - 0.5f) * 100f), r, Vector3.one);
                }
                for (int i = 0; i < IMats2.Length; i++)
                {
                    IMats2[i].SetTRS(new Vector3((UnityEngine.Random.value - 0.5f) * 100f, (UnityEngine.Random.value - 0.5f) * 100f, (UnityEngine.Random.value - 0.5f) * 100f), r, Vector3.one);
                }
            }
            if (UpdateBuffer)
            {
                UpdateBuffer = false;
                UpdateBuffers();
            }
            if (Render && !NormalInstance)
            {
                for (int i = 0; i < instanceMaterial.Length; i++)
                {
                    // Material i draws ArrayMesh[i] with the matrices in AllMatss[i], and
                    // RemoveCount trims the instance count.
                    RenderInstanceIndirect(ArrayMesh[i], AllMatss[i].IMats, instanceMaterial[i], ShadowCastingMode.Off, IMats.Length-RemoveCount);
                    SubMesh = 0;
                }
            }
        }
    }
    public static Bounds bnd;
    void OnGUI()
    {
        if (ShowFps)
        {
            GUI.Label(new Rect(10, 25, 200, 30), "FPS: " + (int)(1f / Time.smoothDeltaTime));
        }
    }
    /// <summary>
    /// For each material, fills IMats with instanceCount random positions within ±500 units per
    /// axis using this object's rotation, then copies it into a new AllMatss entry; the copy keeps
    /// each entry independent, because IMats is refilled for the next material.
    /// </summary>
    void UpdateBuffers()
    {
        mypos = transform.position;

        IMats = new Matrix4x4[instanceCount];
        Quaternion r = transform.rotation;
        AllMatss = new List<Matrices>();
        for (int b = 0; b < instanceMaterial.Length; b++)
        {
            for (int i = 0; i < instanceCount; i++)
            {
                IMats[i] = new Matrix4x4();

                IMats[i].SetTRS(new Vector3((UnityEngine.Random.value - 0.5f) * 1000f, (UnityEngine.Random.value - 0.5f) * 1000f, (UnityEngine.Random.value - 0.5f) * 1000f), r, Vector3.one);
            }
            AllMatss.Add(new Matrices());
            AllMatss[AllMatss.Count - 1].IMats = new Matrix4x4[IMats.Length];
            System.Array.Copy(IMats, AllMatss[AllMatss.Count - 1].IMats, IMats.Length);
            IMats2 = new Matrix4x4[instanceCount2];
            for (int i = 0; i < instanceCount2; i++)
            {
                IMats2[i] = new Matrix4x4();
                IMats2[i].SetTRS(new Vector3((UnityEngine.Random.value - 0.5f) * 1000f, (UnityEngine.Random.value - 0.5f) * 1000f, (UnityEngine.Random.value - 0.5f) * 1000f), r, Vector3.one);
            }
        }

        cachedInstanceCount = instanceCount;
        cachedSubMeshIndex = subMeshIndex;
    }

    private void OnDisable()
    {
    }
    /// <summary>
    /// Wraps one matrix array so a list can hold one per material.
    /// </summary>
    public class Matrices 
    {
        public Matrix4x4[] IMats;
    }
    /// <summary>
    /// Per-slot GPU state; the three lists grow together, one entry per draw in a frame, and
    /// DrawCount selects the entry in use.
    /// </summary>
    class MeshProps 
    {
        public uint[] args;
        public int DrawCount;
        public List<ComputeBuffer> argsBuffers;
        public List<ComputeBuffer> positionBuffer;
        public List<MaterialPropertyBlock> blk;
    }
}
