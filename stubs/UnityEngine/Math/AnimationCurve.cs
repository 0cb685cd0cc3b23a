// Stand-in for part of the game engine (UnityEngine): keyframed curves (cubic Hermite between keys).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    /// <summary>
    /// Keyframes in this stub hold only time, value and the two tangents; Unity's Keyframe also has
    /// inWeight, outWeight and weightedMode, so weighted tangents are neither stored nor used by
    /// Evaluate here.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time, m_Value, m_InTangent, m_OutTangent;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> m_Keys = new List<Keyframe>();

        private List<Keyframe> K => m_Keys ?? (m_Keys = new List<Keyframe>());
        [SerializeField] private WrapMode m_PreInfinity = WrapMode.ClampForever;
        [SerializeField] private WrapMode m_PostInfinity = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public WrapMode preWrapMode { get => m_PreInfinity; set => m_PreInfinity = value; }
        public WrapMode postWrapMode { get => m_PostInfinity; set => m_PostInfinity = value; }

        public Keyframe[] keys
        {
            get => K.ToArray();
            set
            {
                K.Clear();
                if (value != null) K.AddRange(value);
                K.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => K.Count;
        public Keyframe this[int index] => K[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float s = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
        }

        public int AddKey(float time, float value)
        {
            int i = AddKey(new Keyframe(time, value));
            if (i >= 0) SmoothTangents(i, 0f);
            return i;
        }

        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < K.Count; i++)
            {
                if (K[i].time == key.time) return -1;
            }
            K.Add(key);
            K.Sort((a, b) => a.time.CompareTo(b.time));
            return K.IndexOf(key);
        }

        public int MoveKey(int index, Keyframe key)
        {
            // If another key already sits at key.time, this stub loses the removed key and returns
            // -1, whereas Unity keeps the key at its old time.
            K.RemoveAt(index);
            return AddKey(key);
        }

        public void RemoveKey(int index) => K.RemoveAt(index);

        public void SmoothTangents(int index, float weight)
        {
            // The weight argument is ignored in this stub, unlike Unity, which uses it to shape
            // the smoothed tangents; here both tangents become the slope between the two
            // neighbouring keys, or 0 on the first and last key.
            if (index < 0 || index >= K.Count) return;
            Keyframe k = K[index];
            float slope = 0f;
            if (index > 0 && index < K.Count - 1)
            {
                Keyframe a = K[index - 1], b = K[index + 1];
                slope = (b.value - a.value) / (b.time - a.time);
            }
            k.inTangent = slope;
            k.outTangent = slope;
            K[index] = k;
        }

        public float Evaluate(float time)
        {
            int n = K.Count;
            if (n == 0) return 0f;
            if (n == 1) return K[0].value;
            float t0 = K[0].time, t1 = K[n - 1].time, span = t1 - t0;
            if (time < t0) time = Wrap(time, t0, span, preWrapMode);
            else if (time > t1) time = Wrap(time, t0, span, postWrapMode);
            if (time <= t0) return K[0].value;
            if (time >= t1) return K[n - 1].value;
            int i = 0;
            while (i < n - 2 && K[i + 1].time <= time) i++;
            Keyframe k0 = K[i], k1 = K[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f, h10 = s3 - 2f * s2 + s, h01 = -2f * s3 + 3f * s2, h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        private static float Wrap(float time, float t0, float span, WrapMode mode)
        {
            if (span <= 0f) return t0;
            if (mode == WrapMode.Loop) return t0 + Mathf.Repeat(time - t0, span);
            if (mode == WrapMode.PingPong) return t0 + Mathf.PingPong(time - t0, span);
            return time;
        }
    }
}
