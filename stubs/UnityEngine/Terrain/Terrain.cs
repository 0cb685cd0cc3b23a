// Stand-in for part of the game engine (UnityEngine): terrains and their data (heights, size, trees) with real height sampling.
namespace UnityEngine
{
    public struct TreeInstance
    {
        public Vector3 position;
        public float widthScale;
        public float heightScale;
        public float rotation;
        public int prototypeIndex;
    }

    public class SplatPrototype
    {
        public Texture2D texture { get; set; }
        public Texture2D normalMap { get; set; }
    }

    public class TerrainData : Object
    {
        float[,] heights = new float[33, 33];

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
        /// <summary>
        /// The getter hands back the very array that was stored here. Unity's getter returns a
        /// copy, so changes there must be assigned back.
        /// </summary>
        public TreeInstance[] treeInstances { get; set; } = new TreeInstance[0];
        public SplatPrototype[] splatPrototypes { get; set; } = new SplatPrototype[0];

        Material treeBillboard;

        // The engine's internal tree-billboard material (reached by reflection).
        internal Material GetTreeBillboardMaterial() => treeBillboard ?? (treeBillboard = new Material(Shader.Find("Hidden/TerrainEngine/BillboardTree")));

        public int heightmapResolution
        {
            get
            {
                return heights.GetLength(0);
            }
            set
            {
                // The value is clamped to 33..4097 but not rounded to a power of two plus one, as
                // Unity does. Any earlier heights are dropped for a new zeroed array.
                int r = Mathf.Clamp(value, 33, 4097);
                heights = new float[r, r];
            }
        }

        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            for (int y = 0; y < values.GetLength(0); y++)
            {
                for (int x = 0; x < values.GetLength(1); x++)
                {
                    heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
                }
            }
        }

        public float GetHeight(int x, int y)
        {
            int r = heightmapResolution - 1;
            return heights[Mathf.Clamp(y, 0, r), Mathf.Clamp(x, 0, r)] * size.y;
        }

        public float GetInterpolatedHeight(float x, float y)
        {
            int r = heightmapResolution - 1;
            float fx = Mathf.Clamp01(x) * r;
            float fy = Mathf.Clamp01(y) * r;
            int ix = Mathf.Min((int)fx, r - 1);
            int iy = Mathf.Min((int)fy, r - 1);
            float tx = fx - ix;
            float ty = fy - iy;
            float a = Mathf.Lerp(GetHeight(ix, iy), GetHeight(ix + 1, iy), tx);
            float b = Mathf.Lerp(GetHeight(ix, iy + 1), GetHeight(ix + 1, iy + 1), tx);
            return Mathf.Lerp(a, b, ty);
        }

        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            int r = heightmapResolution - 1;
            float d = 1f / r;
            float dx = (GetInterpolatedHeight(x + d, y) - GetInterpolatedHeight(x - d, y)) / (2f * d * size.x);
            float dz = (GetInterpolatedHeight(x, y + d) - GetInterpolatedHeight(x, y - d)) / (2f * d * size.z);
            return new Vector3(-dx, 1f, -dz).normalized;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public Material materialTemplate { get; set; }
        public float heightmapPixelError { get; set; } = 5f;
        public float detailObjectDistance { get; set; } = 80f;
        public float treeDistance { get; set; } = 5000f;
        public float treeBillboardDistance { get; set; } = 50f;

        public static Terrain[] activeTerrains
        {
            get
            {
                return System.Array.FindAll(FindObjectsOfType<Terrain>(), t => t.isActiveAndEnabled);
            }
        }

        public static Terrain activeTerrain
        {
            get
            {
                var a = activeTerrains;
                return a.Length > 0 ? a[0] : null;
            }
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null)
            {
                return 0f;
            }
            Vector3 p = worldPosition - GetPosition();
            Vector3 s = terrainData.size;
            return terrainData.GetInterpolatedHeight(s.x != 0f ? p.x / s.x : 0f, s.z != 0f ? p.z / s.z : 0f);
        }
    }
}
