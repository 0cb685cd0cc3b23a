// Stand-in for part of the game engine (UnityEngine): humanoid bone ids and the names used to find them in a rig.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone
    }

    static class BoneNames
    {
        static readonly Dictionary<string, string[]> synonyms = new Dictionary<string, string[]>
        {
            { "hips", new[] { "hips", "pelvis", "hip" } },
            { "spine", new[] { "spine", "spine0" } },
            { "chest", new[] { "chest", "spine1" } },
            { "upperchest", new[] { "upperchest", "spine2" } },
            { "upperleg", new[] { "upperleg", "upleg", "thigh" } },
            { "lowerleg", new[] { "lowerleg", "leg", "calf", "shin" } },
            { "shoulder", new[] { "shoulder", "clavicle" } },
            { "upperarm", new[] { "upperarm", "arm" } },
            { "lowerarm", new[] { "lowerarm", "forearm" } },
            { "toes", new[] { "toes", "toebase", "toe", "toe0" } },
        };

        // Normalised names a rig may give the bone: "LeftUpperArm", "LeftArm", "L UpperArm", "upperarm_l", "mixamorig:LeftArm" ...
        public static List<string> For(HumanBodyBones bone)
        {
            string n = bone.ToString().ToLowerInvariant();
            string side = n.StartsWith("left") ? "l" : n.StartsWith("right") ? "r" : "";
            string part = side == "l" ? n.Substring(4) : side == "r" ? n.Substring(5) : n;
            var parts = new List<string>();
            if (synonyms.TryGetValue(part, out var syn))
            {
                parts.AddRange(syn);
            }
            else
            {
                parts.Add(part);
            }
            foreach (var seg in new[] { "proximal", "intermediate", "distal" })
            {
                if (part.EndsWith(seg) && part.Length > seg.Length)
                {
                    string finger = part.Substring(0, part.Length - seg.Length);
                    string k = seg == "proximal" ? "1" : seg == "intermediate" ? "2" : "3";
                    parts.Add("hand" + finger + k);
                    parts.Add(finger + k);
                    if (finger == "little")
                    {
                        parts.Add("handpinky" + k);
                        parts.Add("pinky" + k);
                    }
                }
            }
            var names = new List<string>();
            foreach (var p in parts)
            {
                if (side == "")
                {
                    names.Add(p);
                }
                else
                {
                    string word = side == "l" ? "left" : "right";
                    names.Add(word + p);
                    names.Add(side + p);
                    names.Add(p + side);
                    names.Add(p + word);
                }
            }
            return names;
        }

        public static string Normalise(string name)
        {
            name = name ?? "";
            int colon = name.LastIndexOf(':');
            var sb = new System.Text.StringBuilder();
            foreach (char c in name.Substring(colon + 1).ToLowerInvariant())
            {
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
            }
            string s = sb.ToString();
            foreach (var prefix in new[] { "mixamorig", "bip001", "bip01", "bip" })
            {
                if (s.StartsWith(prefix) && s.Length > prefix.Length)
                {
                    return s.Substring(prefix.Length);
                }
            }
            return s;
        }

        /// <summary>
        /// Finds a bone by matching the normalised names of root's descendants (root itself is
        /// never checked) against the candidates from For, trying each candidate across the whole
        /// hierarchy before the next, whereas Unity's Animator.GetBoneTransform reads the bone
        /// mapping of a humanoid Avatar, so a rig whose names fit none of these patterns gives null
        /// here.
        /// </summary>
        public static Transform Find(Transform root, HumanBodyBones bone)
        {
            if (root == null || bone < 0 || bone >= HumanBodyBones.LastBone)
            {
                return null;
            }
            var all = new List<Transform>();
            Collect(root, all);
            foreach (var want in For(bone))
            {
                foreach (var t in all)
                {
                    if (Normalise(t.name) == want)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        static void Collect(Transform t, List<Transform> all)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i);
                all.Add(c);
                Collect(c, all);
            }
        }
    }
}
