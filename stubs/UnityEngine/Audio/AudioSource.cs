// Stand-in for part of the game engine (UnityEngine): audio sources, clips and the listener (state only, no sound output).
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// stream is ignored and the clip holds no sample data; only its length, channel count and
        /// frequency are kept.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;

        /// <summary>
        /// Always writes zeros into samples, while Unity fills the buffer with the listener's
        /// current output.
        /// </summary>
        public static void GetOutputData(float[] samples, int channel)
        {
            System.Array.Clear(samples, 0, samples.Length);
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float spread { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        bool playing;
        float startAt;
        float oneShotEnd = -1f;
        float pending;

        static float Now => Time.unscaledTime;

        float Speed => Mathf.Max(Mathf.Abs(pitch), 1e-4f);

        float ClipSeconds => clip == null ? 0f : clip.length / Speed;

        public bool isPlaying
        {
            get
            {
                return playing && (loop ? clip != null : Now - startAt < ClipSeconds) || oneShotEnd > Now;
            }
        }

        public float time
        {
            get
            {
                if (!playing || clip == null || clip.length <= 0f)
                {
                    return playing ? 0f : pending;
                }
                float t = (Now - startAt) * Mathf.Abs(pitch);
                return loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set
            {
                pending = playing ? 0f : value;
                startAt = Now - value / Speed;
            }
        }

        public void Play()
        {
            playing = true;
            startAt = Now - pending / Speed;
            pending = 0f;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        /// <summary>
        /// volumeScale is ignored and nothing is heard; the call only keeps isPlaying true until
        /// the clip's length, divided by the pitch, has passed.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
            {
                oneShotEnd = Mathf.Max(oneShotEnd, Now + clip.length / Speed);
            }
        }

        public void Stop()
        {
            playing = false;
            oneShotEnd = -1f;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1f);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var s = go.AddComponent<AudioSource>();
            s.clip = clip;
            s.volume = volume;
            s.spatialBlend = 1f;
            s.Play();
            Object.Destroy(go, clip != null ? clip.length : 0f);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
