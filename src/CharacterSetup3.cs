/*
 * Holds serializable setup data for a character and runs no code of its own, so other components
 * read and write these fields. MeshData gathers level-of-detail renderers, animation clips and
 * bone references. PlayerCameraSettings gathers camera, turret, weapon and hand-attachment
 * settings. The nested types build on each other: a CharacterMesh holds Lod entries, each Lod
 * holds Combiners and Meshinfo entries, and each AnimationData holds OffSets pairs of a transform
 * and a rotation. The static using brings BGAnimator's static members and nested types into scope
 * without qualification.
 */
using static BGAnimator;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSetup3 : MonoBehaviour
{
    #region Variables

    public CharacterMesh MeshData;

    public FpsStuff PlayerCameraSettings;
    #endregion Variables
    #region Classes

    /// <summary>
    /// FpsStuff is serializable, so it appears as a nested foldout under PlayerCameraSettings in
    /// the Inspector and is saved with the component.
    /// </summary>
    [System.Serializable]
    public class FpsStuff
    {
        public bool IsVehicle;
        public bool HeadIsTurret;
        [Tooltip("This is for weird characters like the GunMan who can't use the normal bones for third-person IK stuff")]
        public bool NoSpineIK;
        [Tooltip("This is for weird characters like the GunMan who can't use the normal bones for first-person IK stuff")]
        public bool OddSkeleton;
        [Tooltip("This is for weird characters like the GunMan to lock the body rotation to the head rotation in first person")]
        public bool FPStaticBody;
        public float ThirdPersonCamHeightBoost;
        public float FpsCamHeightBoost;
        public float FpsCameraArmPushout;
        public Transform FpsAlternateHeadPosition;
        public Transform SpineBone;
        public bool FpsNoHeadCull;
        public Transform TurretVertical;
        public Transform WeaponObject;
        public Transform RightWeaponObject;
        public Transform LeftWeaponObject;
        public GameObject WeaponPrefab;
        public AnimationData AimAnim;
        public bool AttackWaitIsReload;
        public Transform RightHandAttach;
        public Transform LeftHandAttach;


        public HandPoses leftHandPose, rightHandPose;

    }

    [System.Serializable]
    public class CharacterMesh
    {
        public Lod[] Lods;
        public AnimationData[] Animations;
        public AnimationData FallAnimation;
        public AnimationData TumbleAnimation;
        public AnimationData FallGetUp;
        public Animator[] OtherAnimators;
        public Transform RootBone;
        public List<Transform> ExcludeBones;
        public Transform HeadBone;
        public Transform EyeLidRight;
        public Transform EyeLidLeft;
        /// <summary>
        /// Each BoneOffsets entry pairs a bone with two editable rotation vectors, and its hidden
        /// vectors and StCount are working state kept separately for every entry.
        /// </summary>
        public BoneOffsets[] RandomBoneMovements;
    }

    [System.Serializable]
    public class BoneOffsets
    {
        public Transform Bone;
        public Vector3 RotationOffsetFrom;
        public Vector3 RotationOffsetTo;
        /// <summary>
        /// Public fields marked HideInInspector are still serialized by Unity; the attribute only
        /// hides them from the Inspector.
        /// </summary>
        [HideInInspector]
        public Vector3 OriginalRotation;
        [HideInInspector]
        public Vector3 PreviousRotation;
        [HideInInspector]
        public Vector3 StoredRotation;
        [HideInInspector]
        public int StCount;
    }

    [System.Serializable]
    public class AnimationData
    {
        public AnimationClip Clip;
        public int KeyFrames;
        public bool StopRootMovement;
        public bool ReverseAnimation;
        public Vector3 HeadLookOffset;
        public OffSets[] OtherOffsets;
        [HideInInspector]
        public int CurrentFrame;
        [HideInInspector]
        public int StartFrame;
        [HideInInspector]
        public int EndFrame;

        public bool BlendAnimation;
        public AnimationClip AnimToBlend;

    }

    [System.Serializable]
    public class OffSets
    {
        public Transform Limb;
        public Vector3 OffsetRotation;
    }

    [System.Serializable]
    public class Lod
    {
        public int BoneStart;
        public Combiners[] CombineGroups;
        public SkinnedMeshRenderer[] SkinnedMeshes;
        public int[] ExcludeMaterials;
        public bool FadeOutFinalLod;
        public bool ShadowCaster;
        [HideInInspector]
        public int Layer;
        public Meshinfo[] Meshes;
        public float MinRenderDist;
        public float MaxRenderDist;
        /// <summary>
        /// OrigMinRenderDist and OrigMaxRenderDist sit beside the editable MinRenderDist and
        /// MaxRenderDist but are hidden, so only code sets them.
        /// </summary>
        [HideInInspector]
        public float OrigMinRenderDist;
        [HideInInspector]
        public float OrigMaxRenderDist;
        public float OverLap;
        public int MatCounter;
        public int RangeCounter;
        public int MatCountFinal;
        public int TotalTris;
        public bool RandomNoRender;
        public bool RenderStateOff;
        public bool RenderStateAlways;
        public RenderTexture RenderStates;
    }

    [System.Serializable]
    public class Combiners
    {
        public SkinnedMeshRenderer[] SkinnedMeshes;
        public Mesh Combined;
    }

    [System.Serializable]
    public class Meshinfo
    {
        public Mesh GeneratedMesh;
        public Material[] Materials;
        public Material[] Subs;

        /// <summary>
        /// ComputeBuffer is not a type Unity serializes, so these arrays are never saved and start
        /// out null until code fills them at runtime, and each buffer holds GPU memory that needs
        /// an explicit Release.
        /// </summary>
        public ComputeBuffer[] ArgBuff;
        public ComputeBuffer[] StartBuff;
    }
    #endregion Classes
}
