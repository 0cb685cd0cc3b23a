using System;
using UnityEngine;

[ExecuteInEditMode]
public class LodObject : MonoBehaviour
{
	public Renderer[] AllRenderers;

	public LodObject.Lod[] Lods;

	public CubeLod2 CubeLod;

	public string CubeLodName;

	public bool DrawCubeLod;

	[HideInInspector]
	public bool DrawingLod;

	[HideInInspector]
	public Matrix4x4 MyMatrix;

	[HideInInspector]
	public Vector3 MyPos;

	[HideInInspector]
	public bool RenderingCube;

	[HideInInspector]
	public bool RenderingFull;

	[HideInInspector]
	public float CameraDistance;

	[HideInInspector]
	public bool ChangerenderState;

	[HideInInspector]
	public bool HasLods;

	private float dstchk;

	private bool rnd;

	private Vector3 lstps;

	[HideInInspector]
	public bool BakeRenderEnable;

	private void OnEnable()
	{
		// With no linked cube but a name set, the object is handed to CubeLod2.findCubeLod.
		if (this.CubeLod == null && this.CubeLodName != "")
		{
			CubeLod2.findCubeLod(this);
		}
	}

	private void Start()
	{
		this.lstps = base.transform.position;
		if (Application.isPlaying)
		{
			if (this.CubeLod != null)
			{
				this.CubeLod.GetClonedMaterials(ref this.AllRenderers);
			}
			// Fixed once here; LodManager runs Lod checks only when it is set.
			if (this.Lods.Length != 0)
			{
				this.HasLods = true;
			}
			this.RenderingFull = true;
			for (int i = 0; i < this.AllRenderers.Length; i++)
			{
				// A null renderer deactivates the GameObject, but the loop and the registration
				// below still run.
				if (this.AllRenderers[i] != null)
				{
					this.AllRenderers[i].enabled = true;
				}
				else
				{
					Debug.Log("MISSING RENDERERS!  This object will disable " + this.transform.name);
					base.gameObject.SetActive(false);
				}
			}
			// Taken once; LodManager uses this value both as the instance transform and as the key
			// for removing it from AllRenders.
			this.MyMatrix.SetTRS(base.transform.position, base.transform.rotation, base.transform.localScale);
			LodManager.AllLods.Add(this);
			this.MyPos = base.transform.position;
			if (this.CubeLod != null)
			{
				this.CubeLod.RendersUsing++;
			}
			// Disabling stops Update during play, so the editor preview code never runs there.
			base.enabled = false;
		}
	}

	private void Update()
	{
		if (!Application.isPlaying)
		{
			if (this.DrawCubeLod && !this.DrawingLod)
			{
				this.DrawingLod = true;
				for (int i = 0; i < this.AllRenderers.Length; i++)
				{
					this.AllRenderers[i].enabled = false;
				}
			}
			if (this.DrawingLod && this.CubeLod != null)
			{
				if (!this.DrawCubeLod)
				{
					this.DrawingLod = false;
					for (int j = 0; j < this.AllRenderers.Length; j++)
					{
						this.AllRenderers[j].enabled = true;
					}
				}
				else
				{
					if (AOBake.IsBaking)
					{
						// lstps holds the position of the last preview draw, so distance is
						// measured from there.
						if (Vector3.Distance(this.lstps, AOBake.BakePos) < 100f)
						{
							this.rnd = true;
						}
						else
						{
							this.rnd = false;
							if (this.BakeRenderEnable)
							{
								this.BakeRenderEnable = false;
								for (int k = 0; k < this.AllRenderers.Length; k++)
								{
									this.AllRenderers[k].enabled = false;
								}
							}
						}
					}
					else
					{
						this.rnd = true;
					}
					if (this.rnd)
					{
						if (AOBake.IsBaking)
						{
							if (this.AllRenderers.Length != 0 && !this.BakeRenderEnable)
							{
								this.BakeRenderEnable = true;
								for (int l = 0; l < this.AllRenderers.Length; l++)
								{
									this.AllRenderers[l].enabled = true;
								}
							}
						}
						else
						{
							if (this.BakeRenderEnable)
							{
								this.BakeRenderEnable = false;
								for (int m = 0; m < this.AllRenderers.Length; m++)
								{
									this.AllRenderers[m].enabled = false;
								}
							}
							// The preview follows the current transform each editor frame.
							this.lstps = base.transform.position;
							this.MyMatrix.SetTRS(this.lstps, base.transform.rotation, base.transform.localScale);
							Graphics.DrawMesh(this.CubeLod.GeneratedMesh, this.MyMatrix, this.CubeLod.LodMat, 0);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// One distance band. Its renderers are on while the camera distance lies strictly between
	/// MinDistance and MaxDistance, and NowRendering records that state for LodManager.
	/// </summary>
	[Serializable]
	public class Lod
	{
		[HideInInspector]
		public bool NowRendering;

		public Renderer[] Renderers;

		public float MinDistance;

		public float MaxDistance;
	}
}
