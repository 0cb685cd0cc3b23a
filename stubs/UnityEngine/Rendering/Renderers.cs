// Stand-in for part of the game engine (UnityEngine): renderers (mesh, skinned mesh) and their materials.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        readonly List<Material> instances = new List<Material>();
        MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        /// <summary>
        /// Unlike Unity, where this is true only while some camera can see the renderer, this stub
        /// reports the enabled flag, with no camera or culling check.
        /// </summary>
        public bool isVisible => enabled;

        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set => mats = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set
            {
                if (mats.Length == 0)
                {
                    mats = new Material[1];
                }
                mats[0] = value;
            }
        }

        Material Own(int i)
        {
            var m = mats[i];
            if (m != null && !instances.Contains(m))
            {
                m = new Material(m) { name = m.name + " (Instance)" };
                instances.Add(m);
                mats[i] = m;
            }
            return m;
        }

        public Material material
        {
            get => mats.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mats.Length; i++)
                {
                    Own(i);
                }
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }

        protected virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;

        protected virtual Bounds LocalBounds
        {
            get
            {
                var m = BoundsMesh;
                return m == null ? new Bounds() : m.bounds;
            }
        }

        public Bounds bounds
        {
            get
            {
                var b = LocalBounds;
                var mat = transform.localToWorldMatrix;
                var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                var max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var e = b.extents;
                    var corner = b.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    var w = mat.MultiplyPoint3x4(corner);
                    min = Vector3.Min(min, w);
                    max = Vector3.Max(max, w);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (block != null)
            {
                dest.CopyFrom(block);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Bounds? local;

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }

        protected override Mesh BoundsMesh => sharedMesh;

        public Bounds localBounds
        {
            get => local ?? (sharedMesh == null ? new Bounds() : sharedMesh.bounds);
            set => local = value;
        }

        protected override Bounds LocalBounds => localBounds;

        /// <summary>
        /// Unity bakes the current skinned pose with bone and blend shape deformation; this stub
        /// only copies the unposed shared mesh, ignoring bones and rootBone, or leaves the mesh
        /// empty when there is none.
        /// </summary>
        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
            if (sharedMesh != null)
            {
                mesh.CopyFrom(sharedMesh);
            }
        }
    }
}
