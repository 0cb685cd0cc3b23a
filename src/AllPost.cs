/*
 * Draws screen-space ambient occlusion as an opaque image effect on the main camera. Each frame it
 * switches the camera to depth-normals and keeps a world-position target plus two AO targets sized
 * to the screen. It renders world positions, then AO, then ping-pongs the AO between its two
 * targets for the blur passes. The final material then draws the source together with that AO into
 * the destination. Frustum corner directions, noise and settings are set on each material just
 * before its Blit, and the depth mode is restored at the end.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AllPost : MonoBehaviour
{
    public bool HalfRes = false;
    public bool DebugAo = false;
    public bool EnableAa = true;
    public bool PostGi;
    public float AoIntensity = 1f;
    public float AoDistMult = 1f;
    public float AoCleanUp = 1.05f;

    public static int aosamps;
    public int AoSamples = 32;
    public int Passes = 1;
    public int BlurPasses = 4;
    public Texture2D GenerateFrom;
    public Texture2D noise;
    public Texture2D dnoise;
    private Material material;
    private Material material2;
    public Material material3;
    public Material material4;
    public RenderTexture WorldPos;
    public RenderTexture Ao;
    public RenderTexture AoCopy;
    RenderTexture CurrentAo;
    public Shader PostShad;
    public Shader PostShad2;
    public Shader PostShad3;
    Vector2 hflres;

    void OnEnable() {

        material = new Material(Shader.Find("Hidden/PostShader"));
        material2 = new Material(Shader.Find("Hidden/WorldPosScreen"));
        material3 = new Material(Shader.Find("Hidden/BGAOShader"));
        PostShad = Shader.Find("Hidden/PostShader");
        PostShad2 = Shader.Find("Hidden/WorldPosScreen");
        PostShad3 = Shader.Find("Hidden/BGAOShader");
    }
    void Start()
    {
        aosamps = AoSamples;
    }

    // Update is called once per frame
    void Update()
    {

    }
    [ImageEffectOpaque]
    void OnRenderImage( RenderTexture source ,   RenderTexture destination ){

        // The camera's depth mode is saved here and put back after the final Blit.
        DepthTextureMode temp = Camera.main.depthTextureMode;
        Camera.main.depthTextureMode = DepthTextureMode.DepthNormals;

        aosamps = AoSamples;
		if (AoSamples > 0) {
			if (WorldPos == null) {
				WorldPos = new RenderTexture (Camera.main.pixelWidth, Camera.main.pixelHeight, 1, RenderTextureFormat.ARGBFloat);
				Debug.Log ("texture created");
				WorldPos.useMipMap = true;
				WorldPos.autoGenerateMips = true;
				WorldPos.Create ();
			}
			// A change in the camera's pixel size releases the target and recreates it at the new
			// size.
			if (WorldPos.width != Camera.main.pixelWidth || WorldPos.height != Camera.main.pixelHeight) {
				WorldPos.Release ();
				WorldPos = new RenderTexture (Camera.main.pixelWidth, Camera.main.pixelHeight, 1, RenderTextureFormat.ARGBFloat);
				WorldPos.useMipMap = true;
				WorldPos.autoGenerateMips = true;
				Debug.Log ("texture created");
				WorldPos.Create ();
			}

			// HalfRes halves only the AO targets, and WorldPos stays at full resolution; a
			// 1920x1080 camera gives 960x540 AO targets.
			if (HalfRes) {
				hflres.x = Camera.main.pixelWidth / 2;
				hflres.y = Camera.main.pixelHeight / 2;
			} else {
				hflres.x = Camera.main.pixelWidth;
				hflres.y = Camera.main.pixelHeight;
			}


			if (Ao == null) {
				Ao = new RenderTexture ((int)hflres.x, (int)hflres.y, 1, RenderTextureFormat.RHalf);
				Ao.useMipMap = true;
				// Mips on the AO targets are not automatic; they are generated by hand after the
				// blur, only on the target that ends up sampled.
				Ao.autoGenerateMips = false;
				Debug.Log ("texture created");
				Ao.Create ();
			}
			if (Ao.width != (int)hflres.x || Ao.height != (int)hflres.y) {
				Ao = new RenderTexture ((int)hflres.x, (int)hflres.y, 1, RenderTextureFormat.RHalf);
				Debug.Log ("texture created");
				Ao.useMipMap = true;
				Ao.autoGenerateMips = false;
				Ao.Create ();
			}

			if (AoCopy == null) {
				AoCopy = new RenderTexture ((int)hflres.x, (int)hflres.y, 1, RenderTextureFormat.RHalf);
				AoCopy.useMipMap = true;
				AoCopy.autoGenerateMips = false;
				Debug.Log ("texture created");
				AoCopy.Create ();
			}
			if (AoCopy.width != (int)hflres.x || AoCopy.height != (int)hflres.y) {
				AoCopy = new RenderTexture ((int)hflres.x, (int)hflres.y, 1, RenderTextureFormat.RHalf);
				Debug.Log ("texture created");
				AoCopy.useMipMap = true;
				AoCopy.autoGenerateMips = false;
				AoCopy.Create ();
			}
		}
		else if(WorldPos!=null)
		{

			// With AoSamples at zero or below, the targets are released and set to null, so they
			// are rebuilt if sampling is turned back on.
			WorldPos.Release ();
			Ao.Release ();
			AoCopy.Release ();
			Ao = null;
			AoCopy = null;
			WorldPos = null;
		}

	
		if (noise == null) {
			// A supplied GenerateFrom texture becomes noise with its red channel in r and one
			// minus red in g.
			if (GenerateFrom != null) {
				noise = new Texture2D (GenerateFrom.width, GenerateFrom.height, TextureFormat.RGBAFloat, false);
				noise.filterMode = FilterMode.Trilinear;
				Color[] pixz = new Color[GenerateFrom.width * GenerateFrom.height];
				Color[] pixz2 = new Color[pixz.Length];
				pixz = GenerateFrom.GetPixels ();
				for (int i = 0; i < pixz.Length; i++) {
					pixz2 [i] = new Color (pixz [i].r, 1f - pixz [i].r, 0, 0);
				}
				noise.SetPixels (pixz2);
				noise.Apply ();
			} else {
			
				// Otherwise an 8x8 pattern is built with x as the row: r steps 0, 0.25, 0.5, 0.75
				// per row and g steps 0, 0.25, 0.5, 0.75 per column, both wrapping, with a random
				// b and alpha 1.
				int mult = 8;
				noise = new Texture2D (mult, mult, TextureFormat.RGBAFloat, false);
				noise.filterMode = FilterMode.Trilinear;
				Color[] pixels = new Color[mult * mult];
				float val = 1;
				float val2 = 0;
				for (int x = 0; x < mult; x++) {
					for (int y = 0; y < mult; y++) {
						pixels [mult * x + y] = new Color (val2, 1f - val, Random.value, 1f);

						val -= 0.25f;
						if (val <= 0)
							val = 1;

					}

					val2 += 0.25f;
					if (val2 >= 1)
						val2 = 0f;
				}
				noise.SetPixels (pixels);
				noise.Apply ();
			}
		}


		// Materials are rebuilt here if lost, and material4 is first created here when it has not
		// been assigned.
		if (material == null) {
			material = new Material (Shader.Find ("Hidden/PostShader"));


		}
		if (material2 == null) {
			material2 = new Material (Shader.Find ("Hidden/WorldPosScreen"));

		}
		if (material3 == null) {
			material3 = new Material (Shader.Find ("Hidden/BGAOShader"));

		}
		if (material4 == null) {
			material4 = new Material (Shader.Find ("Unlit/CopyTex"));

		}


		if (EnableAa) {
			material3.SetInt ("AaOn", 1);
		} else {
				
			material3.SetInt ("AaOn", 0);
		}

			int sr;

			sr = 0;

		// Defaults to Ao so the final material still gets a texture when sampling is off.
		CurrentAo = Ao;
		Camera cam = Camera.main;

		// Each vector is the normalized direction from this object to a near-plane point at one
		// screen corner of the main camera; the same four go to the world-position and final
		// materials.
		Vector3 topleft = (cam.ScreenToWorldPoint (new Vector3 (0, cam.pixelHeight, cam.nearClipPlane)) - transform.position).normalized;
		Vector3 topright = (cam.ScreenToWorldPoint (new Vector3 (0, 0, cam.nearClipPlane)) - transform.position).normalized;
		Vector3 botleft = (cam.ScreenToWorldPoint (new Vector3 (cam.pixelWidth, cam.pixelHeight, cam.nearClipPlane)) - transform.position).normalized;
		Vector3 botright = (cam.ScreenToWorldPoint (new Vector3 (cam.pixelWidth, 0, cam.nearClipPlane)) - transform.position).normalized;

		if (aosamps > 0) {
			material2.SetMatrix ("_viewToWorld", Camera.main.cameraToWorldMatrix);


			material2.SetVector ("bgtopleft", topleft);
			material2.SetVector ("bgtopright", topright);
			material2.SetVector ("bgbotleft", botleft);
			material2.SetVector ("bgbotright", botright);
			material2.SetVector ("CamviewDir", transform.forward);
			material2.SetVector ("camright", transform.right);
			material2.SetVector ("camfor", transform.forward);
			material2.SetVector ("camup", transform.up);
			// World positions are rendered first, because the AO material reads them through its
			// WorldPos texture.
			Graphics.Blit (source, WorldPos, material2);


			material3.SetVector ("camright", transform.right);
			material3.SetVector ("camfor", transform.forward);
			material3.SetVector ("camup", transform.up);

			material3.SetFloat ("AoSamps", AoSamples);
			material3.SetTexture ("WorldPos", WorldPos);
			material3.SetTexture ("Noise", noise);




			material3.SetFloat ("AddAo", 0);
			material3.SetFloat ("AoDist", AoDistMult);
			material3.SetFloat ("AoSamps", AoSamples);
			material3.SetFloat ("SampleStart", 0f);
			// The raw AO goes into AoCopy, and each blur pass then writes into the other target:
			// with BlurPasses 4 the passes run AoCopy to Ao, Ao to AoCopy, AoCopy to Ao and Ao to
			// AoCopy, leaving CurrentAo as AoCopy, while 3 passes end on Ao and 0 passes stay on
			// AoCopy.
			Graphics.Blit (source, AoCopy, material3);
			CurrentAo = AoCopy;
			material4.SetTexture ("WorldPos", WorldPos);
			material4.SetFloat ("first", 1f);
			for(int i = 0; i < BlurPasses;i++){
				if (sr == 0) {
				
					Graphics.Blit (AoCopy, Ao, material4);
					CurrentAo = Ao;
					sr++;
				} else {
					Graphics.Blit (Ao, AoCopy, material4);
					CurrentAo = AoCopy;
					sr = 0;
				}
			}
			CurrentAo.GenerateMips ();



		}
		material.SetTexture ("AoTex", CurrentAo);

        if (DebugAo) {
            material.SetFloat("debug", 1f);
        }
        else
        {
            material.SetFloat("debug", 0f);
        }
        material.SetTexture ("Noise", dnoise);
		material.SetFloat ("amount", 0.7f);
		material.SetTexture ("WorldPos", WorldPos);
		material.SetFloat ("AoSamps", AoSamples);
		material.SetFloat ("AoIntensity", AoIntensity);
		material.SetFloat ("AoCleanUp", AoCleanUp);
		material.SetMatrix ("_viewToWorld", Camera.main.cameraToWorldMatrix);


		material.SetVector ("bgtopleft", topleft);
		material.SetVector ("bgtopright", topright);
		material.SetVector ("bgbotleft", botleft);
		material.SetVector ("bgbotright", botright);
		material.SetVector ("CamviewDir", transform.forward);



        // PostGi is published as a global shader integer, 1 or 0.
        Shader.SetGlobalInt("BGPostGi", (PostGi ? 1 : 0));


        Graphics.Blit(source, destination, material);

        Camera.main.depthTextureMode = temp;

	}
}
