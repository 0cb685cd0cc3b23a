// Stand-in for the UnityMeshSimplifier package: a small real simplifier. It clusters vertices on a grid
// whose cell size is searched so that at most quality * (original triangle count) triangles remain.
using System.Collections.Generic;
using UnityEngine;

namespace UnityMeshSimplifier
{
    public class MeshSimplifier
    {
        private Mesh source;
        private Mesh result;

        public void Initialize(Mesh mesh)
        {
            source = mesh;
            result = null;
        }

        /// <summary>
        /// The package simplifies by quadric-error edge collapse; here vertices sharing a grid cell
        /// merge, and 24 halvings of the cell size keep the finest size tried whose triangle count
        /// is at most target, with quality 1 leaving every vertex apart.
        /// </summary>
        public void SimplifyMesh(float quality)
        {
            Vector3[] verts = source.vertices;
            int[][] subs = new int[source.subMeshCount][];
            int total = 0;
            for (int i = 0; i < subs.Length; i++)
            {
                subs[i] = source.GetTriangles(i);
                total += subs[i].Length / 3;
            }
            int target = (int)(total * Mathf.Clamp01(quality));
            int[] best = Cluster(verts, Vector3.zero, 0f);
            if (target < total && verts.Length > 0)
            {
                Vector3 min = verts[0], max = verts[0];
                foreach (Vector3 v in verts)
                {
                    min = Vector3.Min(min, v);
                    max = Vector3.Max(max, v);
                }
                float lo = 0f, hi = (max - min).magnitude * 2f + 1e-3f;
                best = Cluster(verts, min, hi);
                for (int step = 0; step < 24; step++)
                {
                    float mid = (lo + hi) * 0.5f;
                    int[] map = Cluster(verts, min, mid);
                    if (Count(subs, map) <= target)
                    {
                        hi = mid;
                        best = map;
                    }
                    else
                    {
                        lo = mid;
                    }
                }
            }
            result = Build(verts, subs, best);
        }

        public Mesh ToMesh()
        {
            if (result == null)
            {
                SimplifyMesh(1f);
            }
            return result;
        }

        private static int[] Cluster(Vector3[] verts, Vector3 origin, float cell)
        {
            int[] map = new int[verts.Length];
            Dictionary<(int, int, int), int> cells = new Dictionary<(int, int, int), int>();
            for (int i = 0; i < verts.Length; i++)
            {
                if (cell <= 0f)
                {
                    map[i] = i;
                    continue;
                }
                Vector3 v = (verts[i] - origin) / cell;
                var key = (Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y), Mathf.FloorToInt(v.z));
                int first;
                if (!cells.TryGetValue(key, out first))
                {
                    cells[key] = first = i;
                }
                map[i] = first;
            }
            return map;
        }

        private static bool Kept(int[] map, int[] tris, int t)
        {
            int a = map[tris[t]], b = map[tris[t + 1]], c = map[tris[t + 2]];
            return a != b && b != c && a != c;
        }

        private static int Count(int[][] subs, int[] map)
        {
            int count = 0;
            foreach (int[] tris in subs)
            {
                for (int t = 0; t + 2 < tris.Length; t += 3)
                {
                    count += Kept(map, tris, t) ? 1 : 0;
                }
            }
            return count;
        }

        /// <summary>
        /// Only positions, normals, tangents, colors, the first UV channel, bone weights and bind
        /// poses carry over, each merged vertex taking its first vertex's attributes; the package
        /// also keeps the other UV channels and blend shapes.
        /// </summary>
        private Mesh Build(Vector3[] verts, int[][] subs, int[] map)
        {
            Vector3[] sum = new Vector3[verts.Length];
            int[] members = new int[verts.Length];
            for (int i = 0; i < verts.Length; i++)
            {
                sum[map[i]] += verts[i];
                members[map[i]]++;
            }
            Dictionary<int, int> index = new Dictionary<int, int>();
            List<int> picked = new List<int>();
            List<int>[] newSubs = new List<int>[subs.Length];
            for (int s = 0; s < subs.Length; s++)
            {
                newSubs[s] = new List<int>();
                for (int t = 0; t + 2 < subs[s].Length; t += 3)
                {
                    if (!Kept(map, subs[s], t))
                    {
                        continue;
                    }
                    for (int k = 0; k < 3; k++)
                    {
                        int rep = map[subs[s][t + k]];
                        int at;
                        if (!index.TryGetValue(rep, out at))
                        {
                            index[rep] = at = picked.Count;
                            picked.Add(rep);
                        }
                        newSubs[s].Add(at);
                    }
                }
            }

            Mesh mesh = new Mesh();
            mesh.name = source.name;
            mesh.indexFormat = source.indexFormat;
            Vector3[] positions = new Vector3[picked.Count];
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = sum[picked[i]] / members[picked[i]];
            }
            mesh.vertices = positions;
            mesh.normals = Pick(source.normals, picked, verts.Length);
            mesh.tangents = Pick(source.tangents, picked, verts.Length);
            mesh.colors = Pick(source.colors, picked, verts.Length);
            mesh.uv = Pick(source.uv, picked, verts.Length);
            mesh.boneWeights = Pick(source.boneWeights, picked, verts.Length);
            mesh.bindposes = source.bindposes;
            for (int s = 0; s < newSubs.Length; s++)
            {
                mesh.SetTriangles(newSubs[s].ToArray(), s);
            }
            if (mesh.normals.Length != positions.Length)
            {
                mesh.RecalculateNormals();
            }
            mesh.RecalculateBounds();
            return mesh;
        }

        private static T[] Pick<T>(T[] values, List<int> picked, int vertexCount)
        {
            if (values == null || values.Length != vertexCount)
            {
                return new T[0];
            }
            T[] r = new T[picked.Count];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = values[picked[i]];
            }
            return r;
        }
    }
}
