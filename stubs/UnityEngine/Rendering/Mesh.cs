// Stand-in for part of the game engine (UnityEngine): meshes, mesh filters, bone weights and mesh combining.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector4[] tans = new Vector4[0];
        Color[] cols = new Color[0];
        Vector4[][] uvs = new Vector4[8][];
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] binds = new Matrix4x4[0];
        int[][] subs = { new int[0] };
        int blendShapes;

        public Bounds bounds { get; set; }
        public IndexFormat indexFormat { get; set; }
        public bool isReadable { get; private set; } = true;
        public int vertexCount => verts.Length;
        public int subMeshCount => subs.Length;
        public int blendShapeCount => blendShapes;

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public Vector3[] vertices { get => Copy(verts); set => verts = Copy(value); }
        public Vector3[] normals { get => Copy(norms); set => norms = Copy(value); }
        public Vector4[] tangents { get => Copy(tans); set => tans = Copy(value); }
        public Color[] colors { get => Copy(cols); set => cols = Copy(value); }
        public BoneWeight[] boneWeights { get => Copy(weights); set => weights = Copy(value); }
        public Matrix4x4[] bindposes { get => Copy(binds); set => binds = Copy(value); }
        public Vector2[] uv { get => GetUV2(0); set => SetUV2(0, value); }
        public Vector2[] uv3 { get => GetUV2(2); set => SetUV2(2, value); }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in subs)
                {
                    all.AddRange(s);
                }
                return all.ToArray();
            }
            set
            {
                subs = new[] { Copy(value) };
                RecalculateBounds();
            }
        }

        Vector2[] GetUV2(int ch)
        {
            var src = uvs[ch] ?? new Vector4[0];
            var r = new Vector2[src.Length];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = new Vector2(src[i].x, src[i].y);
            }
            return r;
        }

        void SetUV2(int ch, Vector2[] value)
        {
            if (value == null)
            {
                uvs[ch] = null;
                return;
            }
            var r = new Vector4[value.Length];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = new Vector4(value[i].x, value[i].y, 0f, 0f);
            }
            uvs[ch] = r;
        }

        public void SetUVs(int channel, List<Vector4> list) => uvs[channel] = list?.ToArray();

        int[] Sub(int i) => i >= 0 && i < subs.Length ? subs[i] : new int[0];

        public int[] GetTriangles(int submesh) => Copy(Sub(submesh));

        public void SetTriangles(int[] tris, int submesh)
        {
            // A submesh index past the end grows the submesh list, and the new slots get empty
            // index arrays; Unity logs an error and sets nothing until subMeshCount is raised.
            if (submesh >= subs.Length)
            {
                Array.Resize(ref subs, submesh + 1);
                for (int i = 0; i < subs.Length; i++)
                {
                    subs[i] = subs[i] ?? new int[0];
                }
            }
            var n = (int[][])subs.Clone();
            n[submesh] = Copy(tris);
            subs = n;
            RecalculateBounds();
        }

        public uint GetIndexCount(int submesh) => (uint)Sub(submesh).Length;

        public uint GetIndexStart(int submesh)
        {
            uint start = 0;
            for (int i = 0; i < submesh && i < subs.Length; i++)
            {
                start += (uint)subs[i].Length;
            }
            return start;
        }

        /// <summary>
        /// Always 0, since each submesh here indexes the shared vertex array directly; in Unity a
        /// submesh can carry a nonzero base vertex.
        /// </summary>
        public uint GetBaseVertex(int submesh) => 0;

        public void Clear()
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            tans = new Vector4[0];
            cols = new Color[0];
            uvs = new Vector4[8][];
            weights = new BoneWeight[0];
            binds = new Matrix4x4[0];
            subs = new[] { new int[0] };
            blendShapes = 0;
        }

        internal void CopyFrom(Mesh o)
        {
            verts = o.verts;
            norms = o.norms;
            tans = o.tans;
            cols = o.cols;
            uvs = (Vector4[][])o.uvs.Clone();
            weights = o.weights;
            binds = o.binds;
            subs = o.subs;
            blendShapes = o.blendShapes;
            bounds = o.bounds;
            indexFormat = o.indexFormat;
        }

        public void ClearBlendShapes() => blendShapes = 0;

        /// <summary>
        /// Only sets isReadable; the vertex data stays in memory and its getters keep working.
        /// Unity frees the CPU copy and refuses later reads of a mesh marked as no longer readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) => isReadable = !markNoLongerReadable;

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = verts[t[i]], b = verts[t[i + 1]], c = verts[t[i + 2]];
                var face = Vector3.Cross(b - a, c - a);
                n[t[i]] += face;
                n[t[i + 1]] += face;
                n[t[i + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            norms = n;
        }

        public void RecalculateTangents()
        {
            var uv0 = uvs[0];
            var t = triangles;
            var tan = new Vector3[verts.Length];
            var bit = new Vector3[verts.Length];
            for (int i = 0; uv0 != null && uv0.Length == verts.Length && i + 2 < t.Length; i += 3)
            {
                int i0 = t[i], i1 = t[i + 1], i2 = t[i + 2];
                Vector3 e1 = verts[i1] - verts[i0], e2 = verts[i2] - verts[i0];
                float s1 = uv0[i1].x - uv0[i0].x, s2 = uv0[i2].x - uv0[i0].x;
                float t1 = uv0[i1].y - uv0[i0].y, t2 = uv0[i2].y - uv0[i0].y;
                float d = s1 * t2 - s2 * t1;
                float r = Mathf.Abs(d) < 1e-12f ? 0f : 1f / d;
                var sdir = (e1 * t2 - e2 * t1) * r;
                var tdir = (e2 * s1 - e1 * s2) * r;
                foreach (var k in new[] { i0, i1, i2 })
                {
                    tan[k] += sdir;
                    bit[k] += tdir;
                }
            }
            var result = new Vector4[verts.Length];
            for (int i = 0; i < result.Length; i++)
            {
                var n = i < norms.Length ? norms[i] : Vector3.up;
                var tg = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
                if (tg == Vector3.zero)
                {
                    tg = Vector3.Cross(n, Mathf.Abs(n.x) < 0.9f ? Vector3.right : Vector3.forward).normalized;
                }
                float w = Vector3.Dot(Vector3.Cross(n, tg), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(tg.x, tg.y, tg.z, w);
            }
            tans = result;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            var tg = new List<Vector4>();
            var c = new List<Color>();
            var bw = new List<BoneWeight>();
            var u = new List<Vector4>[8];
            var s = new List<int[]>();
            var merged = new List<int>();
            bool hasN = false, hasT = false, hasC = false, hasW = false;
            var hasU = new bool[8];
            foreach (var ci in combine)
            {
                if (ci.mesh == null)
                {
                    continue;
                }
                hasN |= ci.mesh.norms.Length > 0;
                hasT |= ci.mesh.tans.Length > 0;
                hasC |= ci.mesh.cols.Length > 0;
                hasW |= ci.mesh.weights.Length > 0;
                for (int k = 0; k < 8; k++)
                {
                    hasU[k] |= ci.mesh.uvs[k] != null && ci.mesh.uvs[k].Length > 0;
                }
            }
            for (int k = 0; k < 8; k++)
            {
                u[k] = new List<Vector4>();
            }
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null)
                {
                    continue;
                }
                var mat = useMatrices ? ci.transform : Matrix4x4.identity;
                var nmat = mat.inverse.transpose;
                int baseV = v.Count, count = m.verts.Length;
                for (int i = 0; i < count; i++)
                {
                    v.Add(mat.MultiplyPoint3x4(m.verts[i]));
                    if (hasN)
                    {
                        n.Add(i < m.norms.Length ? nmat.MultiplyVector(m.norms[i]).normalized : Vector3.zero);
                    }
                    if (hasT)
                    {
                        var t4 = i < m.tans.Length ? m.tans[i] : new Vector4(1f, 0f, 0f, 1f);
                        var t3 = mat.MultiplyVector(new Vector3(t4.x, t4.y, t4.z)).normalized;
                        tg.Add(new Vector4(t3.x, t3.y, t3.z, t4.w));
                    }
                    if (hasC)
                    {
                        c.Add(i < m.cols.Length ? m.cols[i] : Color.white);
                    }
                    if (hasW)
                    {
                        bw.Add(i < m.weights.Length ? m.weights[i] : new BoneWeight());
                    }
                    for (int k = 0; k < 8; k++)
                    {
                        if (hasU[k])
                        {
                            var src = m.uvs[k];
                            u[k].Add(src != null && i < src.Length ? src[i] : Vector4.zero);
                        }
                    }
                }
                int sub = Mathf.Clamp(ci.subMeshIndex, 0, m.subs.Length - 1);
                var tris = (int[])m.subs[sub].Clone();
                for (int i = 0; i < tris.Length; i++)
                {
                    tris[i] += baseV;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(tris);
                }
                else
                {
                    s.Add(tris);
                }
            }
            Clear();
            verts = v.ToArray();
            norms = n.ToArray();
            tans = tg.ToArray();
            cols = c.ToArray();
            weights = bw.ToArray();
            for (int k = 0; k < 8; k++)
            {
                uvs[k] = hasU[k] ? u[k].ToArray() : null;
            }
            subs = mergeSubMeshes || s.Count == 0 ? new[] { merged.ToArray() } : s.ToArray();
            if (verts.Length > 65535)
            {
                indexFormat = IndexFormat.UInt32;
            }
            RecalculateBounds();
        }
    }

    public class MeshFilter : Component
    {
        Mesh instance;

        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !ReferenceEquals(instance, sharedMesh))
                {
                    instance = Object.Instantiate(sharedMesh);
                    sharedMesh = instance;
                }
                return sharedMesh;
            }
            set
            {
                instance = value;
                sharedMesh = value;
            }
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }
}
