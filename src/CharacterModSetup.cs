using UnityEngine;

/// <summary>
/// Set up by a mod author on the root of a character mod's prefab. Army reads it when it builds the
/// mod's unit (meshes, bones and, for a non-human rig, the clips), and LodProcedural reads it when
/// it builds the mod's LODs (mesh priorities, collision size, low-poly body).
/// </summary>
public class CharacterModSetup : MonoBehaviour
{
    /// <summary>
    /// NonHuman is 0: every humanoid style is above it, and Army tests the style with "> 0".
    /// </summary>
    public enum AnimationSetStyle
    {
        NonHuman,
        Humanoid
    }

    /// <summary>
    /// How readily LodProcedural drops a mesh from the lower LODs: None goes first, Low soon after,
    /// Normal by size alone.
    /// </summary>
    public enum Priority
    {
        None,
        Low,
        Normal
    }

    [System.Serializable]
    public class MeshProps
    {
        public SkinnedMeshRenderer Skinned;
        public Priority RenderPriority = Priority.Normal;
    }

    /// <summary>
    /// The clips a non-human rig plays instead of the humanoid set.
    /// </summary>
    [System.Serializable]
    public class CustomAnimationSettings
    {
        public AnimationClip IdleNormal;
        public AnimationClip Walk;
        public AnimationClip Jog;
        public AnimationClip Run;
        public AnimationClip IdleCombat;
        public AnimationClip StrafeLeft;
        public AnimationClip StrafeRight;
        public AnimationClip[] IdleOther = new AnimationClip[0];
        public AnimationClip[] Attacks = new AnimationClip[0];
        public AnimationClip[] Deaths = new AnimationClip[0];
    }

    /// <summary>
    /// The unit's size in metres; LodProcedural scales LOD distances and the low-poly body by it.
    /// </summary>
    [System.Serializable]
    public class CollisionSettings
    {
        public float CollisionWidth = 0.5f;
        public float CollisionHeight = 1.8f;
    }

    public AnimationSetStyle humanoidAnimationSet = AnimationSetStyle.Humanoid;
    public MeshProps[] AllMeshes = new MeshProps[0];
    public Transform HeadBone;
    public Transform RootBone;
    public CustomAnimationSettings customAnimationSettings = new CustomAnimationSettings();
    public CollisionSettings collisionSettings = new CollisionSettings();
    public bool UseUltraLowPolyHumanLod = true;
}
