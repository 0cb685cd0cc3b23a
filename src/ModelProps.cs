/*
 * Holds per-object mesh and pose data for cutout editing, and Reset puts a mesh back on the
 * object. Reset acts only when mycub is set. It assigns VertexEdit's genmesh when that component
 * exists and has one, otherwise OriginalMesh. It then calls the cube's CheckForLodObjects, sets
 * IsReset and zeroes LastPos.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[ExecuteInEditMode]
public class ModelProps : MonoBehaviour
{
	public bool CutoutDepth;

	[HideInInspector]
	public Vector3 LastPos;

	[HideInInspector]
	public Quaternion LastRot;

	[HideInInspector]
	public Vector3 LastScale;

	public Mesh OriginalMesh;

	public Mesh EditedMesh;

	public float cutoutDistance = 0.4f;

	public CubeLod2 mycub;

	[HideInInspector]
	public bool JustStarted;

	[HideInInspector]
	public bool AlreadyCreated;

	public bool UpdateVertNow;

	[HideInInspector]
	public bool IsReset;

    private void OnEnable()
	{
	}

	/// <summary>
	/// Unity also calls Reset when the component is added or reset in the inspector.
	/// </summary>
	public void Reset()
	{
		if (this.mycub != null)
		{				
			if (base.gameObject.GetComponent<VertexEdit>() == null)
			{
				base.gameObject.GetComponent<MeshFilter>().sharedMesh = this.OriginalMesh;
			}
			else if (base.gameObject.GetComponent<VertexEdit>().genmesh != null)
			{
				base.gameObject.GetComponent<MeshFilter>().sharedMesh = base.gameObject.GetComponent<VertexEdit>().genmesh;
			}
			else
			{
				base.gameObject.GetComponent<MeshFilter>().sharedMesh = this.OriginalMesh;
			}			
			this.mycub.CheckForLodObjects();
			this.IsReset = true;
			this.LastPos = Vector3.zero;
		}
	}
}
