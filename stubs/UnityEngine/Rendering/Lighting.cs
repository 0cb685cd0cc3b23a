// Stand-in for part of the game engine (UnityEngine): lights, reflection probes, particle systems and render/quality settings (values kept, no output).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }

    public enum LightShadows { None, Hard, Soft }

    public enum LightShadowCasterMode { Default, NonLightmappedOnly, Everything }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public LightShadowCasterMode lightShadowCasterMode { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode { get; set; }
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public float intensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public bool hdr { get; set; } = true;
        public Texture texture { get; set; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float emissionRate { get; set; } = 10f;

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
    }

    public static class QualitySettings
    {
        static int level;

        public static float lodBias { get; set; } = 1f;
        public static float shadowDistance { get; set; } = 150f;
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => level;

        /// <summary>
        /// Only stores the index, with no range check; Unity also applies that level's settings, so
        /// lodBias, shadowDistance and vSyncCount stay unchanged here.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed value; Unity reports the device's actual video memory in megabytes.
        /// </summary>
        public static int graphicsMemorySize => 4096;
    }
}
