// Stand-in for part of the game engine (UnityEngine): the Animator, its controller and clips (state bookkeeping; Update poses transforms from
// the current clip's localPosition / localEulerAngles curves).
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
        internal readonly System.Collections.Generic.List<(string path, string prop, AnimationCurve curve)> curves = new System.Collections.Generic.List<(string, string, AnimationCurve)>();

        public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
        {
            if (curve != null && curve.length > 0)
            {
                length = Mathf.Max(length, curve[curve.length - 1].time);
                curves.Add((relativePath, propertyName.Replace("m_LocalPosition", "localPosition").Replace("localEulerAnglesRaw", "localEulerAngles"), curve));
            }
        }

        public void ClearCurves()
        {
            length = 0f;
            curves.Clear();
        }

        // A keyed rotation is written whole: components without a curve are 0.
        internal void Sample(Transform root, float time)
        {
            foreach (var (path, prop, _) in curves)
            {
                var t = path == "" ? root : root.Find(path);
                if (t != null && prop.StartsWith("localEulerAngles."))
                {
                    t.localRotation = Quaternion.identity;
                }
            }
            foreach (var (path, prop, curve) in curves)
            {
                var t = path == "" ? root : root.Find(path);
                int axis = prop.EndsWith(".x") ? 0 : prop.EndsWith(".y") ? 1 : prop.EndsWith(".z") ? 2 : -1;
                if (t == null || axis < 0)
                {
                    continue;
                }
                if (prop.StartsWith("localPosition."))
                {
                    var v = t.localPosition;
                    v[axis] = curve.Evaluate(time);
                    t.localPosition = v;
                }
                else if (prop.StartsWith("localEulerAngles."))
                {
                    var v = t.localEulerAngles;
                    v[axis] = curve.Evaluate(time);
                    t.localEulerAngles = v;
                }
            }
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
        AnimationClip clip;

        /// <summary>
        /// Unity reads this from the avatar; this stub reports human whenever GetBoneTransform
        /// finds a hips bone.
        /// </summary>
        public bool isHuman => GetBoneTransform(HumanBodyBones.Hips) != null;

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            return BoneNames.Find(transform, humanBoneId);
        }

        /// <summary>
        /// Unity plays a state of the controller's state machine; this stub picks the last clip
        /// whose name equals stateName and ignores layer, so an unknown name leaves no clip and a
        /// length of 0, and time then never advances.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            float len = 0f;
            clip = null;
            if (runtimeAnimatorController != null)
            {
                foreach (var c in runtimeAnimatorController.animationClips)
                {
                    if (c != null && c.name == stateName)
                    {
                        len = c.length;
                        clip = c;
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
            clip?.Sample(transform, state.normalizedTime * state.length);
        }

        /// <summary>
        /// layerIndex is ignored: the one tracked state is returned for every layer, unlike Unity's
        /// per-layer state.
        /// </summary>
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
