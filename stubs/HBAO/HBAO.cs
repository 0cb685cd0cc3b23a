// Stand-in for the HBAO (horizon-based ambient occlusion) image effect: a settings holder.
using UnityEngine;

namespace HorizonBasedAmbientOcclusion
{
    public class HBAO : MonoBehaviour
    {
        public enum Quality
        {
            Lowest,
            Low,
            Medium,
            High
        }

        public enum Resolution
        {
            Full,
            Half
        }

        public Quality quality = Quality.Medium;
        public Resolution resolution = Resolution.Full;

        public void SetQuality(Quality value)
        {
            quality = value;
        }

        public void SetResolution(Resolution value)
        {
            resolution = value;
        }
    }
}
