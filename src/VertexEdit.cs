/*
 * Edit-mode vertex editor: while EditVertex is on outside play mode, it creates one small cube
 * child per distinct vertex position. Every frame it copies each cube's local position back into
 * all mesh vertices that cube stands for. Vertices within 0.01 world units of a stored point share
 * its cube, so dragging one cube moves every vertex at that seam. Turning EditVertex off destroys
 * the cubes and clears the list, and the next enable rebuilds them from the mesh as it is then.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class VertexEdit : MonoBehaviour
{
    public bool EditVertex;
    public float VertSize = 0.05f;
    public Mesh genmesh;
    public List<Transform> cubepoints;
    public List<int> cubepointids;

    [System.Serializable]
    public class EditVert {
        public Transform CubeSelect;
        public List<int> cubeids;
    }
    public List<EditVert> VertsEdit;

    public ModelProps mp;
    void Awake()
    {
        // In play mode the component switches itself off, so editing happens only in the editor.
        if (Application.isPlaying) {
            enabled = false;
        }
        mp = gameObject.GetComponent<ModelProps>();
    }


    void Update()
    {
        if (EditVertex && !Application.isPlaying) {
            if (mp) {
                mp.UpdateVertNow = true;
            }


            if (VertsEdit == null) {
                VertsEdit = new List<EditVert>();
            }
            if (VertsEdit.Count <= 0) {

                cubepoints = new List<Transform>();
                cubepointids = new List<int>();
                VertsEdit = new List<EditVert>();
                // Without ModelProps the mesh is cloned, so edits leave the shared asset alone;
                // with ModelProps the shared mesh is edited in place. genmesh is kept between
                // rebuilds, so later passes reuse it.
                if (genmesh == null) {
                    if (mp == null) {
                        genmesh = Instantiate(gameObject.GetComponent<MeshFilter>().sharedMesh);
                        gameObject.GetComponent<MeshFilter>().mesh = genmesh;
                    } else {

                        genmesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
                    }
                }


                List<Vector3> inserted = new List<Vector3>();

                // inserted and VertsEdit grow together, so index y matches in both lists. The scan
                // keeps going after a match, so a vertex near several stored points joins each of
                // them.
                for (int i = 0; i < genmesh.vertexCount; i++) {
                    if (inserted.Count <= 0) {
                        inserted.Add(transform.TransformPoint(genmesh.vertices[i]));
                        GameObject cb = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        cb.transform.localScale = new Vector3(VertSize, VertSize, VertSize);
                        cb.transform.position = transform.TransformPoint(genmesh.vertices[i]);
                        cb.transform.parent = transform;

                        EditVert ed = new EditVert();
                        ed.CubeSelect = cb.transform;
                        ed.cubeids = new List<int>();
                        ed.cubeids.Add(i);
                        VertsEdit.Add(ed);
                    } else {
                        bool exist = false;
                        for (int y = 0; y < VertsEdit.Count; y++) {
                            if (Vector3.Distance(inserted[y], transform.TransformPoint(genmesh.vertices[i])) < 0.01f) {
                                exist = true;
                                VertsEdit[y].cubeids.Add(i);
                                continue;
                            }
                        }
                        if (!exist) {
                            inserted.Add(transform.TransformPoint(genmesh.vertices[i]));
                            GameObject cb = GameObject.CreatePrimitive(PrimitiveType.Cube);
                            cb.transform.localScale = new Vector3(VertSize, VertSize, VertSize);
                            cb.transform.position = transform.TransformPoint(genmesh.vertices[i]);
                            cb.transform.parent = transform;

                            EditVert ed = new EditVert();
                            ed.CubeSelect = cb.transform;
                            ed.cubeids = new List<int>();
                            ed.cubeids.Add(i);
                            VertsEdit.Add(ed);
                        }
                    }
                }
            }




            if (VertsEdit != null) {
                // Cubes are children of this transform, so their localPosition is already in the
                // mesh's vertex space and can be written back directly.
                Vector3[] verts = new Vector3[genmesh.vertices.Length];
                for (int i = 0; i < verts.Length; i++) {
                    verts[i] = genmesh.vertices[i];
                }

                for (int i = 0; i < VertsEdit.Count; i++) {
                    for (int q = 0; q < VertsEdit[i].cubeids.Count; q++) {
                        verts[VertsEdit[i].cubeids[q]] = VertsEdit[i].CubeSelect.localPosition;
                    }
                }

                genmesh.vertices = verts;
                // Normals are recomputed after every write so shading follows the moved vertices.
                genmesh.RecalculateNormals();
            }
        } else {
            if (VertsEdit != null) {
                for (int i = 0; i < VertsEdit.Count; i++) {
                    // DestroyImmediate is used because Destroy cannot be called in edit mode.
                    DestroyImmediate(VertsEdit[i].CubeSelect.gameObject);
                }
                VertsEdit.Clear();
            }
        }
    }
}
