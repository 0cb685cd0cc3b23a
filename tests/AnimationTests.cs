using UnityEngine;
using Xunit;

public class AnimationTests : TestBase
{
    static Transform Bone(string name, Transform parent, Vector3 local)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent);
        t.localPosition = local;
        return t;
    }

    [Fact]
    public void ArmIkPutsTheHandOnAReachableTargetKeepingBoneLengths()
    {
        var root = new GameObject("Rig").transform;
        var perf = root.gameObject.AddComponent<AnimPerfTest>();
        perf.upperArm = Bone("UpperArm", root, Vector3.zero);
        perf.forearm = Bone("Forearm", perf.upperArm, new Vector3(0.3f, 0, 0));
        perf.hand = Bone("Hand", perf.forearm, new Vector3(0.25f, 0, 0));
        perf.handTarget = Bone("Target", root, new Vector3(0.2f, 0.3f, 0.1f));
        perf.lookDirecTransform = root;
        perf.applyIK = true;
        perf.loopCount = 1;
        EngineLoop.EditStep();
        Assert.True((perf.hand.position - perf.handTarget.position).magnitude < 0.01f);
        Assert.Equal(0.3f, (perf.forearm.position - perf.upperArm.position).magnitude, 3);
        Assert.Equal(0.25f, (perf.hand.position - perf.forearm.position).magnitude, 3);
    }

    [Fact]
    public void RotationLimiterClampsABoneAroundItsRestPose()
    {
        var bone = new GameObject("Elbow").transform;
        bone.localRotation = Quaternion.Euler(0, 10, 0);
        var limit = new GameObject("Limit").AddComponent<CustomIKRotationLimiter>();
        limit.bone = bone;
        limit.minEulerAngles = new Vector3(-5, -20, -5);
        limit.maxEulerAngles = new Vector3(5, 20, 5);
        EngineLoop.Step();
        bone.localRotation = Quaternion.Euler(0, 70, 0);
        EngineLoop.Step();
        Assert.Equal(30f, bone.localEulerAngles.y, 2);
        bone.localRotation = Quaternion.Euler(0, 0, 0);
        EngineLoop.Step();
        Assert.Equal(0f, bone.localEulerAngles.y, 2);
    }

    [Fact]
    public void BoneCopyTakesTheSourceWeightsByVertexIndex()
    {
        Mesh Weighted(int n, int bone)
        {
            var m = new Mesh { vertices = new Vector3[n] };
            var w = new BoneWeight[n];
            for (int i = 0; i < n; i++)
            {
                w[i] = new BoneWeight { boneIndex0 = bone, weight0 = 1 };
            }
            m.boneWeights = w;
            return m;
        }
        var from = new GameObject("From").AddComponent<SkinnedMeshRenderer>();
        from.sharedMesh = Weighted(2, 7);
        var to = new GameObject("To").AddComponent<SkinnedMeshRenderer>();
        to.sharedMesh = Weighted(3, 1);
        var copy = to.gameObject.AddComponent<bonecopy>();
        copy.Copyfrom = from;
        copy.CopyNow = true;
        EngineLoop.EditStep();
        var w2 = to.sharedMesh.boneWeights;
        Assert.Equal(new[] { 7, 7, 1 }, new[] { w2[0].boneIndex0, w2[1].boneIndex0, w2[2].boneIndex0 });
        Assert.False(copy.CopyNow);
    }

    [Fact]
    public void PreviewPosesTheChosenAnimationFrameWithItsOffsetsAndReturnsToTheRestPose()
    {
        var go = new GameObject("Unit");
        var anim = go.AddComponent<Animator>();
        var setup = go.AddComponent<CharacterSetup3>();
        var limb = Bone("Head", go.transform, Vector3.up);
        setup.MeshData = new CharacterSetup3.CharacterMesh { Animations = new CharacterSetup3.AnimationData[2] };
        for (int i = 0; i < 2; i++)
        {
            setup.MeshData.Animations[i] = new CharacterSetup3.AnimationData { Clip = new AnimationClip { name = "clip" + i },
                OtherOffsets = new[] { new CharacterSetup3.OffSets { Limb = limb, OffsetRotation = new Vector3(0, 15, 0) } } };
        }
        var preview = go.AddComponent<PreviewAnimation>();
        preview.TestAnimation = true;
        preview.AnimationIndex = 1;
        EngineLoop.EditStep();
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("clip1"));
        Assert.Equal(15f, limb.eulerAngles.y, 2);
        preview.TestAnimation = false;
        EngineLoop.EditStep();
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("clip0"));
    }

    [Fact]
    public void LowTexPhotographsTheBodyIntoTheBillboardTexture()
    {
        var body = new GameObject("Body");
        var mesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(0.5f, 1.8f, 0.3f), Vector3.right }, triangles = new[] { 0, 1, 2 } };
        mesh.RecalculateBounds();
        body.AddComponent<MeshFilter>().sharedMesh = mesh;
        body.AddComponent<MeshRenderer>();
        var low = body.AddComponent<GenerateLowTex>();
        var board = new GameObject("Billboard").AddComponent<SkinnedMeshRenderer>();
        board.sharedMaterial = new Material(Shader.Find("Standard"));
        low.Billboard = board;
        low.Awake();
        EngineLoop.Step();
        var tex = (Texture2D)board.material.mainTexture;
        Assert.Equal(64, tex.width);
        Assert.Equal(0f, tex.GetPixel(0, 0).a);
        Assert.Null(GameObject.Find("lowtexcam"));
    }
}
