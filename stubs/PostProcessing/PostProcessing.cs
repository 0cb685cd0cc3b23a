// Stand-in for the Post Processing Stack v1 (UnityEngine.PostProcessing): settings holders only.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public AntialiasingModel antialiasing = new AntialiasingModel();
        public PostProcessingModel motionBlur = new PostProcessingModel();
        public PostProcessingModel bloom = new PostProcessingModel();
        public PostProcessingModel vignette = new PostProcessingModel();
    }

    public class PostProcessingModel
    {
        public bool enabled { get; set; }
    }

    public class AntialiasingModel : PostProcessingModel
    {
        public enum FxaaPreset
        {
            ExtremePerformance,
            Performance,
            Default
        }

        public struct FxaaSettings
        {
            public FxaaPreset preset;
        }

        public struct Settings
        {
            public FxaaSettings fxaaSettings;
        }

        public Settings settings { get; set; }
    }
}
