/*
 * Replaces this object's mesh with a simplified copy at the chosen quality, first on Start and
 * again whenever the quality value changes.
 */
using UnityEngine;
using UnityMeshSimplifier;

public class RemoteCrunch : MonoBehaviour
{
    float lastq;
    [Range(0, 1)]
    public float _quality = 0.5f;
    private MeshFilter _renderer;
    private Mesh _mesh;

    private void Start()
    {
        Crunch();
    }

    void Crunch()
    {
        _renderer = GetComponent<MeshFilter>();
        // Only the first mesh is cached, so every pass simplifies the source mesh rather than the
        // previous simplified result.
        if (_mesh == null) _mesh = _renderer.sharedMesh;

        MeshSimplifier x = new MeshSimplifier();

        x.Initialize(_mesh);
        x.SimplifyMesh(_quality);
        Mesh newmesh = x.ToMesh();

        _renderer.sharedMesh = newmesh;
    }

    void Update()
    {
        if (lastq != _quality)
        {
            lastq = _quality;
            Crunch();
        }
    }
}
