/*
 * Blends per-bone local poses from a list of animation layers onto a skeleton each frame, then
 * applies arm and spine IK in a separate late step that outside code triggers. Initialize resolves
 * the hand attach points on this hierarchy, rebuilds the per-bone caches through SetDefaults,
 * prepares spine IK and copies reference hand poses onto this rig. Update asks each layer to
 * advance, folds the poses of layers that report a change into savedBoneRotations and
 * savedBonePositions by weight and override rules, and writes them to allBones. ExternalLateUpdate
 * must run after Update, because it reads the IK ratios that Update averaged. The Play and
 * Crossfade overloads route clips to a layer (layer 0 by default), and the weapon methods create a
 * HumanArmIK per side on first use.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class BGAnimator: MonoBehaviour
{
    /// <summary>
    /// Shared by every instance. The Crossfade overloads that take no fade argument pass this
    /// value.
    /// </summary>
    public static float defaultFadeTime = 0.2f;
    /// <summary>
    /// Passed to each layer's Update as its second argument, next to the frame time. Update
    /// declares a local dt that shadows this field, so inside Update the field is reached only as
    /// this.dt.
    /// </summary>
    public float dt = 0.09f;
    [HideInInspector]
    public Animator mechanim;

    /// <summary>
    /// Assigned in Initialize. ReturnAnimationState and RequestAnimation forward to it and do
    /// nothing while it is null.
    /// </summary>
    BGAnimationController animController;

    /// <summary>
    /// Its descendants, itself included, make up allBones. Its position is captured in Update and
    /// restored after the bone writes unless applyRootMotion is set.
    /// </summary>
    public Transform SkeletonRoot;
    /// <summary>
    /// Filled from SkeletonRoot.GetComponentsInChildren, so it includes the root. Index j here
    /// matches index j in totalBoneWeights, in the saved and default arrays, and in each layer's
    /// mask.boneWeights and saved pose arrays.
    /// </summary>
    [HideInInspector]
    public Transform[] allBones;
    /// <summary>
    /// Per-bone blend bookkeeping for the current frame. ResetBoneWeightTracking zeroes it at the
    /// start of each animated Update.
    /// </summary>
    public BoneWeightTracking[] totalBoneWeights;
    /// <summary>
    /// Default local pose of each bone. It is captured in SetDefaults whenever either default array
    /// is recreated, and ApplyDefaults writes it back.
    /// </summary>
    [HideInInspector]
    public Vector3[] defaultBonePositions;
    [HideInInspector]
    public Quaternion[] defaultBoneRotations;
    /// <summary>
    /// The blended pose of the current frame. These arrays are not cleared between frames, so a
    /// bone that no layer touches keeps the last value stored for it.
    /// </summary>
    [System.NonSerialized]
    public Quaternion[] savedBoneRotations;
    [System.NonSerialized]
    public Vector3[] savedBonePositions;

    /// <summary>
    /// Evaluated in index order, so later layers blend over earlier ones. SetDefaults replaces a
    /// null or empty array with a single "Full Body" layer.
    /// </summary>
    public BGAnimLayer[] layers;

    /// <summary>
    /// Static and fetched lazily by GetSmoothLerp. It maps a weight share in 0..1 to the lerp
    /// factor used when blending layer poses.
    /// </summary>
    public static AnimationCurve smoothLerp;

    /// <summary>
    /// Initialize sets this to true when both hand attaches resolve and never sets it back to
    /// false. It controls the grip and aim averaging in Update and the arm IK in
    /// ExternalLateUpdate.
    /// </summary>
    public bool enableIK;
    /// <summary>
    /// When false, Update puts SkeletonRoot back at the position captured before the layer poses
    /// were written, so the clips cannot move it.
    /// </summary>
    public bool applyRootMotion;
    /// <summary>
    /// Set to true by SetDefaults when SkeletonRoot has a parent. In that case rootPosition is a
    /// local position captured once there instead of a world position captured each frame.
    /// </summary>
    private bool localRootPosition = false;
    Vector3 rootPosition;

    /// <summary>
    /// When false, Update does nothing, and the bones keep whatever was last written to them.
    /// </summary>
    public bool animate;
    
    /// <summary>
    /// Running means over the layers that changed in the last frame where any did. When no layer
    /// changes, the previous values are kept.
    /// </summary>
    private float gripIKRatio;
    private float aimIKRatio;
    private float spineIKRatio;
    /// <summary>
    /// camDistRatio holds the value passed to SetCamDistRatio. lowerArmsRatio and scopeRatio hold
    /// one minus the value passed to their setters. All three start at zero until those setters are
    /// called.
    /// </summary>
    private float camDistRatio;
    private float lowerArmsRatio;
    private float scopeRatio;

    [Header("IK Variables")]
    public Transform rightHand;
    public Transform leftHand;
    public Transform rightHandAttach;
    public Transform leftHandAttach;
    public Transform rightHandTarget;
    public Transform leftHandTarget;

    /// <summary>
    /// ExternalLateUpdate reads these switches together with a non-null solver to decide whether
    /// each arm IK and the spine IK run.
    /// </summary>
    public bool useLeftArmIK1 = true;
    public bool useRightArmIK1 = true;
    public bool useSpineIK1 = true;
    public bool setLeftHandPose = false;
    public bool setRightHandPose = false;
    /// <summary>
    /// Transforms that GetHandPose leaves out when it captures finger rotations.
    /// </summary>
    public Transform[] handPoseExceptions;
    private HumanArmIK leftArmIK;
    private HumanArmIK rightArmIK;
    private SpineIK spineIK;
    private HandPoses leftHandPose;
    private HandPoses rightHandPose;
    private System.Random rnd;


    /// <summary>
    /// With full set to false, SetDefaults only fills caches that are null or empty and keeps the
    /// serialized ones. Because of ExecuteInEditMode, this also runs in the editor.
    /// </summary>
    void Start()
    {
        SetDefaults(false);
    }
    /// <summary>
    /// Expected to be called by the controller before animation starts. The attach transforms
    /// passed in are matched by name against this hierarchy rather than used directly, and the hand
    /// poses are copied onto this rig's humanoid hand bones.
    /// </summary>
    public void Initialize(BGAnimationController controller, Transform rightAttach, Transform leftAttach, bool noSpineIK, HandPoses leftPose, HandPoses rightPose)
    {
        // The Animator is disabled so it does not overwrite the bone transforms this component
        // writes.
        mechanim = GetComponent<Animator>();
        mechanim.enabled = false;
        // A reboot is needed when allBones is null, empty, or holds a missing entry; for Unity
        // objects, == null is also true once an object is destroyed. The flag becomes SetDefaults'
        // full argument, which rebuilds every per-bone array and recaptures the defaults.
        bool reboot = false;
        if (this.allBones == null)
        {
            reboot = true;
        }
        else if (this.allBones.Length == 0)
        {
            reboot = true;
        }
        else 
        {
            for (int i = 0; i < this.allBones.Length; i++)
            {
                if (this.allBones[i] == null)
                {
                    reboot = true;
                    break;
                }
            }
        }

        animController = controller;
        // Both attaches must be given for any lookup to happen; otherwise the current attach
        // fields stay as they are.
        if (rightAttach != null && leftAttach != null)
        {
            // With equal names, a plain name search would return the same transform for both
            // hands, so the parent's name is used to tell them apart. When the parents share a
            // name too, the fields are left unchanged.
            if (rightAttach.name == leftAttach.name)
            {
                if (rightAttach.parent != null && leftAttach.parent != null)
                {
                    if (rightAttach.parent.name == leftAttach.parent.name)
                    {
                        Debug.Log(Time.frameCount + ": Well, we tried, rightHandAttach has the same name as leftHandAttach, and the parents of each also have the same name as each other, sooooooo... not going to try going further");
                    }
                    else
                    {
                        // GetComponentsInChildren includes this object itself, and the first
                        // transform with a matching name wins. The attach is then looked for only
                        // among that transform's direct children.
                        Transform[] trans = GetComponentsInChildren<Transform>();
                        Transform target = null;
                        for (int i = 0; i < trans.Length; i++)
                        {
                            if (trans[i].name == rightAttach.parent.name)
                            {
                                target = trans[i];
                                break;
                            }
                        }
                        if (target != null)
                        {
                            for (int i = 0; i < target.childCount; i++)
                            {
                                if (target.GetChild(i).name == rightAttach.name)
                                {
                                    this.rightHandAttach = target.GetChild(i);
                                    break;
                                }
                            }
                        }
                        // Cleared so that a failed left-side search cannot reuse the parent found
                        // for the right side.
                        target = null;
                        for (int i = 0; i < trans.Length; i++)
                        {
                            if (trans[i].name == leftAttach.parent.name)
                            {
                                target = trans[i];
                                break;
                            }
                        }
                        if (target != null)
                        {
                            for (int i = 0; i < target.childCount; i++)
                            {
                                if (target.GetChild(i).name == leftAttach.name)
                                {
                                    this.leftHandAttach = target.GetChild(i);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With distinct names, each attach becomes the first transform in this hierarchy
                // that carries that name.
                Transform[] trans = GetComponentsInChildren<Transform>();
                for (int i = 0; i < trans.Length; i++)
                {
                    if (trans[i].name == rightAttach.name)
                    {
                        this.rightHandAttach = trans[i];
                        break;
                    }
                }
                for (int i = 0; i < trans.Length; i++)
                {
                    if (trans[i].name == leftAttach.name)
                    {
                        this.leftHandAttach = trans[i];
                        break;
                    }
                }
            }
        }

        // Arm IK is turned on only when both sides resolved. A side that fails to resolve keeps
        // any attach it already had.
        if (this.rightHandAttach != null && this.leftHandAttach != null)
        {
            enableIK = true;
        }

        // Runs after attach resolution. With reboot true, every cache is rebuilt from SkeletonRoot
        // and the defaults are taken from the current pose.
        SetDefaults(reboot);

        // Drops any spine IK built before, so ExternalLateUpdate skips the spine step.
        if (noSpineIK)
        {
            this.useSpineIK1 = false;
            spineIK = null;
        }
        else
        {
            // Spine IK is built when missing. The flag depends on whether its Start succeeds.
            if (spineIK == null)
            {
                // A spineIK kept from an earlier call is not restarted, and useSpineIK1 keeps its
                // current value in that case.
                spineIK = new SpineIK();
                if (spineIK.Start(mechanim))
                {
                    this.useSpineIK1 = true;
                }
                else
                {
                    this.useSpineIK1 = false;
                }
            }
        }

        // When a pose or hand bone is null, or no bones match, SetHandPose returns early and the
        // stored pose for that side is left as it was.
        SetHandPose(leftPose, ref this.leftHandPose, mechanim.GetBoneTransform(HumanBodyBones.LeftHand));
        SetHandPose(rightPose, ref this.rightHandPose, mechanim.GetBoneTransform(HumanBodyBones.RightHand));
    }

    /// <summary>
    /// Runs only while animate is set. Each frame it resets the weight tracking, blends the saved
    /// poses of every layer that reports a change, writes the result to allBones, restores the root
    /// and reapplies the hand poses.
    /// </summary>
    void Update()
    {
        // Real frame time. It shadows the field of the same name, which is passed separately as
        // this.dt.
        float dt = Time.deltaTime;
        if (animate)
        {        
            // The accumulation below treats a total near zero as "no layer yet", so the totals
            // must start at zero each frame.
            ResetBoneWeightTracking();
            // The world position is captured before the bones are written. In local mode, the
            // value stored by SetDefaults is reused.
            if (!localRootPosition)
            {
                rootPosition = SkeletonRoot.position;
            }
            // Counts of contributing layers for the running means. The grip and aim counts always
            // rise together, so they stay equal.
            bool layerChanged = false;
            float gripIKTemp = 0f;
            float aimIKTemp = 0f;
            float spineIKTemp = 0f;
            int gripCount = 0;
            int aimCount = 0;
            int spineCount = 0;
            //update each layer of animation
            for (int i = 0; i < layers.Length; i++)
            {
                bool overrideLayer = false;
                // A layer counts for this frame only when its Update returns true. The out values
                // are that layer's own IK weights.
                if (layers[i].Update(dt, this.dt, this.enableIK, out gripIKTemp, out aimIKTemp, out spineIKTemp))
                {
                    layerChanged = true;
                    overrideLayer = true;
                    if (this.enableIK)
                    {
                        gripCount++;
                        if (gripCount == 1)
                        {
                            gripIKRatio = gripIKTemp;
                        }
                        else
                        {
                            // Incremental mean: mean_n = mean_(n-1)*(n-1)/n + x/n. With layer
                            // ratios 1, 0 and 0.5 the mean goes 1, then 0.5, then 0.5*2/3 + 0.5/3
                            // = 0.5.
                            gripIKRatio = gripIKRatio * (gripCount-1) / gripCount + gripIKTemp / gripCount;
                        }
                        aimCount++;
                        if (aimCount == 1)
                        {
                            aimIKRatio = aimIKTemp;
                        }
                        else
                        {
                            aimIKRatio = aimIKRatio * (aimCount-1) / aimCount + aimIKTemp / aimCount;
                        }
                    }
                    // The spine ratio is averaged even when arm IK is off.
                    spineCount++;
                    if (spineCount == 1)
                    {
                        spineIKRatio = spineIKTemp;
                    }
                    else
                    {
                        spineIKRatio = spineIKRatio * (spineCount-1) / spineCount + spineIKTemp / spineCount;
                    }
                }
                // Only layers that changed this frame are blended in. A layer that reports no
                // change adds nothing for any bone.
                if (overrideLayer)
                {
                    // A bone with a mask weight of 0 in this layer is skipped, so a layer affects
                    // only the bones its mask covers.
                    for (int j = 0; j < allBones.Length; j++)
                    {
                        if (layers[i].mask.boneWeights[j] > 0)
                        {
                            // First contribution to this bone in this frame: the layer's pose is
                            // copied as is, and the total becomes maskWeight * layerWeight. An
                            // earlier layer whose product was 0 leaves the total at 0, so this
                            // branch still counts as first.
                            if (totalBoneWeights[j].total < .00001f)
                            {
                                
                                if (layers[i].overrideAnimation)
                                {
                                    totalBoneWeights[j].overridden = true;
                                }
                                totalBoneWeights[j].total = layers[i].mask.boneWeights[j] * layers[i].weight;
                                savedBoneRotations[j] = layers[i].savedBoneRotations[j];
                                savedBonePositions[j] = layers[i].savedBonePositions[j];
                            }
                            else if (layers[i].overrideAnimation)
                            {
                                // An override layer replaces the total instead of adding to it. A
                                // weight near 1 copies the pose outright. Otherwise the
                                // accumulated pose is lerped toward this layer by
                                // smoothLerp(total); for example, a weight of 0.5 gives a factor
                                // of smoothLerp(0.5).
                                totalBoneWeights[j].overridden = true;
                                totalBoneWeights[j].total = layers[i].mask.boneWeights[j] * layers[i].weight;
                                
                                if (totalBoneWeights[j].total > 0.99999f)
                                {
                                    savedBoneRotations[j] = layers[i].savedBoneRotations[j];
                                    savedBonePositions[j] = layers[i].savedBonePositions[j];
                                }
                                else
                                {
                                    GetSmoothLerp();
                                    float slerpTime = smoothLerp.Evaluate(totalBoneWeights[j].total);
                                    savedBoneRotations[j] = Quaternion.Lerp(savedBoneRotations[j], layers[i].savedBoneRotations[j], slerpTime);
                                    savedBonePositions[j] = Vector3.Lerp(savedBonePositions[j], layers[i].savedBonePositions[j], slerpTime);
                                }

                            }
                            else if (totalBoneWeights[j].overridden)
                            {
                                // A non-override layer after an override fills only the remaining
                                // share, using smoothLerp(1 - total), and it leaves the total
                                // unchanged. With an override total of 0.7, the factor is
                                // smoothLerp(0.3); with an override near 1, nothing changes.
                                if (totalBoneWeights[j].total < 0.99999f)
                                {
                                    GetSmoothLerp();

                                    float slerpTime = smoothLerp.Evaluate(1 - totalBoneWeights[j].total);

                                    savedBoneRotations[j] = Quaternion.Lerp(savedBoneRotations[j], layers[i].savedBoneRotations[j], slerpTime);
                                    savedBonePositions[j] = Vector3.Lerp(savedBonePositions[j], layers[i].savedBonePositions[j], slerpTime);
                                }
                            }
                            else
                            {
                                // Additive case: the total grows, and the factor is this layer's
                                // share of the new total. Three layers of weight 1 give curve
                                // inputs of 1, then 1/2, then 1/3, which is an equal three-way mix
                                // when the curve is linear.
                                totalBoneWeights[j].total += layers[i].mask.boneWeights[j] * layers[i].weight;

                                GetSmoothLerp();
                                float slerpTime = smoothLerp.Evaluate(layers[i].mask.boneWeights[j] * layers[i].weight / totalBoneWeights[j].total);
                                savedBoneRotations[j] = Quaternion.Lerp(savedBoneRotations[j], layers[i].savedBoneRotations[j], slerpTime);
                                savedBonePositions[j] = Vector3.Lerp(savedBonePositions[j], layers[i].savedBonePositions[j], slerpTime);
                            }
                        }

                    }
                }
            }
            // Bones are written only when some layer changed. Every bone receives its saved value,
            // including bones that no layer touched in this frame.
            if (layerChanged)
            {
                for (int i = 0; i < allBones.Length; i++)
                {
                    allBones[i].localRotation = savedBoneRotations[i];
                    allBones[i].localPosition = savedBonePositions[i];
                }

                // SkeletonRoot is itself in allBones, so the loop above may have moved it. This
                // restores the captured position in the same space it was taken in.
                if (!applyRootMotion)
                {
                    if (localRootPosition)
                    {
                        SkeletonRoot.localPosition = rootPosition;
                    }
                    else
                    {
                        SkeletonRoot.position = rootPosition;
                    }
                }
                // Applied last so the stored finger rotations override whatever the layers wrote
                // to those bones. A null pose is skipped.
                ApplyHandPose(leftHandPose);
                ApplyHandPose(rightHandPose);
            }
        }
    }

    /// <summary>
    /// Meant to run after Update each frame. lookDirection drives both the arm IK weights and the
    /// spine solve.
    /// </summary>
    public void ExternalLateUpdate(Vector3 lookDirection)
    {
        if (enableIK)
        {
            // The smallest of the three ratios caps the arm IK. For example, SetScopeRatio(0.2)
            // gives 0.8, SetLowerArmsRatio(0) gives 1, and SetCamDistRatio(0.5) gives 0.5, so
            // minIKRatio is 0.5.
            float minIKRatio = Mathf.Min(scopeRatio, Mathf.Min(camDistRatio, lowerArmsRatio));
            //set the weight of the IK depending on the character's look direction
            if (rightArmIK != null && useRightArmIK1 == true)
            {
                rightArmIK.Update(lookDirection, gripIKRatio, aimIKRatio, minIKRatio);
            }
            if (leftArmIK != null && useLeftArmIK1 == true)
            {
                leftArmIK.Update(lookDirection, gripIKRatio, aimIKRatio, minIKRatio);
            }
        }
        if (spineIK != null && useSpineIK1 == true)
        {
            // The spine solve uses the complement of camDistRatio together with the spine ratio
            // averaged in Update.
            spineIK.SolveIK(transform.forward, lookDirection, 1-camDistRatio, spineIKRatio);
        }
    }


    /// <summary>
    /// Captures the current local rotation of every descendant of hand, except hand itself and any
    /// transform listed in handPoseExceptions. It returns null rather than an empty pose when
    /// nothing is captured.
    /// </summary>
    private HandPoses GetHandPose(Transform hand)
    {
        if (leftHand == null)
        {
            Debug.Log(Time.frameCount + ": left hand is null, can't set the pose");
            return null;
        }
        if (leftHand.childCount == 0)
        {
            Debug.Log(Time.frameCount + ": left hand has no child bones... can't really get finger rotations if the ?hand? has no fingers...");
            return null;
        }
        List<SimpleBone> simpleBones = new List<SimpleBone>();


        // GetComponentsInChildren returns hand itself and every nested descendant, not just the
        // direct fingers, which is why hand is skipped below.
        Transform[] bones = hand.GetComponentsInChildren<Transform>();
        for (int i = 0; i < bones.Length; i++)
        {
            if (bones[i] != hand)
            {
                bool isException = false;
                for (int j = 0; j < handPoseExceptions.Length; j++)
                {
                    if (bones[i] == handPoseExceptions[j])
                    {
                        isException = true;
                        break;
                    }
                }
                if (!isException)
                {
                    simpleBones.Add(new SimpleBone
                    {
                        bone = bones[i],
                        rotation = bones[i].localRotation,
                    });
                }
            }
        }
        // Callers get null instead of a pose with an empty array.
        if (simpleBones.Count > 0)
        {
            return new HandPoses
            {
                boneRotations = simpleBones.ToArray(),
            };
        }
        return null;
    }

    /// <summary>
    /// Copies a reference pose onto this rig by matching bone names under hand. The rotations come
    /// from refPose, and the transforms are those found here. Reference entries with a null bone or
    /// no match are dropped.
    /// </summary>
    private void SetHandPose(HandPoses refPose, ref HandPoses setPose, Transform hand)
    {
        if (refPose == null)
        {
            Debug.Log(Time.frameCount + ": SetHandPose, refPose is null");
            return;
        }
        if (hand == null)
        {
            Debug.Log(Time.frameCount + ": SetHandPose, hand is null");
            return;
        }

        if (refPose.boneRotations.Length == 0)
        {
            Debug.Log(Time.frameCount + ": SetHandPose, no set bone rotations");
            return;
        }

        List<SimpleBone> simpleBones = new List<SimpleBone>();
        // Includes hand itself, so a reference entry named like the hand bone can match it. The
        // first transform with a matching name wins.
        Transform[] bones = hand.GetComponentsInChildren<Transform>();
        for (int i = 0; i < refPose.boneRotations.Length; i++)
        {
            if (refPose.boneRotations[i].bone != null)
            {
                for (int j = 0; j < bones.Length; j++)
                {
                    if (bones[j].name == refPose.boneRotations[i].bone.name)
                    {
                        simpleBones.Add(new SimpleBone
                        {
                            bone = bones[j],
                            rotation = refPose.boneRotations[i].rotation,
                        });
                        break;
                    }
                }
            }
        }
        // setPose is replaced only when at least one bone matched; otherwise the previous pose
        // stays.
        if (simpleBones.Count == 0)
        {
            Debug.Log(Time.frameCount + ": SetHandPose, didn't find any matching bones");
            return;
        }
        setPose = new HandPoses();
        setPose.boneRotations = simpleBones.ToArray();

    }

    /// <summary>
    /// Static. It writes each stored local rotation to its bone and is a no-op for a null pose or
    /// an empty array.
    /// </summary>
    public static void ApplyHandPose(HandPoses pose)
    {
        if (pose == null)
        {
            return;
        }
        if (pose.boneRotations.Length == 0)
        {
            return;
        }
        for (int i = 0; i < pose.boneRotations.Length; i++)
        {
            pose.boneRotations[i].bone.localRotation = pose.boneRotations[i].rotation;
        }
    }

    /// <summary>
    /// Serializable list of bone and local-rotation pairs. Its SetHandPose does the same writes as
    /// ApplyHandPose, without the null or empty checks.
    /// </summary>
    [System.Serializable]
    public class HandPoses
    {
        public SimpleBone[] boneRotations;
        public void SetHandPose()
        {
            for (int i = 0; i < boneRotations.Length; i++)
            {
                boneRotations[i].bone.localRotation = boneRotations[i].rotation;
            }
        }
    }

    /// <summary>
    /// A transform paired with the local rotation to give it.
    /// </summary>
    [System.Serializable]
    public struct SimpleBone 
    {
        public Transform bone;
        public Quaternion rotation;
    }

    /// <summary>
    /// With full set to true, every per-bone array is rebuilt; otherwise only null or empty ones
    /// are. All new arrays are sized to allBones.Length. Without a SkeletonRoot, only the Animator
    /// lookup runs, and in the editor the method logs and returns.
    /// </summary>
    private void SetDefaults(bool full)
    {
        bool recollected = false;
        if (mechanim == null)
        {
            mechanim = GetComponent<Animator>();
            mechanim.enabled = false;
        }
        if (SkeletonRoot == null)
        {
            if (Application.isEditor)
            {
                Debug.Log("SkeletonRoot is null, and needs to not be null");
                return;
            }
        }
        else
        {
            // A parented root switches Update to local-space root restoring, with the position
            // captured here once.
            if (SkeletonRoot.parent != null)
            {
                localRootPosition = true;
                rootPosition = SkeletonRoot.localPosition;
            }
            if (full || allBones == null)
            {
                allBones = SkeletonRoot.GetComponentsInChildren<Transform>();
            }
            else if (allBones.Length == 0)
            {
                allBones = SkeletonRoot.GetComponentsInChildren<Transform>();
            }
            if (full || totalBoneWeights == null)
            {
                totalBoneWeights = new BoneWeightTracking[allBones.Length];
            }
            else if (totalBoneWeights.Length == 0)
            {
                totalBoneWeights = new BoneWeightTracking[allBones.Length];
            }

            if (full || savedBonePositions == null)
            {
                savedBonePositions = new Vector3[allBones.Length];
            }
            else if (savedBonePositions.Length == 0)
            {
                savedBonePositions = new Vector3[allBones.Length];
            }

            if (full || savedBoneRotations == null)
            {
                savedBoneRotations = new Quaternion[allBones.Length];
            }
            else if (savedBoneRotations.Length == 0)
            {
                savedBoneRotations = new Quaternion[allBones.Length];
            }
            
            // Whenever either default array is recreated, both are refilled from the bones'
            // current local pose, so the defaults are the pose at the moment SetDefaults ran.
            if (full || defaultBonePositions == null)
            {
                recollected = true;
                defaultBonePositions = new Vector3[allBones.Length];
            }
            else if (defaultBonePositions.Length == 0)
            {
                recollected = true;
                defaultBonePositions = new Vector3[allBones.Length];
            }
            if (full || defaultBoneRotations == null)
            {
                recollected = true;
                defaultBoneRotations = new Quaternion[allBones.Length];
            }
            else if (defaultBoneRotations.Length == 0)
            {
                recollected = true;
                defaultBoneRotations = new Quaternion[allBones.Length];
            }

            if (recollected)
            {
                for (int i = 0; i < allBones.Length; i++)
                {
                    defaultBonePositions[i] = allBones[i].localPosition;
                    defaultBoneRotations[i] = allBones[i].localRotation;
                }
            }

            // Guarantees at least one layer, so Update and the layer-0 overloads have something to
            // work on.
            if (layers == null)
            {
                layers = new BGAnimLayer[1];
                layers[0] = new BGAnimLayer("Full Body", this);
            }
            else if (layers.Length == 0)
            {
                layers = new BGAnimLayer[1];
                layers[0] = new BGAnimLayer("Full Body", this);
            }
            // Calls Initialize on every layer each time SetDefaults gets this far, even when
            // nothing was rebuilt.
            SetWeights();
        }
    }


    /// <summary>
    /// Builds a chain from endBone upward, stopping before the first ancestor with three or more
    /// children, or at the scene root. bones[0] is the end bone, and higher indices lie closer to
    /// the branching bone.
    /// </summary>
    Limb GenerateLimb(Transform endBone)
    {
        Limb limb = new Limb();
        List<Bone> bones = new List<Bone>();
        bones.Add(new Bone(endBone));
        Transform trans;
        for (trans = endBone.parent; trans != null; trans = trans.parent)
        {
            // The branching ancestor itself is not included. For example, hand, lower arm, upper
            // arm and shoulder under a bone with three children give a four-bone limb.
            if (trans.childCount >= 3)
            {
                break;
            }
            bones.Add(new Bone(trans));
        }
        limb.bones = bones.ToArray();
        // Each bone's "parent" argument is the next bone toward the branch, and its "child"
        // argument is the previous one. The last bone gets a null parent, which makes its
        // orientation identity.
        for (int i = 0; i < limb.bones.Length; i++)
        {
            limb.bones[i].Initialize(
                (i + 1 < limb.bones.Length) ? limb.bones[i + 1].bone : null,
                (i - 1 >= 0) ? limb.bones[i - 1].bone : null,
                transform);
        }

        return limb;
    }

    /// <summary>
    /// total is the weight accumulated for a bone this frame. overridden records that an override
    /// layer has claimed the bone, which changes how later layers blend into it.
    /// </summary>
    public struct BoneWeightTracking
    {
        public float total;
        public bool overridden;
    }

    /// <summary>
    /// An ordered bone chain from the end bone (index 0) upward, as produced by GenerateLimb.
    /// </summary>
    public class Limb
    {
        public Bone[] bones;
        public float maxReach;

        /// <summary>
        /// localRot is treated as a delta applied on top of each bone's default local rotation.
        /// </summary>
        public void ApplyRotations()
        {
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i].bone.localRotation = (bones[i].defaultLocal * bones[i].localRot);
            }
        }

        /// <summary>
        /// Needs at least two bones and an end bone with a parent. The end bone is rotated so that
        /// its world rotation times its orientation offset equals the requested rotation. It is
        /// then clamped through CheckLimits, and the rotation left over is pushed onto bones[1].
        /// </summary>
        public void SetGlobalEndRotation(Quaternion rotation)
        {
            Quaternion newRotation = Quaternion.Inverse(bones[0].bone.parent.rotation) * (rotation * bones[0].orientation);
            Quaternion vector = newRotation;
            bones[0].bone.localRotation = vector;
            bones[0].localRot = vector;

            float xAngle;
            float yAngle;
            float zAngle;
            bones[0].CheckLimits(out xAngle, out yAngle, out zAngle);

            Debug.Log(Time.frameCount+": xAngle = " + xAngle + ", yAngle = " + yAngle + ", zAngle = " + zAngle);
            // CheckLimits returns absolute Euler angles (default plus clamped offset), so they are
            // written straight back as the local rotation.
            bones[0].bone.localRotation = Quaternion.Euler(new Vector3(xAngle, yAngle, zAngle));
            // The residual between the requested world rotation and what the clamped end bone now
            // achieves, with the orientation offset removed.
            vector = Quaternion.Inverse(bones[0].bone.rotation * Quaternion.Inverse(bones[0].orientation)) * rotation;
            Debug.Log(Time.frameCount+": rotDiff = (" + vector.x + ", " + vector.y + ", "+ vector.z + ", " + vector.w + "), angles = (" + vector.eulerAngles.x + ", " + vector.eulerAngles.y + ", "+ vector.eulerAngles.z + ")");
            newRotation = bones[1].bone.localRotation * (vector * bones[1].orientation);
            bones[1].bone.localRotation = newRotation;
        }

        public void SetEndTarget(Transform target)
        {
            // Same conversion as in SetGlobalEndRotation: the target's world rotation, adjusted by
            // the orientation offset, is expressed in the parent's local space.
            Quaternion newRotation = Quaternion.Inverse(bones[0].bone.parent.rotation) * (target.rotation * bones[0].orientation);
            
            bones[0].bone.localRotation = newRotation;
            bones[0].localRot = newRotation;

            //Get delta rotation
            Vector3 diff = bones[0].bone.position - bones[bones.Length-1].bone.position;

        }
    }

    /// <summary>
    /// One joint of a Limb, with its offset orientation, its length to the neighbouring joint, and
    /// Euler limits in degrees.
    /// </summary>
    public class Bone
    {
        public Transform bone;
        [HideInInspector]
        public Quaternion localRot; //this could be localRotation, but it's somewhat more useful to just keep the delta rotations
        [HideInInspector]
        public Quaternion defaultLocal;
        [HideInInspector]
        public Quaternion orientation;
        [HideInInspector]
        public float length; //joint to its child joints length
        /// <summary>
        /// Filled by GenerateOrientation, or directly through the SetLimits overloads.
        /// </summary>
        public BoneLimits limits;

        public Bone(Transform bone)
        {
            this.bone = bone;
        }

        /// <summary>
        /// Resets localRot to identity and measures length to the child argument, which is 0
        /// without one. Only bones with a parent argument get a generated orientation and limits of
        /// 30 degrees per axis; the others get identity.
        /// </summary>
        public void Initialize(Transform parent, Transform child, Transform character)
        {
            localRot = Quaternion.identity;
            Debug.Log(Time.frameCount + ": Initialize called on " + bone.name);
            if (parent == null)
            {
                if (child == null)
                {
                    length = 0;
                }
                else
                {
                    length = Vector3.Distance(child.position, bone.position);
                    Vector3 temp = GetAlignedDirection(child.position - bone.position, bone);
                }
                orientation = Quaternion.identity;
            }
            else
            {
                if (child == null)
                {
                    length = 0;
                }
                else
                {
                    length = Vector3.Distance(child.position, bone.position);
                    Vector3 temp = GetAlignedDirection(child.position - bone.position, bone);
                }

                Vector3 limitAngles = new Vector3(30, 30, 30);
                GenerateOrientation(parent, character.forward, limitAngles);
            }
        }

        /// <summary>
        /// Picks forward as the signed bone axis closest to the direction from the parent to this
        /// bone, and up as the signed bone axis closest to charForward. Both are bone axes, so
        /// their dot product is either 0 or ±1, and a conflict means the same axis was chosen
        /// twice.
        /// </summary>
        private void GenerateOrientation(Transform parent, Vector3 charForward, Vector3 limitAngles)
        {
            Vector3 forward;
            Vector3 localAxis1;
            forward = GetAlignedDirection(Vector3.Normalize(bone.position - parent.position), bone, out localAxis1); //choose a forward relative to the left hand's forward and ups
            Vector3 up;
            Vector3 localAxis2;
            up = GetAlignedDirection(charForward, bone, out localAxis2); //choose the nearest up for the chosen direction (charForward is the "forward" of the parent object, or the "up" of the given bone)

            if (forward == Vector3.zero)
            {
                Debug.LogError(Time.frameCount + ": forward couldn't find an aligned direction");
                orientation = Quaternion.identity;
                return;
            }
            if (up == Vector3.zero)
            {
                Debug.LogError(Time.frameCount + ": up couldn't find an aligned direction");
                orientation = Quaternion.identity;
                return;
            }
            //if the up and forward are too similar to each other, or we couldn't find two axes different enough from each other
            if (Mathf.Abs(Vector3.Dot(up, forward)) > .5f)
            {
                // Looks only at axes that are not the forward axis (|dot| < 0.5) and takes the one
                // most aligned with charForward, signed toward it, as the new up.
                float maxAlignment = 0;
                if (Mathf.Abs(Vector3.Dot(bone.forward, forward)) < .5f)
                {
                    if (Mathf.Abs(Vector3.Dot(bone.forward, charForward)) > maxAlignment)
                    {
                        maxAlignment = Vector3.Dot(bone.forward, charForward);
                        up = Mathf.Sign(maxAlignment) * bone.forward;
                        maxAlignment = Mathf.Abs(maxAlignment);
                    }
                }
                if (Mathf.Abs(Vector3.Dot(bone.up, forward)) < .5f)
                {
                    if (Mathf.Abs(Vector3.Dot(bone.up, charForward)) > maxAlignment)
                    {
                        maxAlignment = Vector3.Dot(bone.up, charForward);
                        up = Mathf.Sign(maxAlignment) * bone.up;
                        maxAlignment = Mathf.Abs(maxAlignment);
                    }
                }
                if (Mathf.Abs(Vector3.Dot(bone.right, forward)) < .5f)
                {
                    if (Mathf.Abs(Vector3.Dot(bone.right, charForward)) > maxAlignment)
                    {
                        maxAlignment = Vector3.Dot(bone.right, charForward);
                        up = Mathf.Sign(maxAlignment) * bone.right;
                        maxAlignment = Mathf.Abs(maxAlignment);
                    }
                }
            }
            // This test is reached only after the correction; when it still fails, orientation
            // falls back to identity.
            if (Mathf.Abs(Vector3.Dot(up, forward)) > .5f)
            {
                Debug.LogError(Time.frameCount + ": This shouldn't have happened, up matched forwards, so it was corrected, but after the correction, it still matches forwards");
                orientation = Quaternion.identity;
            }
            else
            {
                orientation = Quaternion.LookRotation(forward, up);
            }

            // Maps the x, y and z limit angles onto the chosen local axes. With localAxis1 =
            // forward and localAxis2 = up, Cross(up, forward) = right, so the limits keep their x,
            // y and z order.
            limitAngles = (Vector3.Cross(localAxis2, localAxis1) * limitAngles.x) + (localAxis2 * limitAngles.y) + (localAxis1 * limitAngles.z);
            SetLimits(limitAngles);
        }

        /// <summary>
        /// Returns the world-space bone axis (forward, up or right), signed toward reference, with
        /// the largest |dot| against it. On a tie the earlier axis is kept, and a zero reference
        /// returns Vector3.zero.
        /// </summary>
        private static Vector3 GetAlignedDirection(Vector3 reference, Transform test)
        {
            float totalDist = 0;
            Vector3 output = Vector3.zero;
            if (Mathf.Abs(Vector3.Dot(test.forward, reference)) > totalDist)
            {
                totalDist = Vector3.Dot(test.forward, reference);
                output = totalDist > 0 ? test.forward : -test.forward;
                totalDist = Mathf.Abs(totalDist);
            }
            if (Mathf.Abs(Vector3.Dot(test.up, reference)) > totalDist)
            {
                totalDist = Vector3.Dot(test.up, reference);
                output = totalDist > 0 ? test.up : -test.up;
                totalDist = Mathf.Abs(totalDist);
            }
            if (Mathf.Abs(Vector3.Dot(test.right, reference)) > totalDist)
            {
                totalDist = Vector3.Dot(test.right, reference);
                output = totalDist > 0 ? test.right : -test.right;
                totalDist = Mathf.Abs(totalDist);
            }
            return output;
        }

        /// <summary>
        /// Same choice as the overload above, but it also reports which unsigned local axis won, or
        /// zero when none did.
        /// </summary>
        private static Vector3 GetAlignedDirection(Vector3 reference, Transform test, out Vector3 localAxis)
        {
            localAxis = Vector3.zero;
            float totalDist = 0;
            Vector3 output = Vector3.zero;
            if (Mathf.Abs(Vector3.Dot(test.forward, reference)) > totalDist)
            {
                totalDist = Vector3.Dot(test.forward, reference);
                output = totalDist > 0 ? test.forward : -test.forward;
                totalDist = Mathf.Abs(totalDist);
                localAxis = Vector3.forward;
            }
            if (Mathf.Abs(Vector3.Dot(test.up, reference)) > totalDist)
            {
                totalDist = Vector3.Dot(test.up, reference);
                output = totalDist > 0 ? test.up : -test.up;
                totalDist = Mathf.Abs(totalDist);
                localAxis = Vector3.up;
            }
            if (Mathf.Abs(Vector3.Dot(test.right, reference)) > totalDist)
            {
                totalDist = Vector3.Dot(test.right, reference);
                output = totalDist > 0 ? test.right : -test.right;
                totalDist = Mathf.Abs(totalDist);
                localAxis = Vector3.right;
            }
            return output;
        }
        
        /// <summary>
        /// Symmetric limits: each axis may range from -angle to +angle.
        /// </summary>
        public void SetLimits(Vector3 angles)
        {
            limits.xMin = -angles.x;
            limits.xMax = angles.x;
            limits.yMin = -angles.y;
            limits.yMax = angles.y;
            limits.zMin = -angles.z;
            limits.zMax = angles.z;
        }

        public void SetLimits(float xMin, float xMax, float yMin, float yMax, float zMin, float zMax)
        {
            limits.xMin = xMin;
            limits.xMax = xMax;
            limits.yMin = yMin;
            limits.yMax = yMax;
            limits.zMin = zMin;
            limits.zMax = zMax;
        }

        /// <summary>
        /// Takes the per-axis Euler difference between localRot and defaultLocal, wraps it into
        /// -180..180, clamps it to the limits and adds the default back. For example, a default x
        /// of 10, a local x of 50 and limits of ±30 give 40, then 30, then 40.
        /// </summary>
        public void CheckLimits(out float x, out float y, out float z)
        {
            Debug.Log(Time.frameCount + ": local euler = (" + localRot.eulerAngles.x + ", " + localRot.eulerAngles.y + ", " + localRot.eulerAngles.z + "), default euler = (" + defaultLocal.eulerAngles.x + ", " + defaultLocal.eulerAngles.y + ", " + defaultLocal.eulerAngles.z + ")");
            Vector3 rotDiff = localRot.eulerAngles - defaultLocal.eulerAngles;
            // DeltaAngle wraps the raw difference, so a local x of 350 against a default of 10
            // gives -20, not 340.
            x = CheckXLimits(Mathf.DeltaAngle(0, rotDiff.x));
            y = CheckYLimits(Mathf.DeltaAngle(0, rotDiff.y));
            z = CheckZLimits(Mathf.DeltaAngle(0, rotDiff.z));

        }

        /// <summary>
        /// Treats the given rotation itself as the offset from default, then clamps it and adds the
        /// default back in the same way.
        /// </summary>
        public void CheckLimits(Quaternion rotation, out float x, out float y, out float z)
        {
            Vector3 rotDiff = rotation.eulerAngles;
            x = CheckXLimits(Mathf.DeltaAngle(0, rotDiff.x));
            y = CheckYLimits(Mathf.DeltaAngle(0, rotDiff.y));
            z = CheckZLimits(Mathf.DeltaAngle(0, rotDiff.z));
        }

        public float CheckXLimits(float xRot)
        {
            Debug.Log(Time.frameCount + ": limitCheck, xRot = " + xRot);
            float newXValue = Mathf.Clamp(xRot, limits.xMin, limits.xMax);
            return defaultLocal.eulerAngles.x + newXValue;
        }
        public float CheckYLimits(float yRot)
        {
            Debug.Log(Time.frameCount + ": limitCheck, yRots = " + yRot);
            float newYValue = Mathf.Clamp(yRot, limits.yMin, limits.yMax);
            return defaultLocal.eulerAngles.y + newYValue;
        }
        public float CheckZLimits(float zRot)
        {
            Debug.Log(Time.frameCount + ": limitCheck, zRots = " + zRot);
            float newZValue = Mathf.Clamp(zRot, limits.zMin, limits.zMax);

            return defaultLocal.eulerAngles.z + newZValue;
        }

        /// <summary>
        /// Writes localRot without defaultLocal, unlike Limb.ApplyRotations.
        /// </summary>
        public void SetRotation()
        {
            bone.localRotation = localRot;
        }
    }

    /// <summary>
    /// Minimum and maximum Euler offsets in degrees, relative to the bone's default local rotation.
    /// </summary>
    public struct BoneLimits
    {
        public float xMin;
        public float xMax;
        public float yMin;
        public float yMax;
        public float zMin;
        public float zMax;
    }

    /// <summary>
    /// Lets each layer set itself up against this animator's current bone caches.
    /// </summary>
    private void SetWeights()
    {
        for (int i = 0; i < layers.Length; i++)
        {
            layers[i].Initialize(this);
        }
    }

    /// <summary>
    /// Puts every existing bone back to the pose captured in SetDefaults, skipping missing bones.
    /// </summary>
    private void ApplyDefaults()
    {
        for (int i = 0; i < allBones.Length; i++)
        {
            if (allBones[i] != null)
            {
                allBones[i].localPosition = defaultBonePositions[i];
                allBones[i].localRotation = defaultBoneRotations[i];
            }
        }
    }

    /// <summary>
    /// Allocates the array when it is null, sized to allBones, then clears every entry.
    /// </summary>
    private void ResetBoneWeightTracking()
    {
        if (totalBoneWeights == null)
        {
            totalBoneWeights = new BoneWeightTracking[allBones.Length];
        }
        for (int j = 0; j < totalBoneWeights.Length; j++)
        {
            totalBoneWeights[j].total = 0;
            totalBoneWeights[j].overridden = false;
        }
    }

    /// <summary>
    /// The curve is static, so the first successful fetch serves every instance. It is read from
    /// the ExamplePlayer component on the scene object named "Player".
    /// </summary>
    public static void GetSmoothLerp()
    {
        if (smoothLerp == null)
        {
            smoothLerp = GameObject.Find("Player").GetComponent<ExamplePlayer>().smoothLerp;
        }
    }

/***************************************************************************************
    ----- ANIMATION FUNCTIONS ------
***************************************************************************************/
    public BGAnimationState Play(int stateID, AnimationClip clip, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        // These shorter overloads target layer 0, and those without a fade value use
        // defaultFadeTime.
        return Play(0, stateID, clip, speed, speedMult, loop, gripIK, aimIK, spineIK);
    }
    public BGAnimationState Crossfade(int stateID, AnimationClip clip, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        return Crossfade(0, stateID, clip, speed, speedMult, defaultFadeTime, loop, gripIK, aimIK, spineIK);
    }
    public BGAnimationState Play(int stateID, AnimationManager.AnimationData data, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        return Play(0, stateID, data, speed, speedMult, loop, gripIK, aimIK, spineIK);
    }
    public BGAnimationState Crossfade(int stateID, AnimationManager.AnimationData data, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        return Crossfade(0, stateID, data, speed, speedMult, defaultFadeTime, loop, gripIK, aimIK, spineIK);
    }
    public BGAnimationState Crossfade(int stateID, AnimationClip clip, float speed, float speedMult, float fade, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        return Crossfade(0, stateID, clip, speed, speedMult, fade, loop, gripIK, aimIK, spineIK);
    }
    public BGAnimationState Crossfade(int stateID, AnimationManager.AnimationData data, float speed, float speedMult, float fade, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        return Crossfade(0, stateID, data, speed, speedMult, fade, loop, gripIK, aimIK, spineIK);
    }
    public BGAnimationState Crossfade(int layer, int stateID, AnimationClip clip, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        return Crossfade(layer, stateID, clip, speed, speedMult, defaultFadeTime, loop, gripIK, aimIK, spineIK);
    }
    public BGAnimationState Play(int layer, int stateID, AnimationClip clip, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        // A layer index past the end of the array returns null. On first use, the layer's saved
        // pose arrays are allocated, sized to allBones.
        if (layer < layers.Length)
        {
            if (layers[layer].savedBoneRotations == null)
            {
                layers[layer].savedBoneRotations = new Quaternion[allBones.Length];
                layers[layer].savedBonePositions = new Vector3[allBones.Length];
            }
            return layers[layer].Play(this.gameObject, stateID, clip, speed, speedMult, loop, gripIK, aimIK, spineIK);
        }
        return null;
    }
    /// <summary>
    /// Forwards directly to the layer, without the range check or array allocation that Play does.
    /// </summary>
    public BGAnimationState Crossfade(int layer, int stateID, AnimationClip clip, float speed, float speedMult, float fade, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        return layers[layer].Crossfade(this.gameObject, stateID, clip, speed, speedMult, fade, loop, gripIK, aimIK, spineIK);
    }
    public BGAnimationState Play(int layer, int stateID, AnimationManager.AnimationData data, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        if (layer < layers.Length)
        {
            if (layers[layer].savedBoneRotations == null)
            {
                layers[layer].savedBoneRotations = new Quaternion[allBones.Length];
                layers[layer].savedBonePositions = new Vector3[allBones.Length];
            }
            return layers[layer].Play(this.gameObject, stateID, data, speed, speedMult, loop, gripIK, aimIK, spineIK);
        }
        return null;
    }
    public BGAnimationState Crossfade(int layer, int stateID, AnimationManager.AnimationData data, float speed, float speedMult, float fade, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        return layers[layer].Crossfade(this.gameObject, stateID, data, speed, speedMult, fade, loop, gripIK, aimIK, spineIK);
    }
    /// <summary>
    /// Both controller hooks do nothing until Initialize has supplied a controller.
    /// </summary>
    public void ReturnAnimationState(BGAnimationState state)
    {
        if (animController != null)
        {
            animController.ReturnAnimationState(state);
        }
    }
    public void RequestAnimation(BGAnimationState state)
    {
        if (animController != null)
        {
            animController.RequestAnimation(state);
        }
    }

    /***************************************************************************************
        ----- END OF ANIMATION FUNCTIONS ------
    ***************************************************************************************/


    public void PositionWeaponRight(WeaponHandler weapObject, bool bothHands)
    {
        // Creates the right arm solver the first time it is needed; true marks the right side.
        if (rightHandAttach != null)
        {
            if (rightArmIK == null)
            {
                rightArmIK = new HumanArmIK();
                rightArmIK.Start(mechanim, this.transform, true);
            }
            rightArmIK.PositionWeaponRight(weapObject, rightHandAttach);
        }
        // For two-handed use, the left arm solver targets the weapon's left grip point, relative
        // to this rig's left attach, and leftHandTarget records that grip point.
        if (bothHands && leftHandAttach != null && weapObject.leftHandAttach != null)
        {
            if (leftArmIK == null)
            {
                leftArmIK = new HumanArmIK();
                leftArmIK.Start(mechanim, this.transform, false);
            }
            leftArmIK.SetTargets(weapObject.leftHandAttach, leftHandAttach, Vector3.zero);
            leftHandTarget = weapObject.leftHandAttach;
        }
    }
    /// <summary>
    /// Mirror of PositionWeaponRight: the left side positions the weapon, and the right arm may be
    /// sent to the weapon's right grip point.
    /// </summary>
    public void PositionWeaponLeft(WeaponHandler weapObject, bool bothHands)
    {
        if (leftHandAttach != null)
        {
            if (leftArmIK == null)
            {
                leftArmIK = new HumanArmIK();
                leftArmIK.Start(mechanim, this.transform, false);
            }
            leftArmIK.PositionWeaponLeft(weapObject, leftHandAttach);
        }
        if (bothHands && rightHandAttach != null && weapObject.rightHandAttach != null)
        {
            if (rightArmIK == null)
            {
                rightArmIK = new HumanArmIK();
                rightArmIK.Start(mechanim, this.transform, true);
            }
            rightArmIK.SetTargets(weapObject.rightHandAttach, rightHandAttach, Vector3.zero);
            rightHandTarget = weapObject.rightHandAttach;
        }
    }
    /// <summary>
    /// Same creation and two-hand setup as PositionWeaponRight, but it calls the solver's
    /// StartWeaponRight with no attach argument.
    /// </summary>
    public void StartWeaponRight(WeaponHandler weapObject, bool bothHands)
    {
        if (rightHandAttach != null)
        {
            if (rightArmIK == null)
            {
                rightArmIK = new HumanArmIK();
                rightArmIK.Start(mechanim, this.transform, true);
            }
            rightArmIK.StartWeaponRight(weapObject);
        }
        if (bothHands && leftHandAttach != null && weapObject.leftHandAttach != null)
        {
            if (leftArmIK == null)
            {
                leftArmIK = new HumanArmIK();
                leftArmIK.Start(mechanim, this.transform, false);
            }
            leftArmIK.SetTargets(weapObject.leftHandAttach, leftHandAttach, Vector3.zero);
            leftHandTarget = weapObject.leftHandAttach;
        }
    }
    /// <summary>
    /// Mirror of StartWeaponRight for a weapon held in the left hand.
    /// </summary>
    public void StartWeaponLeft(WeaponHandler weapObject, bool bothHands)
    {
        if (leftHandAttach != null)
        {
            if (leftArmIK == null)
            {
                leftArmIK = new HumanArmIK();
                leftArmIK.Start(mechanim, this.transform, false);
            }
            leftArmIK.StartWeaponLeft(weapObject);
        }
        if (bothHands && rightHandAttach != null && weapObject.rightHandAttach != null)
        {
            if (rightArmIK == null)
            {
                rightArmIK = new HumanArmIK();
                rightArmIK.Start(mechanim, this.transform, true);
            }
            rightArmIK.SetTargets(weapObject.rightHandAttach, rightHandAttach, Vector3.zero);
            rightHandTarget = weapObject.rightHandAttach;
        }
    }

    public bool HasRightHandAttach()
    {
        return rightHandAttach != null;
    }

    public bool HasLeftHandAttach()
    {
        return leftHandAttach != null;
    }

    /// <summary>
    /// Stored as given. ExternalLateUpdate uses it in the arm cap and as 1 - ratio for the spine
    /// weight.
    /// </summary>
    public void SetCamDistRatio(float ratio)
    {
        camDistRatio = ratio;
    }
    /// <summary>
    /// Stores the complement, so SetLowerArmsRatio(1) gives 0 and drives the arm IK cap
    /// (minIKRatio) to 0.
    /// </summary>
    public void SetLowerArmsRatio(float ratio)
    {
        lowerArmsRatio = 1 - ratio;
    }
    /// <summary>
    /// Stores the complement, so a full scope ratio of 1 also drives the arm IK cap to 0.
    /// </summary>
    public void SetScopeRatio(float ratio)
    {
        scopeRatio = 1 - ratio;
    }
    /// <summary>
    /// Clears the target and direction of every arm solver that exists. leftHandTarget and
    /// rightHandTarget are left as they were.
    /// </summary>
    public void ClearIK()
    {
        if (rightArmIK != null)
        {
            rightArmIK.target = null;
            rightArmIK.targetDirection = Vector3.zero;
        }
        if (leftArmIK != null)
        {
            leftArmIK.target = null;
            leftArmIK.targetDirection = Vector3.zero;
        }
    }

}
