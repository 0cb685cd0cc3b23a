/*
 * Drives a screen-space lighting pipeline for the camera it sits on. It keeps an orthographic
 * shadow camera tracking the player and the sun, then builds world positions, shadows, softening
 * and final lighting as a chain of full-screen blits. OnEnable turns stored graphics settings into
 * Quality, the shadow layer mask and post-processing options. Update turns Quality into shadow
 * presets, renders the shadow map and pushes camera and sun data to the materials. OnRenderImage
 * lazily creates materials, render textures and the shadow camera, blits each pass and copies it
 * into WorldPos, ShadowDraw and ShadowDrawSoft before the final pass.
 */
using UnityEngine;

using System.Diagnostics;
using UnityEngine.PostProcessing;
using HorizonBasedAmbientOcclusion;

[ExecuteInEditMode]
public class UEBSTwoLighting : MonoBehaviour
{
	public bool UhdOptimize;

	public Texture2D CloudShadows;
	public Material SkyMat;
	public Vector2 CloudMoveDir;
	/// <summary>
	/// Grows by CloudMoveDir times deltaTime on every lit frame and is sent to ApplyLight as
	/// "cloudmove", so clouds scroll at CloudMoveDir units per second.
	/// </summary>
	Vector2 cloudpos;
	public Material ApplyLight;
	public Material SoftenLight;
	public Material FinalizeLight;
	public Material WorldPosMat;
	public ReflectionProbe MainProb;

	public AOBake AoMaps;

	[HideInInspector]
	public Material Col;
	public float CloudPower = 0.84f;

	public bool HalfScreen = false;

	public bool HalfWorldRes = true;
	/// <summary>
	/// Overwritten on every lit frame while HalfWorldRes is on: 2 when the output is taller than
	/// 1400 pixels, otherwise 1.
	/// </summary>
	public int ScaleDiv=2;

	public int Quality = 4;
	/// <summary>
	/// Static copy of Quality, refreshed in each Update so other scripts can read the current level
	/// without a reference to this component.
	/// </summary>
	public static int LightQuality = 4;
	/// <summary>
	/// OnEnable sets this to -1 so the first Update always applies the Quality preset; after that,
	/// presets are reapplied only when Quality changes.
	/// </summary>
	int LastQuality;

	public bool NoFog;
	public bool DisableAllLighting;
	public static bool Active;
	public static bool Awaked;
	/// <summary>
	/// Last seen DisableAllLighting value, so render textures are torn down once per switch to
	/// disabled rather than every frame.
	/// </summary>
	bool lastdis;

	public Color FogColor = Color.gray * 1.5f;
	public bool ShadowMaps = true;
	public bool ScreenSpaceShadows = true;

	public bool DistantShadows = true;


	public bool PostSoften = true;
	public bool ExtraPostSoften = true;

	public bool BounceLight = true;
	public bool Ao = true;

	/// <summary>
	/// Player position at the last shadow-camera re-anchor; moving more than 20 units from it
	/// forces a new anchor.
	/// </summary>
	Vector3 lstpos;

	public float SSSampleScale;
	public float ShadowSoftness;
	public LayerMask ShadowLayers;

	public float FogMult = 1.0f;

	public BGUEBSLight Sun;

	public RenderTexture WorldPos;
	public RenderTexture ShadowMap;
	public RenderTexture ShadowDraw;
	public RenderTexture ShadowDrawSoft;


	public ComputeShader BounceProcess;
	public bool DoBounce = false;
	public Camera ShadowCam;
	public Shader shad;

	public Texture2D noise;
	public Texture2D noiselow;

	public float ShadowRange = 60f;
	public int ShadowRes = 1024;
	Vector3 cfor;



	public Transform TestDirdist;


	public bool AutAdjustClippingPlanes = true;

	public float ResScale = 1f;

	float LastResScale;
	/// <summary>
	/// Snapping step for the shadow camera: 32 shadow-map texels in world units, set in Update and
	/// also read by OnRenderImage for "SoftMip".
	/// </summary>
	float texelsize;

	public static float CamHeight;

	Vector3 Camfor;
	/// <summary>
	/// Shadow camera target; it is assigned to the camera before being refined, so each refinement
	/// takes effect on the next Update.
	/// </summary>
	Vector3 newpos;
	void OnEnable()
	{


		// The random values come from UnityEngine.Random, so the dither pattern differs on every
		// enable.
		noise = new Texture2D(128, 128, TextureFormat.ARGB32, false);
		noiselow = new Texture2D(24, 24, TextureFormat.ARGB32, false);
        Color[] nval = new Color[128*128];

		for (int i = 0; i < nval.Length; i++)
		{
			nval[i] = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
		}
		noiselow.SetPixels(nval);
		noiselow.Apply();

		noise.SetPixels(nval);
		noise.Apply();

		LastQuality = -1;
		// Clamped to 0..4; a missing key reads as 0, which gives the lowest shadow preset and
		// drops layer 11 below.
		Quality = Mathf.Max(0, Mathf.Min(4, PlayerPrefs.GetInt("shadowsgraphics")));



		if (PlayerPrefs.GetInt("shadowsgraphics") <= 0)
		{
			// Clears bit 11 (value 2048) of the mask so objects on layer 11 cast no shadows at
			// level 0; higher levels set the same bit.
			ShadowLayers &= ~(1 << 11);
		}
		else
		{
			ShadowLayers |= 1 << 11;
		}




        // Levels 5 down to 0 step from full effects to all off; any other value leaves the profile
        // and HBAO as they are.
        int grph = PlayerPrefs.GetInt("postgraphics");
		PostProcessingBehaviour Post = gameObject.GetComponent<PostProcessingBehaviour>();
		if ( grph== 5)
		{
            Post.profile.antialiasing.enabled = true;
            // The antialiasing settings are read as a copy, so the edited preset takes effect only
            // when assigned back to the profile.
            var aaset = Post.profile.antialiasing.settings;
            aaset.fxaaSettings.preset = AntialiasingModel.FxaaPreset.Default;
            Post.profile.antialiasing.settings = aaset;
            Post.profile.motionBlur.enabled = true;
			Post.profile.bloom.enabled = true;
			Post.profile.vignette.enabled = true;
			gameObject.GetComponent<HBAO>().SetQuality(HBAO.Quality.High);
		}
		if (grph == 4)
		{
            Post.profile.antialiasing.enabled = true;
            var aaset = Post.profile.antialiasing.settings;
            aaset.fxaaSettings.preset = AntialiasingModel.FxaaPreset.Default;
            Post.profile.antialiasing.settings = aaset;
            Post.profile.motionBlur.enabled = true;
			Post.profile.bloom.enabled = true;
			Post.profile.vignette.enabled = true;
			gameObject.GetComponent<HBAO>().SetQuality(HBAO.Quality.Medium);
		}
		if (grph == 3)
		{
            Post.profile.antialiasing.enabled = true;
            var aaset = Post.profile.antialiasing.settings;
            aaset.fxaaSettings.preset = AntialiasingModel.FxaaPreset.Performance;
            Post.profile.antialiasing.settings = aaset;
            Post.profile.motionBlur.enabled = true;
			Post.profile.bloom.enabled = true;
			Post.profile.vignette.enabled = false;
			gameObject.GetComponent<HBAO>().SetQuality(HBAO.Quality.Low);

		}
		if (grph == 2)
		{
            Post.profile.antialiasing.enabled = true;
            var aaset = Post.profile.antialiasing.settings;
            aaset.fxaaSettings.preset = AntialiasingModel.FxaaPreset.ExtremePerformance;
			gameObject.GetComponent<HBAO>().SetQuality(HBAO.Quality.Lowest);
     		Post.profile.antialiasing.settings = aaset;
            Post.profile.motionBlur.enabled = false;
			Post.profile.bloom.enabled = true;
			Post.profile.vignette.enabled = false;

		}
		if (grph == 1)
		{
            gameObject.GetComponent<HBAO>().enabled = false;
            gameObject.GetComponent<HBAO>().SetQuality(HBAO.Quality.Lowest);
            gameObject.GetComponent<HBAO>().SetResolution(HBAO.Resolution.Half);
            Post.profile.antialiasing.enabled = false;
            Post.profile.motionBlur.enabled = false;
			Post.profile.bloom.enabled = true;
			Post.profile.vignette.enabled = false;

		}
		if (grph == 0)
		{
            gameObject.GetComponent<HBAO>().enabled = false;
            Post.profile.antialiasing.enabled = false;
            Post.profile.motionBlur.enabled = false;
			Post.profile.bloom.enabled = false;
			Post.profile.vignette.enabled = false;

		}





	}
	private void OnDestroy()
	{
		// Clears the static override so it does not outlive this component.
		SkyOverride = null;
	}
	private void OnDisable()
	{
		if (Application.isPlaying == true)
		{
			// Restores the sky rotation saved in Start; only in play mode, so editor disables
			// leave the material alone.
			SkyMat.SetFloat("_Rotation", strot);
		}










		if (WorldPos != null)
		{
			WorldPos.Release();
		}
		if (ShadowMap != null)
		{
			ShadowMap.Release();
		}
		if (ShadowDraw != null)
		{
			ShadowDraw.Release();
		}
		if (ShadowDrawSoft != null)
		{
			ShadowDrawSoft.Release();
		}
		// Destroying the textures makes the Unity null checks in OnRenderImage rebuild them at the
		// current size on the next lit frame.
		DestroyImmediate(WorldPos);
		DestroyImmediate(ShadowMap);
		DestroyImmediate(ShadowDraw);
		DestroyImmediate(ShadowDrawSoft);


        Active = false;
	}
	public bool ShowFPS;


	void Start()
	{
		// DisplayFps is static, so the FPS counter is chosen once at start; toggling the static
		// later has no effect here.
		ShowFPS = DisplayFps;
		if (SkyMat != null)
		{
			strot = SkyMat.GetFloat("_Rotation");
		}
		setres = true;
		if (Application.isPlaying)
		{
			// In play mode world positions are always built at full output resolution; only edit
			// mode uses the half-size path.
			HalfWorldRes = false;
		}

	}
	public static Camera ShadCam;
	void LateUpdate()
	{

	}
    Vector3 shadcent;
	void Update()
	{
		if (ShadowCam != null)
		{
			// Flattened view direction, so the shadow area is centred ShadowRange/2 ahead of the
			// player on the horizontal plane.
			Vector3 up = transform.forward;
			up.y = 0;
			up = up.normalized;
			// Re-anchors only when the sun turns or the player moves over 20 units; otherwise the
			// anchor is only refined by texel-sized steps, which keeps shadow edges from
			// shimmering.
			if (Camfor != Sun.transform.forward || Vector3.Distance(transform.position, lstpos) > 20f)
			{
                lstpos = transform.position;
				// Backs the camera 200 units up the sun ray from the shadow-area centre, so
				// casters above the player stay in front of its near plane.
				newpos = transform.position + up * ShadowRange * .5f - Sun.transform.forward * 200f;
				Camfor = Sun.transform.forward;
				ShadowCam.transform.forward = Sun.transform.forward;

			}

			ShadowCam.transform.position = newpos;

			// With ShadowRange 60 and ShadowRes 1024: 60*2/1024*32 = 3.75 world units per step; at
			// 4096 it is 0.9375.
			texelsize = ShadowRange * 2f / ShadowRes * 32f;
			Vector3 diff = transform.position + up * ShadowRange * .5f - newpos;
			// Offset from the anchor to the wanted centre, counted in whole steps along the
			// camera's right and up axes; with 3.75 per step, an offset of 8 gives floor(2.13) = 2
			// steps.
			float dnx = Mathf.Floor(Vector3.Dot(diff, ShadowCam.transform.right) / texelsize);
			float dny = Mathf.Floor(Vector3.Dot(diff, ShadowCam.transform.up) / texelsize);


			Vector3 snap = texelsize * (dnx * ShadowCam.transform.right + dny * ShadowCam.transform.up);




			// Adds the snapped sideways shift and slides along the sun direction by the amount the
			// offset exceeds 200, keeping the camera about 200 units back.
			newpos = newpos + snap + ShadowCam.transform.forward * (diff.magnitude - 200);


			ApplyLight.SetVector("topCamPos", ShadowCam.transform.position);
			ApplyLight.SetVector("topcamright", ShadowCam.transform.right);
			ApplyLight.SetVector("topcamup", ShadowCam.transform.up);
			ApplyLight.SetFloat("bgCamSize", ShadowCam.orthographicSize);
			ApplyLight.SetTexture("ShadowMap", ShadowMap);
			ApplyLight.SetTexture("ShadowMapNoFilter", ShadowMap);
			ApplyLight.SetFloat("ShadowRes", (float)ShadowRes);
			// World size of one shadow-map texel: for 60 and 4096, 60/4096*2 ≈ 0.029.
			ApplyLight.SetFloat("spix", (float)ShadowRange / (float)ShadowRes * 2);
			ApplyLight.SetTexture("snoise", noise);
			Shader.SetGlobalTexture("DitherTELVOTRO", noiselow);

			ApplyLight.SetTexture("CloudShad", CloudShadows);
			ApplyLight.SetFloat("CloudPower", CloudPower);
			ApplyLight.SetFloat("ShadowMapRange", ShadowRange);
			// Replacement shader renders every object by its RenderType tag with the depth shader,
			// so the shadow map stores depth instead of colour.
			ShadowCam.SetReplacementShader(shad, "RenderType");


			Shader.SetGlobalVector("bgsuncam", ShadowCam.transform.position);
			Shader.SetGlobalVector("bgsundir", Sun.transform.forward);
			Shader.SetGlobalVector("bgplayer", transform.position);

            shadcent = transform.position + up * ShadowRange * .5f;
			ApplyLight.SetVector("ShadowCenter", shadcent);

			// Renders by hand because OnRenderImage keeps the shadow camera disabled; mips are
			// rebuilt afterwards since automatic generation is turned off.
			ShadowCam.Render();

			if (ShadowMap != null)
			{
				ShadowMap.GenerateMips();
			}
		}
		if (NoFog == true)
		{
			FogMult = 0;
		}
		// Publishes the shadow camera and lighting state as statics for other scripts.
		ShadCam = ShadowCam;
		LightQuality = Quality;
		Active = !DisableAllLighting;


		ShadowSoftness = Sun.Softness;

		if (Application.isPlaying)
		{
			// In play mode this stored switch decides whether the custom lighting is turned off
			// entirely.
			if (PlayerPrefs.GetInt("unitydefaultlight2", 0) > 0)
			{
				Shader.SetGlobalInt("bgFogOn", 0);

				DisableAllLighting = true;
			}
			else
			{


				Shader.SetGlobalInt("bgFogOn", 1);

				DisableAllLighting = false;
			}
		}
        Shader.SetGlobalInt("bgFogOn", 1);
		if (LastQuality != Quality)
		{
			LastQuality = Quality;
			// Each level sets its own shadow resolution and softening flags; Quality is public, so
			// the inspector can also pick levels above 4 that OnEnable never produces.
			if (Quality <= 0)
			{
				ScreenSpaceShadows = false;
				ShadowRes = 1024;
				PostSoften = false;
				ExtraPostSoften = false;
				DistantShadows = false;
				ShadowRange = 60;
			}
			if (Quality == 1)
			{

				ScreenSpaceShadows = false;
				SSSampleScale = .3f;
				ShadowRes = 1024;
				PostSoften = true;
				ExtraPostSoften = false;
				DistantShadows = true;
				ShadowRange = 60;
			}
			if (Quality == 2)
			{
				ScreenSpaceShadows = true;
				ShadowRes = 1024;
				SSSampleScale = .4f;
				PostSoften = true;
				ExtraPostSoften = false;
				DistantShadows = true;
				ShadowRange = 60;
			}
			if (Quality == 3)
			{
				ScreenSpaceShadows = true;
				ShadowRes = 2048;
				SSSampleScale = .65f;
				PostSoften = true;
				ExtraPostSoften = false;
				DistantShadows = true;
				ShadowRange = 60;
			}
			if (Quality == 4)
			{
				ScreenSpaceShadows = true;
				ShadowRes = 4096;
				SSSampleScale = .9f;
				PostSoften = true;
				ExtraPostSoften = true;
				DistantShadows = true;
				ShadowRange = 60;
			}
			if (Quality >= 5)
			{
				ScreenSpaceShadows = true;
				ShadowRes = 4096;
				SSSampleScale = 1.2f;
				PostSoften = true;
				ExtraPostSoften = true;
				DistantShadows = true;
				ShadowRange = 60;
			}

		}


		if (DisableAllLighting != lastdis)
		{
			lastdis = DisableAllLighting;
			// Runs only on the frame lighting turns off; when it turns back on, OnRenderImage
			// recreates the textures because they are destroyed.
			if (DisableAllLighting)
			{
				UnityEngine.Debug.Log("destroyed render textures");
				if (WorldPos != null) WorldPos.Release(); if (ShadowMap != null) ShadowMap.Release(); if (ShadowDraw != null) ShadowDraw.Release(); if (ShadowDrawSoft != null) ShadowDrawSoft.Release();
				DestroyImmediate(WorldPos);
				DestroyImmediate(ShadowMap);
				DestroyImmediate(ShadowDraw);
				DestroyImmediate(ShadowDrawSoft);
			}
		}
		if (LastResScale != ResScale)
		{
			LastResScale = ResScale;
		}




		if (AutAdjustClippingPlanes == true)
		{
			RaycastHit hit;
			hit = new RaycastHit();
			// Distance to the nearest surface below or ahead, within 100 units forward; gh starts
			// at 0, so when the downward ray misses, the result stays 0.
			float gh = 0;
			if (Physics.Raycast(transform.position + Vector3.up, Vector3.down * 100000, out hit))
			{
				gh = hit.distance;
			}
			if (Physics.Raycast(transform.position + Vector3.up, transform.forward * 100, out hit))
			{

				gh = Mathf.Min(gh, hit.distance);
			}

			// Close to geometry the near plane is pulled in to .2 to avoid clipping, and pushed
			// out to 3 beyond 16 units for better depth precision.
			if (gh < 6)
			{
				Camera.main.nearClipPlane = .2f;
			}
			else if (gh < 16)
			{
				Camera.main.nearClipPlane = .75f;
			}
			else
			{
				Camera.main.nearClipPlane = 3f;
			}
			CamHeight = gh;
		}
	}
    float soft;
	bool setres;
    int setcount;

    float strot;

    [ImageEffectOpaque]
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (DisableAllLighting == false)
		{



			float texwid = destination.width;
			float texhit = destination.height;

			// Divides the size of the shadow textures; with UhdOptimize the width thresholds
			// override HalfScreen, so a 3840-wide target gets 1.5 instead of 2.
			float	 DownScale = 1f;


			if (HalfScreen == true || UhdOptimize == true)
			{
				if (HalfScreen)
				{
					DownScale = 2f;
				}
				if (UhdOptimize)
				{
					if (texwid > 3000)
					{
						DownScale = 1.2f;
					}
					if (texwid > 3700)
					{
						DownScale = 1.5f;
					}
					if (texwid > 6000)
					{
						DownScale = 3f;
					}
				}

			}

			if (HalfWorldRes == true)
			{
				// At 2160 pixels tall, ScaleDiv becomes 2 and a 3840x2160 target gives 1920x1080
				// world-position sizes.
				if (texhit > 1400)
				{
					ScaleDiv = 2;
				}
				else
				{
					ScaleDiv = 1;
				}

				texwid /= ScaleDiv;
				texhit /= ScaleDiv;
			}





			Shader.SetGlobalColor("BgAmb", RenderSettings.ambientSkyColor);
			// Materials left unassigned are created from shaders found by name on the first lit
			// frame.
			if (Col == null)
			{
				Col = new Material(Shader.Find("Unlit/RenderColor"));



			}
			if (ApplyLight == null)
			{
				ApplyLight = new Material(Shader.Find("Unlit/UEBSApplyLight"));



			}
			if (WorldPosMat == null)
			{
				WorldPosMat = new Material(Shader.Find("Unlit/WorldPos"));
			}
			if (FinalizeLight == null)
			{
				FinalizeLight = new Material(Shader.Find("Unlit/UEBSFinalizeLight"));

			}
			if (SoftenLight == null)
			{
				SoftenLight = new Material(Shader.Find("Unlit/UEBSSoftenLight"));

			}


			if (ShadowMaps == true)
			{
				if (shad == null)
				{
					shad = Shader.Find("TELVOTRO Shaders/TELVOTRODepth");

				}
				if (ShadowMap == null)
				{
					ShadowMap = new RenderTexture(ShadowRes, ShadowRes, 1, RenderTextureFormat.RHalf);
					ShadowMap.filterMode = FilterMode.Trilinear;
					ShadowMap.useMipMap = true;
					ShadowMap.autoGenerateMips = false;
				}
				// A Quality change alters ShadowRes, for example 2048 to 4096, and the map is
				// rebuilt at the new size.
				if (ShadowMap.width != ShadowRes)
				{
					ShadowMap.Release(); ShadowMap = new RenderTexture(ShadowRes, ShadowRes, 1, RenderTextureFormat.RHalf);
					ShadowMap.filterMode = FilterMode.Trilinear;
					ShadowMap.useMipMap = true;
					ShadowMap.autoGenerateMips = false;
				}
				if (ShadowCam == null)
				{

					GameObject g = new GameObject("shadowcam");
					ShadowCam = g.AddComponent<Camera>();
					ShadowCam.orthographic = true;
					ShadowCam.orthographicSize = ShadowRange;
					ShadowCam.farClipPlane = 3000f;
					ShadowCam.targetTexture = ShadowMap;
					ShadowCam.cullingMask = ShadowLayers;
					Camfor = Vector3.zero;
				}
				else
				{
					// Kept disabled so it renders only through the explicit Render call in Update;
					// the background fills unlit texels with a very large value in the single red
					// channel the RHalf map stores.
					if (ShadowCam.enabled == true)
					{
						ShadowCam.enabled = false;
					}
					ShadowCam.targetTexture = ShadowMap;

					ShadowCam.cullingMask = ShadowLayers;
					ShadowCam.orthographicSize = ShadowRange;
					ShadowCam.clearFlags = CameraClearFlags.Color;
					ShadowCam.backgroundColor = new Color(1000000, 0, 0, 0);
				}

			}
			else
			{
				// With shadow maps off, the range sent to the shader is zero and the shadow camera
				// and its map are destroyed.
				ApplyLight.SetFloat("ShadowMapRange", 0);
				if (ShadowCam != null)
				{
					DestroyImmediate(ShadowCam.gameObject);
					DestroyImmediate(ShadowMap);
				}
			}

			Vector2 SunScreen = new Vector2();
			if (Sun != null)
			{
				Vector3 Dot = Camera.main.WorldToScreenPoint(transform.position + Sun.transform.forward * 100);

				// Negated, normalized screen-pixel position of a point 100 units along the sun's
				// direction from the camera.
				SunScreen = -(new Vector2(Dot.x, Dot.y)).normalized;
			}

			if (WorldPos == null)
			{
				WorldPos = new RenderTexture((int)(texwid / DownScale), (int)(texhit / DownScale), 0, RenderTextureFormat.ARGBHalf);
				WorldPos.filterMode = FilterMode.Point;
				WorldPos.enableRandomWrite = true;//compute buffers used
				WorldPos.Create();

			}

			if (WorldPos.width != texwid || WorldPos.height != texhit)
			{

				WorldPos.Release(); WorldPos = new RenderTexture((int)(texwid), (int)(texhit), 0, RenderTextureFormat.ARGBHalf);
				WorldPos.filterMode = FilterMode.Point;
				WorldPos.enableRandomWrite = true;//compute buffers used
				WorldPos.Create();
			}
			if (ShadowDraw == null)
			{
				ShadowDraw = new RenderTexture((int)(texwid / DownScale), (int)(texhit / DownScale), 0, RenderTextureFormat.RG16);
				ShadowDraw.enableRandomWrite = true;//compute buffers used
				ShadowDraw.Create();
			}

			if (ShadowDraw.width != (int)(texwid / DownScale) || ShadowDraw.height != (int)(texhit / DownScale))
			{
				ShadowDraw.Release(); ShadowDraw = new RenderTexture((int)(texwid / DownScale), (int)(texhit / DownScale), 0, RenderTextureFormat.RG16);
				ShadowDraw.enableRandomWrite = true;//compute buffers used
				ShadowDraw.filterMode = FilterMode.Trilinear;
				ShadowDraw.Create();
			}

			if (ShadowDrawSoft == null)
			{
				ShadowDrawSoft = new RenderTexture((int)(texwid / DownScale), (int)(texhit / DownScale), 0, RenderTextureFormat.RG16);
				ShadowDrawSoft.useMipMap = false;
				ShadowDrawSoft.enableRandomWrite = true;//compute buffers used
				ShadowDrawSoft.autoGenerateMips = false;
				ShadowDrawSoft.enableRandomWrite = true;//compute buffers used
				ShadowDrawSoft.Create();
			}

			if (ShadowDrawSoft.width != (int)(texwid / DownScale) || ShadowDrawSoft.height != (int)(texhit / DownScale))
			{
				ShadowDrawSoft.Release(); ShadowDrawSoft = new RenderTexture((int)(texwid / DownScale), (int)(texhit / DownScale), 0, RenderTextureFormat.RG16);
				ShadowDrawSoft.filterMode = FilterMode.Trilinear;
				ShadowDrawSoft.useMipMap = false;
				ShadowDrawSoft.autoGenerateMips = false;
				ShadowDrawSoft.enableRandomWrite = true;//compute buffers used
				ShadowDrawSoft.Create();
			}

			Camera C = Camera.main;
			// Normalized directions from the camera to its four near-plane corners; the same four
			// vectors go to ApplyLight, WorldPosMat and FinalizeLight under the names used here.
			Vector3 TopLeft = (C.ScreenToWorldPoint(new Vector3(0, C.pixelHeight, C.nearClipPlane)) - transform.position).normalized;
			Vector3 TopRight = (C.ScreenToWorldPoint(new Vector3(0, 0, C.nearClipPlane)) - transform.position).normalized;
			Vector3 BottomLeft = (C.ScreenToWorldPoint(new Vector3(C.pixelWidth, C.pixelHeight, C.nearClipPlane)) - transform.position).normalized;
			Vector3 BottomRight = (C.ScreenToWorldPoint(new Vector3(C.pixelWidth, 0, C.nearClipPlane)) - transform.position).normalized;
			// Shadow texels per world unit scaled by .01: 4096/60*.01 ≈ 0.683.
			float txelsize = (ShadowRes / ShadowRange) * .01f;


            float errorTerm = 1f / ShadowRes * 4;
			// Blur radius grows with sun softness; with ShadowRes 4096 and softness 1:
			// 1/4096*8*0.683 + 4/4096 ≈ 0.0023. MaxSoft caps softness+1 at 11.
			soft = 1f / (float)(ShadowRes) * (4f * (ShadowSoftness + 1)) * txelsize + errorTerm;
            float MaxSoft = 1f / (float)(ShadowRes) * (4f * Mathf.Min(11,ShadowSoftness+1)) * txelsize + errorTerm;
			ApplyLight.SetFloat("SoftMult", ShadowSoftness);
			ApplyLight.SetFloat("Softness", soft);
			ApplyLight.SetFloat("BaseSoft", 1f / (float)(ShadowRes) * 12 * txelsize * 1.2f);
			// Uses the snapping step from Update: with texelsize 0.9375, 1/0.9375*1.5+2 = 3.6,
			// rounded to 4, giving 4.01.
			ApplyLight.SetFloat("SoftMip", Mathf.RoundToInt(1 / texelsize * 1.5f + 2) + .01f);
			ApplyLight.SetFloat("SoftnessMax", MaxSoft);
			ApplyLight.SetVector("bgtopleft", TopLeft);
			ApplyLight.SetVector("bgtopright", TopRight);
			ApplyLight.SetVector("bgbotleft", BottomLeft);
			ApplyLight.SetVector("bgbotright", BottomRight);
			ApplyLight.SetVector("CamviewDir", transform.forward);
			ApplyLight.SetVector("camright", transform.right);
			ApplyLight.SetVector("camup", transform.up);
			cloudpos += CloudMoveDir * Time.deltaTime;
			ApplyLight.SetVector("cloudmove", cloudpos);
			Matrix4x4 _CameraMatrix = Camera.main.nonJitteredProjectionMatrix * transform.worldToLocalMatrix;
			ApplyLight.SetMatrix("_CameraMatrix",
				_CameraMatrix);
			if (ScreenSpaceShadows == true)
			{
				ApplyLight.SetInt("SSS", 1);
			}
			else
			{
				ApplyLight.SetInt("SSS", 0);
			}

			// Reverse sun direction projected onto the camera's right and up axes, giving the 2D
			// screen direction along which the screen-space shadows are traced.
			Vector2 dir = new Vector2(Vector3.Dot(transform.right, -Sun.transform.forward), Vector3.Dot(transform.up, -Sun.transform.forward));
			dir = dir.normalized;
			ApplyLight.SetVector("sscdr", dir);


			WorldPosMat.SetVector("bgtopleft", TopLeft);
			WorldPosMat.SetVector("bgtopright", TopRight);
			WorldPosMat.SetVector("bgbotleft", BottomLeft);
			WorldPosMat.SetVector("bgbotright", BottomRight);
			WorldPosMat.SetVector("CamviewDir", transform.forward);

			ApplyLight.SetVector("screensun", SunScreen);


			ApplyLight.SetFloat("RenderDist", Camera.main.farClipPlane - 1);


			ApplyLight.SetVector("SunDir", -Sun.transform.forward);
			ApplyLight.SetColor("SunCol", Sun.color * Sun.Intensity);

			ApplyLight.SetTexture("WorldPos", WorldPos);
			ApplyLight.SetFloat("sampscale", SSSampleScale);





			FinalizeLight.SetVector("SunDir", -Sun.transform.forward);
			FinalizeLight.SetColor("SunCol", Sun.color * Sun.Intensity);

			Shader.SetGlobalVector("SunDir", -Sun.transform.forward);
			Shader.SetGlobalColor("SunCol", Sun.color * Sun.Intensity);

			FinalizeLight.SetFloat("SoftMult", ShadowSoftness);
			FinalizeLight.SetVector("bgtopleft", TopLeft);
			FinalizeLight.SetVector("bgtopright", TopRight);
			FinalizeLight.SetVector("bgbotleft", BottomLeft);
			FinalizeLight.SetVector("bgbotright", BottomRight);
			FinalizeLight.SetVector("CamviewDir", transform.forward);
			FinalizeLight.SetVector("camright", transform.right);
			FinalizeLight.SetVector("camup", transform.up);
			FinalizeLight.SetMatrix("_CameraMatrix",
				_CameraMatrix);
			FinalizeLight.SetTexture("WorldPos", WorldPos);
			FinalizeLight.SetFloat("RenderDist", Camera.main.farClipPlane - 1);
			FinalizeLight.SetTexture("snoise", noise);
			FinalizeLight.SetTexture("_Cube", MainProb.texture);
			Shader.SetGlobalTexture("_Cube", MainProb.texture);
			Shader.SetGlobalVector("BGGlobalSunDir", -Sun.transform.forward);
			Shader.SetGlobalVector("BGGlobalSunCol", Sun.color * Sun.Intensity);
			if (PostSoften == true)
			{
				FinalizeLight.SetFloat("postsoft", 1);
			}
			else
			{
				FinalizeLight.SetFloat("postsoft", 0);
			}
			FinalizeLight.SetTexture("ShadowDrawn", ShadowDraw);
			// One pixel of the reduced shadow textures in UV units; with a 960-wide base and
			// DownScale 2 it is 1/480, sent as 1/480/2*2.4 = 0.0025.
			Vector2 pxsize = new Vector2(1f / ((float)(texwid / DownScale)), 1f / ((float)(texhit / DownScale)));
			FinalizeLight.SetVector("pxsize", pxsize / DownScale * 2.4f);
			FinalizeLight.SetVector("realpxsize", pxsize / DownScale);
			if (DistantShadows == true)
			{
				ApplyLight.SetFloat("distant", 1f);
				ApplyLight.SetTexture("WorldMapDepth", NavGrid.GroundDepthTex);
				ApplyLight.SetVector("gpos", NavGrid.gpos);
				ApplyLight.SetFloat("gs", NavGrid.gs);
				ApplyLight.SetFloat("gus", NavGrid.us);
			}
			else
			{
				ApplyLight.SetFloat("distant", 0f);
			}
			if (Ao == true)
			{
				ApplyLight.SetFloat("aoon", 1);
			}
			else
			{
				ApplyLight.SetFloat("aoon", 0);
			}

			// Each pass renders into destination as scratch and is copied out right away; the
			// copies must precede the next blit, which reads WorldPos and ShadowDraw through the
			// materials.
			Graphics.Blit(source, destination, WorldPosMat);
			CopyTexture(destination, WorldPos);
			Graphics.Blit(source, destination, ApplyLight);
			CopyTexture(destination, ShadowDraw);



			// The optional pass blurs ShadowDraw into ShadowDrawSoft, and the final pass then
			// reads the softened copy instead.
			if (ExtraPostSoften == true)
			{
				SoftenLight.SetTexture("WorldPos", WorldPos);
				SoftenLight.SetVector("pxsize", pxsize / DownScale * 2.4f);
				SoftenLight.SetVector("realpxsize", pxsize / DownScale);
				SoftenLight.SetFloat("RenderDist", C.farClipPlane - 1);


				SoftenLight.SetTexture("ShadowDrawn", ShadowDraw);
				SoftenLight.SetFloat("postsoft", 1);


				Graphics.Blit(source, destination, SoftenLight);
				CopyTexture(destination, ShadowDrawSoft);
				FinalizeLight.SetTexture("ShadowDrawn", ShadowDrawSoft);
			}
			else
			{
				FinalizeLight.SetTexture("ShadowDrawn", ShadowDraw);

			}

			if (AoMaps != null)
			{
				FinalizeLight.SetTexture("BakedAo", AoMaps.AoBaked);
				// Shifts the corner by half a baked pixel in x and z, so samples land on pixel
				// centres.
				FinalizeLight.SetVector("AoCorner", AoMaps.AoCorner + new Vector3(-AoMaps.PixelSize * .5f, 0, -AoMaps.PixelSize * .5f));
				FinalizeLight.SetFloat("AoScale", AoMaps.AoScale);
			}



			FinalizeLight.SetVector("gpos", NavGrid.gpos);
			Shader.SetGlobalColor("FogColl", FogColor);
			Shader.SetGlobalFloat("fogmlt", FogMult);
			FinalizeLight.SetFloat("gs", NavGrid.gs);
			FinalizeLight.SetFloat("gus", NavGrid.us);
			if (BounceLight == true)
			{
				FinalizeLight.SetFloat("bounce", 1f);
			}
			else
			{
				FinalizeLight.SetFloat("bounce", 0);
			}
			FinalizeLight.SetTexture("WorldMapDepth", NavGrid.GroundDepthTex);

			if (NavGrid.PointLightsTwoD != null)
			{
				FinalizeLight.SetFloat("gsize", NavGrid.gs);
				FinalizeLight.SetFloat("lightson", 1);
				FinalizeLight.SetTexture("twodlights", NavGrid.PointLightsTwoD);

			}
			else
			{
				FinalizeLight.SetFloat("lightson", 0);
			}
			// The final pass overwrites destination with the lit image, replacing the intermediate
			// contents.
			Graphics.Blit(source, destination, FinalizeLight);
		}
		else
		{
			// With lighting disabled the frame passes through unchanged.
			Graphics.Blit(source, destination);
		}
	}
	void OnGUI()
	{
		if (ShowFPS == true)
		{
			// Frames per second from the smoothed frame time, truncated: 0.0167 seconds gives 59.
			GUI.Label(new Rect(10, 10, 200, 30), "Game FPS: " + (int)(1f / Time.smoothDeltaTime));
		}
	}


	void CopyTexture(RenderTexture TexIn, RenderTexture TexOut)
	{

		// Compute shaders can write only to textures created with random write enabled, so the
		// texture is recreated with that flag first.
		if (TexOut.enableRandomWrite == false)
		{
			TexOut.enableRandomWrite = true;
			TexOut.Create();
		}
		// Ratio of input to output width, for example 1920 into 960 gives 2, so kernel 1 can map
		// each output pixel to its input pixel.
		BounceProcess.SetFloat("scale", (float)TexIn.width / TexOut.width);
		BounceProcess.SetTexture(1, "TexIn", TexIn);
		BounceProcess.SetTexture(1, "TexOut", TexOut);
		// One thread group per 8x8 block of the output; the division is integer, so 960x540 gives
		// 120x67 groups.
		BounceProcess.Dispatch(1, TexOut.width / 8, TexOut.height / 8, 1);
	}

	public class BGLight
	{
		public Color col;
	}

	public static bool DisplayFps = false;
	public static Material SkyOverride;
}
