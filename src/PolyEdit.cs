/*
 * Edit-mode tool for deleting triangles from a copy of the object's mesh. LateUpdate clones the
 * MeshFilter's mesh into mesh and keeps the source in Original. While EditMesh is on, it builds
 * one small child gizmo object per triangle at that triangle's centre. Deleting gizmos by hand, or
 * through the box in HollowMeshSettings, removes the matching triangles and pushes the old index
 * array onto a bounded undo stack. Restore puts Original back on the filter, and SaveMesh with
 * ConfirmSave writes the edited data into Original.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class PolyEdit : MonoBehaviour {
    public float GizmoSize = 0.1f;
    public bool EditMesh;
    public bool UndoDelete;

    public bool DeleteAllInBoundary;

    public bool Restore;

    [System.Serializable]
    public class HollowMOut
    {
        public Vector3 CenterOffset;
        public Vector3 Scale;
        public bool DeleteAll;

    }

    public HollowMOut HollowMeshSettings;


    public Mesh mesh;
    public Mesh Original;
    /// <summary>
    /// One transform per triangle, in triangle order; a destroyed entry marks its triangle for
    /// removal.
    /// </summary>
    [HideInInspector] public List<Transform> TriEdit;
	[HideInInspector] public List<int> TriDelete;
    public SkinnedMeshRenderer OptimizeRender;
    [HideInInspector]
    public List<UndoSave> Undos;
    bool UpdateVerts;
    [System.Serializable]
    public class UndoSave
    {
        /// <summary>
        /// The triangle index array as it was before one deletion.
        /// </summary>
        public int[] LastTris;
    }

    public int TriangleCount;
    public int NormCount;
    public int VertCount;
    // Use this for initialization
    void Start () {
		// In play mode the component turns itself off, so the editing only runs in the editor.
		if(Application.isPlaying)
		{
			enabled = false;
		}
	}

	void LateUpdate () {
        if(mesh)
        {
            TriangleCount = mesh.triangles.Length/3;                
            if(OptimizeRender)OptimizeRender.sharedMesh = mesh;
            if (Undos == null)
            {
                Undos = new List<UndoSave>();
            }
            // Restores the newest saved index array; UpdateVerts makes the edit pass rebuild the
            // gizmos so they match the restored triangles.
            if (UndoDelete)
            {
                UndoDelete = false;
                if(Undos.Count > 0)
                {
                    UpdateVerts = true;    
                    mesh.triangles = Undos[Undos.Count-1].LastTris;
                    Undos.RemoveAt(Undos.Count - 1);
                }
            }
        }
        if(TriEdit == null)
        {
            TriEdit = new List<Transform>();
        }
		if (TriDelete == null)
		{
			TriDelete = new List<int>();
		}
		// Runs on the first pass and after Restore clears mesh; the filter's mesh is cloned so
		// edits go to the clone while Original keeps the source.
		if (!mesh)
        {
            if (gameObject.GetComponent<MeshFilter>() != null)
            {
                Original = gameObject.GetComponent<MeshFilter>().sharedMesh;
                mesh = Mesh.Instantiate(gameObject.GetComponent<MeshFilter>().sharedMesh);
                gameObject.GetComponent<MeshFilter>().sharedMesh = mesh;
                
            }
        }
        if (mesh != null)
        {
            if (EditMesh)
            {
                if (UpdateVerts)
                {
                    UpdateVerts = false;
                    for (int i = 0; i < TriEdit.Count; i++)
                    {
                        DestroyImmediate(TriEdit[i].gameObject);
                    }
                    TriEdit.Clear();
                }
                // Gizmos are rebuilt only when none exist; each sits at its triangle's centroid,
                // e.g. local corners (0,0,0), (3,0,0), (0,3,0) give (1,1,0) before TransformPoint.
                if (TriEdit.Count <= 0)
                {
                    int[] t = mesh.triangles;
                    Vector3[] v = mesh.vertices;

                    Vector3 pos;
                    int index = 0;

                    Vector3 Scl = new Vector3(GizmoSize, GizmoSize, GizmoSize);
                    for (int i = 0; i < t.Length / 3; i++)
                    {
                        index = (i * 3);
                        // Gizmo order must match triangle order.
                        if (index + 2 < t.Length)
                        {
                            GameObject p = new GameObject("VERT");
                            pos = transform.TransformPoint((v[t[index]] + v[t[index + 1]] + v[t[index + 2]]) / 3);

                            p.AddComponent<DrawCubeGizmo>();
                            p.transform.position = pos;
                            p.transform.localScale = Scl;
                            p.transform.parent = transform;
                            TriEdit.Add(p.transform);

                        }
                    }

                }

                if(DeleteAllInBoundary)
                {
                    DeleteAllInBoundary = false;
                    Vector3 pos = new Vector3();

                    // The box is centred on the object's position plus CenterOffset, with Scale as
                    // its full size, so each half-extent is Scale * 0.5; the object's rotation is
                    // not applied to it.
                    Vector3 Center = transform.position + HollowMeshSettings.CenterOffset;
                    Vector3 normal = new Vector3();
                    int count = 0;
                    int normbounds = mesh.triangles.Length-1;

                    int[] tris = mesh.triangles;
                    Vector3[] norms = mesh.normals;

                    int i2 = 0;
                    for (int i = 0; i < TriEdit.Count; i++)
                    {
						pos = TriEdit[i].position;
                        if (
                        pos.x < Center.x + HollowMeshSettings.Scale.x * 0.5f && 
                        pos.x > Center.x - HollowMeshSettings.Scale.x * 0.5f &&
                        pos.z > Center.z - HollowMeshSettings.Scale.z * 0.5f &&
                        pos.z < Center.z + HollowMeshSettings.Scale.z * 0.5f &&
                        pos.y < Center.y + HollowMeshSettings.Scale.y * 0.5f &&
                        pos.y > Center.y - HollowMeshSettings.Scale.y * 0.5f)
                        {

                            // DeleteAll removes every gizmo inside the box; otherwise a triangle
                            // goes only if its averaged world normal points toward the box centre.
                            if (HollowMeshSettings.DeleteAll)
                            {
                                DestroyImmediate(TriEdit[i].gameObject);
                                count++;
                            }
                            else
                            {
                                i2 = i * 3;
                                // The face normal is the average of the three vertex normals, each
                                // moved to world space, then normalised.
                                if(i2 < normbounds)
                                {
                                normal = transform.TransformDirection(norms[tris[i2]]);
                                for(int k = 1; k < 3; k++)
                                {
                                    normal += transform.TransformDirection(norms[tris[i2+k]]);
                                }
                                normal *= 0.33333f;
                                normal = normal.normalized;
                                    //only the faces turned towards the center
                                    if (Vector3.Dot((Center - pos).normalized, normal) > 0)
                                    {
                                        DestroyImmediate(TriEdit[i].gameObject);
                                        count++;
                                    }
                                }
                            }
                        }
                    }
                    Debug.Log("Triangles deleted: " + count);
                }


                // Destroyed gizmos compare equal to null. Each index is recorded against the
                // already shortened list, and the triangles are removed in the same order, so both
                // stay aligned. For example, if gizmos 2 and 3 are destroyed, 2 is recorded twice
                // and two RemoveRange(6, 3) calls drop both triangles.
                TriDelete.Clear();
                for (int i = 0; i < TriEdit.Count; i++)
                {
                    if (TriEdit[i] == null)
                    {
                        TriDelete.Add(i);
                        TriEdit.RemoveAt(i);
                        i--;
                    }
                }
                if (TriDelete.Count > 0)
                {
                    // The current triangles are saved before removal; past 12 entries the oldest
                    // undo is dropped.
                    Undos.Add(new UndoSave());
                    Undos[Undos.Count - 1].LastTris = mesh.triangles;
                    if (Undos.Count > 12)
                    {
                        Undos.RemoveAt(0);
                    }
                    List<int> tris = new List<int>(mesh.triangles);
                    for (int i = 0; i < TriDelete.Count; i++)
                    {
                        tris.RemoveRange(TriDelete[i] * 3, 3);
                    }
                    mesh.triangles = tris.ToArray();
                }
            }
            else
            {
                // Leaving edit mode destroys all gizmos.
                if (TriEdit.Count > 0)
                {
                    for (int i = 0; i < TriEdit.Count; i++)
                    {
                        DestroyImmediate(TriEdit[i].gameObject);
                    }
                    TriEdit.Clear();
                }
            }
            // Also leaves edit mode and clears the gizmos; setting mesh to null makes the next
            // pass clone Original again.
            if (Restore)
            {
                Restore = false;
                EditMesh = false;
                        for (int i = 0; i < TriEdit.Count; i++)
                        {
                            DestroyImmediate(TriEdit[i].gameObject);
                        }
                        TriEdit.Clear();

                gameObject.GetComponent<MeshFilter>().sharedMesh = Original;
                mesh = null;


            }
        }
        // Both flags must be set; Original's vertices, normals, uv and triangles are overwritten
        // with the edited mesh.
        if(SaveMesh && ConfirmSave)
        {
            ConfirmSave = false;
            SaveMesh = false;
            Original.vertices = mesh.vertices;
            Original.normals = mesh.normals;
            Original.uv = mesh.uv;
            Original.triangles = mesh.triangles;
            
        }
    }
    public bool SaveMesh;
    public bool ConfirmSave;
    /// <summary>
    /// Draws the deletion box in blue while editing.
    /// </summary>
    private void OnDrawGizmos()
    {
        if(EditMesh)
        {
      Gizmos.color = Color.blue;
      Gizmos.DrawCube(transform.position+ HollowMeshSettings.CenterOffset, HollowMeshSettings.Scale);
        }
    }

}
