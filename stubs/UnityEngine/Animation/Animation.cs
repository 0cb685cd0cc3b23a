// Stand-in for part of the game engine (UnityEngine): the legacy Animation component and its states (time kept; the loop poses the transforms from the enabled states' clips).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public float weight { get; set; } = 1f;
        public float length => clip != null ? clip.length : 0f;

        float baseTime;
        float stamp;
        float spd = 1f;
        bool on;

        public bool enabled
        {
            get
            {
                return on;
            }
            set
            {
                baseTime = time;
                stamp = Time.time;
                on = value;
            }
        }

        public float speed
        {
            get
            {
                return spd;
            }
            set
            {
                baseTime = time;
                stamp = Time.time;
                spd = value;
            }
        }

        /// <summary>
        /// Time is worked out from Time.time since the last change and is never wrapped or clamped
        /// to the clip length, while Unity applies the state's wrap mode.
        /// </summary>
        public float time
        {
            get
            {
                return on ? baseTime + (Time.time - stamp) * spd : baseTime;
            }
            set
            {
                baseTime = value;
                stamp = Time.time;
            }
        }

        public float normalizedTime
        {
            get
            {
                return length > 0f ? time / length : 0f;
            }
            set
            {
                time = value * length;
            }
        }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name] => states.Find(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            var s = this[newName];
            if (s == null)
            {
                states.Add(s = new AnimationState { name = newName });
            }
            s.clip = clip;
        }

        // The engine samples the enabled states' clips onto the transforms each frame after Update.
        internal void Sample()
        {
            foreach (var s in states)
            {
                if (s.enabled)
                {
                    s.clip?.Sample(transform, s.time);
                }
            }
        }

        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            if (this[clip.name] == null)
            {
                AddClip(clip, clip.name);
            }
            foreach (var s in states)
            {
                s.enabled = s.name == clip.name;
                s.time = 0f;
            }
            return true;
        }
    }
}
