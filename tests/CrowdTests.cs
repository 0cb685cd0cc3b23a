/*
 * Tests the GPU crowd renderer. It bakes a soldier's animation clips into a per-frame bone buffer,
 * spawns soldiers into GPU buffers bound to the body material, and builds procedural LODs down to
 * triangle goals. Soldier builds the shared fixture: a three-bone rig of hips, spine and head
 * under an armature offset by (0, 1, 0), and a 4x4 grid body skinned to those bones. Its two
 * one-second clips, Idle (spine yaw 0 to 90) and Walk (hips z 0 to 1), are set up with 4 and 6
 * keyframes. Dispose clears the statics the spawn test assigns before running the base cleanup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CrowdTests : TestBase, System.IDisposable
{
    void System.IDisposable.Dispose()
    {
        ThreadManager.AllCharacters = null;
        Army.AllAi = null;
        Dispose();
    }

    static Transform Bone(string name, Transform parent, Vector3 local)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent);
        t.localPosition = local;
        return t;
    }

    static AnimationClip Clip(string name, string path, string prop, float to)
    {
        // A linear curve from 0 at time 0 to the target at time 1 makes each clip one second long
        // unless another curve extends it.
        var c = new AnimationClip { name = name };
        c.SetCurve(path, typeof(Transform), prop, AnimationCurve.Linear(0, 0, 1, to));
        return c;
    }

    /// <summary>
    /// Builds an (n+1) by (n+1) vertex sheet with two triangles per cell, giving 25 vertices and 32
    /// triangles for n = 4. Depth follows sin(x + y), so the mesh is not flat and has something for
    /// LOD reduction to remove.
    /// </summary>
    static Mesh Grid(int n, float size)
    {
        var v = new List<Vector3>();
        var t = new List<int>();
        for (int y = 0; y <= n; y++)
        {
            for (int x = 0; x <= n; x++)
            {
                v.Add(new Vector3(x * size / n - size / 2, y * size / n, Mathf.Sin(x + y) * size / 4));
            }
        }
        for (int y = 0; y < n; y++)
        {
            for (int x = 0; x < n; x++)
            {
                // i is the cell's lower-left vertex; i + n + 1 is the vertex one row up, and the
                // two triangles share the i + 1 to i + n + 1 diagonal.
                int i = y * (n + 1) + x;
                t.AddRange(new[] { i, i + n + 1, i + 1, i + 1, i + n + 1, i + n + 2 });
            }
        }
        var m = new Mesh { vertices = v.ToArray(), triangles = t.ToArray() };
        m.RecalculateBounds();
        return m;
    }

    // A soldier prefab as a character scene holds it: rig under an offset armature, one skinned body, two clips.
    static GameObject Soldier(out SkinnedMeshRenderer body)
    {
        var go = EngineLoop.NewPrefab("Soldier");
        var hips = Bone("Hips", Bone("Armature", go.transform, new Vector3(0, 1, 0)), Vector3.zero);
        var spine = Bone("Spine", hips, new Vector3(0, 0.3f, 0));
        var head = Bone("Head", spine, new Vector3(0, 0.4f, 0));
        var idle = Clip("Idle", "Armature/Hips/Spine", "localEulerAngles.y", 90);
        var walk = Clip("Walk", "Armature/Hips", "localPosition.z", 1);
        go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { idle, walk } };
        body = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
        body.transform.SetParent(go.transform);
        var mesh = Grid(4, 1);
        // Vertex i is bound with full weight to bone i % 3, cycling through hips, spine and head.
        mesh.boneWeights = mesh.vertices.Select((p, i) => new BoneWeight { boneIndex0 = i % 3, weight0 = 1 }).ToArray();
        body.sharedMesh = mesh;
        body.bones = new[] { hips, spine, head };
        body.sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
        var setup = go.AddComponent<CharacterSetup3>();
        var md = setup.MeshData;
        md.RootBone = hips;
        md.HeadBone = head;
        md.Lods = new[] { new CharacterSetup3.Lod { SkinnedMeshes = new[] { body }, MaxRenderDist = 80, ExcludeMaterials = new int[0] } };
        md.Animations = new[]
        {
            new CharacterSetup3.AnimationData { Clip = idle, KeyFrames = 4, OtherOffsets = new CharacterSetup3.OffSets[0] },
            new CharacterSetup3.AnimationData { Clip = walk, KeyFrames = 6, OtherOffsets = new CharacterSetup3.OffSets[0] },
        };
        var r = go.AddComponent<CharacterRenderer3>();
        r.SkinCompute = Resources.Load<ComputeShader>("GpuAcc");
        r.LodCompute = Resources.Load<ComputeShader>("ProcessLod");
        return go;
    }

    [Fact]
    public void LoadingASoldierBakesEveryClipFrameIntoTheBoneBuffer()
    {
        var r = Object.Instantiate(Soldier(out _)).GetComponent<CharacterRenderer3>();
        // Three bones across 4 + 6 keyframes give the 30 baked entries, laid out as frame * 3 +
        // bone.
        Assert.Equal(3, r.TotalBones);
        var keys = new CharacterRenderer3.BoneProps[r.BoneKeysBuff.count];
        Assert.Equal(30, keys.Length);
        r.BoneKeysBuff.GetData(keys);
        // Frame 0's hips sit at the armature offset (0, 1, 0) and are the root, so their parent is
        // -1.
        Assert.Equal(new Vector3(0, 1, 0), keys[0].BonePos);
        Assert.Equal(-1, keys[0].Parent);
        Assert.Equal(0, keys[1].Parent);
        // Entry 2 * 3 + 1 is the spine at idle frame 2 of 4, sampled at half the clip: 0.5 * 90
        // gives a 45 degree yaw.
        var spineAtHalf = keys[2 * 3 + 1].wBoneFor;
        Assert.Equal(45f, Mathf.Atan2(spineAtHalf.x, spineAtHalf.z) * Mathf.Rad2Deg, 1);
        // Frame 4 + 3 is walk frame 3 of 6, at time 0.5, so the hips have moved 0.5 in z. The
        // spine sits 0.3 above them, at (0, 1.3, 0.5).
        Assert.Equal(0.5f, keys[(4 + 3) * 3].wBonePos.z, 3);
        Assert.Equal(new Vector3(0, 1.3f, 0.5f), keys[(4 + 3) * 3 + 1].wBonePos);
        var anims = r.GetComponent<CharacterSetup3>().MeshData.Animations;
        // Walk's keyframes follow Idle's 4 in the shared buffer, spanning frames 4 to 10.
        Assert.Equal((4, 10), (anims[1].StartFrame, anims[1].EndFrame));
        Assert.Equal(4, anims[0].EndFrame);
        var gen = r.MeshData.Lods[0].Meshes[0].GeneratedMesh;
        Assert.Equal(25, gen.vertexCount);
        // The generated mesh keeps the 25 grid vertices but drops bone weights and CPU
        // readability, since skinning comes from the baked buffer.
        Assert.Empty(gen.boneWeights);
        Assert.False(gen.isReadable);
        EngineLoop.Step();
        // After one step the avatar is an inactive copy that keeps the Body skinned mesh but
        // carries no CharacterRenderer3.
        var avatar = r.EmptyPlayerAvatar;
        Assert.False(avatar.activeSelf);
        Assert.Null(avatar.GetComponent<CharacterRenderer3>());
        Assert.NotNull(avatar.transform.Find("Body").GetComponent<SkinnedMeshRenderer>());
    }

    [Fact]
    public void RandomBoneMovementsOnALongClipWithFewKeyframesBakeToNumbers()
    {
        var go = Soldier(out _);
        var md = go.GetComponent<CharacterSetup3>().MeshData;
        // A constant hips curve over 0 to 4 seconds stretches Idle to four seconds while it keeps
        // 4 keyframes; the spine also gets random yaw between -10 and 10.
        md.Animations[0].Clip.SetCurve("Armature/Hips", typeof(Transform), "localPosition.x", AnimationCurve.Constant(0, 4, 0));
        md.RandomBoneMovements = new[] { new CharacterSetup3.BoneOffsets { Bone = go.transform.Find("Armature/Hips/Spine"), RotationOffsetFrom = new Vector3(0, -10, 0), RotationOffsetTo = new Vector3(0, 10, 0) } };
        var r = Object.Instantiate(go).GetComponent<CharacterRenderer3>();
        var keys = new CharacterRenderer3.BoneProps[r.BoneKeysBuff.count];
        r.BoneKeysBuff.GetData(keys);
        Assert.DoesNotContain(keys, k => float.IsNaN(k.wBoneFor.x) || float.IsNaN(k.wBoneFor.z));
    }

    [Fact]
    public void SpawnedSoldiersGetGpuSlotsAndTheBodyMaterialIsFedTheBuffers()
    {
        // The test supplies a tagged camera, an empty character list and a one-element Army.AllAi
        // buffer before spawning.
        PlayerPrefs.SetInt("bonegraphics", 0);
        new GameObject("Cam").AddComponent<Camera>().tag = "MainCamera";
        ThreadManager.AllCharacters = new List<CharacterRenderer3>();
        Army.AllAi = new ComputeBuffer(1, 4);
        var r = Object.Instantiate(Soldier(out _)).GetComponent<CharacterRenderer3>();
        for (int i = 0; i < 3; i++)
        {
            r.SpawnCharacter(Vector3.zero, Quaternion.identity);
        }
        EngineLoop.Run(2);
        Assert.Contains(r, ThreadManager.AllCharacters);
        // The buffers are sized to 105 entries while only three soldiers are spawned.
        Assert.Equal(3 + 100 + 2, r.AnimPlayInfo.count);
        Assert.Equal(105, r.MatrixBuffer.count);
        Assert.Equal(500 * 3, r.BoneAnim.count);
        Assert.Equal(2, r.BoneOffs.width);
        Assert.Equal(5, r.BoneOffs.volumeDepth);
        var info = r.MeshData.Lods[0].Meshes[0];
        var args = new uint[5];
        info.ArgBuff[0].GetData(args);
        // The first draw argument is the index count: 16 grid cells * 6 indices = 96, which is 32
        // triangles * 3.
        Assert.Equal(16u * 6, args[0]);
        var mat = info.Materials[0];
        Assert.Equal(3, mat.GetInt("BoneCount"));
        Assert.Equal(498, mat.GetInt("maxbones"));
        Assert.Same(r.BoneOffs, mat.GetTexture("Cols"));
        Assert.Equal(10, r.MeshData.Lods[0].Layer);

        // Filling the spare slots makes new buffers, and the replaced ones are let go.
        var old = (mats: r.MatrixBuffer, compute: r.MatrixCompute, lerps: r.PositionLerps, lods: r.LodRenderStates, offs: r.BoneOffs);
        for (int i = 0; i < 95; i++)
        {
            r.SpawnCharacter(Vector3.zero, Quaternion.identity);
        }
        EngineLoop.Run(1);
        Assert.NotSame(old.mats, r.MatrixBuffer);
        Assert.False(old.mats.IsValid() || old.compute.IsValid() || old.lerps.IsValid());
        Assert.False(old.lods.IsCreated() || old.offs.IsCreated());
    }

    [Fact]
    public void ProceduralLodsCrunchTheBodyToEachLevelsTriangleGoal()
    {
        var go = Soldier(out var body);
        // The renderer is removed so only CharacterSetup3 data is produced when the LODs are
        // built.
        Object.DestroyImmediate(go.GetComponent<CharacterRenderer3>());
        var mod = go.AddComponent<CharacterModSetup>();
        // The first mesh entry has no skinned mesh and RenderPriority None; the body is the second
        // entry.
        mod.AllMeshes = new[] { new CharacterModSetup.MeshProps { RenderPriority = CharacterModSetup.Priority.None }, new CharacterModSetup.MeshProps { Skinned = body } };
        var lod = go.AddComponent<LodProcedural>();
        lod.LodToGenerate = new List<LodProcedural.LodSettings>
        {
            new LodProcedural.LodSettings { GoalTris = 1000, Distance = 10 },
            new LodProcedural.LodSettings { GoalTris = 12, Distance = 40 },
            new LodProcedural.LodSettings { GoalTris = 4, Distance = 90 },
            new LodProcedural.LodSettings { GoalTris = 150, Distance = 150, UseLowPolyDude = true },
            new LodProcedural.LodSettings { Distance = 300, IsSprite = true },
        };
        var low = EngineLoop.NewPrefab("LowBody");
        var lowSkin = EngineLoop.NewPrefab("Low", low.transform).AddComponent<SkinnedMeshRenderer>();
        lowSkin.sharedMesh = Grid(2, 1);
        lowSkin.gameObject.AddComponent<GenerateLowTex>().enabled = false;
        var board = EngineLoop.NewPrefab("Board").AddComponent<SkinnedMeshRenderer>();
        board.sharedMaterial = new Material(Shader.Find("Standard"));
        (lod.otherSettings.LowPolyHuman, lod.otherSettings.SpriteOb) = (low, board.gameObject);
        // Awake is called directly to build the LODs at once.
        lod.Awake();
        var lods = go.GetComponent<CharacterSetup3>().MeshData.Lods;
        Assert.Equal(5, lods.Length);
        Assert.Same(body, lods[0].SkinnedMeshes[0]);
        Assert.Equal(32, body.sharedMesh.triangles.Length / 3);
        int Tris(int i) => lods[i].SkinnedMeshes.Sum(s => s.sharedMesh.triangles.Length / 3);
        // The 12 and 4 triangle goals are upper bounds, and LOD 2 may not exceed LOD 1's count.
        Assert.InRange(Tris(1), 1, 12);
        Assert.InRange(Tris(2), 1, Tris(1));
        Assert.Equal((10f, 40f), (lods[1].MinRenderDist, lods[1].MaxRenderDist));
        Assert.True(lods[2].ShadowCaster);
        Assert.Equal(Tris(2), lod.LodToGenerate[2].TrisAfter);
        // The low-poly LOD's skinned mesh is placed two levels under the soldier root.
        Assert.Equal((90f, 150f, go.transform), (lods[3].MinRenderDist, lods[3].MaxRenderDist, lods[3].SkinnedMeshes[0].transform.parent.parent));
        // The sprite LOD's skinned mesh is assigned as the low-poly mesh's billboard.
        Assert.Same(lods[4].SkinnedMeshes[0], lods[3].SkinnedMeshes[0].GetComponent<GenerateLowTex>().Billboard);
    }
}
