using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LodManager : MonoBehaviour
{
	public bool StopLodProcess;

	public bool StopRender;

	public bool DisableThreading;

	/// <summary>
	/// Shared by all instances; each Awake replaces both lists, dropping anything registered before
	/// it.
	/// </summary>
	public static List<LodObject> AllLods;

	public static List<CubeLod2> AllCubes;

	private Bounds bnd;

	private bool DoingStuff;

	private Vector3 campos;

	private System.Threading.Thread stuff;

	private bool startstuff;

	private float camspeed;

	private Vector3 lastcam;

	private float tst;

	private bool setmats;

	private int cntr;

	public float CrossFadeDistance = 15f;

    private void Awake()
	{
		this.setmats = true;
		// This box is replaced each LateUpdate by one around the camera. Until then it is centered
		// at the origin with extents of 99999.
		this.bnd = new Bounds(new Vector3(0f, 999f, 0f), new Vector3(4000f, 4000f, 4000f));
		this.bnd.extents = new Vector3(99999f, 99999f, 99999f);
		this.bnd.center = Vector3.zero;
		LodManager.AllLods = new List<LodObject>();
		LodManager.AllCubes = new List<CubeLod2>();
		this.DoingStuff = true;
		// Lets Update start the worker thread once, on the first frame AllLods has entries.
		this.startstuff = true;
		// Global shader float read by cross-fading materials; OnDestroy sets it back to 0.
		Shader.SetGlobalFloat("bgfadedistance", this.CrossFadeDistance);
	}

    private void OnDestroy()
	{
		this.DoingStuff = false;
		Shader.SetGlobalFloat("bgfadedistance", 0f);
	}

    private void LateUpdate()
	{
		// camspeed eases toward the frame's speed. Example: a 0.5-unit move in 0.02 s targets 25
		// units/s, and the lerp factor is min(1, 0.08) = 0.08. Below 0.001 units of movement it
		// eases toward 0 instead.
		this.tst = Vector3.Distance(this.lastcam, Camera.main.transform.position);
		if (this.tst < 0.001f)
		{
			this.tst = 0f;
			if (this.camspeed > 0.001f)
			{
				this.camspeed = Mathf.Lerp(this.camspeed, 0f, Mathf.Min(1f, Time.deltaTime * 4f));
			}
		}
		else
		{
			this.camspeed = Mathf.Lerp(this.camspeed, this.tst * (1f / Time.deltaTime), Mathf.Min(1f, Time.deltaTime * 4f));
		}
		this.lastcam = Camera.main.transform.position;
		// DrawMeshInstancedIndirect culls against these bounds. They are a 4000-unit cube centered
		// one unit above the camera.
		this.bnd = new Bounds(Camera.main.transform.position + Vector3.up, new Vector3(4000f, 4000f, 4000f));
		// Read by the worker thread in DoProcessing.
		this.campos = Camera.main.transform.position;
		Shader.SetGlobalFloat("bgfadedistance", this.CrossFadeDistance + Mathf.Min(10f, this.camspeed));
		Shader.SetGlobalFloat("bgfadedistance", this.CrossFadeDistance);
	}

	/// <summary>
	/// Writes the cube's start distance into the fdst property of every shared material on the
	/// object's renderers, so all renderers using those material assets see the value.
	/// </summary>
	public static void SetMats(LodObject myprops)
	{
		for (int i = 0; i < myprops.AllRenderers.Length; i++)
		{
			for (int j = 0; j < myprops.AllRenderers[i].sharedMaterials.Length; j++)
			{
				myprops.AllRenderers[i].sharedMaterials[j].SetFloat("fdst", myprops.CubeLod.CubeLodStartRenderDistance);
			}
		}
	}

    private void Update()
	{
		// LOD work begins only on the eleventh Update call, when cntr first exceeds 10.
		this.cntr++;
		if (this.setmats)
		{
			this.setmats = false;
		}
		if (!this.StopLodProcess && this.cntr > 10)
		{
			if (LodManager.AllLods.Count > 0 && this.startstuff)
			{
				this.DoingStuff = true;
				this.startstuff = false;
				this.stuff = new System.Threading.Thread(new System.Threading.ThreadStart(this.DoProcessing));
				this.stuff.Start();
			}
			// Clearing DoingStuff first makes DoProcessing do exactly one pass here. A running
			// worker thread also sees the cleared flag and ends after its current pass.
			if (this.DisableThreading)
			{
				this.DoingStuff = false;
				this.DoProcessing();
			}
			// Acts only on objects the worker flagged. The flag is cleared only when the cube
			// state flips, so while it stays set the full-renderer and Lod checks below repeat on
			// later frames.
			for (int i = 0; i < LodManager.AllLods.Count; i++)
			{
				if (LodManager.AllLods[i].ChangerenderState && LodManager.AllLods[i].CubeLod != null)
				{
					// Beyond CubeLodStartRenderDistance the object's matrix joins the cube's
					// instance list, and back inside it the same value is removed. Remove matches
					// by value, so MyMatrix must not change between the add and the remove.
					if (LodManager.AllLods[i].CameraDistance > LodManager.AllLods[i].CubeLod.CubeLodStartRenderDistance)
					{
						if (!LodManager.AllLods[i].RenderingCube)
						{
							LodManager.AllLods[i].ChangerenderState = false;
							LodManager.AllLods[i].RenderingCube = true;
							LodManager.AllLods[i].CubeLod.AllRenders.Add(LodManager.AllLods[i].MyMatrix);
						}
					}
					else if (LodManager.AllLods[i].RenderingCube)
					{
						LodManager.AllLods[i].ChangerenderState = false;
						LodManager.AllLods[i].RenderingCube = false;
						LodManager.AllLods[i].CubeLod.AllRenders.Remove(LodManager.AllLods[i].MyMatrix);
					}
					// Full renderers stay on until the distance exceeds start distance plus
					// OverLap plus CrossFadeDistance, so cube and full mesh both draw in between.
					// Example: start 100, OverLap 10 and fade 15 give the cube from 100 and the
					// full mesh up to 125.
					if (LodManager.AllLods[i].CameraDistance < LodManager.AllLods[i].CubeLod.CubeLodStartRenderDistance + LodManager.AllLods[i].CubeLod.OverLap + this.CrossFadeDistance)
					{
						if (!LodManager.AllLods[i].RenderingFull)
						{
							LodManager.AllLods[i].RenderingFull = true;
							for (int j = 0; j < LodManager.AllLods[i].AllRenderers.Length; j++)
							{
								LodManager.AllLods[i].AllRenderers[j].enabled = true;
							}
						}
					}
					else if (LodManager.AllLods[i].RenderingFull)
					{
						LodManager.AllLods[i].RenderingFull = false;
						for (int k = 0; k < LodManager.AllLods[i].AllRenderers.Length; k++)
						{
							LodManager.AllLods[i].AllRenderers[k].enabled = false;
						}
					}
					if (LodManager.AllLods[i].HasLods)
					{
						this.ChangeLods(LodManager.AllLods[i]);
					}
				}
				else if (LodManager.AllLods[i].ChangerenderState && LodManager.AllLods[i].HasLods)
				{
					this.ChangeLods(LodManager.AllLods[i]);
				}
			}
		}
		if (!this.StopRender)
		{
			for (int l = 0; l < LodManager.AllCubes.Count; l++)
			{
				// The same sum as the full-renderer cutoff; CheckLods uses it as a cap on each
				// Lod's MaxDistance.
				LodManager.AllCubes[l].MaxDrawDistance = LodManager.AllCubes[l].CubeLodStartRenderDistance + LodManager.AllCubes[l].OverLap + this.CrossFadeDistance;
				if (LodManager.AllCubes[l].AllRenders.Count > 0)
				{
					if (!LodManager.AllCubes[l].LodMat.enableInstancing)
					{
						LodManager.AllCubes[l].LodMat.enableInstancing = true;
					}
					if (LodManager.AllCubes[l].MatBuff != null)
					{
						LodManager.AllCubes[l].MatBuff.Dispose();
					}
					LodManager.AllCubes[l].MatBuff = new ComputeBuffer(LodManager.AllCubes[l].AllRenders.Count, 64);
					LodManager.AllCubes[l].MatBuff.SetData(LodManager.AllCubes[l].AllRenders);
					// Index 1 of the indirect draw arguments is the instance count, and it is the
					// only entry written here.
					LodManager.AllCubes[l].args[1] = (uint)LodManager.AllCubes[l].AllRenders.Count;
					LodManager.AllCubes[l].ArgBuff.SetData(LodManager.AllCubes[l].args);
					// The instance matrices reach LodMat's shader under the name positionBuffer.
					LodManager.AllCubes[l].LodMat.SetBuffer("positionBuffer", LodManager.AllCubes[l].MatBuff);
					Graphics.DrawMeshInstancedIndirect(LodManager.AllCubes[l].GeneratedMesh, 0, LodManager.AllCubes[l].LodMat, this.bnd, LodManager.AllCubes[l].ArgBuff);
				}
			}
		}
		// The worker's do-while finishes its pass and exits; startstuff lets Update start a fresh
		// thread once StopLodProcess is cleared.
		if (this.StopLodProcess && this.stuff != null && this.stuff.IsAlive)
		{
			this.DoingStuff = false;
			this.startstuff = true;
		}
	}

	/// <summary>
	/// First caps each Lod's MaxDistance at the cube's MaxDrawDistance. It then raises
	/// ChangerenderState when an entry's band disagrees with its NowRendering flag, and it never
	/// clears the flag. The bounds are exclusive, so a distance exactly equal to MinDistance or
	/// MaxDistance triggers neither branch.
	/// </summary>
	private void CheckLods(LodObject lod)
	{
		for (int i = 0; i < lod.Lods.Length; i++)
		{
			if (lod.CubeLod != null)
			{
				lod.Lods[i].MaxDistance = Mathf.Min(lod.CubeLod.MaxDrawDistance, lod.Lods[i].MaxDistance);
			}
			if (!lod.Lods[i].NowRendering)
			{
				if (lod.CameraDistance < lod.Lods[i].MaxDistance && lod.CameraDistance > lod.Lods[i].MinDistance)
				{
					lod.ChangerenderState = true;
				}
			}
			else if (lod.CameraDistance > lod.Lods[i].MaxDistance || lod.CameraDistance < lod.Lods[i].MinDistance)
			{
				lod.ChangerenderState = true;
			}
		}
	}

	/// <summary>
	/// Uses the same bands as CheckLods, turning an entry's renderers on when the distance enters
	/// (MinDistance, MaxDistance) and off when it leaves. Entries with overlapping bands can be on
	/// together.
	/// </summary>
	private void ChangeLods(LodObject lod)
	{
		for (int i = 0; i < lod.Lods.Length; i++)
		{
			if (!lod.Lods[i].NowRendering)
			{
				if (lod.CameraDistance < lod.Lods[i].MaxDistance && lod.CameraDistance > lod.Lods[i].MinDistance)
				{
					lod.Lods[i].NowRendering = true;
					for (int j = 0; j < lod.Lods[i].Renderers.Length; j++)
					{
						lod.Lods[i].Renderers[j].enabled = true;
					}
				}
			}
			else if (lod.CameraDistance > lod.Lods[i].MaxDistance || lod.CameraDistance < lod.Lods[i].MinDistance)
			{
				lod.Lods[i].NowRendering = false;
				for (int k = 0; k < lod.Lods[i].Renderers.Length; k++)
				{
					lod.Lods[i].Renderers[k].enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Runs on a background thread and loops until DoingStuff is false (one pass when it already
	/// is), reading campos as written by LateUpdate.
	/// </summary>
	private void DoProcessing()
	{
		// Only raises flags and reads fields; all renderer and list changes happen in Update on
		// the main thread.
		do
		{
			for (int i = 0; i < LodManager.AllLods.Count; i++)
			{
				// Straight-line distance; for example, campos (0,0,0) and MyPos (30,0,40) give 50.
				LodManager.AllLods[i].CameraDistance = Vector3.Distance(this.campos, LodManager.AllLods[i].MyPos);
				if (LodManager.AllLods[i].HasLods)
				{
					this.CheckLods(LodManager.AllLods[i]);
				}
				if (LodManager.AllLods[i].CubeLod != null)
				{
					if (LodManager.AllLods[i].CameraDistance > LodManager.AllLods[i].CubeLod.CubeLodStartRenderDistance)
					{
						if (!LodManager.AllLods[i].RenderingCube)
						{
							LodManager.AllLods[i].ChangerenderState = true;
						}
					}
					else if (LodManager.AllLods[i].RenderingCube)
					{
						LodManager.AllLods[i].ChangerenderState = true;
					}
					if (LodManager.AllLods[i].CameraDistance < LodManager.AllLods[i].CubeLod.CubeLodStartRenderDistance + LodManager.AllLods[i].CubeLod.OverLap + this.CrossFadeDistance)
					{
						if (!LodManager.AllLods[i].RenderingFull)
						{
							LodManager.AllLods[i].ChangerenderState = true;
						}
					}
					else if (LodManager.AllLods[i].RenderingFull)
					{
						LodManager.AllLods[i].ChangerenderState = true;
					}
				}
			}
		}
		while (this.DoingStuff);
	}

	private void SetCubeRenderState(bool RenderCube, LodObject Object)
	{
		Object.ChangerenderState = false;
		Object.RenderingCube = RenderCube;
		if (RenderCube)
		{
			Object.CubeLod.AllRenders.Add(Object.MyMatrix);
			for (int i = 0; i < Object.AllRenderers.Length; i++)
			{
				Object.AllRenderers[i].enabled = false;
			}
		}
		else
		{
			Object.CubeLod.AllRenders.Remove(Object.MyMatrix);
			for (int j = 0; j < Object.AllRenderers.Length; j++)
			{
				Object.AllRenderers[j].enabled = true;
			}
		}
	}
}
