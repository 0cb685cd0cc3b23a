/*
 * Draws many copies of one skinned character on the GPU from baked data. Awake makes a disabled
 * copy of the object and gathers the bones every LOD uses. It bakes each LOD's skinned meshes into
 * static meshes that carry bone indices and weights in extra UV channels, and samples every
 * animation clip into one keyframe buffer. SpawnCharacter only counts characters and flags that
 * buffers must grow; the next Update calls AddCounts to reallocate all per-character buffers. Each
 * frame Update then dispatches LodCompute kernels 4, 0, 1 and 2, then SkinCompute kernel 0, and
 * issues one indirect instanced draw per LOD, mesh and material slot. OnDestroy releases the
 * buffers and textures.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Threading;

/// <summary>
/// One instance serves a whole crowd: per-character state lives in GPU buffers indexed by slot, not
/// in GameObjects. Awake needs a CharacterSetup3 and an Animator on the same object and SkinCompute
/// assigned; without SkinCompute, Awake does nothing.
/// </summary>
public class CharacterRenderer3 : MonoBehaviour
{
    /// <summary>
    /// Disabled copy of this GameObject made in Awake. Its renderer and setup components are
    /// destroyed. Only skinned meshes listed by LODs whose MinRenderDist is at or below zero
    /// survive, each with bound extents of 20.
    /// </summary>
    public GameObject EmptyPlayerAvatar;
    public int TotalCounedBuffAdds;
    /// <summary>
    /// When set, Update reads CountBuffMat back from the GPU every frame and logs its first value;
    /// GetData waits for the GPU to finish.
    /// </summary>
    public bool GetRenderCount;
    /// <summary>
    /// Passed to SkinCompute as the FourLegs flag each frame.
    /// </summary>
    public bool FourLegs;
    /// <summary>
    /// Sent to SkinCompute as BoneTestPos each frame while animation is not frozen.
    /// </summary>
    public Vector3 BoneMoveOffset;
    /// <summary>
    /// Euler angles; Update turns them into a quaternion and sends its x, y, z, w to SkinCompute as
    /// QuatOffset.
    /// </summary>
    public Vector3 BoneRotOffset;
    /// <summary>
    /// x and y hold the AllBoneTransforms indices of the left and right eyelid bones, or -1 when a
    /// bone is missing or not tracked; sent to SkinCompute as EyeLidIds.
    /// </summary>
    public Vector2 EyeLidIds;
    /// <summary>
    /// Sent to LodCompute as ocadd each frame.
    /// </summary>
    public float OcclusionAdd;
    /// <summary>
    /// Current blink value, sent to SkinCompute as BlinkLevel; Update lerps it between
    /// DefaultBlinkDistance and BlinkDistance during the last quarter second of blinktimer.
    /// </summary>
    public float EyeOffset;
    /// <summary>
    /// Seconds left until the next blink; Awake starts it at 5 and each finished blink re-arms it
    /// to a random 1 to 3 seconds.
    /// </summary>
    private float blinktimer;
    /// <summary>
    /// Number of LOD passes run in the latest Update, which equals the LOD count whenever
    /// LodCompute is set.
    /// </summary>
    public int LodDispatches;
    public bool TestRigRender;
    public bool DisableRender;
    int lasttestrend;
    /// <summary>
    /// Texture array of five ARGB32 slices, bres by bres, rebuilt by AddCounts on every growth;
    /// bound to SkinCompute as BoneOff and to materials as Cols.
    /// </summary>
    public RenderTexture BoneOffs;
    /// <summary>
    /// Single-channel half-float texture, bres by bres, rebuilt by AddCounts; bound to LodCompute
    /// kernels 0 and 4 as LodRenderState, and its width is sent as XRes2.
    /// </summary>
    public RenderTexture LodRenderStates;
    [HideInInspector]
    public CharacterSetup3.CharacterMesh MeshData;
    /// <summary>
    /// Position in this list is the bone index used throughout: the UV1 indices baked into meshes,
    /// the BoneBase rows and the per-keyframe rows of BoneKeysBuff. Awake rebuilds it in hierarchy
    /// order, so a tracked parent sits at a lower index than its children. Excluded bones and
    /// transforms outside this object are left out.
    /// </summary>
    public List<Transform> AllBoneTransforms;
    [HideInInspector]
    public bool HasFallAnimation;
    [HideInInspector]
    public int FallAnimId;
    [HideInInspector]
    public int TumbleAnimId;
    [HideInInspector]
    public int GetUpAnimId;
    FakeCloth fc;
    [HideInInspector]
    public int bres;
    /// <summary>
    /// Last applied ThreadManager.characterMipBias; Awake sets it to -10 so the first Update
    /// applies mip bias to every material.
    /// </summary>
    int lastmip;
    /// <summary>
    /// Raised by one on every frame that LodCompute runs and sent as CurrentLod, so kernels see a
    /// frame counter.
    /// </summary>
    int CurrentLod;
    /// <summary>
    /// Character slots the per-character buffers were last sized for, CharacterTransCount + amount
    /// in AddCounts; zero until the first growth.
    /// </summary>
    int matcount;
    public Army BaseModArmy;
    /// <summary>
    /// World-space rest pose of every tracked bone, captured in Awake with the object at the origin
    /// and uploaded to BoneBase.
    /// </summary>
    BoneData[] SkeletonBase;
    int ProcessCount;
    /// <summary>
    /// Set from ProcessCount each frame by Setanimbuffer.
    /// </summary>
    int CompleteCount;
    public bool getMemory;
    /// <summary>
    /// Holder for byte counts, one int per compute buffer field of the same name.
    /// </summary>
    [Serializable]
    public class CalculatedMemoryUsaged
    {
        public int AnimPlayInfo;
        public int BoneAnim;
        public int BoneBase;
        public int BoneKeysBuff;
        public int BonePropBuff;
        public int MatrixBuffer;
        public int MatrixCompute;
        public int PositionLerps;       
    }
    public CalculatedMemoryUsaged MemUse;
    /// <summary>
    /// One 84-byte element per character slot, laid out like AnimationInfo; recreated empty by
    /// AddCounts and bound to LodCompute kernels 0 and 4, to SkinCompute and to every drawn
    /// material.
    /// </summary>
    public ComputeBuffer AnimPlayInfo;
    /// <summary>
    /// MaxBoneAnimators × TotalBones elements of 48 bytes, the size of BoneData; bound to
    /// SkinCompute as AllSkeletons and to materials as BoneAnim.
    /// </summary>
    public ComputeBuffer BoneAnim;
    /// <summary>
    /// One BoneData per bone holding the rest pose from Awake; bound to every drawn material.
    /// </summary>
    public ComputeBuffer BoneBase;
    /// <summary>
    /// Baked keyframes: TotalKeyFrames × TotalBones BoneProps of 100 bytes each, clip after clip;
    /// SkinCompute reads it as AnimTest and materials as BoneAnimReel.
    /// </summary>
    public ComputeBuffer BoneKeysBuff;
    /// <summary>
    /// Sized in Awake to one 52-byte element per bone.
    /// </summary>
    public ComputeBuffer BonePropBuff;
    /// <summary>
    /// One 64-byte matrix per character slot, resized with the others in AddCounts; bound as Mats
    /// to LodCompute kernel 0 and to SkinCompute.
    /// </summary>
    public ComputeBuffer MatrixBuffer;
    /// <summary>
    /// Per-character matrices bound to LodCompute kernel 0 as MatOut and to every drawn material as
    /// positionBuffer.
    /// </summary>
    public ComputeBuffer MatrixCompute;
    /// <summary>
    /// One Vector3 (12 bytes) per character slot, bound as positionlerp to LodCompute kernels 0 and
    /// 4 and to SkinCompute.
    /// </summary>
    public ComputeBuffer PositionLerps;
    /// <summary>
    /// One float per render-state cell, refilled by RandomizeRenders and ForceRenders for
    /// LodCompute kernel 3.
    /// </summary>
    ComputeBuffer rnd;

    /// <summary>
    /// These totals are summed in Awake over every generated mesh of every LOD.
    /// </summary>
    public int TotalVerts;
    public int TotalTris;
    public int TotalBones;
    /// <summary>
    /// Shared by every instance: each Awake adds TotalBones × 48 bytes, and any OnDestroy resets
    /// the whole sum to zero.
    /// </summary>
    public static int bonememory;
    public int TotalNormals;
    public int TotalBlendShapes;
    public int TotalTangents;
    public bool RenderCombined;
    public Mesh CombinedMesh;

    /// <summary>
    /// Per-character animation record of 21 four-byte fields, 84 bytes, which is the stride
    /// AnimPlayInfo is created with; field order and types must stay matched to that stride.
    /// </summary>
    [Serializable]
    public struct AnimationInfo
    {
        public int StartFrame;
        public int EndFrame;
        public float CrossFadeSpeed;
        public int PlayType;
        public float PlaySpeed;
        public Vector3 NewPos;
        public Vector3 NewForward;
        public int AnimatorId;
        public int IndexId;
        public float norender;
        public float CurrentFrame;

        public float NextFrame;
        public float LastStart;
        public float NormTime;
        public int aiid;
        public float Bleed;
        public float MoveSpeed;
    }

    /// <summary>
    /// Releases the render textures, compute buffers, per-LOD render states and per-mesh argument
    /// and start buffers, then forces a managed collection. Awake also calls it directly on the
    /// copy's renderer before destroying that component.
    /// </summary>
    public void OnDestroy()
    {
        // Resets the counter shared by all instances, not just this instance's share.
        bonememory = 0;
        if (BoneOffs != null)
        {
            BoneOffs.Release();
        }
        if (LodRenderStates != null)
        {
            LodRenderStates.Release();
        }
        // Destroy after Release so both the GPU memory and the texture objects are freed.
        Destroy(LodRenderStates);
        Destroy(BoneOffs);
        LodRenderStates = null;

        if (BoneKeysBuff != null)
        {
            BoneKeysBuff.Dispose();
        }
        if (BoneAnim != null)
        {
            BoneAnim.Dispose();
        }
        if (BonePropBuff != null)
        {
            BonePropBuff.Dispose();
        }
        if (AnimPlayInfo != null)
        {
            AnimPlayInfo.Dispose();
        }
        if (BoneBase != null)
        {
            BoneBase.Dispose();
        }
        if (PositionLerps != null)
        {
            PositionLerps.Dispose();
            PositionLerps = null;
        }
        if (MatrixBuffer != null)
        {
            MatrixBuffer.Dispose();
        }
        if (MatrixCompute != null)
        {
            MatrixCompute.Dispose();
        }
        if (CountBuff != null)
        {
            CountBuff.Dispose();
        }
        if (CountBuffMat != null)
        {
            CountBuffMat.Dispose();
        }
        if (TotalBuffMat != null)
        {
            TotalBuffMat.Dispose();
        }
        if (argbuff != null)
        {
            argbuff.Dispose();
        }

        // Per-LOD render states and per-mesh argument buffers are created lazily in Update; the
        // null checks skip any that were never made.
        for (int i = 0; i < MeshData.Lods.Length; i++)
        {
            if (MeshData.Lods[i].RenderStates != null)
            {
                MeshData.Lods[i].RenderStates.Release();
                Destroy(MeshData.Lods[i].RenderStates);
            }
            for (int m = 0; m < MeshData.Lods[i].Meshes.Length; m++)
            {
                if (MeshData.Lods[i].Meshes[m] != null)
                {
                    if (MeshData.Lods[i].Meshes[m].ArgBuff != null)
                    {
                        for (int a = 0; a < MeshData.Lods[i].Meshes[m].ArgBuff.Length; a++)
                        {
                            if (MeshData.Lods[i].Meshes[m].ArgBuff[a] != null)
                            {
                                MeshData.Lods[i].Meshes[m].ArgBuff[a].Dispose();
                            }
                        }
                    }
                    if (MeshData.Lods[i].Meshes[m].StartBuff != null)
                    {
                        for (int s = 0; s < MeshData.Lods[i].Meshes[m].StartBuff.Length; s++)
                        {
                            if (MeshData.Lods[i].Meshes[m].StartBuff[s] != null)
                            {
                                MeshData.Lods[i].Meshes[m].StartBuff[s].Dispose();
                            }
                        }
                    }
                }
            }
        }

        // A forced full collection, which can stall the frame it runs in.
        GC.Collect();
    }


    /// <summary>
    /// Fills renderstateres² cells of tex through LodCompute kernel 3 from one random value in [0,
    /// 1] per cell. It reads the current renderstateres, which Update sets before calling. For
    /// renderstateres 8 that is 64 values and CeilToInt(64 / 32) = 2 thread groups.
    /// </summary>
    void RandomizeRenders(ref RenderTexture tex)
    {
        int resx = renderstateres * renderstateres;

        float[] rends = new float[resx];
        Debug.Log("..........................renders randomized.......... " + rends.Length);
        for (int i = 0; i < rends.Length; i++)
        {
            rends[i] = UnityEngine.Random.value;
        }

        // Each call replaces rnd and disposes the previous buffer first.
        if (rnd != null) { rnd.Dispose(); }
        rnd = new ComputeBuffer(resx, 4);
        Army.SetBufferLarge(ref rnd, rends, 10000);
        LodCompute.SetTexture(3, "RenderState", tex);

        LodCompute.SetBuffer(3, "RandRend", rnd);
        LodCompute.SetInt("XRes", renderstateres);
        LodCompute.SetInt("TotalRes", resx);
        LodCompute.Dispatch(3, Mathf.CeilToInt(resx / 32f), 1, 1);
    }

    /// <summary>
    /// Same steps as RandomizeRenders, but every cell gets 1 instead of a random value.
    /// </summary>
    void ForceRenders(ref RenderTexture tex)
    {
        int resx = renderstateres * renderstateres;

        float[] rends = new float[resx];
        Debug.Log("..........................renders randomized.......... " + rends.Length);
        for (int i = 0; i < rends.Length; i++)
        {
            rends[i] = 1;
        }

        if (rnd != null) { rnd.Dispose(); }
        rnd = new ComputeBuffer(resx, 4);
        Army.SetBufferLarge(ref rnd, rends, 10000);
        LodCompute.SetTexture(3, "RenderState", tex);

        LodCompute.SetBuffer(3, "RandRend", rnd);
        LodCompute.SetInt("XRes", renderstateres);
        LodCompute.SetInt("TotalRes", resx);
        LodCompute.Dispatch(3, Mathf.CeilToInt(resx / 32f), 1, 1);
    }


    /// <summary>
    /// Grows the array by one slot with Array.Resize, which allocates a new array and copies the
    /// old entries. Because the array is passed by ref, the caller's field now points at the new
    /// array. The item lands at the old length, and the same array is returned.
    /// </summary>
    public static Array AddArrayItem(ref CharacterSetup3.AnimationData[]
        array, ref CharacterSetup3.AnimationData item)
    {
        Array.Resize(ref array, (array.Length + 1));
        array[(array.Length - 1)] = item;
        return array;
    }



    /// <summary>
    /// Sets up the original object once: makes the stripped copy, then outside the main menu
    /// appends fall clips, bakes meshes, builds the bone list and rest pose, and bakes animation
    /// keyframes. Order matters: fall clips are appended before TotalKeyFrames is summed and before
    /// BakeAnimations, and the object is moved to the origin before anything is baked.
    /// </summary>
    public void Awake()
    {
        Shader defaultShader = Shader.Find("TELVOTRO Shaders/TELVOTROStandardSkinned");
        Shader TransparentShader = Shader.Find("TELVOTRO Shaders/TELVOTROTransSkinned");
        if (SkinCompute != null)
        {
            AllBoneTransforms = new List<Transform>();
            Debug.Log("CHARACTER RENDERER3 AWAKE CALLED "+ transform.name);
            if (!AwakeDone)
            {
                // Set before Instantiate: the flag is a serialized public field, so the copy
                // starts with it true and its own Awake skips this block.
                AwakeDone = true;
                EmptyPlayerAvatar = Instantiate(gameObject);
                EmptyPlayerAvatar.transform.position = transform.position;

                // These are the copy's components, not this object's.
                CharacterRenderer3 rnd = EmptyPlayerAvatar.GetComponent<CharacterRenderer3>();
                CharacterSetup3 chsetup = EmptyPlayerAvatar.GetComponent<CharacterSetup3>();

                // Disabled components get no Start or Update calls, so the copy's renderer and
                // setup stay idle until they are destroyed below.
                rnd.enabled = false;
                chsetup.enabled = false;

                CharacterSetup3 thissetup = gameObject.GetComponent<CharacterSetup3>();

                // Appended clips go at the end of the setup's array, and each ID is read right
                // after its append. With 10 clips, fall, tumble and get-up get 10, 11 and 12, and
                // a fourth entry, the fall clip again, lands at 13.
                if (!BattleMenu.InMainMenu)
                {
                    if (thissetup.MeshData.FallAnimation.Clip != null)
                    {
                        AddArrayItem(ref thissetup.MeshData.Animations, ref thissetup.MeshData.FallAnimation);
                        FallAnimId = thissetup.MeshData.Animations.Length - 1;
                        AddArrayItem(ref thissetup.MeshData.Animations, ref thissetup.MeshData.TumbleAnimation);
                        TumbleAnimId = thissetup.MeshData.Animations.Length - 1;
                        AddArrayItem(ref thissetup.MeshData.Animations, ref thissetup.MeshData.FallGetUp);
                        GetUpAnimId = thissetup.MeshData.Animations.Length - 1;
                        AddArrayItem(ref thissetup.MeshData.Animations, ref thissetup.MeshData.FallAnimation);
                    }
                }



                // Instantiate remaps references inside the copied hierarchy, so the copy's setup
                // points at the copy's own meshes. These edits touch only the copy's LOD 0:
                // LODSwitcher and Cloth are removed, and each mesh is enabled and activated.
                for (int l = 0; l < chsetup.MeshData.Lods[0].SkinnedMeshes.Length; l++)
                {
                    if (chsetup.MeshData.Lods[0].SkinnedMeshes[l].gameObject.GetComponent<LODSwitcher>() != null)
                    {
                        Destroy(chsetup.MeshData.Lods[0].SkinnedMeshes[l].gameObject.GetComponent<LODSwitcher>());

                    }
                    if (chsetup.MeshData.Lods[0].SkinnedMeshes[l].gameObject.GetComponent<Cloth>() != null)
                    {
                        Destroy(chsetup.MeshData.Lods[0].SkinnedMeshes[l].gameObject.GetComponent<Cloth>());

                    }
                    chsetup.MeshData.Lods[0].SkinnedMeshes[l].enabled = true;
                    chsetup.MeshData.Lods[0].SkinnedMeshes[l].gameObject.SetActive(true);

                }

                // Every skinned mesh of the copy gets bounds with extents of 20 (a 40-unit box).
                // It is kept only if some LOD with MinRenderDist at or below zero lists it. In
                // those LODs, meshes past LOD 0 are disabled unless RenderStateAlways is set.
                SkinnedMeshRenderer[] skins = EmptyPlayerAvatar.GetComponentsInChildren<SkinnedMeshRenderer>();
                for (int l = 0; l < skins.Length; l++)
                {
                    Bounds b = skins[l].localBounds;
                    b.extents = new Vector3(20, 20, 20);

                    skins[l].localBounds = b;
                    bool found = false;
                    for (int o = 0; o < chsetup.MeshData.Lods.Length; o++)
                    {
                        if (chsetup.MeshData.Lods[o].MinRenderDist <= 0)
                        {
                            for (int i = 0; i < chsetup.MeshData.Lods[o].SkinnedMeshes.Length; i++)
                            {
                                if (o > 0 && !chsetup.MeshData.Lods[o].RenderStateAlways)
                                {
                                    chsetup.MeshData.Lods[o].SkinnedMeshes[i].enabled = false;
                                }

                                if (skins[l] == chsetup.MeshData.Lods[o].SkinnedMeshes[i])
                                {
                                    found = true;
                                }
                            }
                        }

                    }
                    if (!found)
                    {
                        Destroy(skins[l].gameObject);
                    }

                }


                // Releases GPU resources held by the copy's renderer before the component itself
                // is destroyed.
                rnd.OnDestroy();

                Destroy(rnd);
                Destroy(chsetup);
                // The stripped copy stays inactive in the scene, reachable through
                // EmptyPlayerAvatar.
                EmptyPlayerAvatar.SetActive(false);
                if (!BattleMenu.InMainMenu)
                {
                    lastmip = -10;

                    fc = gameObject.GetComponent<FakeCloth>();
                    blinktimer = 5;



                    // One-int scratch array that Update uses to zero the GPU counters.
                    ints = new int[1];
                    
                    
                    // Each holds a single int counter; Update zeroes CountBuffMat and TotalBuffMat
                    // every frame.
                    CountBuff = new ComputeBuffer(1, 4);
                    CountBuffMat = new ComputeBuffer(1, 4);
                    TotalBuffMat = new ComputeBuffer(1, 4);
                    args = new uint[5];
                    setstart = true;
                    Ready = true;
                    // Starting time step for threadlerp: with dlt1 at 0.01, Update sends min(0.99,
                    // 0.004 / 0.01) = 0.4 while ThreadManager.gpuai is off.
                    dlt1 = 0.01f;
                    AllExcludedBones = new List<Transform>();
                    AllExcludedBoneParents = new List<Transform>();

                    // Any bone or per-character buffers already assigned are disposed before this
                    // setup allocates new ones.
                    if (BoneKeysBuff != null)
                    {
                        BoneKeysBuff.Dispose();
                    }
                    if (BoneAnim != null)
                    {
                        BoneAnim.Dispose();
                    }
                    if (BonePropBuff != null)
                    {
                        BonePropBuff.Dispose();
                    }
                    if (AnimPlayInfo != null)
                    {
                        AnimPlayInfo.Dispose();
                    }
                    if (BoneBase != null)
                    {
                        BoneBase.Dispose();
                    }
                    if (PositionLerps != null)
                    {
                        PositionLerps.Dispose();
                    }

                    // Baking reads world-space positions and axes, so the character is placed at
                    // the origin with no rotation; every captured value is then in the character's
                    // own space.
                    transform.position = Vector3.zero;
                    transform.rotation = Quaternion.identity;
                    // DoCompute gates the SkinCompute dispatch in Update.
                    DoCompute = true;
                    Bake = true;

                    MeshData = gameObject.GetComponent<CharacterSetup3>().MeshData;

                    // With more than two LODs, a disabled GenerateLowTex on the first skinned mesh
                    // of the second-to-last LOD is enabled and its Awake called directly.
                    if (MeshData.Lods.Length > 2)
                    {
                        GenerateLowTex gn = MeshData.Lods[MeshData.Lods.Length - 2].SkinnedMeshes[0].GetComponent<GenerateLowTex>();
                        if (gn != null && gn.enabled == false)
                        {
                            gn.enabled = true;
                            gn.Awake();
                        }
                    }


                    // An empty array lets BakeAnimations loop over OtherAnimators without a null
                    // check.
                    if (MeshData.OtherAnimators == null)
                    {
                        MeshData.OtherAnimators = new Animator[0];
                    }


                    if (MeshData == null)
                    {
                      Debug.Log("Mesh datad is null "+ transform.name);
                    }





                    // Every transform under each excluded root, the root included, is recorded
                    // once, and the parent of that root is stored at the same list index.
                    // GetExcludedBoneParent relies on the two lists staying parallel. When roots
                    // overlap, the first root listed wins.
                    for (int l = 0; l < MeshData.ExcludeBones.Count; l++)
                    {
                        Transform[] allbones = MeshData.ExcludeBones[l].GetComponentsInChildren<Transform>();
                        for (int i = 0; i < allbones.Length; i++)
                        {
                            if (!AllExcludedBones.Contains(allbones[i]))
                            {
                                AllExcludedBoneParents.Add(MeshData.ExcludeBones[l].parent);
                                AllExcludedBones.Add(allbones[i]);
                            }

                        }
                    }




                    // FadeOutDistance ends as the MaxRenderDist of the last LOD flagged
                    // FadeOutFinalLod. Shadow-casting LODs draw on layer 11 and the others on
                    // layer 10. OverLap 0.5 is later subtracted from MinRenderDist for each
                    // material's MinRender.
                    for (int c = 0; c < MeshData.Lods.Length; c++)
                    {
                        if (MeshData.Lods[c].FadeOutFinalLod)
                        {
                            FadeOutDistance = MeshData.Lods[c].MaxRenderDist;
                        }
                        if (MeshData.Lods[c].ShadowCaster)
                        {
                            MeshData.Lods[c].Layer = 11;
                        }
                        else
                        {
                            MeshData.Lods[c].Layer = 10;
                        }
                        MeshData.Lods[c].OverLap = 0.5f;
                    }
                    // The Animator only poses bones during baking; Start disables it.
                    Anim = gameObject.GetComponent<Animator>();

                    // Total baked frames per bone; BakeAnimations sizes BoneKeyFrames as
                    // TotalKeyFrames × TotalBones.
                    for (int i = 0; i < MeshData.Animations.Length; i++)
                    {
                        TotalKeyFrames += MeshData.Animations[i].KeyFrames;
                    }


                    transform.position = Vector3.zero;

                    children = gameObject.GetComponentsInChildren<Transform>();
                    // The root bone is added first; its final index comes from the reorder below.
                    if (MeshData.RootBone != null)
                    {
                        AllBoneTransforms.Add(MeshData.RootBone);
                    }

                    // One Meshinfo per skinned mesh. Skinned meshes are reset to an identity
                    // transform so BakeMesh output lands in character space, and their bones are
                    // collected unless excluded. A mesh with no bones is rigid: its own transform
                    // becomes its single bone, and its shared mesh is copied through CombineMeshes
                    // with its local-to-world matrix.
                    for (int i = 0; i < MeshData.Lods.Length; i++)
                    {
                        MeshData.Lods[i].Meshes = new CharacterSetup3.Meshinfo[MeshData.Lods[i].SkinnedMeshes.Length];
                        for (int l = 0; l < MeshData.Lods[i].Meshes.Length; l++)
                        {

                            if (MeshData.Lods[i].SkinnedMeshes[l].bones.Length != 0)
                            {
                                MeshData.Lods[i].SkinnedMeshes[l].transform.position = Vector3.zero;
                                MeshData.Lods[i].SkinnedMeshes[l].transform.rotation = Quaternion.identity;
                                MeshData.Lods[i].SkinnedMeshes[l].transform.localScale = Vector3.one;
                            }



                            if (MeshData.Lods[i].SkinnedMeshes[l].bones.Length != 0)
                            {
                                for (int m = 0; m < MeshData.Lods[i].SkinnedMeshes[l].bones.Length; m++)
                                {


                                    if (!AllBoneTransforms.Contains(MeshData.Lods[i].SkinnedMeshes[l].bones[m]) &&
                                        !AllExcludedBones.Contains(MeshData.Lods[i].SkinnedMeshes[l].bones[m]))  
                                    {
                                        AllBoneTransforms.Add(MeshData.Lods[i].SkinnedMeshes[l].bones[m]);
                                    }


                                }
                            }
                            else
                            {
                                if (!AllBoneTransforms.Contains(MeshData.Lods[i].SkinnedMeshes[l].gameObject.transform))
                                {
                                    AllBoneTransforms.Add(MeshData.Lods[i].SkinnedMeshes[l].gameObject.transform);
                                }
                            }

                            MeshData.Lods[i].Meshes[l] = new CharacterSetup3.Meshinfo();
                            MeshData.Lods[i].Meshes[l].Materials = MeshData.Lods[i].SkinnedMeshes[l].materials;
                            MeshData.Lods[i].Meshes[l].GeneratedMesh = new Mesh();
                            Mesh bd = new Mesh();

                         

                            if (MeshData.Lods[i].SkinnedMeshes[l].bones.Length != 0)
                            {
                                // BakeMesh writes the mesh as currently skinned; its bone weights
                                // are then cleared, and bone data is written to UV channels
                                // further down.
                                MeshData.Lods[i].SkinnedMeshes[l].BakeMesh(bd);
                            }
                            else
                            {
                                CombineInstance[] combine = new CombineInstance[1];
                                combine[0] = new CombineInstance();
                                combine[0].mesh = MeshData.Lods[i].SkinnedMeshes[l].sharedMesh;
                                combine[0].transform = MeshData.Lods[i].SkinnedMeshes[l].gameObject.transform.localToWorldMatrix;

                                bd.CombineMeshes(combine);
                            }

                            
                            MeshData.Lods[i].Meshes[l].GeneratedMesh = bd;
                            MeshData.Lods[i].Meshes[l].GeneratedMesh.boneWeights = null;

                        }
                    }

                    // Rebuilds the bone list in GetComponentsInChildren order, depth-first with
                    // parents before children. This fixes the final bone indices before any vertex
                    // or keyframe refers to them, and drops collected transforms that are not
                    // under this object.
                    List<Transform> CurrentBones = new List<Transform>();
                    Transform[] AllBones = gameObject.GetComponentsInChildren<Transform>();
                    for (int l = 0; l < AllBones.Length; l++)
                    {
                        if (AllBoneTransforms.Contains(AllBones[l]))
                        {
                            CurrentBones.Add(AllBones[l]);
                        }

                    }

                    AllBoneTransforms = CurrentBones;

                    // Second pass: sums mesh statistics, then writes each vertex's four bone
                    // indices into UV channel 1 and its four weights into UV channel 2, and
                    // finally strips skinning data from the baked mesh.
                    for (int i = 0; i < MeshData.Lods.Length; i++)
                    {
                        for (int l = 0; l < MeshData.Lods[i].Meshes.Length; l++)
                        {
                            List<Vector4> bonevect = new List<Vector4>();
                            List<Vector4> bonweight = new List<Vector4>();
                            TotalVerts += MeshData.Lods[i].Meshes[l].GeneratedMesh.vertexCount;
                            MeshData.Lods[i].TotalTris += (MeshData.Lods[i].Meshes[l].GeneratedMesh.triangles.Length / 3);
                            TotalNormals += MeshData.Lods[i].Meshes[l].GeneratedMesh.normals.Length;
                            TotalBlendShapes += MeshData.Lods[i].Meshes[l].GeneratedMesh.blendShapeCount;
                            TotalTangents += MeshData.Lods[i].Meshes[l].GeneratedMesh.tangents.Length;
                            Mesh bones = MeshData.Lods[i].SkinnedMeshes[l].sharedMesh;

                            // A rigid mesh gets a one-element bones array holding its own
                            // transform, so every vertex bone index resolves to that transform and
                            // the code below treats it like any skinned mesh.
                            if (MeshData.Lods[i].SkinnedMeshes[l].bones.Length == 0)
                            {
                                Transform[] bs = new Transform[1];
                                bs[0] = MeshData.Lods[i].SkinnedMeshes[l].gameObject.transform;
                                MeshData.Lods[i].Meshes[l].GeneratedMesh.boneWeights = new BoneWeight[MeshData.Lods[i].Meshes[l].GeneratedMesh.vertexCount];
                                MeshData.Lods[i].SkinnedMeshes[l].bones = bs;
                                BoneWeight[] weights = MeshData.Lods[i].Meshes[l].GeneratedMesh.boneWeights;
                                for (int m = 0; m < MeshData.Lods[i].Meshes[l].GeneratedMesh.vertexCount; m++)
                                {
                                    weights[m].boneIndex0 = 0;
                                    weights[m].boneIndex1 = 0;
                                    weights[m].boneIndex2 = 0;
                                    weights[m].boneIndex3 = 0;
                                    weights[m].weight0 = 1f;
                                    weights[m].weight1 = 0f;
                                    weights[m].weight2 = 0f;
                                    weights[m].weight3 = 0f;
                                }
                                bones = MeshData.Lods[i].Meshes[l].GeneratedMesh;
                            }

                            // For skinned meshes the weights come from the shared source mesh,
                            // since the baked copy's weights were cleared.
                            BoneWeight[] boneweights = bones.boneWeights;


                            for (int m = 0; m < boneweights.Length; m++)
                            {
                                Vector4 v;
                                v = new Vector4();
                                // Maps the index in the mesh's own bones array to its place in
                                // AllBoneTransforms. An excluded bone falls back to the index of
                                // its exclusion root's parent. Only this first index carries +0.2:
                                // bone 5 is stored as 5.2, and an unresolved bone gives -1 + 0.2 =
                                // -0.8, then +1 = 0.2, which is bone 0.
                                v.x = GetBoneIndex(MeshData.Lods[i].SkinnedMeshes[l].bones[boneweights[m].boneIndex0]) + 0.2f;
                                if (v.x < 0)
                                {
                                    v.x = GetExcludedBoneParent(MeshData.Lods[i].SkinnedMeshes[l].bones[boneweights[m].boneIndex0]) +0.2f;
                                    if (v.x < 0)
                                    {
                                        v.x = v.x + 1;
                                    }
                                }
                                // Same lookup without the offset; an unresolved bone gives -1 + 1
                                // = 0.
                                v.y = GetBoneIndex(MeshData.Lods[i].SkinnedMeshes[l].bones[boneweights[m].boneIndex1]);
                                if (v.y < 0)
                                {
                                    v.y = GetExcludedBoneParent(MeshData.Lods[i].SkinnedMeshes[l].bones[boneweights[m].boneIndex1]);
                                    if (v.y < 0)
                                    {
                                        v.y = v.y + 1;
                                    }
                                }
                                v.z = GetBoneIndex(MeshData.Lods[i].SkinnedMeshes[l].bones[boneweights[m].boneIndex2]);
                                if (v.z < 0)
                                {
                                    v.z = GetExcludedBoneParent(MeshData.Lods[i].SkinnedMeshes[l].bones[boneweights[m].boneIndex2]);
                                    if (v.z < 0)
                                    {
                                        v.z = v.z + 1;
                                    }
                                }
                                v.w = GetBoneIndex(MeshData.Lods[i].SkinnedMeshes[l].bones[boneweights[m].boneIndex3]);
                                if (v.w < 0)
                                {
                                    v.w = GetExcludedBoneParent(MeshData.Lods[i].SkinnedMeshes[l].bones[boneweights[m].boneIndex3]);
                                    if (v.w < 0)
                                    {
                                        v.w = v.w + 1;
                                    }
                                }
                                bonevect.Add(v);
                                v.x = boneweights[m].weight0;
                                v.y = boneweights[m].weight1;
                                v.z = boneweights[m].weight2;
                                v.w = boneweights[m].weight3;
                                bonweight.Add(v);
                            }

                            // Indices and weights go in as Vector4 UVs. Blend shapes, bind poses,
                            // weights and tangents are then removed, and 16-bit indices limit each
                            // mesh to 65,535 vertices. UploadMeshData(true) frees the CPU copy, so
                            // afterwards the mesh data cannot be read or changed from script.
                            MeshData.Lods[i].Meshes[l].GeneratedMesh.SetUVs(1, bonevect);
                            MeshData.Lods[i].Meshes[l].GeneratedMesh.SetUVs(2, bonweight);
                            MeshData.Lods[i].Meshes[l].GeneratedMesh.boneWeights = null;
                            MeshData.Lods[i].Meshes[l].GeneratedMesh.ClearBlendShapes();
                            MeshData.Lods[i].Meshes[l].GeneratedMesh.bindposes = null;
                            MeshData.Lods[i].Meshes[l].GeneratedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt16;
                            MeshData.Lods[i].Meshes[l].GeneratedMesh.tangents = null;  
                            MeshData.Lods[i].Meshes[l].GeneratedMesh.RecalculateBounds();

                            MeshData.Lods[i].Meshes[l].GeneratedMesh.RecalculateTangents();
                            MeshData.Lods[i].Meshes[l].GeneratedMesh.UploadMeshData(true);


                        }


                    }


                    // Each is -1 when the bone is null or not in AllBoneTransforms.
                    HeadBone = GetBoneIndex(MeshData.HeadBone);
                    EyeLidIds.x = GetBoneIndex(MeshData.EyeLidLeft);
                    EyeLidIds.y = GetBoneIndex(MeshData.EyeLidRight);


                    SkeletonBase = new BoneData[AllBoneTransforms.Count];
                    BoneProperties = new BoneProps[AllBoneTransforms.Count];
                    
                    // One 52-byte element per bone.
                    BonePropBuff = new ComputeBuffer(AllBoneTransforms.Count, 52);
                    TotalBones = AllBoneTransforms.Count;
                    // 48 bytes per bone, the size of one BoneData.
                    bonememory += (TotalBones * 48);
                    Debug.Log(transform.name + " BONE COUNT FOR " + TotalBones+" Total mem "+bonememory);

                    int cnt = 0;

                    // cnt2 equals the bone count, so cnt equals i at every read.
                    int cnt2 = AllBoneTransforms.Count;


                    // World position and axes of each bone in its pose at Awake, taken with the
                    // object at the origin.
                    Poses = new Vector3[AllBoneTransforms.Count];
                    bfor = new Vector3[AllBoneTransforms.Count];
                    br = new Vector3[AllBoneTransforms.Count];
                    bup = new Vector3[AllBoneTransforms.Count];
                    for (int i = 0; i < AllBoneTransforms.Count; i++)
                    {
                        Poses[i] = AllBoneTransforms[i].position;
                        bfor[i] = AllBoneTransforms[i].forward;
                        br[i] = AllBoneTransforms[i].right;
                        bup[i] = AllBoneTransforms[i].up;
                    }

                    for (int i = 0; i < TotalBones; i++)
                    {
                        SkeletonBase[i].BonePos = Poses[cnt];
                        SkeletonBase[i].BoneFor = bfor[cnt];
                        SkeletonBase[i].BoneRight = br[cnt];
                        SkeletonBase[i].BoneUp = bup[cnt];
                        cnt++;
                        if (cnt >= cnt2)
                        {
                            cnt = 0;
                        }
                    }

                    // The 48-byte stride matches BoneData's four Vector3 fields.
                    BoneBase = new ComputeBuffer(AllBoneTransforms.Count, 48);

                    Army.SetBufferLarge(ref BoneBase, SkeletonBase, 1000);

                    // Needs Anim and at least one clip in MeshData.Animations.
                    BakeAnimations();
                }
            }

        }
    }


    /// <summary>
    /// Maps an excluded bone to the AllBoneTransforms index of its exclusion root's parent through
    /// the parallel lists; returns -1 if the bone is not excluded or that parent is not tracked.
    /// Scans linearly on each call.
    /// </summary>
    int GetExcludedBoneParent(Transform boneTrans)
    {
        for (int l = 0; l < AllExcludedBones.Count; l++)
        {
            if (boneTrans == AllExcludedBones[l])
            {
                return GetBoneIndex(AllExcludedBoneParents[l]);
            }
        }

        return -1;
    }

    /// <summary>
    /// Linear search that returns the first match or -1. Awake calls it four times per vertex, so
    /// the cost grows with vertices times bones.
    /// </summary>
    int GetBoneIndex(Transform boneTrans)
    {
        for (int i = 0; i < AllBoneTransforms.Count; i++)
        {
            if (boneTrans == AllBoneTransforms[i])
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Sent to SkinCompute as AnimDist; materials get it 100 lower, so 300 becomes 200.
    /// </summary>
    public float AnimationDistance = 300;
    /// <summary>
    /// The head-turn values go to SkinCompute each frame; Start scales HeadTurnDistance by quality
    /// level.
    /// </summary>
    public float HeadTurnSpeed = 10;
    public float HeadTurnDistance = 20;
    public float HeadTurnRestrict = 0.2f;
    /// <summary>
    /// AllBoneTransforms index of the head bone, set in Awake; -1 when absent.
    /// </summary>
    public int HeadBone = -1;
    /// <summary>
    /// Stays 10000 until Awake or an LOD rescale in Update takes it from a FadeOutFinalLod LOD;
    /// sent to materials as fadeoutdist.
    /// </summary>
    public float FadeOutDistance = 10000;
    /// <summary>
    /// EyeOffset at full blink.
    /// </summary>
    public float BlinkDistance = -0.015f;
    /// <summary>
    /// EyeOffset with eyes open.
    /// </summary>
    public float DefaultBlinkDistance = -0.002f;


    /// <summary>
    /// Applies the saved bone quality, keeps the unscaled distances of scalable LODs, registers
    /// with ThreadManager.AllCharacters, and turns off the Animator and all source skinned
    /// renderers so the character appears only through the indirect draws. Start runs before the
    /// first Update, so AddCounts sizes BoneAnim with the chosen MaxBoneAnimators.
    /// </summary>
    void Start()
    {
        // Levels 0 to 5 set MaxBoneAnimators and scale SkelDistance and HeadTurnDistance. With the
        // field defaults, level 2 gives 1800 animators, 30 × 0.7 = 21 and 20 × 0.7 = 14. Level 5
        // keeps the distances. The fallback 4500, or any value outside 0 to 5, matches no level
        // and leaves the fields as they are.
        int boneGraphics = PlayerPrefs.GetInt("bonegraphics", 4500);
        if (boneGraphics == 0)
        {
            MaxBoneAnimators = 500;
            SkelDistance = SkelDistance * 0.5f;
            HeadTurnDistance = HeadTurnDistance * 0.5f;
        }
        if (boneGraphics == 1)
        {
            MaxBoneAnimators = 1000;
            SkelDistance = SkelDistance * 0.6f;
            HeadTurnDistance = HeadTurnDistance * 0.6f;
        }
        if (boneGraphics == 2)
        {
            MaxBoneAnimators = 1800;
            SkelDistance = SkelDistance * 0.7f;
            HeadTurnDistance = HeadTurnDistance * 0.7f;
        }
        if (boneGraphics == 3)
        {
            MaxBoneAnimators = 2800;
            SkelDistance = SkelDistance * 0.8f;
            HeadTurnDistance = HeadTurnDistance * 0.8f;
        }
        if (boneGraphics == 4)
        {
            MaxBoneAnimators = 3800;
            SkelDistance = SkelDistance * 0.9f;
            HeadTurnDistance = HeadTurnDistance * 0.9f;
        }
        if (boneGraphics == 5)
        {
            MaxBoneAnimators = 4500;
        }
        // A tiny starting delta; Update keeps sending it for the first 19 frames.
        SkinCompute.SetFloat("delta", 0.00001f);

        // Only LODs that are neither RenderStateOff nor RenderStateAlways keep originals; Update
        // multiplies these by ThreadManager.lodQuality.
        for (int i = 0; i < MeshData.Lods.Length; i++)
        {
            if (!MeshData.Lods[i].RenderStateOff && !MeshData.Lods[i].RenderStateAlways)
            {
                MeshData.Lods[i].OrigMinRenderDist = MeshData.Lods[i].MinRenderDist;
                MeshData.Lods[i].OrigMaxRenderDist = MeshData.Lods[i].MaxRenderDist;
            }
        }
        ThreadManager.AllCharacters.Add(this);
        if (Anim != null)
        {
            Anim.enabled = false;
        }

        // Every source renderer is turned off here.
        for (int i = 0; i < MeshData.Lods.Length; i++)
        {
            for (int l = 0; l < MeshData.Lods[i].SkinnedMeshes.Length; l++)
            {
                MeshData.Lods[i].SkinnedMeshes[l].enabled = false;
            }
        }

    }


    uint[] args;
    public Vector3 CamPos;
    Vector3 CamFor;
    Thread nt;
    bool set;
    Vector3 LastPos;
    bool CreateNewBuffer;
    int BuffAdd;
    int CharacterCount;
    public List<Transform> AllExcludedBones;
    public List<Transform> AllExcludedBoneParents;
    int c;
    bool setstart;
    int setstartstop;
    /// <summary>
    /// Per-frame pipeline: apply quality and mip changes, advance the blink, grow buffers if
    /// SpawnCharacter asked, then, once MatrixBuffer exists, run the LOD kernels, the skinning
    /// kernel and the indirect draws. Nothing is drawn before the first AddCounts, which needs at
    /// least one SpawnCharacter.
    /// </summary>
    void Update()
    {
        if (poscam)
        {
            poscam = false;
        }

        // lastlodscale starts at 0, so this runs on the first frame. Scalable LODs get their
        // original distances times lodQuality. After a FadeOutFinalLod LOD, each later scalable
        // LOD starts 50 below the previous LOD's max, and FadeOutDistance becomes that max. At
        // quality 1.5, a flagged LOD 1 at 20–60 becomes 30–90; LOD 2 at 60–200 becomes 90–300,
        // then its min becomes 40 and FadeOutDistance 90.
        if (lastlodscale != ThreadManager.lodQuality)
        {
            
            lastlodscale = ThreadManager.lodQuality;
            bool lastwasbehind = false;
            for (int i = 0; i < MeshData.Lods.Length; i++)
            {
                if (!MeshData.Lods[i].RenderStateOff && !MeshData.Lods[i].RenderStateAlways)
                {
                    MeshData.Lods[i].MinRenderDist = MeshData.Lods[i].OrigMinRenderDist * lastlodscale;
                    MeshData.Lods[i].MaxRenderDist = MeshData.Lods[i].OrigMaxRenderDist *lastlodscale ;
                    if (lastwasbehind)
                    {
                        MeshData.Lods[i].MinRenderDist = MeshData.Lods[i - 1].MaxRenderDist - 50;
                        FadeOutDistance = MeshData.Lods[i - 1].MaxRenderDist;
                    }
                    
                    if (MeshData.Lods[i].FadeOutFinalLod)
                    {
                        lastwasbehind = true;
                    }
                }


            }
        }

        // Mip bias is set on the texture objects, so other materials sharing those textures change
        // too. A main texture whose material has _Thingy above zero gets bias 0. Other main
        // textures and every _BumpMap take ThreadManager.characterMipBias.
        if (lastmip != ThreadManager.characterMipBias)
        {
            lastmip = ThreadManager.characterMipBias;

            Debug.Log("Changed character mip "+transform.name);
            for (int i = 0; i < MeshData.Lods.Length; i++)
            {
                for (int l = 0; l < MeshData.Lods[i].Meshes.Length; l++)
                {


                    for (int m = 0; m < MeshData.Lods[i].Meshes[l].Materials.Length; m++)
                    {
                        if (MeshData.Lods[i].Meshes[l].Materials[m].mainTexture != null &&
                           MeshData.Lods[i].Meshes[l].Materials[m].HasProperty("_Thingy"))
                        {



                            if (MeshData.Lods[i].Meshes[l].Materials[m].GetFloat("_Thingy") > 0)
                            {
                                MeshData.Lods[i].Meshes[l].Materials[m].mainTexture.mipMapBias = 0;
                            }
                            else
                            {
                                MeshData.Lods[i].Meshes[l].Materials[m].mainTexture.mipMapBias = ThreadManager.characterMipBias; 
                            }

                        }


                        if (MeshData.Lods[i].Meshes[l].Materials[m].GetTexture("_BumpMap") != null)
                        {
                            MeshData.Lods[i].Meshes[l].Materials[m].GetTexture("_BumpMap").mipMapBias = ThreadManager.characterMipBias;
                        }

                    }


                }

            }
        }

      
            // Camera.main is read every frame; the values feed LodCompute, SkinCompute and the
            // materials.
            CamPos = Camera.main.transform.position;
            CamFor = Camera.main.transform.forward;
        

        // Blink curve over the last 0.25 s. From 0.25 to 0.15 the weight rises from 0.2 to 1; at
        // 0.2 it is 1 − 0.05 × 8 = 0.6. Below 0.15 it is timer × 8: Lerp caps it at 1 down to
        // 0.125, and it then falls to 0. Once the timer passes zero it re-arms to 1–3 s and
        // EyeOffset returns to rest.
        blinktimer -= Time.deltaTime;
        if (blinktimer < 0.25f)
        {
            float currentblink = 0;

            if (blinktimer > 0.15f)
            {
                currentblink = 1 - ((blinktimer - 0.15f)*8);
            
            }
            else
            {
                currentblink = (blinktimer * 8);
            }

            EyeOffset = Mathf.Lerp(DefaultBlinkDistance, BlinkDistance, currentblink);

            if (blinktimer <0)
            {
                blinktimer = (UnityEngine.Random.value*2)+1;
                EyeOffset = DefaultBlinkDistance;
            }
        }
     
        

        // setstart turns false after five Updates.
        if (setstart)
        {
            setstartstop++;
            if (setstartstop > 4)
            {
                setstart = false;
            }
        }



        // Spawns during a frame only add to BuffAdd, so this single AddCounts reallocates once for
        // all of them before the request is cleared.
        if (CreateNewBuffer)
        {
            
            Debug.Log("ABOUT TO CREATE NEW BUFFER");
            AddCounts(BuffAdd);
            CreateNewBuffer = false;
            BuffAdd = 0;
        }


        if (Input.GetKeyUp(KeyCode.Y))
        {
            Dolod = !Dolod;
        }
      
        dltcount1 += Time.deltaTime;
        strt = 0;

        if (Army.AllAi == null)
        {
            Debug.Log("no all ai");
        }
      
        if (MatrixBuffer != null && Army.AllAi != null)
        {
         
           
            if (LodCompute != null)
            {
                // The frame's counters are zeroed before any kernel runs.
                ints[0] = 0;
              
                LodCompute.SetBuffer(0, "Mats", MatrixBuffer);
                LodCompute.SetBuffer(0, "MatOut", MatrixCompute);
                LodCompute.SetFloat("ocadd", OcclusionAdd);
                CountBuffMat.SetData(ints, 0, 0, 1);
                TotalBuffMat.SetData(ints, 0, 0, 1);
                LodCompute.SetVector("CamPos", CamPos);
                LodCompute.SetVector("CamForward", CamFor);

                LodCompute.SetBuffer(0, "positionlerp", PositionLerps);
                LodCompute.SetBuffer(4, "positionlerp", PositionLerps);
                LodCompute.SetBuffer(0, "CurrentMatCount", CountBuffMat);
                LodCompute.SetBuffer(0, "TotalMatCount", TotalBuffMat);
                LodCompute.SetBuffer(1, "TotalMatCount", TotalBuffMat);
                LodCompute.SetBuffer(2, "CurrentMatCount", CountBuffMat);
                LodCompute.SetBuffer(2, "TotalMatCount", TotalBuffMat);

                // Every kernel dispatch below is sized from CharacterTransCount.
                LodCompute.SetInt("CharCount", CharacterTransCount);

                LodCompute.SetBuffer(0, "AnimPlayInfo", AnimPlayInfo);
                LodCompute.SetBuffer(4, "AnimPlayInfo", AnimPlayInfo);
                // Copies ProcessCount into CompleteCount.
                Setanimbuffer();


                LodDispatches = 0;
                CurrentLod++;

                LodCompute.SetInt("CurrentLod", CurrentLod);
                // At least 0.01; at 60 fps it is 0.0167 × 6 ≈ 0.1.
                LodCompute.SetFloat("fladd", Mathf.Max(0.01f, Time.deltaTime * 6));
                LodCompute.SetInt("XRes2", LodRenderStates.width);
                LodCompute.SetInt("XRes", renderstateres);
                LodCompute.SetTexture(4, "LodRenderState", LodRenderStates);
                LodCompute.SetTexture(0, "LodRenderState", LodRenderStates);
                // Kernel 4 runs once per frame, before the LOD passes, with CeilToInt(count / 64)
                // + 1 groups; 100 characters give 2 + 1 = 3.
                LodCompute.Dispatch(4, Mathf.CeilToInt((float)CharacterTransCount / 64) + 1, 1, 1);



                // One pass per LOD in index order: set its distance range, ensure its render-state
                // texture, run kernel 0 over all characters, run kernel 1 once per material slot
                // of each mesh, then kernel 2 once. CountBuffMat is zeroed only once per frame,
                // before all LOD passes.
                for (int l = 0; l < MeshData.Lods.Length; l++)
                {
                    LodDispatches += 1;

                    LodCompute.SetBool("renderalways", MeshData.Lods[l].RenderStateAlways);
                    // Each side of the range is widened by 0.1, so LODs that meet at the same
                    // distance overlap slightly.
                    LodCompute.SetFloat("MinDist", MeshData.Lods[l].MinRenderDist - 0.1f);
                    LodCompute.SetFloat("MaxDist", MeshData.Lods[l].MaxRenderDist + 0.1f);
                    // Same formula as bres, but taken from the current count, so it can differ
                    // from bres when characters were counted after the last AddCounts.
                    renderstateres = (int)Mathf.Sqrt(CharacterTransCount) + 1;




                    // LODs that hide characters per slot get an R8 texture renderstateres on a
                    // side. It is rebuilt whenever the count changes that size, and RandomNoRender
                    // fills it with random values. RenderStateOff also sets DisableRender to 1.
                    if (MeshData.Lods[l].RandomNoRender || MeshData.Lods[l].RenderStateOff)
                    {
                        if (MeshData.Lods[l].RenderStateOff)
                        {
                            LodCompute.SetInt("DisableRender", 1);
                        }
                        else
                        {
                            LodCompute.SetInt("DisableRender", 0);
                        }
                        LodCompute.SetInt("DynamicRender", 1);
                        if (MeshData.Lods[l].RenderStates == null)
                        {
                            MeshData.Lods[l].RenderStates = new RenderTexture(renderstateres, renderstateres, 0, RenderTextureFormat.R8);
                            MeshData.Lods[l].RenderStates.enableRandomWrite = true;
                            MeshData.Lods[l].RenderStates.depth = 0;
                            MeshData.Lods[l].RenderStates.Create();
                            if (MeshData.Lods[l].RandomNoRender)
                            {
                                RandomizeRenders(ref MeshData.Lods[l].RenderStates);
                            }

                        }
                        else if (MeshData.Lods[l].RenderStates.width != renderstateres)
                        {
                            MeshData.Lods[l].RenderStates = new RenderTexture(renderstateres, renderstateres, 0, RenderTextureFormat.R8);

                            MeshData.Lods[l].RenderStates.depth = 0;
                            MeshData.Lods[l].RenderStates.enableRandomWrite = true;
                            MeshData.Lods[l].RenderStates.Create();
                            if (MeshData.Lods[l].RandomNoRender)
                            {
                                RandomizeRenders(ref MeshData.Lods[l].RenderStates);
                            }


                        }
                    }
                    else
                    {

                        // Other LODs get a 1×1 placeholder so kernel 0 always has a RenderState
                        // bound.
                        LodCompute.SetInt("DynamicRender", 0);
                        if (MeshData.Lods[l].RenderStates == null)
                        {
                            MeshData.Lods[l].RenderStates = new RenderTexture(1, 1, 0, RenderTextureFormat.R8);
                            MeshData.Lods[l].RenderStates.enableRandomWrite = true;
                        }



                    }
                    LodCompute.SetTexture(0, "RenderState", MeshData.Lods[l].RenderStates);


                    LodCompute.SetInt("TotalRes", (renderstateres * renderstateres));

                    LodCompute.SetFloat("SkelDistance", SkelDistance);
                    if (!ThreadManager.freezeAll && !ThreadManager.freezeLod)
                    {
                        // 32 characters per group, so 100 characters give 4 groups; skipped while
                        // either freeze flag is set.
                        LodCompute.Dispatch(0, Mathf.CeilToInt((float)CharacterTransCount / 32f), 1, 1);
                    }



                    // Argument and start buffers are made once per mesh, one per material slot, on
                    // the first frame that mesh is reached.
                    for (int m = 0; m < MeshData.Lods[l].Meshes.Length; m++)
                    {
                        if (MeshData.Lods[l].Meshes[m].ArgBuff == null)
                        {
                            MeshData.Lods[l].Meshes[m].ArgBuff = new ComputeBuffer[MeshData.Lods[l].Meshes[m].Materials.Length];
                            MeshData.Lods[l].Meshes[m].StartBuff = new ComputeBuffer[MeshData.Lods[l].Meshes[m].Materials.Length];
                            // The five uints follow the layout DrawMeshInstancedIndirect reads:
                            // index count, instance count, start index, base vertex, start
                            // instance. Instance count starts at 0. Each slot starts from submesh
                            // 0's values, while kernel 1 receives slot i's own submesh values
                            // every frame.
                            args = new uint[5] { 0, 0, 0, 0, 0 };
                            args[4] = 0;
                            for (int i = 0; i < MeshData.Lods[l].Meshes[m].ArgBuff.Length; i++)
                            {

                                args[0] = (uint)MeshData.Lods[l].Meshes[m].GeneratedMesh.GetIndexCount(0);
                                args[1] = 0;
                                args[2] = (uint)MeshData.Lods[l].Meshes[m].GeneratedMesh.GetIndexStart(0);
                                args[3] = (uint)MeshData.Lods[l].Meshes[m].GeneratedMesh.GetBaseVertex(0);
                                if (MeshData.Lods[l].Meshes[m].ArgBuff[i] != null)
                                {
                                    MeshData.Lods[l].Meshes[m].ArgBuff[i].Dispose();
                                }
                                MeshData.Lods[l].Meshes[m].ArgBuff[i] = new ComputeBuffer(1, args.Length * 4, ComputeBufferType.IndirectArguments);
                                MeshData.Lods[l].Meshes[m].ArgBuff[i].SetData(args);





                                if (MeshData.Lods[l].Meshes[m].StartBuff[i] != null)
                                {
                                    MeshData.Lods[l].Meshes[m].StartBuff[i].Dispose();
                                }

                                // One int starting at 0, bound to the slot's material as
                                // startbuff.
                                MeshData.Lods[l].Meshes[m].StartBuff[i] = new ComputeBuffer(1, 4);
                                int[] ints = new int[1] { 0 };
                                MeshData.Lods[l].Meshes[m].StartBuff[i].SetData(ints);




                            }
                        }


                        // Kernel 1 runs as a single group per material slot, with that slot's
                        // argument buffer, start buffer and submesh index range.
                        for (int i = 0; i < MeshData.Lods[l].Meshes[m].ArgBuff.Length; i++)
                        {
                            LodCompute.SetBuffer(1, "argbuff", MeshData.Lods[l].Meshes[m].ArgBuff[i]);
                            LodCompute.SetBuffer(1, "startbuff", MeshData.Lods[l].Meshes[m].StartBuff[i]);
                            LodCompute.SetInt("indexcount", (int)MeshData.Lods[l].Meshes[m].GeneratedMesh.GetIndexCount(i));
                            LodCompute.SetInt("indexstart", (int)MeshData.Lods[l].Meshes[m].GeneratedMesh.GetIndexStart(i));
                            LodCompute.SetInt("vertbase", (int)MeshData.Lods[l].Meshes[m].GeneratedMesh.GetBaseVertex(i));
                            LodCompute.SetBuffer(1, "CurrentMatCount", CountBuffMat);
                            if (MeshData.Lods[l].ShadowCaster)
                            {
                                LodCompute.SetInt("isshadow", 1);
                            }
                            else
                            {
                                LodCompute.SetInt("isshadow", 0);
                            }


                            if (!ThreadManager.freezeAll && !ThreadManager.freezeLod)
                            {
                                LodCompute.Dispatch(1, 1, 1, 1);
                            }


                            MeshData.Lods[l].Meshes[m].Materials[i].SetBuffer("startbuff", MeshData.Lods[l].Meshes[m].StartBuff[i]);
                        }

                    }


                    if (!ThreadManager.freezeAll && !ThreadManager.freezeLod)
                    {
                        // Kernel 2 runs once per LOD, after its meshes.
                        LodCompute.Dispatch(2, 1, 1, 1);
                    }


                }
            }






            if (SkinCompute != null && AnimPlayInfo != null)
            {

                SkinCompute.SetBuffer(0, "Mats", MatrixBuffer);
                SkinCompute.SetBuffer(0, "AllSkeletons", BoneAnim);
                SkinCompute.SetBuffer(0, "AnimTest", BoneKeysBuff);


                SkinCompute.SetInt("BoneCount", TotalBones);
                // For the first 19 frames delta stays at 0.00001; after that SkinCompute gets the
                // real frame time.
                delcounter++;
                if (delcounter < 20)
                {
                    SkinCompute.SetFloat("delta", 0.00001f);
                }
                else
                {
                    SkinCompute.SetFloat("delta", Time.deltaTime);
                }
                SkinCompute.SetBuffer(0, "AnimPlayInfo", AnimPlayInfo);
                SkinCompute.SetBuffer(0, "positionlerp", PositionLerps);
                // Without GPU AI, threadlerp = min(0.99, 0.004 / dlt1): dlt1 of 0.01 gives 0.4,
                // and 0.004 or less gives 0.99.
                if (!ThreadManager.gpuai)
                {
                    SkinCompute.SetFloat("threadlerp", Mathf.Min(0.99f, (0.004f) / dlt1));
                }
                else
                {
                    SkinCompute.SetFloat("threadlerp", ThreadManager.Lerp);
                }
                // The identity quaternion as a vector, (0, 0, 0, 1).
                SkinCompute.SetVector("Identity", new Vector4(Quaternion.identity.x, Quaternion.identity.y, Quaternion.identity.z, Quaternion.identity.w));
                SkinCompute.SetVector("CamPos", CamPos);
                SkinCompute.SetVector("CamFor", CamFor);

                LodCompute.SetFloat("ocadd", OcclusionAdd);
                SkinCompute.SetBool("FourLegs", FourLegs);

                SkinCompute.SetInt("CharacterCount", CharacterTransCount);
                SkinCompute.SetVector("GridPos", NavGrid.gpos);
                SkinCompute.SetFloat("GridWidth", NavGrid.gs * NavGrid.us);
                // The skinning dispatch needs DoCompute and neither freeze flag set; NavGrid
                // textures and grid values are bound alongside.
                if (DoCompute)
                {
                    SkinCompute.SetTexture(0, "Ground", NavGrid.GroundDepthTex);
                    SkinCompute.SetTexture(0, "Grid", NavGrid.AiGpuGrid);
                    SkinCompute.SetFloat("GS", NavGrid.us);

                    if (!ThreadManager.freezeAll && !ThreadManager.freezeAnim)
                    {
                        SkinCompute.SetInt("HeadBone", HeadBone);
                        SkinCompute.SetVector("EyeLidIds", EyeLidIds);
                        SkinCompute.SetFloat("BlinkLevel", EyeOffset);

                        SkinCompute.SetVector("BoneTestPos", BoneMoveOffset);
                        Quaternion quat = Quaternion.Euler(BoneRotOffset);
                        Vector4 vo = new Vector4(quat.x, quat.y, quat.z, quat.w);
                        SkinCompute.SetVector("QuatOffset", vo);
                        SkinCompute.SetBuffer(0, "ai", Army.AllAi);
                        SkinCompute.SetVector("CamDir", Camera.main.transform.forward.normalized);
                        SkinCompute.SetInt("ControlledAi", ThirdPersoncam.AiId);
                        SkinCompute.SetTexture(0, "BoneOff", BoneOffs);
                        SkinCompute.SetInt("bres", bres);
                        SkinCompute.SetFloat("headturndistance", HeadTurnDistance);
                        SkinCompute.SetFloat("headturnspeed", HeadTurnSpeed);
                        SkinCompute.SetFloat("HeadTurnRestrict", HeadTurnRestrict);
                        SkinCompute.SetFloat("AnimDist", AnimationDistance);
                        SkinCompute.SetInt("MaxBoneAnims", MaxBoneAnimators);
                        // 32 characters per thread group.
                        SkinCompute.Dispatch(0, Mathf.CeilToInt((float)CharacterTransCount / 32f), 1, 1);
                    }
                }




            }

            // Draws from the last LOD to the first. Each material slot not in ExcludeMaterials
            // gets this frame's buffers and values, then one indirect draw of submesh i using
            // ArgBuff[i], with shadow casting off, shadow receiving on, and the LOD's layer.
            for (int l = MeshData.Lods.Length - 1; l >= 0; l--)
            {
                for (int m = 0; m < MeshData.Lods[l].Meshes.Length; m++)
                {

                    for (int i = 0; i < MeshData.Lods[l].Meshes[m].Materials.Length; i++)
                    {
                        if (!Excluded(i, MeshData.Lods[l].ExcludeMaterials))
                        {
                            MeshData.Lods[l].Meshes[m].Materials[i].SetBuffer("BoneAnim", BoneAnim);
                            MeshData.Lods[l].Meshes[m].Materials[i].SetBuffer("BoneBase", BoneBase);

                            MeshData.Lods[l].Meshes[m].Materials[i].SetInt("BoneCount", TotalBones);
                            MeshData.Lods[l].Meshes[m].Materials[i].SetBuffer("AnimPlayInfo", AnimPlayInfo);
                            MeshData.Lods[l].Meshes[m].Materials[i].SetBuffer("BoneAnimReel", BoneKeysBuff);
                            if (LodCompute != null)
                            {
                                MeshData.Lods[l].Meshes[m].Materials[i].SetVector("LastCameraBG", CamPos);
                            }
                            else
                            {
                                MeshData.Lods[l].Meshes[m].Materials[i].SetVector("LastCameraBG", LastPos);
                            }
                            MeshData.Lods[l].Meshes[m].Materials[i].SetBuffer("positionBuffer", MatrixCompute);
                            MeshData.Lods[l].Meshes[m].Materials[i].SetVector("LastCameraBG", CamPos);
                            // MinRender is the LOD minimum less its 0.5 overlap, so an LOD
                            // starting at 60 gets 59.5.
                            MeshData.Lods[l].Meshes[m].Materials[i].SetFloat("MinRender", (MeshData.Lods[l].MinRenderDist - MeshData.Lods[l].OverLap));
                            MeshData.Lods[l].Meshes[m].Materials[i].SetTexture("Cols", BoneOffs);
                            MeshData.Lods[l].Meshes[m].Materials[i].SetInt("XRes", renderstateres);
                            MeshData.Lods[l].Meshes[m].Materials[i].SetFloat("AnimDist", AnimationDistance - 100);
                            MeshData.Lods[l].Meshes[m].Materials[i].SetFloat("fadeoutdist", FadeOutDistance);
                            MeshData.Lods[l].Meshes[m].Materials[i].SetInt("maxbones", MaxBoneAnimators - 2);
                            // Counted even when freezeRendering skips the draw.
                            ThreadManager.renderCalls += 1;
                            if (!ThreadManager.freezeRendering)
                            {
                                // InstanceIndirectManage.bnd is the one bounds value every batch
                                // is drawn with.
                                Graphics.DrawMeshInstancedIndirect(MeshData.Lods[l].Meshes[m].GeneratedMesh, i, MeshData.Lods[l].Meshes[m].Materials[i], InstanceIndirectManage.bnd, MeshData.Lods[l].Meshes[m].ArgBuff[i],0,null,UnityEngine.Rendering.ShadowCastingMode.Off,true,MeshData.Lods[l].Layer);
                            }

                        }
                    }
                }
            }
        }

        if (GetRenderCount)
        {
            int[] ints = new int[1];
            CountBuffMat.GetData(ints);
            Debug.Log("Render Count is " + ints[0]);
        }
    }


    /// <summary>
    /// True when current appears in excludes; an empty array excludes nothing.
    /// </summary>
    bool Excluded(int current, int[] excludes)
    {
        for (int i = 0; i < excludes.Length; i++)
        {
            if (current == excludes[i])
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Every transform under this object, the object itself included, captured in Awake.
    /// </summary>
    public Transform[] children;

   

    Animator Anim;
    int CurrentFrame;
    public int TotalKeyFrames;
    bool Bake;

    int tcount;

    public Vector3 cpos;
    /// <summary>
    /// Counts one character and flags whether per-character buffers must grow; the next Update
    /// reallocates them through AddCounts. Before the first growth, the first spawn in a frame
    /// reserves 100 extra slots and each later one adds 1. After that, growth triggers when fewer
    /// than 10 spare slots remain. Three spawns in one frame give BuffAdd 102 and matcount 3 + 102
    /// = 105; growth next triggers at the spawn made with 96 counted, since 105 &lt; 106.
    /// </summary>
    public void SpawnCharacter(Vector3 Position, Quaternion Rotation)
    {
        if (matcount <= 0)
        {
            CreateNewBuffer = true;
            if (BuffAdd == 0)
            {
                BuffAdd += 100;
            }
            else
            {
                BuffAdd += 1;
            }
        }
        else
        if (matcount < CharacterTransCount + 10)
        {
            CreateNewBuffer = true;
            if (BuffAdd == 0)
            {
                BuffAdd += 1;
            }
            else
            {
                BuffAdd += 1;
            }
        }

        CharacterTransCount++;


    }
    /// <summary>
    /// Poses the bones for every keyframe of every clip through the Animator, applies the
    /// configured offsets, and records each bone into BoneKeyFrames at row frame × TotalBones +
    /// bone, with clips laid end to end. It sets each clip's StartFrame and EndFrame, uploads the
    /// rows to BoneKeysBuff and drops the CPU array.
    /// </summary>
    void BakeAnimations()
    {



        // Starts from clip 0 so every bone has a sampled pose before the first recorded frame.
        Anim.Play(MeshData.Animations[0].Clip.name, 0, 0.0f);
        Anim.Update(0.0001f);
        BoneKeyFrames = new BoneProps[TotalKeyFrames * TotalBones];


        // Each entry is the parent's index in AllBoneTransforms, or -1 when the parent is not
        // tracked.
        int[] ParentIndex = new int[TotalBones];

        for (int i = 0; i < AllBoneTransforms.Count; i++)
        {
            Transform b = AllBoneTransforms[i].parent;
            int parent = -1;
            for (int l = 0; l < AllBoneTransforms.Count; l++)
            {
                if (AllBoneTransforms[l] == b)
                {
                    parent = l;
                }
            }
            ParentIndex[i] = parent;
        }
        int counter2 = 0;


        int CopyCount = 0;
        for (int k = 0; k < MeshData.Animations.Length; k++)
        {
            int timedlp = 1;
            // timedlp is the number of keyframes that fit in 0.25 seconds of the clip. For
            // example, a 2 s clip with 40 keyframes gives 0.25 / 0.05 = 5. Random bone targets are
            // re-rolled every timedlp frames. If a clip is long with few keyframes, this would round
            // to 0, so it is kept at least 1 for the division at the lerp below.
            timedlp = Mathf.Max(1, Mathf.RoundToInt(0.25f / (((float)MeshData.Animations[k].Clip.length) / MeshData.Animations[k].KeyFrames)));


            // Random-movement counters restart for every clip.
            for (int m = 0; m < MeshData.RandomBoneMovements.Length; m++)
            {
                MeshData.RandomBoneMovements[m].StCount = 0;

            }

            for (int j = 0; j < MeshData.Animations[k].KeyFrames; j++)
            {
                float t;
                // t = j / KeyFrames, with 0.0001 for the first frame; the last frame is (K − 1) /
                // K, so t never reaches 1. Reversed clips use min(0.99, 1 − t): with 20 frames, j
                // 5 gives 0.75 and j 0 gives 0.99.
                if (j > 0)
                {
                    t = ((float)((float)j / (float)MeshData.Animations[k].KeyFrames));
                }
                else
                {
                    t = 0.0001f;
                }
                if (MeshData.Animations[k].ReverseAnimation)
                {
                    t = Mathf.Min(0.99f, 1f - t);
                }
                // Play at a normalized time, then Update(0) applies that pose without advancing
                // time.
                Anim.Play(MeshData.Animations[k].Clip.name, 0, t);
                Anim.Update(0.00f);


                for (int i = 0; i < MeshData.OtherAnimators.Length; i++)
                {
                    MeshData.OtherAnimators[i].Play(MeshData.Animations[k].Clip.name, 0, t);
                    MeshData.OtherAnimators[i].Update(0.0001f);
                }


                // Pins the root bone's local position so the clip's root motion is not baked.
                if (MeshData.Animations[k].StopRootMovement)
                {
                    MeshData.RootBone.localPosition = Vector3.zero;
                }
                // Offsets are added to the bone's world Euler angles after posing, for this frame
                // only.
                if (MeshData.HeadBone != null)
                {
                    Vector3 newrot = MeshData.HeadBone.eulerAngles;
                    newrot = newrot + MeshData.Animations[k].HeadLookOffset;
                    MeshData.HeadBone.eulerAngles = newrot;
                }

                if (MeshData.Animations[k].OtherOffsets.Length != 0)
                {
                    for (int i = 0; i < MeshData.Animations[k].OtherOffsets.Length; i++)
                    {
                        Vector3 newrot = MeshData.Animations[k].OtherOffsets[i].Limb.eulerAngles;
                        newrot = newrot + MeshData.Animations[k].OtherOffsets[i].OffsetRotation;
                        MeshData.Animations[k].OtherOffsets[i].Limb.eulerAngles = newrot;
                    }
                }

                // Each frame raises a bone's counter; when it reaches timedlp, a new target is
                // rolled per axis between From and To, and the old target becomes the start point.
                // In between, the weight is StCount / timedlp capped at 0.999: with timedlp 5 it
                // runs 0.2, 0.4, 0.6, 0.8, then 0 at the roll. The rotation before the offset is
                // saved and restored after capture.
                if (MeshData.RandomBoneMovements.Length != 0)
                {
                    Vector3 newval = Vector3.zero;
                    for (int i = 0; i < MeshData.RandomBoneMovements.Length; i++)
                    {
                        newval = Vector3.zero;
                        MeshData.RandomBoneMovements[i].OriginalRotation = MeshData.RandomBoneMovements[i].Bone.eulerAngles;
                        MeshData.RandomBoneMovements[i].StCount += 1;
                        if (MeshData.RandomBoneMovements[i].StCount >= timedlp)
                        {
                            MeshData.RandomBoneMovements[i].PreviousRotation = MeshData.RandomBoneMovements[i].StoredRotation;
                            newval.x = Mathf.Lerp(MeshData.RandomBoneMovements[i].RotationOffsetFrom.x, MeshData.RandomBoneMovements[i].RotationOffsetTo.x, UnityEngine.Random.value);
                            newval.y = Mathf.Lerp(MeshData.RandomBoneMovements[i].RotationOffsetFrom.y, MeshData.RandomBoneMovements[i].RotationOffsetTo.y, UnityEngine.Random.value);
                            newval.z = Mathf.Lerp(MeshData.RandomBoneMovements[i].RotationOffsetFrom.z, MeshData.RandomBoneMovements[i].RotationOffsetTo.z, UnityEngine.Random.value);
                            MeshData.RandomBoneMovements[i].StoredRotation = newval;
                            MeshData.RandomBoneMovements[i].StCount = 0;
                        }
                        newval = Vector3.Lerp(MeshData.RandomBoneMovements[i].PreviousRotation, MeshData.RandomBoneMovements[i].StoredRotation, Mathf.Min(0.999f, ((float)MeshData.RandomBoneMovements[i].StCount) / timedlp));
                        Vector3 newrot = MeshData.RandomBoneMovements[i].Bone.eulerAngles;
                        newrot = newrot + newval;
                        MeshData.RandomBoneMovements[i].Bone.eulerAngles = newrot;
                    }
                }

                // FakeCloth is updated on the posed bones before they are captured.
                if (fc != null)
                {
                    fc.UpdateCloth();
                }
                for (int i = 0; i < AllBoneTransforms.Count; i++)
                {
                    BoneProps BP;
                    BP = new BoneProps();
                    // Parent indices point at lower rows within the same frame.
                    BP.Parent = ParentIndex[i];

                    // A bone with a tracked parent is stored relative to it; the others keep world values.
                    if (BP.Parent >= 0)
                    {
                        // The parent is unrotated briefly, so the position difference is the
                        // child's offset in the parent's frame, then its rotation is restored. Dot
                        // products with the parent's axes express each child axis in parent space.
                        Quaternion mrot = AllBoneTransforms[i].parent.rotation;
                        AllBoneTransforms[i].parent.rotation = Quaternion.identity;
                        BP.BonePos = (AllBoneTransforms[i].position - AllBoneTransforms[i].parent.position);
                        AllBoneTransforms[i].parent.rotation = mrot;

                        BP.BoneFor = new Vector3(Vector3.Dot(AllBoneTransforms[i].forward, AllBoneTransforms[i].parent.right), 
                                        Vector3.Dot(AllBoneTransforms[i].forward, AllBoneTransforms[i].parent.up),
                                        Vector3.Dot(AllBoneTransforms[i].forward, AllBoneTransforms[i].parent.forward)).normalized;
                        BP.BoneRight = new Vector3(Vector3.Dot(AllBoneTransforms[i].right, AllBoneTransforms[i].parent.right), 
                                        Vector3.Dot(AllBoneTransforms[i].right, AllBoneTransforms[i].parent.up),
                                        Vector3.Dot(AllBoneTransforms[i].right, AllBoneTransforms[i].parent.forward)).normalized ;
                        BP.BoneUp = new Vector3(Vector3.Dot(AllBoneTransforms[i].up, AllBoneTransforms[i].parent.right), 
                                        Vector3.Dot(AllBoneTransforms[i].up, AllBoneTransforms[i].parent.up),
                                        Vector3.Dot(AllBoneTransforms[i].up, AllBoneTransforms[i].parent.forward)).normalized ; 
                    }
                    else
                    {
                        BP.BonePos = (AllBoneTransforms[i].position);
                        BP.BoneFor = (AllBoneTransforms[i].forward);
                        BP.BoneRight = (AllBoneTransforms[i].right);
                        BP.BoneUp = (AllBoneTransforms[i].up);
                    }

                    // The world pose is stored for every bone, tracked parent or not.
                    BP.wBoneFor = (AllBoneTransforms[i].forward);
                    BP.wBonePos = (AllBoneTransforms[i].position);
                    BP.wBoneRight = (AllBoneTransforms[i].right);
                    BP.wBoneUp = (AllBoneTransforms[i].up);
                    
                    // counter2 advances once per bone per frame, giving the row layout.
                    BoneKeyFrames[counter2] = BP;
                    counter2++;
                }

                if (MeshData.RandomBoneMovements.Length != 0)
                {
                    for (int l = 0; l < MeshData.RandomBoneMovements.Length; l++)
                    {

                        // Restoring keeps offsets from piling up on bones the Animator does not
                        // rewrite next frame.
                        MeshData.RandomBoneMovements[l].Bone.eulerAngles = MeshData.RandomBoneMovements[l].OriginalRotation;

                    }
                }

                CopyCount++;



            }
            // Keyframe ranges are laid out one after another in BoneKeysBuff. CopyCount was raised
            // per frame, so the clip's range ends there. Max(1, …) keeps StartFrame at least 1.
            MeshData.Animations[k].StartFrame = Mathf.Max(1, CopyCount - MeshData.Animations[k].KeyFrames);
            // Clips of 30 and 20 frames get ranges 1–30 and 30–50.
            MeshData.Animations[k].EndFrame = CopyCount;

        }

        // The 100-byte stride matches BoneProps; the CPU array is dropped once uploaded.
        BoneKeysBuff = new ComputeBuffer(BoneKeyFrames.Length, 100);
        BoneKeysBuff.SetData(BoneKeyFrames);
        BoneKeyFrames = null;
    }

    private void LateUpdate()
    {
        // Cleared at the end of every frame.
        DoneAi = false;
    }



    ComputeBuffer argbuff;
    int l;
    int strt;

    /// <summary>
    /// Copies ProcessCount into CompleteCount.
    /// </summary>
    private void Setanimbuffer()
    {
        int tim = ProcessCount;

        CompleteCount = tim;
    }





    public int TestRenderCount = 1;
    public bool UpdateAnimTest = true;
    public float PlaySpeed = 2;
    float lastlodscale;
    [HideInInspector]
    public int spawnAiCount;
    [HideInInspector]
    public bool DoneAi;
    /// <summary>
    /// Scratch array that Update uses to zero counters.
    /// </summary>
    int[] ints = new int[1];

    /// <summary>
    /// Caps BoneAnim at MaxBoneAnimators × TotalBones elements; sent to SkinCompute as MaxBoneAnims
    /// and to materials as maxbones, 2 lower. Start lowers it by quality level.
    /// </summary>
    public int MaxBoneAnimators = 10000;
    public ComputeShader SkinCompute;
    public ComputeShader LodCompute;
    /// <summary>
    /// Sent to LodCompute in each LOD pass; Start scales it by quality level.
    /// </summary>
    public float SkelDistance = 30;
    public ComputeBuffer CountBuff;
    public ComputeBuffer CountBuffMat;
    public ComputeBuffer TotalBuffMat;
    public float TestKeyFrame = 0;
    float TestKeyFrameNext;
    public bool PlayTest;
    public bool Ready;
    Vector3[] Poses;
    Vector3[] bfor;
    Vector3[] br;
    Vector3[] bup;
    float CamMoveSpeed;
    Vector3 lastcam;
    [HideInInspector]
    public float dlt1;
    float dltcount1;
    bool DoCompute;
    bool Dolod;
    bool DoPost;
    /// <summary>
    /// Characters counted by SpawnCharacter; buffer sizes and thread-group counts derive from it.
    /// </summary>
    public int CharacterTransCount;
    [HideInInspector]
    public int renderstateres;
    /// <summary>
    /// Frames of skinning so far, used to hold delta tiny for the first 19.
    /// </summary>
    int delcounter;
    [HideInInspector]
    public bool AwakeDone;
    bool poscam;


    /// <summary>
    /// Holds a list of renderers.
    /// </summary>
    public struct Group
    {
        public List<CharacterRenderer3> Army;

    }





    /// <summary>
    /// Reallocates every per-character GPU resource for CharacterTransCount + amount slots, and the
    /// bone buffer for MaxBoneAnimators. New buffers carry no data, and nothing here copies earlier
    /// contents. With 3 characters and amount 102 there are 105 slots: AnimPlayInfo 105 × 84 =
    /// 8,820 bytes, PositionLerps 1,260, each matrix buffer 6,720, and bres = 1 + 1 = 2.
    /// </summary>
    void AddCounts(int amount)
    {

        Matrix4x4[] m = new Matrix4x4[1];
        m[0] = Matrix4x4.identity;
        // The previous full-size matrix buffers are disposed first. These one-element matrix
        // buffers are disposed and replaced right away in RefreshMats.
        if (MatrixBuffer != null)
        {
            // These one-element identity buffers are disposed and replaced again by RefreshMats
            // below.
            MatrixBuffer.Dispose();
        }
        MatrixBuffer = new ComputeBuffer(1, 64);
        MatrixBuffer.SetData(m);

        if (MatrixCompute != null)
        {
            MatrixCompute.Dispose();
        }
        MatrixCompute = new ComputeBuffer(1, 64);
        MatrixCompute.SetData(m);
      
        bres = (int)Mathf.Sqrt(CharacterTransCount) + 1;
        Debug.Log("Adjusted list size for new ai..................................................................................................");

       
            if (LodRenderStates != null)
            {
                LodRenderStates.Release();
            }
            // Half-float single channel, bres by bres, writable from compute kernels.
            LodRenderStates = new RenderTexture(bres, bres, 0, RenderTextureFormat.RHalf);

            LodRenderStates.enableRandomWrite = true;
            LodRenderStates.Create();




      

        if (BoneAnim != null)
        {
            BoneAnim.Dispose();
        }

        // For 10,000 animators and 50 bones this is 500,000 elements, 24,000,000 bytes.
        BoneAnim = new ComputeBuffer(MaxBoneAnimators * TotalBones, 48);
        
        if (BoneOffs != null)
        {
            BoneOffs.Release();
        }
        // Five array slices, each bres by bres, writable from compute kernels.
        BoneOffs = new RenderTexture(bres, bres, 0, RenderTextureFormat.ARGB32);
        
        BoneOffs.dimension = UnityEngine.Rendering.TextureDimension.Tex2DArray;
        BoneOffs.volumeDepth = 5;
        BoneOffs.enableRandomWrite = true;
        BoneOffs.Create();

        

        // New capacity; SpawnCharacter compares against it to decide the next growth.
        matcount = CharacterTransCount + amount;
        if (AnimPlayInfo != null)
        {
            RefreshMats(amount, ref MatrixBuffer);


        }
        else
        {
            RefreshMats(amount, ref MatrixBuffer);
        }

        if (AnimPlayInfo != null)
        {

            AnimPlayInfo.Dispose();
        }
        AnimPlayInfo = new ComputeBuffer(CharacterTransCount + amount, 84);

        RefreshMats(amount, ref MatrixCompute);

        if (PositionLerps != null)
        {
            PositionLerps.Dispose();
        }
        PositionLerps = new ComputeBuffer(CharacterTransCount + amount, 12);





        CharacterCount = CharacterTransCount;
    }





   

    /// <summary>
    /// Disposes the buffer and replaces it through the ref, so the caller's field points at the new
    /// one; the 64-byte stride fits one Matrix4x4 per character slot.
    /// </summary>
    void RefreshMats(int amount, ref ComputeBuffer MatIn)
    {
        if (MatIn != null)
        {
            MatIn.Dispose();
        }
        MatIn = new ComputeBuffer(CharacterTransCount + amount, 64);
    }

    /// <summary>
    /// Two float keyframe values.
    /// </summary>
    public struct CharacterProps
    {
        public float KeyFrame;
        public float NextKeyFrame;
    }
    /// <summary>
    /// One int plus eight Vector3s is 100 bytes, the stride of BoneKeysBuff. The first four vectors
    /// are relative to the tracked parent, or world values when there is none; the w-prefixed ones
    /// are always world values.
    /// </summary>
    [Serializable]
    public struct BoneProps
    {
        public int Parent;
        public Vector3 BonePos;
        public Vector3 BoneFor;
        public Vector3 BoneUp;
        public Vector3 BoneRight;

        public Vector3 wBonePos;
        public Vector3 wBoneFor;
        public Vector3 wBoneUp;
        public Vector3 wBoneRight;
    }

    /// <summary>
    /// CPU staging for the baked keyframes, null again once BakeAnimations uploads them.
    /// </summary>
    public BoneProps[] BoneKeyFrames;
    /// <summary>
    /// Sized to one entry per bone in Awake.
    /// </summary>
    public BoneProps[] BoneProperties;
    /// <summary>
    /// Four Vector3s, 48 bytes, matching the strides of BoneBase and BoneAnim.
    /// </summary>
    public struct BoneData
    {
        public Vector3 BonePos;
        public Vector3 BoneFor;
        public Vector3 BoneUp;
        public Vector3 BoneRight;
    }

}
