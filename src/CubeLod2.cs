/*
 * Bakes the HighLodModel hierarchy into packed diffuse, spec and normal atlases and remaps the
 * meshes under LowLodModel to sample them. In the editor, Update drives it: turning EditLow on
 * runs StartEdit, which rescans low renderers, renders six orthographic views, combines the low
 * meshes and assigns atlas UVs. Later moves re-run the UV step, and turning EditLow off runs
 * EndEdit. The parallel arrays rends and props, plus BoundsRatio and yres, are state those steps
 * share. In play mode, Awake clones the high model's materials and Start registers with
 * LodManager.AllCubes and fills indirect draw arguments.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Lets Update run in the editor, where all baking and UV editing happens.
/// </summary>
[ExecuteInEditMode]
public class CubeLod2 : MonoBehaviour
{
    /// <summary>
    /// Sent as the shader value "fdst" to LodMat and to every high-model material in Start.
    /// </summary>
    public float CubeLodStartRenderDistance = 50f;
    public float MaxDrawDistance = 5000;
    public bool EditLow = false;
    public GameObject HighLodModel;
    public Transform LowLodModel;
    /// <summary>
    /// Atlas width in pixels, and also the side length of the top and bottom bands; each of the
    /// four side bands is Resolution by yres.
    /// </summary>
    public int Resolution = 256;
    /// <summary>
    /// Captures render at Resolution*UpScale and are read back from a smaller mip level; with 4,
    /// mip round(sqrt(4)) = 2 is a quarter size, matching width / UpScale.
    /// </summary>
    public int UpScale = 4;
    public float BoundsRatio;
    /// <summary>
    /// Used as both width and depth, so the bounds and the captures treat the XZ footprint as
    /// square.
    /// </summary>
    public float ObjectBoundsX = 10;
    public float ObjectBoundsY = 10;
    /// <summary>
    /// Offset of the bounds centre from this transform's position.
    /// </summary>
    public Vector3 OffSet;
    /// <summary>
    /// Clear color for diffuse captures only; spec clears to black and normal captures clear to
    /// flat blue.
    /// </summary>
    public Color BackGroundCol;
    /// <summary>
    /// Built at the end of RenderTextures from all low meshes; Start reads its index data for the
    /// indirect arguments.
    /// </summary>
    public Mesh GeneratedMesh;
    [HideInInspector]
    public bool StartedEdit;
    public Texture2D tex;
    public Texture2D norm;
    public Texture2D spec;
    public Material LodMat;
    /// <summary>
    /// rends and props are parallel: index a of each refers to the same low-LOD object, and
    /// CheckForLodObjects rebuilds both together.
    /// </summary>
    public Renderer[] rends;
    public ModelProps[] props;
    /// <summary>
    /// Capture target; RenderTextures replaces it with a square texture for the top and bottom
    /// views.
    /// </summary>
    public RenderTexture rend;
    GameObject cam;
    Shader colshader;
    Shader specshader;
    Shader normshader;
    /// <summary>
    /// When set, Update rescans LowLodModel; Update also sets it when a props entry has become
    /// null.
    /// </summary>
    public bool CheckNewLowLodObjects = false;
    [HideInInspector]
    public bool UpdateCubes = false;
    [HideInInspector]
    public int ChildCount;
    [HideInInspector]
    private bool CountMiss = false;
    public static bool MovingVert = false;
    /// <summary>
    /// Rows per side band, ceil(Resolution / BoundsRatio), set only when editing starts;
    /// GenerateCam and RenderTextures depend on it. Resolution 256 with bounds 10 by 20 gives ratio
    /// 0.5 and yres 512.
    /// </summary>
    int yres;
    public int HighTriangleCount;
    public int LowTriangleCount;
    /// <summary>
    /// Encoded color of an unperturbed tangent-space normal; ComparNormal blends toward it.
    /// </summary>
    Color flatnorm = new Color(0.5f, 0.5f, 1, 0);
    public List<Matrix4x4> AllRenders;
    public ComputeBuffer MatBuff;
    public ComputeBuffer ArgBuff;
    /// <summary>
    /// Five indirect draw values: index count, instance count, start index, base vertex, start
    /// instance; the 20-byte stride of ArgBuff is 5 * 4 bytes.
    /// </summary>
    public uint[] args;
    public int RendersUsing;
    float dstt;
    public Texture2D NoiseFade;
    [HideInInspector]
    public float OverLap;
    [HideInInspector]
    public float MaxRenderDist;
    /// <summary>
    /// Parallel with ClonedMats: ClonedMats[a] is the clone made from OldMats[a].
    /// </summary>
    public List<Material> OldMats;
    [HideInInspector]
    public List<Material> ClonedMats;

    /// <summary>
    /// Static queue of LodObjects waiting to be linked; each CubeLod2's Update claims entries whose
    /// CubeLodName equals its transform name.
    /// </summary>
    public static List<LodObject> FindCubeLod;

    /// <summary>
    /// Creates the shared list on first use, so callers may enqueue before any CubeLod2 exists.
    /// </summary>
    public static void findCubeLod(LodObject ob)
    {
        if (FindCubeLod == null)
        {
            FindCubeLod = new List<LodObject>();
        }

        FindCubeLod.Add(ob);
    }


    /// <summary>
    /// Linear search by reference; -1 means the material has no clone yet.
    /// </summary>
    int matchingmat(Material mat)
    {
        for (int a = 0; a < OldMats.Count; a++)
        {
            if (OldMats[a] == mat)
            {
                return a;
            }
        }
        return -1;
    }

    /// <summary>
    /// Replaces each renderer's materials with clones, sharing one clone per distinct source
    /// material; null slots stay null at their index, so slot count is kept. Needs OldMats and
    /// ClonedMats already created.
    /// </summary>
    public void GetClonedMaterials(ref Renderer[] rends)
    {
        for (int a = 0; a < rends.Length; a++)
        {
            Material[] mats = new Material[rends[a].sharedMaterials.Length];
            for (int b = 0; b < rends[a].sharedMaterials.Length; b++)
            {
                
                if (rends[a].sharedMaterials[b] != null)
                {                 
                    // chck is a field used only as a scratch index here.
                    chck = matchingmat(rends[a].sharedMaterials[b]);
                    if (chck >= 0)
                    {
                        mats[b] = ClonedMats[chck];
                    }
                    else
                    {
                        OldMats.Add(rends[a].sharedMaterials[b]);
                        ClonedMats.Add(Instantiate(rends[a].sharedMaterials[b]));
                        mats[b] = ClonedMats[ClonedMats.Count - 1];
                    }

                }
                 
            }
            // The whole array is assigned because the sharedMaterials getter returns a copy.
            rends[a].sharedMaterials = mats;
        }
    }
    int chck;
    /// <summary>
    /// In play mode the high model is hidden and its materials are swapped for clones, so later
    /// "fdst" changes touch the clones and not the material assets.
    /// </summary>
    private void Awake()
    {
        if (Application.isPlaying)
        {
            HighLodModel.SetActive(false);
            Renderer[] tmprends = HighLodModel.transform.GetComponentsInChildren<Renderer>(true);

            OldMats = new List<Material>();
            ClonedMats = new List<Material>();

            #region GetClonedMaterials


            // Unlike GetClonedMaterials, a null slot is logged and dropped here, so that renderer
            // ends up with fewer materials than before.
            for (int a = 0; a < tmprends.Length; a++)
            {
                List<Material> mats = new List<Material>();
                for (int b = 0; b < tmprends[a].sharedMaterials.Length; b++)
                {
                    if (!OldMats.Contains(tmprends[a].sharedMaterials[b]))
                    {
                        if (tmprends[a].sharedMaterials[b] != null)
                        {
                            OldMats.Add(tmprends[a].sharedMaterials[b]);
                            ClonedMats.Add(Instantiate(tmprends[a].sharedMaterials[b]));
                            mats.Add(ClonedMats[ClonedMats.Count - 1]);
                        }
                        else
                        {
                            Debug.Log("THERE ARE MISSING MATERIALS ON CUBELOD? " + tmprends[a].transform.name + " Parent: " + transform.name);
                        }
                    }
                    else
                    {
                        // Reuses the clone already made for this source material.
                        mats.Add(ClonedMats[OldMats.IndexOf(tmprends[a].sharedMaterials[b])]);
                    }

                }
                tmprends[a].sharedMaterials = mats.ToArray();
            }
            #endregion
        }
    }
    // Use this for initialization
    private void Start()
    {
        flatnorm = new Color(0.5f, 0.5f, 1, 0);

        if (Application.isPlaying)
        {
            // OverLap is the larger of the two bound sizes.
            OverLap = Mathf.Max(ObjectBoundsX, ObjectBoundsY);
            AllRenders = new List<Matrix4x4>();
            LodManager.AllCubes.Add(this);
            args = new uint[5];
            args[0] = GeneratedMesh.GetIndexCount(0);
            args[2] = GeneratedMesh.GetIndexStart(0);
            args[3] = GeneratedMesh.GetBaseVertex(0);
            // Instance count starts at zero.
            args[1] = 0;
            ArgBuff = new ComputeBuffer(1, 20, ComputeBufferType.IndirectArguments);
            LodMat.SetFloat("fdst", CubeLodStartRenderDistance);
            // Awake ran first, so these are the cloned materials.
            Renderer[] tmprends = HighLodModel.transform.GetComponentsInChildren<Renderer>(true);
            for (int a = 0; a < tmprends.Length; a++)
            {
                for (int b = 0; b < tmprends[a].sharedMaterials.Length; b++)
                {
                    tmprends[a].sharedMaterials[b].SetFloat("fdst", CubeLodStartRenderDistance);
                }
            }
        }


      
    }

    /// <summary>
    /// Releases the compute buffers; nulling them makes a repeated call skip the Dispose.
    /// </summary>
    void OnDestroy()
    {
        if (MatBuff != null)
        {
            MatBuff.Dispose();
        }
        if (ArgBuff != null)
        {
            ArgBuff.Dispose();
        }
        MatBuff = null;
        ArgBuff = null;
    }
    /// <summary>
    /// On disable, LodMat gets "fdst" 0 and the high-model materials get 9999.
    /// </summary>
    void OnDisable()
    {
        if (Application.isPlaying)
        {
            LodMat.SetFloat("fdst", 0f);
            Renderer[] tmprends = HighLodModel.transform.GetComponentsInChildren<Renderer>(true);
            for (int a = 0; a < tmprends.Length; a++)
            {
                for (int b = 0; b < tmprends[a].sharedMaterials.Length; b++)
                {
                    tmprends[a].sharedMaterials[b].SetFloat("fdst", 9999f);
                }
            }
        }
    }
    /// <summary>
    /// Sets the global "noiset" texture for every shader, in edit and play mode alike.
    /// </summary>
    void OnEnable()
    {
        if (NoiseFade != null)
        {
            Shader.SetGlobalTexture("noiset", NoiseFade);
        }
    }

    /// <summary>
    /// Draws the bake bounds; depth uses ObjectBoundsX, matching the square footprint.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position + OffSet, new Vector3(ObjectBoundsX, ObjectBoundsY, ObjectBoundsX));
    }

    void LateUpdate()
    {
      

    }

    void Update()
    {

        // Links waiting LodObjects to this instance; a-- keeps the loop from skipping the entry
        // that shifts into the removed slot.
        if (FindCubeLod != null)
        {
            if (FindCubeLod.Count > 0)
            {
                for (int a = 0; a < FindCubeLod.Count; a++)
                {
                    if (FindCubeLod[a].CubeLodName == transform.name)
                    {
                        FindCubeLod[a].CubeLod = this;
                        FindCubeLod.RemoveAt(a);
                        a--;
                    }
                }
            }
        }

        if (EditLow)
        {
            // One-time setup on the first edit frame.
            if (!StartedEdit)
            {
                MeshFilter[] tmp = HighLodModel.transform.GetComponentsInChildren<MeshFilter>();
                HighTriangleCount = 0;
                for (int a = 0; a < tmp.Length; a++)
                {
                    // Counts triangles of active child meshes only, as inactive children are
                    // excluded.
                    HighTriangleCount += tmp[a].sharedMesh.triangles.Length / 3;
                }

                // BoundsRatio and yres must be set before StartEdit, since capture and atlas sizes
                // come from them.
                BoundsRatio = ObjectBoundsX / ObjectBoundsY;
                yres = Mathf.CeilToInt(Resolution / BoundsRatio);
                UpdateCubes = false;
                CheckNewLowLodObjects = false;
                StartedEdit = true;
                StartEdit();
            }

            // A child count change resets every current prop, and CountMiss forces a rescan this
            // frame.
            if (ChildCount != LowLodModel.childCount)
            {
                ChildCount = LowLodModel.childCount;
                CountMiss = true;
                for (int a = 0; a < props.Length; a++)
                {
                    if (props[a] != null)
                    {
                        props[a].Reset();
                    }
                }
            }
            // Flags are cleared before the rescan, so one rescan handles all pending requests.
            if (UpdateCubes == true || CheckNewLowLodObjects == true || CountMiss == true)
            {
                if (CountMiss)
                {
                    Debug.Log("child count change");
                }
                CountMiss = false;
                UpdateCubes = false;
                CheckNewLowLodObjects = false;
                CheckForLodObjects();
            }

            for (int a = 0; a < props.Length; a++)
            {
                if (props[a] != null)
                {


                    // Compares against the transform recorded by UpdateLowModel; UpdateVertNow
                    // forces a remap without any move.
                    if (props[a].transform.position != props[a].LastPos ||
                        props[a].transform.rotation != props[a].LastRot ||
                        props[a].transform.localScale != props[a].LastScale || props[a].UpdateVertNow == true)
                    {
                        props[a].UpdateVertNow = false;
                        UpdateLowModel(props[a]);
                    }

                }
                else
                {
                    // A null entry means the object is gone; the list is rebuilt next frame.
                    CheckNewLowLodObjects = true;
                }

            }

        }
        else
        {
            if (StartedEdit == true)
            {
                StartedEdit = false;
                EndEdit();
            }
        }
    }

    /// <summary>
    /// Records the current transform, then gives each vertex an atlas UV chosen by the dominant
    /// axis of its world normal and taken from its world position within the bounds.
    /// </summary>
    void UpdateLowModel(ModelProps model)
    {
        model.LastPos = model.transform.position;
        model.LastRot = model.transform.rotation;
        model.LastScale = model.transform.localScale;
        Vector3 pos = transform.position + OffSet;
        // b is the bottom of the bounds, l and r its left and right x, f its minimum z.
        float b = pos.y - (ObjectBoundsY / 2);

        float r1 = ObjectBoundsY / 2;

        float l = pos.x - (ObjectBoundsX / 2);
        float r = pos.x + (ObjectBoundsX / 2);
        float f = pos.z - (ObjectBoundsX / 2);
        float b1 = ObjectBoundsX / 2;


        // up is a side band's share of atlas height and sm a top/bottom band's share; upr and us
        // are their inverses. For Resolution 256, yres 512, height 2560: up 0.2, sm 0.1.
        float sm = (float)Resolution / tex.height;
        float up = (float)yres / tex.height;
        float upr = 1.0f / up;
        float us = (float)tex.height / Resolution;

        model.GetComponent<Renderer>().sharedMaterial = LodMat;
        Vector2[] uvs = new Vector2[model.EditedMesh.uv.Length];
        Vector3[] norms = model.EditedMesh.normals;
        // World-space positions are used because the bands were captured along world axes.
        Vector3[] verts = model.EditedMesh.vertices;
        for (int a = 0; a < uvs.Length; a++)
        {

            Vector3 worldnorm = model.transform.TransformDirection(norms[a]);
            Vector3 worldvert = model.transform.TransformPoint(verts[a]);

            // The axis with the strictly largest absolute component wins; on a tie no branch runs
            // and the UV stays (0, 0).
            Vector3 normsign = worldnorm;
            normsign.x = Mathf.Abs(normsign.x);
            normsign.y = Mathf.Abs(normsign.y);
            normsign.z = Mathf.Abs(normsign.z);

           

            if (normsign.z > normsign.y && normsign.z> normsign.x)
            {
                // +z normals map to band 1, v from up to 2*up; u runs from 0 to -1 as x grows.
                if (worldnorm.z >= 0)
                {
                    uvs[a].y = ((worldvert.y - b) / ObjectBoundsY / upr) + up;
                    uvs[a].x = (l - worldvert.x) / ObjectBoundsX;
                }
                // -z normals map to band 0, v from 0 to up.
                if (worldnorm.z < 0)
                {
                    uvs[a].y = ((worldvert.y - b) / ObjectBoundsY) / upr;
                    uvs[a].x = (worldvert.x - l) / ObjectBoundsX;
                }
            }
            
            if (normsign.x > normsign.y && normsign.x > normsign.z)
            {
                // +x normals use band 2 and -x normals band 3, with u taken from depth along z.
                if (worldnorm.x >= 0)
                {
                    uvs[a].y = ((worldvert.y - b) / ObjectBoundsY / upr) + up * 2;
                    uvs[a].x = -((f - worldvert.z) / ObjectBoundsX);
                }
                if (worldnorm.x < 0)
                {
                    uvs[a].y = ((worldvert.y - b) / ObjectBoundsY / upr) + up * 3;
                    uvs[a].x = ((f - worldvert.z) / ObjectBoundsX);
                }
            }
            
            if (normsign.y > normsign.z && normsign.y > normsign.x)
            {
                // Top band: dividing depth by ObjectBoundsX*us scales 0..X to 0..sm, so v runs
                // from 4*up to 4*up+sm.
                if (worldnorm.y >= 0)
                {
                    uvs[a].y = -((f - worldvert.z) / (ObjectBoundsX * us)) + up * 4;
                    uvs[a].x = -((r - worldvert.x) / ObjectBoundsX);
                }
                if (worldnorm.y < 0)
                {
                    // Bottom band: v runs from 4*up+2*sm down to 4*up+sm as z grows.
                    uvs[a].y = ((f - worldvert.z) / (ObjectBoundsX * us)) + sm * 2 + up * 4;
                    uvs[a].x = -((r - worldvert.x) / ObjectBoundsX);
                }
            }
        }

        model.EditedMesh.uv = uvs;
    }

    /// <summary>
    /// Leaves edit mode by hiding the low model and its renderers and showing the high model.
    /// </summary>
    void EndEdit()
    {
        LowLodModel.gameObject.SetActive(false);

        for (int a = 0; a < rends.Length; a++)
        {
            rends[a].gameObject.SetActive(false);
        }

        HighLodModel.SetActive(true);
    }
    /// <summary>
    /// Resets LowLodModel's local transform so low meshes sit in the same space as the bounds. It
    /// rescans, hides low renderers so captures start from the high model, bakes, then remaps UVs.
    /// The bake needs rends and props from the rescan.
    /// </summary>
    void StartEdit()
    {

        LowLodModel.localPosition = Vector3.zero;
        LowLodModel.localRotation = Quaternion.identity;
        LowLodModel.localScale = Vector3.one;

        CheckForLodObjects();
        DisableLowLods();
        UpdateTextures();
        EnableLowLods();
        LowLodModel.gameObject.SetActive(true);
        HighLodModel.SetActive(false);
        for (int a = 0; a < props.Length; a++)
        {
            UpdateLowModel(props[a]);
        }
    }

    void EnableLowLods()
    {
        for (int a = 0; a < rends.Length; a++)
        {
            rends[a].gameObject.SetActive(true);
        }
    }
    void DisableLowLods()
    {
        for (int a = 0; a < rends.Length; a++)
        {
            rends[a].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Collects every renderer under LowLodModel, inactive ones too, and pairs each with a
    /// ModelProps.
    /// </summary>
    public void CheckForLodObjects()
    {
        rends = LowLodModel.gameObject.GetComponentsInChildren<Renderer>(true);
        props = new ModelProps[rends.Length];
        for (int a = 0; a < rends.Length; a++)
        {

            if (rends[a].gameObject.GetComponent<ModelProps>() == null)
            {
                // New objects keep their original mesh and get a clone in the MeshFilter, so UV
                // edits don't change the shared mesh; a MeshFilter is required.
                rends[a].gameObject.AddComponent<ModelProps>();

                rends[a].gameObject.GetComponent<ModelProps>().OriginalMesh = rends[a].gameObject.GetComponent<MeshFilter>().sharedMesh;
                rends[a].gameObject.GetComponent<MeshFilter>().sharedMesh = Instantiate(rends[a].gameObject.GetComponent<MeshFilter>().sharedMesh);
            }
            else
            {
                // Reset objects get a fresh clone of whatever mesh they now hold.
                if (rends[a].gameObject.GetComponent<ModelProps>().IsReset == true)
                {
                    rends[a].gameObject.GetComponent<ModelProps>().IsReset = false;
                    rends[a].gameObject.GetComponent<ModelProps>().OriginalMesh = rends[a].gameObject.GetComponent<MeshFilter>().sharedMesh;
                    rends[a].gameObject.GetComponent<MeshFilter>().sharedMesh = Instantiate(rends[a].gameObject.GetComponent<MeshFilter>().sharedMesh);
                }
            }
            props[a] = rends[a].gameObject.GetComponent<ModelProps>();

            props[a].EditedMesh = rends[a].gameObject.GetComponent<MeshFilter>().sharedMesh;
            props[a].JustStarted = true;
            // Back-reference so each ModelProps knows its owner.
            props[a].mycub = this;
        }
    }

    void UpdateTextures()
    {

        // Creates LodMat with the custom cube LOD shader if none is assigned.
        if (LodMat == null)
        {
            LodMat = new Material(Shader.Find("Custom/CubeLodStandardShader"));
        }
        HighLodModel.SetActive(true);
        // Four side bands plus two square bands; Resolution 256 and yres 512 give 512*4 + 256*2 =
        // 2560 rows.
        int height = Mathf.CeilToInt(Resolution / BoundsRatio) * 4 + Resolution * 2;

        tex = new Texture2D(Resolution, height, TextureFormat.ARGB32, true);
        norm = new Texture2D(Resolution, height, TextureFormat.ARGB32, true);
        // Spec uses RG16, so only red and green survive.
        spec = new Texture2D(Resolution, height, TextureFormat.RG16, true);

        GenerateCam();
        RenderTextures();


        LodMat.mainTexture = tex;
        // The normal atlas goes to "_BumpMapp", and "_BumpMap" is cleared.
        LodMat.SetTexture("_BumpMapp", norm);
        LodMat.SetTexture("_BumpMap", null);
        LodMat.SetTexture("_SpecMap", spec);
       
    }
    /// <summary>
    /// Renders with the diffuse replacement shader, reads the whole target, then takes the
    /// downsampled mip level.
    /// </summary>
    void TakeDiffuseSamp(ref Color[] tsamp, Camera Camcomp, ref Texture2D tmp, int up)
    {
        RenderTexture.active = rend;
        Camcomp.backgroundColor = BackGroundCol;
        Camcomp.SetReplacementShader(colshader, "RenderType");

        Camcomp.Render();
        // Recalculating mips here keeps the later mip-level GetPixels up to date.
        tmp.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0, true);
        tsamp = tmp.GetPixels(0, 0, tmp.width / UpScale, tmp.height / UpScale, Mathf.RoundToInt(Mathf.Sqrt(up)));
    }
    void TakeSpecSamp(ref Color[] ssamp, Camera Camcomp, ref Texture2D tmp, int up)
    {
        RenderTexture.active = rend;
        Camcomp.backgroundColor = Color.black;
        Camcomp.SetReplacementShader(specshader, "RenderType");
        Camcomp.Render();
        tmp.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0, true);
        ssamp = tmp.GetPixels(0, 0, tmp.width / UpScale, tmp.height / UpScale, Mathf.RoundToInt(Mathf.Sqrt(up)));
    }


    /// <summary>
    /// Makes two normal captures of the same view: first the high model, then the low model.
    /// </summary>
    void TakeNormSamp(ref Color[] nsamp, ref Color[] nsamp2, Camera Camcomp, ref Texture2D tmp, int up)
    {
        LodMat.SetFloat("cutdist", 0);
        Camcomp.backgroundColor = new Color(0.5f, 0.5f, 1, 0);
        Camcomp.SetReplacementShader(normshader, "RenderType");
        Camcomp.Render();
        tmp.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0, true);
        nsamp = tmp.GetPixels(0, 0, tmp.width / UpScale, tmp.height / UpScale, Mathf.RoundToInt(Mathf.Sqrt(up)));


        // Shows the low model and gives each renderer its own "cutdist" from its ModelProps.
        LowLodModel.gameObject.SetActive(true);
        for (int a = 0; a < rends.Length; a++)
        {
            rends[a].gameObject.SetActive(true);
        }
        for (int a = 0; a < rends.Length; a++)
        {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            block.SetFloat("cutdist", rends[a].gameObject.GetComponent<ModelProps>().cutoutDistance);
            rends[a].GetComponent<Renderer>().SetPropertyBlock(block);
        }
        // The high-model normal capture is bound as "HighNorm" on LodMat before the second render.
        tmp.Apply();
        LodMat.SetTexture("HighNorm", tmp);

        // The high model is hidden so the second capture shows only low meshes.
        HighLodModel.SetActive(false);
        Camcomp.Render();
        tmp.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0, true);
        nsamp2 = tmp.GetPixels(0, 0, tmp.width / UpScale, tmp.height / UpScale, Mathf.RoundToInt(Mathf.Sqrt(up)));

        // Restores visibility for the next view's diffuse and spec captures.
        LowLodModel.gameObject.SetActive(false);
        for (int a = 0; a < rends.Length; a++)
        {
            rends[a].gameObject.SetActive(false);
        }
        HighLodModel.SetActive(true);

    }
    Vector3 v1;
    Vector3 v2;
    /// <summary>
    /// Blends from flat toward the detailed normal by the distance between the high and low normal
    /// colors raised to 0.25. Identical normals give flat; a distance of 0.0625 gives a 0.5 blend.
    /// Alpha comes from the low capture.
    /// </summary>
    Color ComparNormal(Color NormDet, Color NormLow)
    {
        Vector3 nDet;

        nDet = new Vector3(NormDet.r, NormDet.g, NormDet.b);

        Vector3 nLow;

        nLow = new Vector3(NormLow.r, NormLow.g, NormLow.b);
        float a = 1;
        a = NormLow.a;
        flatnorm.a = a;
        NormDet.a = a;
        v1.x = NormDet.r;
        v1.y = NormDet.g;
        v1.z = NormDet.b;
        v2.x = NormLow.r;
        v2.y = NormLow.g;
        v2.z = NormLow.b;

        Color final = Color.Lerp(flatnorm, NormDet, Mathf.Pow(Vector3.Distance(v1, v2), 0.25f));
        return final;
    }

    /// <summary>
    /// Captures six views into three atlases in order: -z, +z, +x, -x sides, then top and bottom.
    /// It then builds GeneratedMesh.
    /// </summary>
    void RenderTextures()
    {
        Shader.SetGlobalVector("bcampos", cam.transform.position);

        flatnorm = new Color(0.5f, 0.5f, 1, 0);

        Vector3 pos = transform.position + OffSet;


        // Pixels per side band, which is also the pixel count GetPixels returns for one side view.
        int h = Resolution * yres;

        // Equals the pixel count of tex, so SetPixels fills the whole atlas.
        int totalx = Resolution * yres * 4 + Resolution * Resolution * 2;

        Color[] alldiff = new Color[totalx];
        Color[] allspe = new Color[totalx];
        Color[] allnrm = new Color[totalx];

        Color[] diff = new Color[h];
        Color[] specsamp = new Color[h];
        Color[] nrm = new Color[h];
        Color[] nrm2 = new Color[h];
        Camera Camcomp = cam.GetComponent<Camera>();

        Texture2D tmp = new Texture2D(Resolution * UpScale, yres * UpScale, TextureFormat.RGBAHalf, true);

        RenderTexture.active = rend;
        Camcomp.backgroundColor = BackGroundCol;
        // Mip argument for GetPixels; UpScale of 1 or less reads mip 0.
        int up = UpScale;
        if (UpScale <= 1)
        {
            up = 0;
        }
        // First view uses the placement from GenerateCam, on the -z face looking along +z.
        TakeDiffuseSamp(ref diff, Camcomp, ref tmp, up);
        TakeSpecSamp(ref specsamp, Camcomp, ref tmp, up);
        TakeNormSamp(ref nrm, ref nrm2, Camcomp, ref tmp, up);

        int off = 0;
        for (int a = 0; a < h; a++)
        {
            alldiff[a] = diff[a];
            allspe[a] = specsamp[a];
            allnrm[a] = ComparNormal(nrm[a], nrm2[a]);
        }

        float lgt = Mathf.Max(ObjectBoundsX, ObjectBoundsY);

        // Second view from the +z face looking back toward the centre.
        cam.transform.position = pos + Vector3.forward * (ObjectBoundsX / 2);
        cam.transform.forward = -Vector3.forward;
        cam.transform.LookAt(pos);
        Shader.SetGlobalVector("bcampos", cam.transform.position);

        TakeDiffuseSamp(ref diff, Camcomp, ref tmp, up);
        TakeSpecSamp(ref specsamp, Camcomp, ref tmp, up);
        TakeNormSamp(ref nrm, ref nrm2, Camcomp, ref tmp, up);


        off += h;
        for (int a = 0; a < h; a++)
        {
            alldiff[a + off] = diff[a];
            allspe[a + off] = specsamp[a];
            allnrm[a + off] = ComparNormal(nrm[a], nrm2[a]);
        }

        // Third view from the +x face.
        cam.transform.position = pos + Vector3.right * (ObjectBoundsX / 2);
        cam.transform.forward = -Vector3.right;
        cam.transform.LookAt(pos);
        Shader.SetGlobalVector("bcampos", cam.transform.position);

        TakeDiffuseSamp(ref diff, Camcomp, ref tmp, up);
        TakeSpecSamp(ref specsamp, Camcomp, ref tmp, up);
        TakeNormSamp(ref nrm, ref nrm2, Camcomp, ref tmp, up);

        off += h;
        for (int a = 0; a < h; a++)
        {
            alldiff[a + off] = diff[a];
            allspe[a + off] = specsamp[a];
            allnrm[a + off] = ComparNormal(nrm[a], nrm2[a]);
        }
        // Fourth view from the -x face.
        cam.transform.position = pos - Vector3.right * (ObjectBoundsX / 2);
        cam.transform.forward = Vector3.right;
        cam.transform.LookAt(pos);
        Shader.SetGlobalVector("bcampos", cam.transform.position);

        TakeDiffuseSamp(ref diff, Camcomp, ref tmp, up);
        TakeSpecSamp(ref specsamp, Camcomp, ref tmp, up);
        TakeNormSamp(ref nrm, ref nrm2, Camcomp, ref tmp, up);

        off += h;
        for (int a = 0; a < h; a++)
        {
            alldiff[a + off] = diff[a];
            allspe[a + off] = specsamp[a];
            allnrm[a + off] = ComparNormal(nrm[a], nrm2[a]);
        }

        cam.transform.position = pos + Vector3.up * (ObjectBoundsY / 2);

        int t = Resolution * Resolution;


        // Square target for the top and bottom; orthographic size X/2 covers X by X.
        rend = new RenderTexture(Resolution * UpScale, Resolution * UpScale, 1, RenderTextureFormat.ARGBHalf);
        rend.Create();
        Camcomp.targetTexture = rend;
        Camcomp.orthographicSize = ObjectBoundsX / 2;

        tmp = new Texture2D(Resolution * UpScale, Resolution * UpScale, TextureFormat.RGBAHalf, true);

        t = Resolution * Resolution;
        diff = new Color[t];
        nrm = new Color[t];
        nrm2 = new Color[t];
        // Pitch 90 looks straight down.
        cam.transform.eulerAngles = new Vector3(90, 0, 0);
        Shader.SetGlobalVector("bcampos", cam.transform.position);


        TakeDiffuseSamp(ref diff, Camcomp, ref tmp, up);
        TakeSpecSamp(ref specsamp, Camcomp, ref tmp, up);
        TakeNormSamp(ref nrm, ref nrm2, Camcomp, ref tmp, up);
        // off is now four side bands; h switches to the square band size.
        off += h;
        h = Resolution * Resolution;
        for (int a = 0; a < h; a++)
        {
            alldiff[a + off] = diff[a];
            allspe[a + off] = specsamp[a];
            allnrm[a + off] = ComparNormal(nrm[a], nrm2[a]);
        }
        // Bottom view from below, looking up at the centre.
        cam.transform.position = pos - Vector3.up * (ObjectBoundsY / 2);
        Shader.SetGlobalVector("bcampos", cam.transform.position);
        cam.transform.forward = Vector3.up;
        cam.transform.LookAt(pos);
        Shader.SetGlobalVector("bcampos", cam.transform.position);

        TakeDiffuseSamp(ref diff, Camcomp, ref tmp, up);
        TakeSpecSamp(ref specsamp, Camcomp, ref tmp, up);
        TakeNormSamp(ref nrm, ref nrm2, Camcomp, ref tmp, up);
        off += t;
        for (int a = 0; a < h; a++)
        {
            alldiff[a + off] = diff[a];
            allspe[a + off] = specsamp[a];
            allnrm[a + off] = ComparNormal(nrm[a], nrm2[a]);
        }
        // Bands stack from the atlas bottom in capture order, matching the v offsets in
        // UpdateLowModel.
        tex.SetPixels(alldiff);
        tex.Apply();
        spec.SetPixels(allspe);
        spec.Apply();
        norm.SetPixels(allnrm);
        norm.Apply();
        // DestroyImmediate because this runs in edit mode.
        DestroyImmediate(cam);


        CombineInstance[] combine = new CombineInstance[rends.Length];

        Vector3 lodpos = LowLodModel.transform.position;
        // Moving LowLodModel to the origin makes the combined vertices relative to its position.
        LowLodModel.transform.position = Vector3.zero;
        for (int a = 0; a < rends.Length; a++)
        {
            // uv3 is (1, 1) on every vertex of objects with CutoutDepth, otherwise (0, 0).
            Vector2 cutout = Vector2.zero;
            if(props[a].CutoutDepth==true)
            {
                cutout = new Vector2(1, 1);
            }
            props[a].EditedMesh.uv3 = new Vector2[props[a].EditedMesh.vertexCount];
            Vector2[] uvs = props[a].EditedMesh.uv3;
           for(int b=0;b< props[a].EditedMesh.vertexCount;b++)
            {
                uvs[b] = cutout;
            }
            props[a].EditedMesh.uv3 = uvs;
            combine[a].mesh = props[a].EditedMesh;
            combine[a].transform = props[a].transform.localToWorldMatrix;
            
        }
        LowLodModel.transform.position = lodpos;
        GeneratedMesh = new Mesh();
        GeneratedMesh.CombineMeshes(combine);
        LowTriangleCount = GeneratedMesh.triangles.Length / 3;

    }

    /// <summary>
    /// Creates a disabled orthographic camera aimed at the bounds and loads the three capture
    /// shaders.
    /// </summary>
    void GenerateCam()
    {
        rend = new RenderTexture(Resolution * UpScale, yres * UpScale, 1, RenderTextureFormat.ARGBHalf);

        cam = new GameObject("cubecam");

        Camera Camcomp = cam.AddComponent<Camera>();
        Camcomp.orthographic = true;
        Camcomp.nearClipPlane = 0.05f;
        // Orthographic size is the vertical half-extent; a target aspect of Resolution/yres makes
        // the width about ObjectBoundsX.
        Camcomp.orthographicSize = ObjectBoundsY / 2;
        float lgt = Mathf.Max(ObjectBoundsX, ObjectBoundsY);
        // Far plane of 1.1 times the larger bound.
        Camcomp.farClipPlane = lgt * 1.1f;
        Camcomp.transform.position = transform.position + OffSet;
        // Starts on the -z face of the bounds, looking along +z with identity rotation.
        Camcomp.transform.position -= Vector3.forward * (ObjectBoundsX / 2);
        Camcomp.targetTexture = rend;
        Camcomp.clearFlags = CameraClearFlags.SolidColor;
        Camcomp.backgroundColor = BackGroundCol;

        colshader = Shader.Find("Unlit/DiffuseCubeLod");
        specshader = Shader.Find("Unlit/SpecWrite");
        normshader = Shader.Find("Unlit/NormWrite");
        Camcomp.SetReplacementShader(colshader, "RenderType");


        // Disabled so it renders only on the explicit Render calls.
        Camcomp.enabled = false;


    }



}
