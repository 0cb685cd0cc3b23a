// Stand-in for part of the game engine (UnityEngine): the result of a physics query.
namespace UnityEngine
{
    public struct RaycastHit
    {
        private Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        public Collider collider { get => m_Collider; set => m_Collider = value; }
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        public Vector2 textureCoord
        {
            get
            {
                MeshCollider mc = m_Collider as MeshCollider;
                Mesh m = mc != null ? mc.sharedMesh : null;
                if (m == null || triangleIndex < 0) return Vector2.zero;
                Vector2[] uv = m.uv;
                int[] t = m.triangles;
                int i = triangleIndex * 3;
                if (uv.Length == 0 || i + 2 >= t.Length) return Vector2.zero;
                Vector3 b = barycentricCoordinate;
                return uv[t[i]] * b.x + uv[t[i + 1]] * b.y + uv[t[i + 2]] * b.z;
            }
        }
    }
}
