// Stand-in for part of the game engine (UnityEngine): the Animator, its controller and clips (state bookkeeping only, no pose sampling).
namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public class AnimationClip : Object
    {
        public float frameRate { get; set; } = 60f;
        public float length { get; private set; }

        public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
        {
            if (curve != null && curve.length > 0)
            {
                length = Mathf.Max(length, curve[curve.length - 1].time);
            }
        }

        public void ClearCurves()
        {
            length = 0f;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == shortNameHash;
        }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool applyRootMotion { get; set; }
        public bool animatePhysics { get; set; }
        public float speed { get; set; } = 1f;

        AnimatorStateInfo state;

        public bool isHuman => GetBoneTransform(HumanBodyBones.Hips) != null;

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            return BoneNames.Find(transform, humanBoneId);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            float len = 0f;
            if (runtimeAnimatorController != null)
            {
                foreach (var c in runtimeAnimatorController.animationClips)
                {
                    if (c != null && c.name == stateName)
                    {
                        len = c.length;
                    }
                }
            }
            int hash = StringToHash(stateName);
            if (!float.IsNegativeInfinity(normalizedTime))
            {
                state.normalizedTime = normalizedTime;
            }
            else if (hash != state.shortNameHash)
            {
                state.normalizedTime = 0f;
            }
            state.shortNameHash = hash;
            state.length = len;
        }

        public void Update(float deltaTime)
        {
            if (state.length > 0f)
            {
                state.normalizedTime += deltaTime * speed / state.length;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return state;
        }

        // CRC-32 of the name, so equal names always give equal ids.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return (int)~crc;
        }
    }
}
