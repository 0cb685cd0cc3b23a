/*
 * Checks the game's animation components by building small bone rigs and meshes in code, advancing
 * the engine with EngineLoop.Step or EditStep, and asserting the poses, bone weights and animator
 * states that result. Many components are driven through public bool fields that act as one-shot
 * buttons, and several tests assert that such a field is cleared once it has fired. The Avatar
 * builder gives the character tests a shared rig with a full-body and an upper-body layer. It sets
 * the static BGAnimator.smoothLerp, which Dispose clears so the curve does not carry into later
 * tests.
 */
using UnityEngine;
using Xunit;

public class AnimationTests : TestBase, System.IDisposable
{
    /// <summary>
    /// Explicit IDisposable implementation: the unqualified Dispose call below does not reach it
    /// again. It resets the static smoothing curve set by Avatar and then runs the inherited
    /// cleanup.
    /// </summary>
    void System.IDisposable.Dispose()
    {
        BGAnimator.smoothLerp = null;
        Dispose();
    }

    /// <summary>
    /// Parent first, then local position. SetParent keeps the world position by default, so setting
    /// localPosition afterwards is what places the bone at the given offset from its parent.
    /// </summary>
    static Transform Bone(string name, Transform parent, Vector3 local)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent);
        t.localPosition = local;
        return t;
    }

    /// <summary>
    /// The two segments of 0.3 and 0.25 give a reach between 0.05 and 0.55. The target at (0.2,
    /// 0.3, 0.1) lies sqrt(0.14) ≈ 0.374 from the shoulder, inside that range, so the hand can land
    /// on it exactly. The asserts also check that both segment lengths survive to three decimals.
    /// </summary>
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

    /// <summary>
    /// Limits are Euler offsets around the rest pose, so with a rest yaw of 10 the yaw may range
    /// from -10 to 30. Asking for 70 must clamp to 10 + 20 = 30, and 0 is inside the range so it is
    /// left alone.
    /// </summary>
    [Fact]
    public void RotationLimiterClampsABoneAroundItsRestPose()
    {
        var bone = new GameObject("Elbow").transform;
        bone.localRotation = Quaternion.Euler(0, 10, 0);
        var limit = new GameObject("Limit").AddComponent<CustomIKRotationLimiter>();
        limit.bone = bone;
        limit.minEulerAngles = new Vector3(-5, -20, -5);
        limit.maxEulerAngles = new Vector3(5, 20, 5);
        // This first step runs while the bone still holds its 10-degree rest rotation. The later
        // expectations only hold if the limits are measured from that pose.
        EngineLoop.Step();
        bone.localRotation = Quaternion.Euler(0, 70, 0);
        EngineLoop.Step();
        Assert.Equal(30f, bone.localEulerAngles.y, 2);
        bone.localRotation = Quaternion.Euler(0, 0, 0);
        EngineLoop.Step();
        Assert.Equal(0f, bone.localEulerAngles.y, 2);
    }

    /// <summary>
    /// The source has 2 vertices weighted to bone 7 and the target has 3 weighted to bone 1. The
    /// copy overwrites by index only where the source has a vertex, so the expected indices are 7,
    /// 7, 1, and the CopyNow button resets itself.
    /// </summary>
    [Fact]
    public void BoneCopyTakesTheSourceWeightsByVertexIndex()
    {
        // Builds a mesh of n zero vertices, each fully weighted (weight0 = 1) to a single bone
        // index.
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

    /// <summary>
    /// With 6 keyframes, frame 3 is 3/6 = 0.5 of the way through the clip. The head's linear z
    /// curve runs from 0 to 1 over one second, so the head should sit at z 0.5, with the 15-degree
    /// yaw offset applied on top.
    /// </summary>
    [Fact]
    public void PreviewPosesTheChosenAnimationFrameWithItsOffsetsAndReturnsToTheRestPose()
    {
        var go = new GameObject("Unit");
        var anim = go.AddComponent<Animator>();
        var setup = go.AddComponent<CharacterSetup3>();
        var limb = Bone("Head", go.transform, Vector3.up);
        // Both entries give the head the same 15-degree yaw offset, and only clip1 gets a curve
        // and a place in the controller.
        setup.MeshData = new CharacterSetup3.CharacterMesh { Animations = new CharacterSetup3.AnimationData[2] };
        for (int i = 0; i < 2; i++)
        {
            setup.MeshData.Animations[i] = new CharacterSetup3.AnimationData { Clip = new AnimationClip { name = "clip" + i }, KeyFrames = 6,
                OtherOffsets = new[] { new CharacterSetup3.OffSets { Limb = limb, OffsetRotation = new Vector3(0, 15, 0) } } };
        }
        var clip1 = setup.MeshData.Animations[1].Clip;
        clip1.SetCurve("Head", typeof(Transform), "localPosition.z", AnimationCurve.Linear(0, 0, 1, 1));
        anim.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { clip1 } };
        var preview = go.AddComponent<PreviewAnimation>();
        preview.TestAnimation = true;
        preview.AnimationIndex = 1;
        preview.AnimationFrame = 3;
        EngineLoop.EditStep();
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("clip1"));
        Assert.Equal(0.5f, limb.localPosition.z, 1);
        Assert.Equal(15f, limb.eulerAngles.y, 2);
        // Clearing TestAnimation is expected to put the animator back on the first animation's
        // state, clip0.
        preview.TestAnimation = false;
        EngineLoop.EditStep();
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("clip0"));
    }

    [Fact]
    public void AnimationManagerButtonsFillASetFromTheMeshDataAndUndoIt()
    {
        // EditMode is switched on before the army prefab is made and before any manager button is
        // pressed.
        EngineLoop.EditMode = true;
        var army = EngineLoop.NewPrefab("Army").AddComponent<Army>();
        army.Animations = new Army.AnimationList { Idle = new[] { 0 }, Attacks = new[] { 1 }, ChargeAttacks = new int[0], Deaths = new[] { 2 } };
        var go = new GameObject("Unit");
        var setup = go.AddComponent<CharacterSetup3>();
        setup.MeshData.Animations = new CharacterSetup3.AnimationData[4];
        for (int i = 0; i < 4; i++)
        {
            setup.MeshData.Animations[i] = new CharacterSetup3.AnimationData { Clip = new AnimationClip { name = "clip" + i }, KeyFrames = 5, OtherOffsets = new CharacterSetup3.OffSets[0] };
        }
        var manager = go.AddComponent<AnimationManager>();
        manager.armyData = army;
        manager.noHead = true;
        manager.getAnimationData = true;
        // One press of getAnimationData should add exactly one set and reset the button. The
        // asserts expect Run on clip3 and Death on clip2, the latter matching the army's Deaths
        // index 2.
        EngineLoop.EditStep();
        var set = Assert.Single(manager.animationSets);
        Assert.False(manager.getAnimationData);
        Assert.Equal("clip3", set.stateAnimations[(int)CharacterAnimState.Run].animations[0].clip.name);
        Assert.Equal("clip2", set.stateAnimations[(int)CharacterAnimState.Death].animations[0].clip.name);
        // Pressing both buttons together leaves two sets and clears undoGet.
        manager.getAnimationData = manager.undoGet = true;
        EngineLoop.EditStep();
        Assert.Equal(2, manager.animationSets.Length);
        Assert.False(manager.undoGet);
        // The bone check over these sets must finish without adding anything to Errors.
        manager.checkOffsetBones = true;
        EngineLoop.EditStep();
        Assert.Empty(Errors);

        // Another unit copies the sets: its bone check points the copy's head offset at its own head, not the source's.
        var head = new GameObject("Head").transform;
        head.SetParent(go.transform);
        // The offset on animation 0, which the army lists as Idle, is what the copy test later
        // inspects at offsets[0].
        setup.MeshData.Animations[0].HeadLookOffset = Vector3.up;
        manager.head = head;
        manager.noHead = false;
        manager.getAnimationData = true;
        EngineLoop.EditStep();
        var other = new GameObject("Other");
        var otherHead = new GameObject("Head").transform;
        otherHead.SetParent(other.transform);
        var copy = other.AddComponent<AnimationManager>();
        copy.head = otherHead;
        // The copy starts with no sets and takes the manager's sets through copyTarget with
        // overwrite on. Afterwards its head offset points at otherHead while the source keeps
        // head, so the two do not share the limb reference.
        copy.animationSets = new AnimationManager.CharacterAnimations[0];
        copy.copyTarget = manager;
        copy.overwrite = copy.copyAnimationData = true;
        EngineLoop.EditStep();
        Assert.Same(otherHead, copy.animationSets[0].stateAnimations[(int)CharacterAnimState.Idle].animations[0].offsets[0].Limb);
        Assert.Same(head, manager.animationSets[0].stateAnimations[(int)CharacterAnimState.Idle].animations[0].offsets[0].Limb);
        Assert.Empty(Errors);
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
        // Awake is called by hand before the first step. The test then expects a 64-pixel-wide
        // texture on the billboard's material, a fully transparent corner pixel, and no object
        // named lowtexcam left behind.
        low.Awake();
        EngineLoop.Step();
        var tex = (Texture2D)board.material.mainTexture;
        Assert.Equal(64, tex.width);
        Assert.Equal(0f, tex.GetPixel(0, 0).a);
        Assert.Null(GameObject.Find("lowtexcam"));
    }

    /// <summary>
    /// Builds three constant one-second curves, keyed by path under the animated root: hips z at
    /// hipsZ, spine pitch at spineX, and chest yaw held at 0. Walk uses (1, 0) and Attack uses (0,
    /// 60), so the spine and hip values show which clip is in control.
    /// </summary>
    static AnimationClip Pose(string name, float hipsZ, float spineX)
    {
        var c = new AnimationClip { name = name };
        c.SetCurve("Hips", typeof(Transform), "localPosition.z", AnimationCurve.Constant(0, 1, hipsZ));
        c.SetCurve("Hips/Spine", typeof(Transform), "localEulerAngles.x", AnimationCurve.Constant(0, 1, spineX));
        c.SetCurve("Hips/Spine/Chest", typeof(Transform), "localEulerAngles.y", AnimationCurve.Constant(0, 1, 0));
        return c;
    }

    // A possessed character's avatar as ExamplePlayer sets it up, with an upper-body layer, driven by CharacterAnimator.
    static CharacterAnimator Avatar(out BGAnimator bg)
    {
        // The linear smoothing curve is static on BGAnimator, so Dispose sets it back to null
        // after each test.
        BGAnimator.smoothLerp = AnimationCurve.Linear(0, 0, 1, 1);
        var character = new GameObject("Character");
        var avatar = new GameObject("Avatar");
        avatar.transform.SetParent(character.transform);
        // Hips sits one unit up, with Spine, Chest and Neck 0.2 apart and Head 0.1 above the neck.
        // A left arm chain ends in LeftIndex1, and RightUpperArm is bare.
        var spine = Bone("Spine", Bone("Hips", avatar.transform, Vector3.up), new Vector3(0, 0.2f, 0));
        var chest = Bone("Chest", spine, new Vector3(0, 0.2f, 0));
        Bone("Head", Bone("Neck", chest, new Vector3(0, 0.2f, 0)), new Vector3(0, 0.1f, 0));
        Bone("LeftIndex1", Bone("LeftHand", Bone("LeftUpperArm", chest, new Vector3(-0.2f, 0.15f, 0)), new Vector3(-0.5f, 0, 0)), new Vector3(-0.1f, 0, 0));
        Bone("RightUpperArm", chest, new Vector3(0.2f, 0.15f, 0));
        var walk = Pose("Walk", 1, 0);
        var attack = Pose("Attack", 0, 60);
        avatar.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { walk, attack } };
        bg = avatar.AddComponent<BGAnimator>();
        bg.SkeletonRoot = avatar.transform;
        bg.animate = true;
        // Full Body is masked from the avatar root, while Upper Body is masked from Spine and has
        // overrideAnimation set.
        bg.layers = new[]
        {
            new BGAnimLayer("Full Body", bg, new BGAvatarMask { maskBones = new[] { avatar.transform } }),
            new BGAnimLayer("Upper Body", bg, new BGAvatarMask { maskBones = new[] { spine } }) { overrideAnimation = true },
        };
        var setup = new GameObject("Setup").AddComponent<CharacterSetup3>();
        setup.MeshData.Animations = new[]
        {
            new CharacterSetup3.AnimationData { Clip = walk, KeyFrames = 10, OtherOffsets = new CharacterSetup3.OffSets[0] },
            new CharacterSetup3.AnimationData { Clip = attack, KeyFrames = 10, OtherOffsets = new CharacterSetup3.OffSets[0] },
        };
        // A loose object named LeftIndex1, not the rig's bone, is put into the hand pose. The
        // tests still expect the rig's own LeftIndex1 to end at 40 degrees about z.
        var finger = new GameObject("LeftIndex1").transform;
        setup.PlayerCameraSettings.leftHandPose = new BGAnimator.HandPoses { boneRotations = new[] { new BGAnimator.SimpleBone { bone = finger, rotation = Quaternion.Euler(0, 0, 40) } } };
        var ca = character.AddComponent<CharacterAnimator>();
        // Walk = 0 and Attacks = {1} index into the two MeshData animations. Both out values of
        // Initialize are discarded.
        var list = new Army.AnimationList { Idle = new[] { 0 }, Walk = 0, Attacks = new[] { 1 } };
        ca.Initialize(null, bg, null, setup, list, 1, 2, 3, 0.2f, out _, out _);
        return ca;
    }

    [Fact]
    public void AnUpperBodyAttackBlendsOverTheWalkAndHandsTheTorsoBack()
    {
        var ca = Avatar(out var bg);
        var hips = bg.transform.Find("Hips");
        var spine = hips.Find("Spine");
        var finger = bg.transform.Find("Hips/Spine/Chest/LeftUpperArm/LeftHand/LeftIndex1");
        Assert.True(ca.hasLayers);
        ca.Animate(0, CharacterAnimState.Walk, 1, 0, false, false);
        EngineLoop.Step();
        Assert.Equal(1f, hips.localPosition.z, 3);
        Assert.Equal(40f, finger.localEulerAngles.z, 1);
        ca.Animate(1, CharacterAnimState.Attack, 0.5f, 0.2f, true, false);
        // Six runs in, the spine should be partway from 0 toward 60 (between 15 and 30) and the
        // hips partway down from 1 (between 0.8 and 0.95). After 12 more runs the expected values
        // are 45.3 and 0.75. After 40 more, the walk pose is fully back and the finger pose is
        // kept.
        EngineLoop.Run(6);
        Assert.InRange(spine.localEulerAngles.x, 15f, 30f);
        Assert.InRange(hips.localPosition.z, 0.8f, 0.95f);
        EngineLoop.Run(12);
        Assert.Equal(45.3f, spine.localEulerAngles.x, 1);
        Assert.Equal(0.75f, hips.localPosition.z, 3);
        EngineLoop.Run(40);
        Assert.Equal(0f, spine.localEulerAngles.x, 2);
        Assert.Equal(1f, hips.localPosition.z, 3);
        Assert.Equal(40f, finger.localEulerAngles.z, 1);
    }

    [Fact]
    public void TheSpineTurnsTowardTheLookSplitAcrossItsBonesAndCapped()
    {
        var ca = Avatar(out var bg);
        var chest = bg.transform.Find("Hips/Spine/Chest");
        ca.Animate(0, CharacterAnimState.Walk, 1, 0, false, false);
        // Each step is followed by ExternalLateUpdate2 with the look direction. Looking along +x
        // is a 90-degree turn, yet the chest is expected at 40 and the spine at 20 in world yaw,
        // so the turn is split across the bones and capped.
        for (int i = 0; i < 30; i++)
        {
            EngineLoop.Step();
            ca.ExternalLateUpdate2(Vector3.right);
        }
        Assert.Equal(40f, chest.eulerAngles.y, 1);
        Assert.Equal(20f, chest.parent.eulerAngles.y, 1);
        // The second look, (0.1, 0, 1), is atan2(0.1, 1) ≈ 5.7 degrees, which is under the cap, so
        // the chest must face it exactly.
        for (int i = 0; i < 30; i++)
        {
            EngineLoop.Step();
            ca.ExternalLateUpdate2(new Vector3(0.1f, 0, 1));
        }
        Assert.Equal(Mathf.Atan2(0.1f, 1) * Mathf.Rad2Deg, chest.eulerAngles.y, 1);
    }

    [Fact]
    public void FirstPersonPutsTheBodyUnderTheCameraHidesTheHeadAndPitchesTheSpine()
    {
        var ca = Avatar(out var bg);
        var avatar = bg.transform;
        var neck = avatar.Find("Hips/Spine/Chest/Neck");
        var follow = Bone("Follow", avatar.parent, new Vector3(0, 1.6f, 0));
        var ik = avatar.gameObject.AddComponent<IKTest>();
        ik.Initialize(follow, neck.Find("Head"), new CharacterSetup3.FpsStuff(), null, false, false);
        ca.Animate(0, CharacterAnimState.Walk, 1, 0, false, false);
        // Rotating forward by 30 degrees about x gives (0, -0.5, 0.866), a look 30 degrees below
        // horizontal.
        var look = Quaternion.Euler(30, 0, 0) * Vector3.forward;
        for (int i = 0; i < 20; i++)
        {
            EngineLoop.Step();
            ik.CameraUpdate(1, look, Vector3.forward);
            ik.ExternalLateUpdate();
        }
        // With weight 1 the test expects: the follow point at local y 1.7; the neck squashed to
        // 0.001 so the head is hidden; the spine tilted 30 degrees to match the look; and the head
        // point (0.1 along the neck's up) held 0.04 behind the camera point along the look.
        Assert.Equal(1.7f, follow.localPosition.y, 4);
        Assert.Equal(0.001f, neck.localScale.y, 5);
        Assert.Equal(30f, Vector3.Angle(Vector3.up, avatar.Find("Hips/Spine").up), 1);
        Assert.True((neck.position + neck.up * 0.1f - (follow.position - look * 0.04f)).magnitude < 0.01f);
        // Weight 0 restores the avatar's zero offset and the neck's scale, and the follow point is
        // expected at 1.53.
        ik.CameraUpdate(0, look, Vector3.forward);
        ik.ExternalLateUpdate();
        Assert.Equal(Vector3.zero, avatar.localPosition);
        Assert.Equal(1f, neck.localScale.y);
        Assert.Equal(1.53f, follow.localPosition.y, 3);
    }

    [Fact]
    public void FakeClothPushesSkirtBonesBehindTheLegsAndRestoresThemWhenOff()
    {
        var root = new GameObject("Unit");
        var cloth = root.AddComponent<FakeCloth>();
        cloth.Legs = new[] { Bone("Leg", root.transform, new Vector3(0, 0, 0.15f)) };
        cloth.ClothBones = new[] { Bone("Near", root.transform, new Vector3(0, -0.5f, 0)), Bone("Ahead", root.transform, new Vector3(0, -0.5f, 0.5f)), Bone("Behind", root.transform, new Vector3(0, -0.5f, -0.5f)) };
        cloth.TestCollision = true;
        EngineLoop.EditStep();
        // The leg is at z 0.15. The bones at z 0 and 0.5 are level with or ahead of it and are
        // expected at z -0.05, while the one at -0.5 is already behind and stays where it is.
        Assert.Equal(-0.05f, cloth.ClothBones[0].localPosition.z, 4);
        Assert.Equal(-0.05f, cloth.ClothBones[1].localPosition.z, 4);
        Assert.Equal(-0.5f, cloth.ClothBones[2].localPosition.z, 4);
        // Switching TestCollision off must restore the original 0 and 0.5.
        cloth.TestCollision = false;
        EngineLoop.EditStep();
        Assert.Equal(0f, cloth.ClothBones[0].localPosition.z, 4);
        Assert.Equal(0.5f, cloth.ClothBones[1].localPosition.z, 4);
    }

    [Fact]
    public void FeathersFlickAFewDegreesAroundTheirRestPose()
    {
        // A fixed seed makes the random flicks repeat identically from run to run.
        Random.InitState(3);
        var feather = new GameObject("Feather").AddComponent<FeatherWiggle>();
        // One feather is tilted and one is left at identity, so the rest pose is checked from two
        // starting rotations. Over 240 steps each must reach a largest deviation between 0.1 and 3
        // degrees, and the tilted one must move more than one degree in total.
        feather.transform.eulerAngles = new Vector3(10, 90, 30);
        var flat = new GameObject("Flat").AddComponent<FeatherWiggle>();
        float most = 0, moved = 0, flatMost = 0;
        for (int i = 0; i < 240; i++)
        {
            EngineLoop.Step();
            float d = Quaternion.Angle(feather.transform.rotation, Quaternion.Euler(10, 90, 30));
            most = Mathf.Max(most, d);
            moved += d;
            flatMost = Mathf.Max(flatMost, Quaternion.Angle(flat.transform.rotation, Quaternion.identity));
        }
        Assert.True(moved > 1);
        Assert.InRange(most, 0.1f, 3f);
        Assert.InRange(flatMost, 0.1f, 3f);
    }

    [Fact]
    public void BoneTransformTestSkinsTheBakedCopyRigidlyOnEachVertexsFirstBone()
    {
        var root = new GameObject("Rig");
        var hips = Bone("Hips", root.transform, Vector3.zero);
        var arm = Bone("Arm", hips, Vector3.up);
        var skin = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
        skin.transform.SetParent(root.transform);
        skin.transform.localPosition = Vector3.one;
        skin.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(0, 2, 0), new Vector3(1, 0, 0) }, triangles = new[] { 0, 1, 2 },
            boneWeights = new[] { new BoneWeight { boneIndex0 = 0, weight0 = 1 }, new BoneWeight { boneIndex0 = 1, weight0 = 0.5f, boneIndex1 = 0, weight1 = 0.5f }, new BoneWeight { boneIndex0 = 0, weight0 = 1 } } };
        skin.bones = new[] { hips, arm };
        var test = root.AddComponent<TestBoneTransform>();
        test.Meshes = new[] { skin };
        test.GatherMeshData = true;
        // GatherMeshData is expected to zero the skin's local offset of (1, 1, 1) and then clear
        // itself.
        EngineLoop.EditStep();
        Assert.Equal(Vector3.zero, skin.transform.localPosition);
        arm.localRotation = Quaternion.Euler(0, 0, 90);
        EngineLoop.EditStep();
        // Vertex 1 is half on Arm and half on Hips, but follows Arm alone. It sits (0, 1, 0) from
        // Arm, which is at (0, 1, 0); 90 degrees about z turns that into (-1, 0, 0), giving (-1,
        // 1, 0). Vertex 2 is on Hips and stays at (1, 0, 0).
        var v = test.BakeMeshes[0].BakeMesh.vertices;
        Assert.True((v[1] - new Vector3(-1, 1, 0)).magnitude < 1e-4f);
        Assert.Equal(new Vector3(1, 0, 0), v[2]);
        Assert.False(test.GatherMeshData);
    }
}
