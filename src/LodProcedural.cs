/*
 * Builds a character's level-of-detail chain once, at load, from a list of per-level settings.
 * Awake scales each level's distance by the character's collision width and rebuilds the LOD array
 * through AddLods when its length differs from the settings list. It then filters each mesh level
 * with RemoveSmallMeshes and simplifies what remains toward a triangle goal with CrunchMesh. Thin
 * meshes are swapped for a textured plane made by ObToSprite, which takes a camera snapshot from
 * CreateSpriteTexture, while low-poly-human and sprite levels get instantiated prefabs.
 * SeparateSubmeshes and CreateMeshFromSubmesh split one skinned mesh into one renderer per
 * submesh.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using UnityMeshSimplifier;
using UnityEngine.UI;
 

public class LodProcedural : MonoBehaviour {



	/// <summary>
	/// Prefab references and a scale multiplier shared by every generated level; ScaleMult is
	/// applied to the low-poly human and to the sprite material's scl value when both are spawned
	/// in the same pass.
	/// </summary>
	[System.Serializable]
	public class OtherSettings
	{
		public GameObject SpriteOb;
		public bool Humanoid;
		public GameObject LowPolyHuman;
		public  object Clone()
		{
			// MemberwiseClone is a shallow copy, so the clone shares the same GameObject
			// references.
			return this.MemberwiseClone();
		}
		public float ScaleMult=1;
	}
	public OtherSettings otherSettings;

	/// <summary>
	/// One entry per target level, indexed in step with the character's LOD array; Distance is the
	/// level's maximum render distance and is multiplied by character size in Awake.
	/// </summary>
	[System.Serializable]
	public class LodSettings
	{
		public int GoalTris;
		public float Distance;
		/// <summary>
		/// Summed in Awake as index count / 3 over the level's renderers, added on top of whatever
		/// value was serialized.
		/// </summary>
		public int CurrentTris;
		/// <summary>
		/// Holds the level's triangle total after simplification, recomputed from zero at the end
		/// of Awake.
		/// </summary>
		public int TrisAfter;
		public SkinnedMeshRenderer[] Rends;
		public bool UseLowPolyDude;
		public bool IsSprite;
		/// <summary>
		/// Set by AddLods so a sprite object is instantiated at most once for a level, even when
		/// both it and the level before it ask for one.
		/// </summary>
		[HideInInspector] public bool SpriteGenerated;

		public  object Clone()
		{
			return this.MemberwiseClone();
		}
	}
	public List<LodSettings> LodToGenerate;
	public GameObject PlanePrefab;

	CharacterSetup3 cs;
	/// <summary>
	/// Becomes true once a low-poly human exists; after that a sprite level doesn't spawn another.
	/// </summary>
	bool spawnedlow = false;
	/// <summary>
	/// When true, RemoveSmallMeshes reads each mesh's RenderPriority from allmesh to widen the
	/// removal threshold.
	/// </summary>
	bool HasPriority;
	CharacterModSetup cm;
	float size;

	List<List<CharacterModSetup.Priority>> Pri;

	List<SkinnedMeshRenderer> tsm;
	List<CharacterModSetup.Priority> lastpri;
	/// <summary>
	/// Mod meshes that have both a renderer and a mesh, kept in the order RemoveSmallMeshes indexes
	/// by renderer position.
	/// </summary>
	List<CharacterModSetup.MeshProps> allmesh;
	Vector3 face;
	public void Awake()
	{
		//LOD settings just get you from your current assigned lods to some goal parameter
		//so just call once, at load

		cs = gameObject.GetComponent<CharacterSetup3>();
		// Nothing is generated if the component starts disabled or the object has no
		// CharacterSetup3.
		if (enabled)
		{
			if (cs != null)
			{
				cm = gameObject.GetComponent<CharacterModSetup>();
				// If the mod doesn't allow the ultra-low-poly human, those levels become ordinary
				// mesh levels with a 150-triangle goal.
				if (!cm.UseUltraLowPolyHumanLod)
				{
					for (int i = 0; i < LodToGenerate.Count; i++)
					{
						if (LodToGenerate[i].UseLowPolyDude)
						{
							LodToGenerate[i].UseLowPolyDude = false;
							LodToGenerate[i].GoalTris = 150;
						}
					}
				}


				// Twice the collision width but never below 1, so distances only grow: a width of
				// 1.2 gives 2.4, turning a 40 distance into 96.
				size = Mathf.Max(1, cm.collisionSettings.CollisionWidth * 2f);
				if (size > 1.45f)
				{
					Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!-----------------------adjusting distance " + transform.name);
				}
				for (int i = 0; i < LodToGenerate.Count; i++)
				{
					LodToGenerate[i].Distance *= size;
				}
				allmesh = new List<CharacterModSetup.MeshProps>();
				for (int i = 0; i < cm.AllMeshes.Length; i++)
				{

					if (cm.AllMeshes[i].Skinned == null)
					{
						Debug.Log("............................This mesh skinned mesh is null "+i);
						continue;
					}
					if (cm.AllMeshes[i].Skinned.sharedMesh == null)
					{
						Debug.Log("....................................This mesh needs to be removed? " + i);
						continue;
					}
					allmesh.Add(cm.AllMeshes[i]);
				}
				if (cm != null)
				{
					HasPriority = true;
				}
				Pri = new List<List<CharacterModSetup.Priority>>();
				{
					Pri.Add(new List<CharacterModSetup.Priority>());
				}
				var Fact = 1f;
				// Every renderer of the first existing level is switched on before the levels are
				// rebuilt or filtered.
				for (int i = 0; i < cs.MeshData.Lods[0].SkinnedMeshes.Length; i++)
				{
                    cs.MeshData.Lods[0].SkinnedMeshes[i].enabled = true;

                }
                // The LOD array is rebuilt only when its length differs from the settings list;
                // otherwise the existing levels are kept and only filtered and simplified.
                if (cs.MeshData.Lods.Length != LodToGenerate.Count)
				{
					AddLods();
				}
				// Filtering uses each level's MinRenderDist as the distance for the size
				// threshold, and skips low-poly-human and sprite levels because their renderers
				// come from prefabs.
				for (int j = 0; j < LodToGenerate.Count; j++)
				{
					if (!LodToGenerate[j].UseLowPolyDude)
					{
						if (!LodToGenerate[j].IsSprite)
						{
							cs.MeshData.Lods[j].SkinnedMeshes = RemoveSmallMeshes(cs.MeshData.Lods[j].SkinnedMeshes, cs.MeshData.Lods[j].MinRenderDist, j);
						}
					}
				}
				for (int i = 0; i < LodToGenerate.Count; i++)
				{
					if (!LodToGenerate[i].UseLowPolyDude)
					{
						if (!LodToGenerate[i].IsSprite)
						{
							// Rends comes from the LOD array when that index exists; otherwise the
							// serialized Rends are used as they are.
							if (i < cs.MeshData.Lods.Length)
							{
								LodToGenerate[i].Rends = cs.MeshData.Lods[i].SkinnedMeshes;
							}
							for (int j = 0; j < LodToGenerate[i].Rends.Length; j++)
							{
								LodToGenerate[i].CurrentTris += LodToGenerate[i].Rends[j].sharedMesh.triangles.Length / 3;

							}
							// Example: 6000 current and a 1500 goal give a factor of 0.25, so each
							// mesh with more than 20 triangle indices is asked to keep a quarter
							// of its triangles; smaller meshes stay untouched.
							if (LodToGenerate[i].CurrentTris > LodToGenerate[i].GoalTris)
							{
								Fact = (float)LodToGenerate[i].GoalTris /(float) LodToGenerate[i].CurrentTris;
								for (int j = 0; j < LodToGenerate[i].Rends.Length; j++)
								{
									if (LodToGenerate[i].Rends[j].sharedMesh.triangles.Length > 20)
									{
										LodToGenerate[i].Rends[j].sharedMesh = CrunchMesh(LodToGenerate[i].Rends[j].sharedMesh, Fact);
										LodToGenerate[i].TrisAfter += LodToGenerate[i].Rends[j].sharedMesh.triangles.Length / 3;
									}

								}
								// If the first pass still misses the goal, each mesh gets up to
								// two more passes. These compare the mesh's triangle count
								// against GoalTris, and reuse the ratio from
								// the original total.
								if (LodToGenerate[i].TrisAfter > LodToGenerate[i].GoalTris)
								{
									int tnums = 0;
                                    LodToGenerate[i].TrisAfter = 0;
									var secondcrunch = 0;
									for (int j = 0; j < LodToGenerate[i].Rends.Length; j++)
									{
										secondcrunch = 0;
										for (int x = 0; x < 2; x++) {
											tnums = LodToGenerate[i].Rends[j].sharedMesh.triangles.Length;
											if (tnums > 20)
											{
												// tnums counts indices, so tnums / 3 is this one
												// mesh's triangle count, checked against the whole
												// level's goal.
												if (tnums / 3 > LodToGenerate[i].GoalTris)
												{
													secondcrunch++;
												
													Fact = (float)LodToGenerate[i].GoalTris / (float)LodToGenerate[i].CurrentTris;
													LodToGenerate[i].Rends[j].sharedMesh = CrunchMesh(LodToGenerate[i].Rends[j].sharedMesh, Fact);
													LodToGenerate[i].TrisAfter += LodToGenerate[i].Rends[j].sharedMesh.triangles.Length / 3;
												}
											}
										}
										
									}
									if (secondcrunch > 0)
									{
										// secondcrunch restarts for each renderer and tnums keeps
										// the index count last read, so the log reports the final
										// renderer checked.
										Debug.Log("!!!!!!!!Model too high " + tnums+" iterations: "+secondcrunch);
									}
								}
                                // Cleared so the loop below recomputes the final total from
                                // scratch, whether or not the extra passes ran.
                                LodToGenerate[i].TrisAfter = 0;
                            }
                            for (int j = 0; j < LodToGenerate[i].Rends.Length; j++)
							{
									LodToGenerate[i].TrisAfter += LodToGenerate[i].Rends[j].sharedMesh.triangles.Length / 3;

								}
						}
					}
				}
			}
		}
	}
    /// <summary>
    /// Returns null and creates nothing when there is no renderer or only one submesh. Each new
    /// object is a sibling at the parent's origin, not at the source's own local pose, and gets the
    /// source's bones and root bone so skinning matches the bindposes copied in
    /// CreateMeshFromSubmesh. sharedMaterials needs an entry for every submesh, since material i is
    /// indexed directly. The source object is left in place.
    /// </summary>
    public GameObject[] SeparateSubmeshes(GameObject sourceObject)
    {
        // Get the SkinnedMeshRenderer from the source object
        SkinnedMeshRenderer sourceRenderer = sourceObject.GetComponent<SkinnedMeshRenderer>();
        if (sourceRenderer == null)
        {
            Debug.LogWarning("No SkinnedMeshRenderer found on the source object.");
            return null;
        }

        // Get the sharedMesh and materials
        Mesh sharedMesh = sourceRenderer.sharedMesh;
        Material[] materials = sourceRenderer.sharedMaterials;

        // Validate mesh
        if (sharedMesh == null || sharedMesh.subMeshCount <= 1)
        {
            Debug.LogWarning("No sub-meshes found to separate.");
            return null;
        }

        // List to store the created child objects
        List<GameObject> separatedObjects = new List<GameObject>();

        // Iterate through submeshes
        for (int i = 0; i < sharedMesh.subMeshCount; i++)
        {
            // Create a new child GameObject
            GameObject newChild = new GameObject(string.Format("Submesh {0}", i), typeof(SkinnedMeshRenderer));

            // Set the child object to be a sibling of the source
            newChild.transform.SetParent(sourceObject.transform.parent, false);
            newChild.transform.localPosition = Vector3.zero;
            newChild.transform.localRotation = Quaternion.identity;
            newChild.transform.localScale = Vector3.one;

            // Assign the submesh geometry to the child object's SkinnedMeshRenderer
            SkinnedMeshRenderer newRenderer = newChild.GetComponent<SkinnedMeshRenderer>();
            Mesh newMesh = CreateMeshFromSubmesh(sharedMesh, i);
            newRenderer.sharedMesh = newMesh;

            // Assign the corresponding material
            newRenderer.sharedMaterials = new Material[] { materials[i] };

            // Copy bone and rootBone settings
            newRenderer.bones = sourceRenderer.bones;
            newRenderer.rootBone = sourceRenderer.rootBone;

            // Add the new object to the list
            separatedObjects.Add(newChild);
        }

        // Return the created objects as an array
        return separatedObjects.ToArray();
    }

    // Helper function to create a new mesh from a specific submesh
    private Mesh CreateMeshFromSubmesh(Mesh sourceMesh, int submeshIndex)
    {
        // Returns null for an index outside the submesh range.
        if (submeshIndex < 0 || submeshIndex >= sourceMesh.subMeshCount)
        {
            Debug.LogError("Invalid submesh index.");
            return null;
        }

        // Create a new mesh
        Mesh newMesh = new Mesh();
        
		// More than 150000 indices switches the new mesh to 32-bit indices, since the default
		// 16-bit format addresses at most 65535 vertices.
		if (sourceMesh.triangles.Length > 150000)
		{
			newMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
		}
		// Extract the triangles for the target submesh
		int[] submeshTriangles = sourceMesh.GetTriangles(submeshIndex);

        // Get a HashSet to track unique vertex indices
        HashSet<int> usedVertexIndices = new HashSet<int>(submeshTriangles);

        // Create arrays to hold the reduced vertex attributes
        int[] vertexIndexRemap = new int[sourceMesh.vertexCount]; // Map old vertex indices to new ones
        // uv, normals, tangents and bone weights are indexed like vertices below, so the source
        // mesh has to carry every one of these channels.
        Vector3[] sourceVertices = sourceMesh.vertices;
        Vector2[] sourceUV = sourceMesh.uv;
        Vector3[] sourceNormals = sourceMesh.normals;
        Vector4[] sourceTangents = sourceMesh.tangents;
        BoneWeight[] sourceBoneWeights = sourceMesh.boneWeights;

        // Temporary arrays for the new vertex data
        Vector3[] newVertices = new Vector3[usedVertexIndices.Count];
        Vector2[] newUV = new Vector2[usedVertexIndices.Count];
        Vector3[] newNormals = new Vector3[usedVertexIndices.Count];
        Vector4[] newTangents = new Vector4[usedVertexIndices.Count];
        BoneWeight[] newBoneWeights = new BoneWeight[usedVertexIndices.Count];

        // Create the new mapping and populate the reduced vertex arrays
        int newIndex = 0;
        foreach (int index in usedVertexIndices)
        {
            vertexIndexRemap[index] = newIndex; // Map the old index to the new index
            newVertices[newIndex] = sourceVertices[index];
            newUV[newIndex] = sourceUV[index];
            newNormals[newIndex] = sourceNormals[index];
            newTangents[newIndex] = sourceTangents[index];
            newBoneWeights[newIndex] = sourceBoneWeights[index];
            newIndex++;
        }

        // Remap the triangles to use the new vertex indices
        int[] remappedTriangles = new int[submeshTriangles.Length];
        // Example: if the set yields 4, 9, 7 first, a source triangle (4, 9, 7) becomes (0, 1, 2)
        // in the compacted arrays.
        for (int i = 0; i < submeshTriangles.Length; i++)
        {
            remappedTriangles[i] = vertexIndexRemap[submeshTriangles[i]];
        }

        // Set the mesh data
        newMesh.vertices = newVertices;
        newMesh.uv = newUV;
        newMesh.normals = newNormals;
        newMesh.tangents = newTangents;
        newMesh.boneWeights = newBoneWeights;
        newMesh.triangles = remappedTriangles; // Set triangles last to avoid invalid topology

        // Assign bindposes and recalculate bounds
        newMesh.bindposes = sourceMesh.bindposes;
        newMesh.RecalculateBounds();

        return newMesh;
    }

    public float MeshSizeMult=1;
    /// <summary>
    /// Filters one level's renderers by world-space bound extents against a threshold of 0.8% of
    /// the distance times MeshSizeMult; distance 100 and multiplier 1 give 0.8. A renderer with
    /// exactly one axis under it, fewer than three bones and more than 20 triangle indices is
    /// treated as flat and replaced by a sprite plane. Any other renderer is dropped when two or
    /// more axes fall below 0.4 × threshold × its priority factor, and kept otherwise.
    /// </summary>
    SkinnedMeshRenderer[] RemoveSmallMeshes(SkinnedMeshRenderer[] sm,float Distance,int lod)
	{
		tsm = new List<SkinnedMeshRenderer>();
		var thr = Distance * 0.008f;

		thr *= MeshSizeMult;

		Debug.Log("Threshold for distance "+Distance+" is "+thr);
		int count = 0;
		var offtoremove = 1f;

		for (int i = 0; i < sm.Length; i++)
			{ 
			offtoremove = 1;
			// Priority None multiplies the second threshold by 100 and Low by 5: with a threshold
			// of 0.8, None drops meshes under 32 on two axes and Low under 1.6, against 0.32 for
			// the rest.
			if (HasPriority)
			{
				// allmesh holds the mod's meshes less those without a renderer or mesh, so it lines
				// up with the LOD's renderer array.
				if (allmesh[i].RenderPriority == CharacterModSetup.Priority.None)
				{
					offtoremove=100;
					Debug.Log("priority is low, culling.. ");
				}
				if (allmesh[i].RenderPriority == CharacterModSetup.Priority.Low)
				{
					offtoremove = 5;
				}
			}
				count = 0;
				if (sm[i].bounds.extents.x < thr)
				{
						count++;
				}
				if (sm[i].bounds.extents.y < thr)
				{
						count++;
				}
				if (sm[i].bounds.extents.z < thr)
				{
						count++;
				}
				if (count == 1 && sm[i].bones.Length<3 && sm[i].sharedMesh.triangles.Length>20)
				{
					Debug.Log("Creating Sprite for "+sm[i].transform.name);
					tsm.Add(  ObToSprite(sm[i]));

				}
				else
				{
					//add the low priority count
					count = 0;
					if (sm[i].bounds.extents.x < thr*.4f*offtoremove)
					{
						count++;
					}
					if (sm[i].bounds.extents.y < thr*.4f*offtoremove)
					{
						count++;
					}
					if (sm[i].bounds.extents.z < thr * .4f * offtoremove)
					{
						count++;
					}
					if(count>=2)
					{
					Debug.Log("model too small "+sm[i].transform.name+" "+sm[i].localBounds.extents.x+", "+ sm[i].localBounds.extents.y + ", " + sm[i].localBounds.extents.z);
					continue;
					}
				tsm.Add(sm[i]);
				}
		}
		return tsm.ToArray();
	}




	/// <summary>
	/// Places a plane prefab at the world-space center of the renderer's local bounds, faces it by
	/// the smallest local bounds axis, and scales it to 13.5 times the largest world bound size.
	/// The plane gets a skinned renderer using the prefab's MeshFilter mesh, so PlanePrefab needs
	/// one, plus a new material holding a snapshot from CreateSpriteTexture. The source renderer
	/// isn't destroyed; the caller only leaves it out of the level's list.
	/// </summary>
	SkinnedMeshRenderer ObToSprite(SkinnedMeshRenderer from)
	{
		GameObject plane = Instantiate(PlanePrefab, from.transform.parent);
		plane.transform.position = from.transform.position + (from.transform.rotation * from.localBounds.center);
		var size = from.localBounds.size.x;
		face = from.transform.forward;
		var d  = 0;
		// Strict comparisons keep the earlier axis on ties: local sizes (0.1, 0.1, 2) pick x, so d
		// stays 0.
		if (from.localBounds.size.y < size)
		{
			d = 1;
			size = from.localBounds.size.y;
			face = from.transform.up;
		}
			if (from.localBounds.size.z < size)
		{
			d = 2;
			size = from.localBounds.size.z;
			face = from.transform.forward;
		}

		if (d == 0)
		{
			plane.transform.rotation = Quaternion.LookRotation(from.transform.forward, from.transform.up);
		}
		if (d == 1)
		{
			plane.transform.rotation = Quaternion.LookRotation(from.transform.forward, from.transform.right);
		}

		if (d == 2)
		{
			plane.transform.rotation = Quaternion.LookRotation(from.transform.right, from.transform.up);
		}
		var size2 = from.bounds.size.x;
		size2 = Mathf.Max(size2, from.bounds.size.y);
		size2 = Mathf.Max(size2, from.bounds.size.z);
		// Siz keeps the unscaled largest size for the camera framing; the 13.5 factor applies only
		// to the plane's scale.
		var Siz = size2;
		size2 *= 13.5f;
		// The plane is detached before localScale is set, so the scale is in world units, and
		// reattaching through the parent property keeps that world size.
		plane.transform.parent = null;
		plane.transform.localScale = new Vector3(size2, size2, size2);
		plane.transform.parent = from.transform.parent;
		plane.transform.parent = from.transform.parent;
		var t = CreateSpriteTexture(from, plane.transform.forward,plane.transform.rotation,Siz);

		var skin = plane.AddComponent<SkinnedMeshRenderer>();
		skin.sharedMesh = plane.GetComponent<MeshFilter>().sharedMesh;
		var mat = new Material(Shader.Find("TELVOTRO Shaders/TELVOTROStandardSkinned"));
		skin.sharedMaterial = mat;
		mat.SetFloat("bonedist", 0f);
		mat.EnableKeyword("_Cut");
		mat.mainTexture = t;
		return skin;
	}
	Camera spc;
	/// <summary>
	/// Shared by all instances: one 128×128 target without a depth buffer, created on first use and
	/// then reused.
	/// </summary>
	static RenderTexture rendt;
	Color bcol;
	/// <summary>
	/// Renders a duplicate of the renderer's object once into a 128×128 mipmapped texture, using a
	/// temporary orthographic camera whose half-height is Size / 2 and whose far plane is 3 × Size.
	/// The camera sits behind the copy and a quarter Size above it, rolled 90 degrees, and clears
	/// to fully transparent grey. The camera object is destroyed at the end.
	/// </summary>
	Texture2D CreateSpriteTexture(SkinnedMeshRenderer rend, Vector3 Dir, Quaternion Rotation,float Size)
	{
		Texture2D texturefinal = new Texture2D(128, 128, TextureFormat.ARGB32, true);
		GameObject cgo = new GameObject("spcam");
		spc = cgo.AddComponent<Camera>();
		spc.orthographic = true;
		spc.orthographicSize = Size * .5f;
		spc.enabled = false;
		var trans = Instantiate(rend.gameObject);
		// A random far-off spot keeps the copy's surroundings out of the camera view.
		trans.transform.position = new Vector3(Random.value*2000, -999, Random.value*999);
		trans.transform.rotation = Quaternion.identity;
		spc.transform.position = trans.transform.position + rend.localBounds.center*.5f;
		spc.transform.position -= spc.transform.forward * Size;
		spc.transform.position += spc.transform.up * Size * .25f;
		spc.transform.eulerAngles = new Vector3(spc.transform.eulerAngles.x, spc.transform.eulerAngles.y, spc.transform.eulerAngles.z + 90);
		// The copy is parented to the camera so that destroying the camera object also removes it.
		trans.transform.parent = spc.transform;
		bcol = Color.grey;
		bcol.a = 0;
		spc.backgroundColor = bcol;
		spc.clearFlags = CameraClearFlags.SolidColor;
		spc.farClipPlane = Size * 3;
		if (rendt == null)
		{
			rendt = new RenderTexture(128, 128, 0);
		}

		// ReadPixels copies from the active render texture, so rendt has to be active before the
		// read.
		RenderTexture.active = rendt;
		spc.targetTexture = rendt;
		spc.Render();
		texturefinal.ReadPixels(new Rect(0, 0, 128, 128), 0, 0, true);
		texturefinal.Apply();
		spc.targetTexture = null;
		Destroy(cgo);
		return texturefinal;
	}



	/// <summary>
	/// Builds a new LOD array with one level per settings entry and stores it in the character's
	/// data at the end. Plain levels reuse the existing level at that index with its MaxRenderDist
	/// updated, or, past the existing levels, clone the last existing level's renderer objects.
	/// Low-poly-human and sprite levels get instantiated prefabs scaled by collision height.
	/// MinRenderDist is read from the previous settings entry, so index 0 has to be a plain
	/// existing level.
	/// </summary>
	void AddLods()
	{
		//make the LOD setup near, medium, far, cull, shadow distances "default" and try to default put lower lods out
		CharacterSetup3.Lod[] Lods = new CharacterSetup3.Lod[LodToGenerate.Count];
		for (int i = 0; i < Lods.Length; i++)
		{
			if (Lods[i] == null)
			{
				Lods[i] = new CharacterSetup3.Lod();
			}
			if (LodToGenerate[i].UseLowPolyDude || LodToGenerate[i].IsSprite)
			{
			
				// AddSprite is set when the next entry is a sprite level, so a low-poly level also
				// builds that sprite level's object, written at ind = i + 1.
				var AddSprite = false;
				GameObject spriteo = null;
				if (
					i < LodToGenerate.Count - 1)
				{
					if (LodToGenerate[i + 1].IsSprite)
					{ AddSprite = true; }
				}
				var ind = i;
				if (!LodToGenerate[i].IsSprite &AddSprite)
				{
					ind = i + 1;
				}
				if (AddSprite || (LodToGenerate[i].IsSprite && !LodToGenerate[ind].SpriteGenerated))
				{
					
					if (!LodToGenerate[ind].SpriteGenerated)
					{
					LodToGenerate[ind].SpriteGenerated = true;
					spriteo = Instantiate(otherSettings.SpriteOb);
					//make it a child of the parent
					spriteo.transform.position = transform.position;
					spriteo.transform.rotation = transform.rotation;
					spriteo.transform.parent = transform;
					var charmod = gameObject.GetComponent < CharacterModSetup >();
					// 0.55 times the collision height, never below 1: a height of 3 gives a scale
					// of 1.65.
					var Scl = Mathf.Max(1, charmod.collisionSettings.CollisionHeight * .55f);
					
						spriteo.transform.localScale *= Scl;
					SkinnedMeshRenderer[] Rnd = spriteo.GetComponentsInChildren<SkinnedMeshRenderer>();
					
					var m = Rnd[0].materials;
					Rnd[0].materials = m;
					if (Lods[ind] == null)
					{
						Lods[ind] = new CharacterSetup3.Lod();
					}
					Lods[ind].ExcludeMaterials = new int[0];
					Debug.Log("...............................................assigning sprite meshes "+ind+Rnd[0].name);
						Lods[ind].SkinnedMeshes = Rnd;
					
						Lods[ind].MaxRenderDist = LodToGenerate[ind].Distance;
						}
					if (AddSprite)
					{
						// The low-poly level fades out, and the sprite starts at the low-poly
						// level's own Distance, since ind - 1 is i here.
						Lods[i].FadeOutFinalLod = true;
						
						Lods[ind].MinRenderDist =  LodToGenerate[ind - 1].Distance;
					}
					else
					{
						if(LodToGenerate[i].IsSprite)
						{
							// A sprite level that wasn't built ahead fades out the level before it
							// instead.
							Lods[i - 1].FadeOutFinalLod = true;
						}
						else
						{
							Lods[ind].MinRenderDist = LodToGenerate[i-1].Distance - 50;
						}
					}

				}
				// Every low-poly level gets its own human; a sprite level spawns one only if none
				// exists yet.
				if (!LodToGenerate[i].IsSprite || !spawnedlow)
				{
					GameObject ob = Instantiate(otherSettings.LowPolyHuman);
					// The copy stays inactive until its renderers are gathered, with inactive
					// children included.
					ob.SetActive(false);
					//make it a child of the parent
					ob.transform.position = transform.position;
					ob.transform.rotation = transform.rotation;
					ob.transform.parent = transform;
					var charmod = gameObject.GetComponent<CharacterModSetup>();
					var Scl = Mathf.Max(1, charmod.collisionSettings.CollisionHeight*.55f);
					
					ob.transform.localScale *= Scl;
					SkinnedMeshRenderer[] Rnd = ob.GetComponentsInChildren<SkinnedMeshRenderer>(true);
					for (int j = 0; j < Rnd.Length; j++)
					{
						
						
						var m=Rnd[j].materials;
						Rnd[j].materials = m;
					}
					ob.SetActive(true);
					// When the sprite object was made in this same pass, the human and the
					// sprite's scl are scaled by ScaleMult, and the GenerateLowTex on the first
					// renderer gets the sprite as Billboard before its Awake is called directly.
					if (AddSprite||!spawnedlow)
					{
						if (spriteo != null)
						{
						
							ob.transform.localScale = ob.transform.localScale * otherSettings.ScaleMult;
							var scl = spriteo.GetComponent<SkinnedMeshRenderer>().sharedMaterial.GetFloat("scl");
							// material returns this renderer's own copy, so only this sprite's scl
							// changes, not the shared material's.
							spriteo.GetComponent<SkinnedMeshRenderer>().material.SetFloat("scl", scl*otherSettings.ScaleMult);
							Rnd[0].GetComponent<GenerateLowTex>().Billboard = spriteo.GetComponent<SkinnedMeshRenderer>();
							Rnd[0].GetComponent<GenerateLowTex>().enabled = true;
							Rnd[0].GetComponent<GenerateLowTex>().Awake();
						}
					}
					if (!LodToGenerate[i].IsSprite)
					{

						Lods[i].ExcludeMaterials = new int[0];
						Debug.Log("...............................................assigning low meshes " + i);
						Lods[i].SkinnedMeshes = Rnd;
						Lods[i].MaxRenderDist = LodToGenerate[i].Distance;
						Lods[i].MinRenderDist = LodToGenerate[i-1].Distance;
						for (int k = 0; k < Lods[i].SkinnedMeshes.Length; k++)
						{
							for (int j = 0; j < Lods[i].SkinnedMeshes[k].materials.Length; j++)
							{
								Lods[i].SkinnedMeshes[k].materials[j] = Lods[i].SkinnedMeshes[k].materials[j];
							}
						}

						// The human's Animator goes in OtherAnimators slot 0, making a one-element
						// array when it's null or empty; with several low-poly levels the last one
						// spawned wins.
						if (cs.MeshData.OtherAnimators == null)
						{
							cs.MeshData.OtherAnimators = new Animator[1];
						}
						if (cs.MeshData.OtherAnimators.Length == 0)
						{
							cs.MeshData.OtherAnimators = new Animator[1];
						}
						cs.MeshData.OtherAnimators[0] = ob.GetComponent<Animator>();
					}
						spawnedlow = true;
				}
			}

			else
			{

				if (i < cs.MeshData.Lods.Length)
				{
					Lods[i] = cs.MeshData.Lods[i];

					Lods[i].MaxRenderDist = LodToGenerate[i].Distance;
				}
				else
				{
					// Levels past the existing ones clone each renderer object of the last
					// existing level under the same parent and at the same local pose.
					SkinnedMeshRenderer[] r = new SkinnedMeshRenderer[cs.MeshData.Lods[cs.MeshData.Lods.Length - 1].SkinnedMeshes.Length];
					for (int j = 0; j < r.Length; j++)
					{
						var newmeshes = Instantiate(cs.MeshData.Lods[cs.MeshData.Lods.Length - 1].SkinnedMeshes[j].gameObject, cs.MeshData.Lods[cs.MeshData.Lods.Length - 1].SkinnedMeshes[j].transform.parent);
						newmeshes.transform.localPosition = cs.MeshData.Lods[cs.MeshData.Lods.Length - 1].SkinnedMeshes[j].transform.localPosition;
						newmeshes.transform.localRotation = cs.MeshData.Lods[cs.MeshData.Lods.Length - 1].SkinnedMeshes[j].transform.localRotation;
						r[j] = newmeshes.GetComponent<SkinnedMeshRenderer>();

					}
					
					Lods[i].ExcludeMaterials = new int[0];
					Lods[i].MaxRenderDist = LodToGenerate[i].Distance;
					Lods[i].SkinnedMeshes = r;
					Lods[i].MinRenderDist = LodToGenerate[i - 1].Distance;
				}
				
			}


		}
		//find a low polycount lod with the highest max render dist so it doesnt get culled by light
		{
			var m_Distance = -9f;
			var oi = 0;
			for (int i = 0; i < Lods.Length; i++)
			{
				if (Lods[i].TotalTris <= 2000)
				{
					if (Lods[i].MaxRenderDist > m_Distance)
					{
						oi = i;
						m_Distance = Lods[i].MaxRenderDist;
					}
				}
			}
			oi = 2;
			// Level 2 is always flagged as the shadow caster, so the array needs at least three
			// levels.
			Lods[oi].ShadowCaster = true;
		}
		
		// Assigned last, so throughout the loop cs.MeshData.Lods still holds the old levels used
		// as sources.
		cs.MeshData.Lods = Lods;
	}
	void Update()
	{
	}

		/// <summary>
		/// amount is the fraction of triangles the simplifier aims to keep, so 0.25 targets about a
		/// quarter; the result comes back as a Mesh from ToMesh.
		/// </summary>
		public Mesh CrunchMesh(Mesh highmesh, float amount)
		{
			var meshSimplifier = new MeshSimplifier();
			meshSimplifier.Initialize(highmesh);
			meshSimplifier.SimplifyMesh(amount);
			// 'ToMesh' gives you the final mesh with applied changes.
			return meshSimplifier.ToMesh();
			}



	}
