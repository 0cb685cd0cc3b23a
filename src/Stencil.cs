/*
 * Each frame, publishes the sun's forward direction as BgSundir and draws this mesh with an
 * Unlit/ShadowMesh material, nudged 0.001 along it, also in edit mode.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class Stencil : MonoBehaviour
{
    public Transform Sun;
    private Material shd;
    private Mesh smesh;
    void Awake()
    {
        shd = new Material(Shader.Find("Unlit/ShadowMesh"));
        smesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
    }

    void Update()
    {
        Shader.SetGlobalVector("BgSundir", Sun.forward);
        Graphics.DrawMesh(smesh, transform.position+Sun.forward*0.001f, transform.rotation, shd, 0);
    }
}
