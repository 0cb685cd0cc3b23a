/*
 * Caches this object's MeshFilter and shared mesh on Start and exposes a quality value clamped to
 * 0–1 in the inspector.
 */
using UnityEngine;
using UMS = UnityMeshSimplifier;

[ExecuteInEditMode]
public class OptimizeMesh : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField]
    private float _quality = 0.5f;
    private MeshFilter _renderer;
    private Mesh _mesh;

    private void Start()
    {
        _renderer = GetComponent<MeshFilter>();
        _mesh = _renderer.sharedMesh;
    }

}
