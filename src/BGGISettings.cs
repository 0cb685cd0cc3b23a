/*
 * Drives the GI setup from one settings component. Each frame it pushes sun, sky, noise,
 * point-light and ray values into global shader state. It also renders a disabled top camera by
 * hand and writes the result into 3D render textures with a compute kernel. The top-down capture
 * is spread over two frames: pass 0 renders against an empty previous volume and fills toprw, then
 * pass 1 renders reading toprw and fills toprw2 before the layer counter advances. Point lights
 * arrive through the static PointLights list, which BgPointLight maintains. AdjustWidth separately
 * feeds an object's world height into its material's width property.
 */
using System.Collections.Generic;
using UnityEngine;
[ExecuteInEditMode]
public class AdjustWidth : MonoBehaviour
{
	/// <summary>
	/// Stays null until Awake or the first Update picks a material; Update only writes the width
	/// once this is set.
	/// </summary>
	Material mat;
	public bool CreateMatInstance;
    /// <summary>
    /// Only in play mode with CreateMatInstance does it take renderer.material, which gives this
    /// renderer its own copy. Otherwise Update falls back to the shared material, so the width
    /// write reaches every renderer using it.
    /// </summary>
    void Awake()
    {
		if (!Application.isPlaying)
			return;
		if (CreateMatInstance)
			mat = gameObject.GetComponent<Renderer>().material;
    }
    void Update()
    {
		// The frame that fills mat from sharedMaterial returns early, so the first width write
		// happens one frame later.
		if(mat == null)
		{
			mat = gameObject.GetComponent<Renderer>().sharedMaterial;
			return;
		}
			
		// lossyScale.y is the height after all parent scales; for example, a local Y of 2 under a
		// parent scaled 3 gives 6.
		mat.SetFloat("width",transform.lossyScale.y);
	}
}
[ExecuteInEditMode]
public class BGGISettings : MonoBehaviour
{
	public Color SkyLight = Color.blue * 0.5f + Color.grey * 0.5f;
	public Color DarkAmbient = Color.black;
	public Light SunLight;
	public ReflectionProbe probe;
	public int VerticalLayers = 0;
	/// <summary>
	/// Static copy of SampleCount, refreshed on every Update so other code can read it without a
	/// reference to this component.
	/// </summary>
	public static int GlobalSampleCount;
    public Camera TopCam;
    public Shader Depth;
	public Texture2D Noise;
    public int Layers = 1;
	Vector2 Offset;
	/// <summary>
	/// Flips between 0 and 1 across frames to choose which half of the two-step top-down capture
	/// runs.
	/// </summary>
	int pass = 0;
    RenderTexture top;
    RenderTexture toprw;
	RenderTexture toprw2;
	RenderTexture toprw3;
    RenderTexture toprw4;
    RenderTexture toprw5;
    /// <summary>
    /// Shared registry that BgPointLight fills in OnEnable and empties in OnDisable; it can hold
    /// lights before any settings component exists.
    /// </summary>
    public static List<BgPointLight> PointLights;
    public Transform LightDir;
    public float SunSoftness = 0.1f;
    public float SkyIntensity = 1.0f;
    public float SkyPower = 1.5f;
    public float AoIntensity = 1.0f;
    public float AoPower = 0.8f;
	public bool Post= true;
	public bool CycleNoise = true;
    public float Softness = 0.01f;

    public int SampleCount = 20;
	public int RayRange = 8;
	public float RayIncrement = 0.2f;
    public float SampInc = 0.001f;
	public int CamRes = 1024;
	public int NoiseRes = 256;
    public bool RenderTopDown = true;
    RenderTexture blk;
    float pxsize;
    public bool GiLocalToPlayer = false;
    public bool TestDownscale = false;
    public ComputeShader DownscaleCompute;
    public ComputeShader WriteVolume;

    /// <summary>
    /// Value that the G key restores after rays are turned off. It is captured once in Awake, so
    /// later RayRange edits are not what G restores.
    /// </summary>
    int LastRange;
    void Awake()
    {
        LastRange = RayRange;
    }
    void OnGUI()
    {
        GUI.Label(new Rect(0,0,100,30),"FPS: "+(int)(1.0f/Time.deltaTime));
    }
    void NewNoise()
	{	
		// Fills a NoiseRes by NoiseRes half-float texture with independent random RGBA per texel,
		// with mipmaps and trilinear filtering; 256 gives 65536 texels.
		Color[] px = new Color[NoiseRes*NoiseRes];
		for(int i=0; i<px.Length; i++)
		{	
			Vector3 rnd = new Vector3(Random.value,Random.value,Random.value);	
			px[i] = new Color(rnd.x,rnd.y,rnd.z,Random.value);
		}	
		Noise = new Texture2D(NoiseRes,NoiseRes, TextureFormat.RGBAHalf,true);
		Noise.filterMode = FilterMode.Trilinear;
		Noise.SetPixels(px);
		Noise.Apply();
	}
    public bool DuelRendere = false;
    RenderTexture rtex;
    /// <summary>
    /// Current top-down layer, from 0 to Layers-1, advanced after each completed pass pair and
    /// exported as the Layer global.
    /// </summary>
    int l;
    public PostLightBg post;
    public bgpointlight[] PointLightStruct;
    ComputeBuffer buff;
    public Material testvol;
    public Texture TestTex;
    bool noCompute;
    int postmode;
    /// <summary>
    /// This layout has to match the compute buffer stride used below: 3+4+1+1 floats, or 36 bytes.
    /// </summary>
    public struct bgpointlight{
        public Vector3 Pos;
        public Vector4 Col;
        public float Range;
        public float Size;
    };
	void Update()
	{
        if (testvol != null)
        {
            testvol.SetTexture("Tex",toprw);
        }
        // rtex is the top camera's colour target, with random write and mipmaps; it is rebuilt
        // whenever the camera's target has been cleared.
        if (TopCam.targetTexture == null || rtex == null)
        {
            rtex = new RenderTexture(CamRes,CamRes, 1, RenderTextureFormat.ARGB32);
            rtex.useMipMap = true;
            rtex.enableRandomWrite = true;
            rtex.filterMode = FilterMode.Point;
            rtex.Create();
            TopCam.targetTexture = rtex;
        }
        // G turns ray marching off by zeroing RayRange and turns it back on with LastRange.
        if (Input.GetKeyUp(KeyCode.G))
        {
            if (RayRange > 0)
            {
                RayRange=0;
            }
            else
            {
                RayRange = LastRange;
            }
        }
        // P steps through three states. From postmode 0 it turns SoftenLight off. The next press
        // disables post, sets ambient to 1 and turns SoftenLight back on. The press after that
        // re-enables post with ambient 0 and returns to postmode 0.
        if (Input.GetKeyUp(KeyCode.P))
        {
            if (post != null)
            {
                if (postmode == 0)
                {
                    post.SoftenLight = false;
                    postmode = 1;
                }
                else if (post.enabled)
                {
                    RenderSettings.ambientIntensity = 1.0f;
                    post.enabled = false;
                    post.SoftenLight = true;
                }
                else
                {
                    RenderSettings.ambientIntensity = 0;
                    post.enabled = true;
                    postmode = 0;
                }
            }
        }
        if (Input.GetKeyUp(KeyCode.R))
        {
            RenderTopDown = !RenderTopDown;
        }
        if (probe != null)
        {
            Shader.SetGlobalTexture("BgBackground",probe.texture);
        }

        GlobalSampleCount = SampleCount;
        // Creates the shared list lazily in case no BgPointLight has been enabled yet.
        if (PointLights == null)
        {
            PointLights = new List<BgPointLight>();
            PointLightStruct = new bgpointlight[0];
        }
        if (PointLightStruct == null)
            PointLightStruct = new bgpointlight[0];
        // The array is resized only when the light count changes; its entries are rewritten every
        // frame below.
        if (PointLightStruct.Length != PointLights.Count)
        {
            PointLightStruct = new bgpointlight[PointLights.Count];
        }

        for (int i = 0; i < PointLights.Count; i++)
        {
            PointLightStruct[i].Pos = PointLights[i].transform.position;
            PointLightStruct[i].Col = PointLights[i].Color*PointLights[i].Intensity;
            PointLightStruct[i].Range = PointLights[i].Range;
            // Size is half the X scale, so a light scaled 2 gets a size of 1.
            PointLightStruct[i].Size = PointLights[i].transform.localScale.x * 0.5f;
        }
        // The GPU buffer is released and reallocated every frame, even when the count has not
        // changed. With no lights nothing is bound and BgLightCount is 0.
        if (buff != null)
            buff.Release();
        if (PointLights.Count > 0)
        {
            // Stride 36 = Vector3 (12) + Vector4 (16) + Range (4) + Size (4), matching
            // bgpointlight.
            buff = new ComputeBuffer(PointLights.Count, 4 * 3 + 4 * 4 + 4 + 4);
            buff.SetData(PointLightStruct);
            Shader.SetGlobalBuffer("BgPointLights", buff);
            Shader.SetGlobalInt("BgLightCount", PointLights.Count);
        }
        else
            Shader.SetGlobalInt("BgLightCount", 0);
        // The sun counts as off when it is missing or its intensity is at most 0.01.
        bool noStd = false;
        if (SunLight != null)
        {
            if (SunLight.intensity <= 0.01f)
                noStd = true;
        }
        else
            noStd = true;
        if (!noStd)
        {
            Shader.SetGlobalInt("BgSunEnable",1);
            Shader.SetGlobalFloat("BgSunSoft",SunSoftness);
            Shader.SetGlobalVector("BgSunDir",SunLight.transform.forward);
            Shader.SetGlobalColor("BgSunCol",SunLight.color*SunLight.intensity);
        }
        else
            Shader.SetGlobalInt("BgSunEnable",0);
        Shader.SetGlobalFloat("bgskycol",SkyIntensity);
		Shader.SetGlobalFloat("skypow",SkyPower);
		
		if(Post){
			Shader.SetGlobalFloat("Postbg",1);
		}else
			Shader.SetGlobalFloat("Postbg",0);
		// Noise is regenerated when it is absent or when NoiseRes changes; only the width is
		// compared, since the texture is square.
		if(Noise == null)
		{
			NewNoise();
		}else
		if(Noise.width != NoiseRes)
			NewNoise();
		
		
		if(TopCam != null)
		{
            // World size per top-camera texel; orthographicSize 32 with CamRes 1024 gives 0.03125.
            // It sets the snapping grid and the Inc step below.
            pxsize = TopCam.orthographicSize / CamRes ;
            // These volumes are created once with 10 slices each and are not rebuilt if CamRes
            // changes. toprw and toprw2 are full resolution, toprw4 is half, toprw3 a quarter and
            // toprw5 an eighth.
            if(toprw == null)
			{
				toprw = new RenderTexture(CamRes,CamRes,24, RenderTextureFormat.ARGB32);
				toprw.dimension = UnityEngine.Rendering.TextureDimension.Tex3D;
                toprw.volumeDepth = 10;
                toprw.useMipMap = false;
                toprw.anisoLevel = 0;
                toprw.filterMode = FilterMode.Point;
                toprw.enableRandomWrite = true;
				toprw.Create();
            }
			if(toprw2 == null)
			{
				toprw2 = new RenderTexture(CamRes,CamRes,24, RenderTextureFormat.ARGB32);
				toprw2.dimension = UnityEngine.Rendering.TextureDimension.Tex3D;
                toprw2.volumeDepth = 10;
                toprw2.anisoLevel = 0;
                toprw2.enableRandomWrite = true;
                toprw2.useMipMap = false;
                toprw2.filterMode = FilterMode.Point;
                toprw2.Create();
            }
            if (toprw3 == null)
            {
                toprw3 = new RenderTexture(CamRes/4, CamRes/4, 24, RenderTextureFormat.ARGB32);
                toprw3.dimension = UnityEngine.Rendering.TextureDimension.Tex3D;
                toprw3.volumeDepth = 10;
               toprw3.useMipMap = false;
                toprw3.filterMode = FilterMode.Point;
                toprw3.enableRandomWrite = true;
                toprw3.anisoLevel = 0;
                toprw3.Create();
            }
            if (toprw4 == null)
            {
                toprw4 = new RenderTexture(CamRes / 2, CamRes / 2, 24, RenderTextureFormat.ARGB32);
                toprw4.dimension = UnityEngine.Rendering.TextureDimension.Tex3D;
                toprw4.volumeDepth = 10;
                toprw4.useMipMap = false;
                toprw4.filterMode = FilterMode.Point;
                toprw4.enableRandomWrite = true;
                toprw4.anisoLevel = 0;
                toprw4.Create();
            }
            if (toprw5 == null)
            {
                toprw5 = new RenderTexture(CamRes / 8, CamRes / 8, 24, RenderTextureFormat.ARGB32);
                toprw5.dimension = UnityEngine.Rendering.TextureDimension.Tex3D;
                toprw5.volumeDepth = 10;
                toprw5.useMipMap = false;
                toprw5.filterMode = FilterMode.Point;
                toprw5.enableRandomWrite = true;
                toprw5.anisoLevel = 0;
                toprw5.Create();
            }

            TopCam.backgroundColor = new Color(-99999,-99999,-99999,1);
            // The camera is kept disabled so it renders only through the explicit Render calls
            // below, once per frame.
            if (TopCam.enabled)
            {
                TopCam.enabled = false;
            }
            TopCam.clearFlags = CameraClearFlags.SolidColor;
			Shader.SetGlobalFloat("bgpass",0);
            if(blk == null)
			{
				// blk is a small 4x4x10 volume, bound as bgLastDepth whenever no previous capture
				// should be read.
				blk = new RenderTexture(4,4,1, RenderTextureFormat.ARGB32);
				blk.dimension = UnityEngine.Rendering.TextureDimension.Tex3D;
				blk.volumeDepth = 10;
				blk.Create();
			}

			
			int c = 0;
			if(RenderTopDown)
			{
                Shader.SetGlobalFloat("Layer",l);
                
                // First half: place the camera, render with blk as the previous depth, write the
                // result into toprw, then expose toprw for the second half on the next frame.
                if (pass == 0)
                {
                    if (Application.isPlaying)
                    {
                        // The camera moves only at layer 0, so all layers of one cycle share a
                        // single position.
                        if (l == 0)
                        {
                            Vector3 pos = Camera.main.transform.position;
                            Vector3 fwd = Camera.main.transform.forward;
                            // Flattens the view onto the ground plane and averages it with its
                            // unit-length version, so the lead shrinks less when looking down; a
                            // horizontal X of 0.5 becomes 0.75.
                            fwd.y = 0;
                            Vector2 dthins = new Vector2(fwd.x, fwd.z).normalized;
                            fwd.x = (dthins.x + fwd.x) * 0.5f;
                            fwd.z = (dthins.y + fwd.z) * 0.5f;
                            // Puts the capture centre ahead of the player by 0.7 of the ortho size
                            // and 50 units up.
                            pos += fwd * (TopCam.orthographicSize * 0.7f);
                            pos.y += 50;
                            if (GiLocalToPlayer)
                            {
                                RaycastHit hit = new RaycastHit();
                                // Casts from the main camera along this object's up axis with no
                                // distance limit; the 15 only scales the direction. On a hit the
                                // height becomes 3 above the hit point.
                                if (Physics.Raycast(Camera.main.transform.position, this.transform.up * 15, out hit))
                                {
                                    pos.y = hit.point.y + 3;
                                }
                            }
                            // Snaps to an 8-texel grid by truncating toward zero. With pxsize
                            // 0.03125 the cell is 0.25, so x = 10.6 becomes 10.5 and x = -10.6
                            // becomes -10.5.
                            pos.x = (int)(pos.x / (pxsize * 8));
                            pos.y = (int)(pos.y / (pxsize * 8));
                            pos.z = (int)(pos.z / (pxsize * 8));
                            pos *= pxsize * 8;
                            // Moves of 0.6 or less are ignored, so small changes in the player's
                            // position do not shift the capture.
                            if (Vector3.Distance(pos, TopCam.transform.position) > 0.6f)
                            {
                                TopCam.transform.position = pos;
                            }
                        }

                    }
                        Shader.SetGlobalTexture("bgLastDepth", blk);
					TopCam.Render();
                    c++;
                    WriteVolume.SetTexture(0, "Result", toprw);
                    WriteVolume.SetTexture(0, "IInput",TopCam.activeTexture);
                    WriteVolume.SetInt("Layy",0);
                    // Dispatches CamRes/8 groups per axis, which is 128 for 1024, and always
                    // writes with Layy 0.
                    WriteVolume.Dispatch(0, CamRes / 8, CamRes / 8, 1);
                    Shader.SetGlobalTexture("bgLastDepth",toprw);
					pass ++;
				}else{
                    // Second half: render reading toprw as the previous depth, restore blk, write
                    // into toprw2 and go back to pass 0.
                    Shader.SetGlobalTexture("bgLastDepth", toprw);
                    TopCam.Render();
                    Shader.SetGlobalTexture("bgLastDepth", blk);
					c++;
                    WriteVolume.SetTexture(0, "Result", toprw2);
                    WriteVolume.SetTexture(0, "IInput",TopCam.activeTexture);
                    WriteVolume.SetInt("Layy",0);
                    WriteVolume.Dispatch(0, CamRes / 8, CamRes / 8, 1);
                    pass = 0;
					// With a single layer, bgCamPos is published after every pass pair; otherwise
					// only when l reaches 1. With Layers 3, l runs 0,1,2,0, so a full cycle takes
					// six frames.
					if(Layers <= 1)
						Shader.SetGlobalVector("bgCamPos",TopCam.transform.position);
					if(l < Layers-1)
					{
						l ++;
						if (l == 1)
						    Shader.SetGlobalVector("bgCamPos",TopCam.transform.position);
					}else
						l = 0;
				}
			}

            if (LightDir != null)
            {
                Shader.SetGlobalVector("LightDir", LightDir.forward);
            }

            

            // The step is pxsize+0.01 but never below 0.05; a pxsize of 0.03125 gives 0.05.
            Shader.SetGlobalFloat("Inc",Mathf.Max(pxsize+0.01f,0.05f));
			Shader.SetGlobalFloat("bgaopow",AoPower);
			Shader.SetGlobalFloat("BgSoftness",Softness);
			Shader.SetGlobalFloat("RayRange",RayRange);
            Shader.SetGlobalFloat("RayInc",RayIncrement);
            Shader.SetGlobalFloat("PlayerHeight",Camera.main.transform.position.y);
            Shader.SetGlobalFloat("Layers",Layers);
			// This is set after this frame's renders, so the replacement shader applies from the
			// next frame's captures onward.
			TopCam.SetReplacementShader(Depth,"RenderType");
			Shader.SetGlobalFloat("bgCamSize",TopCam.orthographicSize);
			Shader.SetGlobalColor("BgAmbColor",DarkAmbient);
			Shader.SetGlobalFloat("bgCamRes",CamRes);
			// New random offsets every frame, each capped at 0.9.
			if(CycleNoise)
			Shader.SetGlobalVector("Offset",new Vector2(Mathf.Min(0.9f,Random.value),Mathf.Min(0.9f,Random.value)));
			Shader.SetGlobalVector("topcamright",TopCam.transform.right);
			Shader.SetGlobalVector("topcamup",TopCam.transform.up);
			// Unlike the 3D volumes, top is rebuilt whenever CamRes changes.
			if(top == null){
				top = new RenderTexture(CamRes,CamRes, 1, RenderTextureFormat.ARGB32);
				top.useMipMap = false;
				top.filterMode = FilterMode.Point;
				top.Create();
			}else
				if(top.width != CamRes){
				top.Release();
				top = new RenderTexture(CamRes,CamRes, 1, RenderTextureFormat.ARGB32);
				top.useMipMap = false;
				top.filterMode = FilterMode.Point;
				top.Create();
			}

            // Builds half- and quarter-resolution copies of toprw2 with one z group per layer. If
            // RenderTopDown is off, this branch sets no TopGi textures at all.
            if (TestDownscale)
            {
                if (RenderTopDown)
                {
                    DownscaleCompute.SetTexture(0,"Result",toprw4);
                    DownscaleCompute.SetTexture(0,"High",toprw2);
                    int rs = CamRes/2;
                    DownscaleCompute.Dispatch(0,rs/8,rs/8,Layers);
                    DownscaleCompute.SetTexture(0,"Result",toprw3);
                    DownscaleCompute.SetTexture(0,"High",toprw4);
                    rs = CamRes/4;
                    DownscaleCompute.Dispatch(0,rs/8,rs/8,Layers);
                    Shader.SetGlobalTexture("TopGi",toprw2);
                    Shader.SetGlobalTexture("TopGiLow",toprw4);
                    Shader.SetGlobalTexture("TopGiLow2",toprw3);
                }
            }else
            {
                // Without downscaling, both GI slots point at the full-resolution toprw2.
                Shader.SetGlobalTexture("TopGi", toprw2);
                Shader.SetGlobalTexture("TopGiLow",toprw2);
            }

            Shader.SetGlobalTexture("bgnoise",Noise);
		}
	}
}
