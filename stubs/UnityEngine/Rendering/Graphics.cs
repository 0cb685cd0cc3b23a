// Stand-in for part of the game engine (UnityEngine): drawing calls, gizmos and static batching (no output).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows = true)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows = true)
        {
        }

        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat = null, int pass = -1)
        {
        }

        /// <summary>
        /// Copies nothing; Unity copies the pixels of src into dst. Here dst keeps its old
        /// contents.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireMesh(Mesh mesh, int submeshIndex, Vector3 position, Quaternion rotation, Vector3 scale)
        {
        }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Does nothing; Unity merges the static child meshes under the root into combined batches.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public enum IndexFormat { UInt16, UInt32 }

    public enum LightProbeUsage { Off, BlendProbes }

    public enum TextureDimension { Tex2D, Tex3D, Tex2DArray, Cube }

    public enum ReflectionProbeMode { Baked, Realtime, Custom }

    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }
}
