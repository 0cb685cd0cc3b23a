/*
 * Merges the meshes of all child renderers into one new child GameObject per distinct material,
 * driven by inspector toggles in edit mode. Setting CombineNow activates every child with a
 * MeshFilter and runs CombineAll. CombineAll destroys earlier combined objects, hides the source
 * renderers, groups each renderer's submeshes by shared material and builds one mesh per group.
 * Setting Restore re-enables every child renderer and destroys the objects listed in NewMeshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class MeshCombiner : MonoBehaviour
{
	public bool CombineNow;

	public bool Restore;

	public bool SaveMeshes;

	public string FolderPath;

	public string MeshName = "CombinedMesh";

	public int PreviousMeshCount;

	public int CombinedMeshCount;

	public Vector3 RotOffset;

	[HideInInspector]
	public List<GameObject> NewMeshes;

	private List<MeshCombiner.MatBased> MaterialObjects;

	private void Start()
	{
	}

	private void Update()
	{
		if (this.CombineNow)
		{
			MeshFilter[] filters = base.GetComponentsInChildren<MeshFilter>();
			for (int i = 0; i < filters.Length; i++)
			{
				// GetComponentsInChildren skips inactive objects by default, so children are
				// activated before CombineAll collects them.
				filters[i].gameObject.active = true;
			}
			this.CombineAll();
			this.CombineNow = false;
		}
		if (this.Restore)
		{
			Renderer[] renderers = base.GetComponentsInChildren<Renderer>();
			for (int j = 0; j < renderers.Length; j++)
			{
				renderers[j].enabled = true;
			}
			if (this.NewMeshes != null)
			{
				for (int k = 0; k < this.NewMeshes.Count; k++)
				{
					if (this.NewMeshes[k] != null)
					{
						UnityEngine.Object.DestroyImmediate(this.NewMeshes[k]);
					}
				}
			}
			this.CombinedMeshCount = this.PreviousMeshCount;
			this.Restore = false;
		}
	}

	private void CombineAll()
	{
		if (this.NewMeshes != null)
		{
			for (int p = 0; p < this.NewMeshes.Count; p++)
			{
				if (this.NewMeshes[p] != null)
				{
					UnityEngine.Object.DestroyImmediate(this.NewMeshes[p]);
				}
			}
		}
		this.NewMeshes = new List<GameObject>();
		this.PreviousMeshCount = 0;
		this.CombinedMeshCount = 0;
		this.MaterialObjects = new List<MeshCombiner.MatBased>();
		// The root is moved to the origin with no rotation so each child's localToWorldMatrix is
		// its pose relative to the root; the saved pose is put back at the end.
		Vector3 position = base.transform.position;
		Quaternion rotation = base.transform.rotation;
		base.transform.position = Vector3.zero;
		base.transform.rotation = Quaternion.identity;
		Renderer[] renderers = base.GetComponentsInChildren<Renderer>();
		MeshFilter[] filters = base.GetComponentsInChildren<MeshFilter>();
		// Refills filters so that filters[j] is the MeshFilter on renderers[j]'s object.
		for (int i = 0; i < renderers.Length; i++)
		{
			filters[i] = renderers[i].gameObject.GetComponent<MeshFilter>();
		}
		for (int j = 0; j < renderers.Length; j++)
		{
			renderers[j].enabled = false;
			for (int k = 0; k < renderers[j].sharedMaterials.Length; k++)
			{
				this.PreviousMeshCount++;
				bool foundGroup = false;
				// Groups are matched by material reference. A renderer using one material in two
				// slots adds two entries, one per submesh index.
				for (int l = 0; l < this.MaterialObjects.Count; l++)
				{
					if (this.MaterialObjects[l].mat == renderers[j].sharedMaterials[k])
					{
						this.MaterialObjects[l].Meshes.Add(filters[j]);
						this.MaterialObjects[l].SubMeshes.Add(k);
						foundGroup = true;
					}
				}
				if (!foundGroup)
				{
					this.MaterialObjects.Add(new MeshCombiner.MatBased());
					this.MaterialObjects[this.MaterialObjects.Count - 1].mat = renderers[j].sharedMaterials[k];
					this.MaterialObjects[this.MaterialObjects.Count - 1].Meshes = new List<MeshFilter>();
					this.MaterialObjects[this.MaterialObjects.Count - 1].Meshes.Add(filters[j]);
					this.MaterialObjects[this.MaterialObjects.Count - 1].SubMeshes = new List<int>();
					this.MaterialObjects[this.MaterialObjects.Count - 1].SubMeshes.Add(k);
				}
			}
		}
		for (int m = 0; m < this.MaterialObjects.Count; m++)
		{
			this.CombinedMeshCount++;
			// Example: two children sharing one material form one group with two entries, giving
			// one combined object.
			GameObject combined = new GameObject("CombinedMesh" + m);
			combined.transform.position = base.transform.position;
			combined.transform.parent = base.transform;
			combined.AddComponent<MeshRenderer>();
			combined.AddComponent<MeshFilter>();
			// Meshes and SubMeshes are parallel lists, so entry n pairs a filter with the submesh
			// drawn in the group's material.
			CombineInstance[] combineInstances = new CombineInstance[this.MaterialObjects[m].Meshes.Count];
			for (int n = 0; n < combineInstances.Length; n++)
			{
				combineInstances[n].mesh = this.MaterialObjects[m].Meshes[n].sharedMesh;
				combineInstances[n].subMeshIndex = this.MaterialObjects[m].SubMeshes[n];
				combineInstances[n].transform = this.MaterialObjects[m].Meshes[n].transform.localToWorldMatrix;
			}
			combined.transform.GetComponent<MeshFilter>().mesh = new Mesh();
			Mesh mesh = new Mesh();
			// mergeSubMeshes true folds everything into one submesh to match the single material
			// set below; Instantiate assigns a copy of the result.
			mesh.CombineMeshes(combineInstances, true);
			combined.transform.GetComponent<MeshFilter>().sharedMesh = UnityEngine.Object.Instantiate<Mesh>(mesh);
			combined.transform.GetComponent<Renderer>().sharedMaterial = this.MaterialObjects[m].mat;
			this.NewMeshes.Add(combined);
		}
		base.transform.position = position;
		base.transform.rotation = rotation;
	}

	/// <summary>
	/// Groups a list of mesh filters with a material array.
	/// </summary>
	public class Meshes
	{
		public List<MeshFilter> meshes;

		public Material[] mat;
	}

	/// <summary>
	/// One material group built by CombineAll: the shared material plus parallel lists of source
	/// filters and submesh indices.
	/// </summary>
	public class MatBased
	{
		public Material mat;

		public List<MeshFilter> Meshes;

		public List<int> SubMeshes;
	}
}
