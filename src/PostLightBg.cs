/*
 * Runs a multi-pass screen lighting effect on the attached camera and carries lighting over from
 * earlier frames. Each OnRenderImage renders lighting from the source image and the previous Last
 * texture into Current. It then blends that over time into Soft using LastDepth and the camera's
 * travel distance, ping-pong blurs Soft, and composites the result onto the destination. Each
 * frame ends by grabbing depth into LastDepth and storing the view direction, so the next frame
 * can compare against them. Render textures are built on the first render and rebuilt whenever
 * HalfResolution flips, which the H key toggles.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class PostLightBg : MonoBehaviour
{
    [Header("Resolution")]
    public bool HalfResolution;

    /// <summary>
    /// Holds the resolution setting the current textures were built with; OnRenderImage compares it
    /// each frame to decide when to rebuild them.
    /// </summary>
    bool LastHalf;
    public bool DebugLightView;

    public bool OverRideGlobalSampleCount = false;

    public Material mat;
    public Material mat2;
    public Material mat3;
    public Material mat4;
    public Material mat5;

    public IntPtr bf;

    /// <summary>
    /// Last holds the previous frame's softened lighting: Soft is copied into it before this
    /// frame's passes, and the ApplyLighting and SoftLight materials read it.
    /// </summary>
    [Header("PrevLight")]
    public RenderTexture Last;
    RenderTexture Last2;
    RenderTexture Soft;
    RenderTexture Soft2;
    RenderTexture Current;
    RenderTexture Normals;

    /// <summary>
    /// LastDepth is written at the end of each frame by the GrabDepth pass and read by the next
    /// frame's SoftLight pass.
    /// </summary>
    [Header("Last View Depth")]
    public RenderTexture LastDepth;


    Camera cam;

    /// <summary>
    /// Pos keeps the camera position from the previous render, so the distance moved between frames
    /// can be measured.
    /// </summary>
    Vector3 Pos;
    Vector3 Rot;
    public bool LocalToPlayer;
    public bool DoNothing;

    public bool UseComputeCopy;
    public ComputeShader CopyCompute;

    /// <summary>
    /// Set in Start so the first OnRenderImage builds the render textures.
    /// </summary>
    bool NewTexs;

    // Use this for initialization
    void Start()
    {
        NewTexs = true;
        cam = GetComponent<Camera>();
        // Set again in OnEnable so the camera still provides motion vectors after the component is
        // re-enabled.
        cam.depthTextureMode = DepthTextureMode.MotionVectors;
        // Materials are also recreated in OnRenderImage when SetStats is on and any of them is
        // missing.
        mat = new Material(Shader.Find("Unlit/ApplyLighting"));
        mat2 = new Material(Shader.Find("Unlit/SoftLight"));
        mat3 = new Material(Shader.Find("Unlit/Finalize"));
        mat4 = new Material(Shader.Find("Unlit/BlurPass"));
        mat5 = new Material(Shader.Find("Unlit/GrabDepth"));
    }
    void OnEnable()
    {

        cam = GetComponent<Camera>();
        cam.depthTextureMode = DepthTextureMode.MotionVectors;
    }
    void Update()
    {
        // Only the flag changes here; the textures are rebuilt on the next render once it differs
        // from LastHalf.
        if(Input.GetKeyUp(KeyCode.H)){
            HalfResolution = !HalfResolution;
        }
    }

    //Render textures for light accumulation
    void CreateScreenTextures()
    {
        Debug.Log("textures craeted");

        // With 1920x1080 at half resolution, Last2 and Current become 960x540, while Last, Soft
        // and Soft2 stay full size.
        int textureDivider = 1;
        if (HalfResolution == true)
        {
            textureDivider = 2;
        }

        Last = new RenderTexture((int)Camera.main.pixelWidth, (int)Camera.main.pixelHeight, 1, RenderTextureFormat.ARGBHalf);
        Last2 = new RenderTexture((int)Camera.main.pixelWidth / textureDivider, (int)Camera.main.pixelHeight / textureDivider, 1, RenderTextureFormat.ARGBHalf);
        Current = new RenderTexture((int)Camera.main.pixelWidth / textureDivider, (int)Camera.main.pixelHeight / textureDivider, 1, RenderTextureFormat.ARGBHalf);
        Soft = new RenderTexture((int)Camera.main.pixelWidth, (int)Camera.main.pixelHeight, 1, RenderTextureFormat.ARGBHalf);
        Soft2 = new RenderTexture((int)Camera.main.pixelWidth, (int)Camera.main.pixelHeight, 1, RenderTextureFormat.ARGBHalf);
        // Random write access has to be enabled before Create for it to take effect.
        Last.enableRandomWrite = true;
        Last.Create();
        Last2.Create();
        Current.Create();
        Soft.enableRandomWrite = true;
        Soft.Create();
        Soft2.Create();
    }



    public bool SoftenLight = true;
    /// <summary>
    /// Sent as FrameBlend to both the SoftLight and BlurPass materials.
    /// </summary>
    public float MaxFrameBlend = 20;

    /// <summary>
    /// Each pass runs two blits, Soft to Soft2 and back, so the result always ends up in Soft; 2
    /// passes make 4 blits.
    /// </summary>
    public int BlurPasses = 2;
    public int TrailBlurPasses = 2;

    /// <summary>
    /// Used only when OverRideGlobalSampleCount is on.
    /// </summary>
    public int CameraSampleCount = 4;

    public bool SetStats = true;
    public bool RenderLight = true;
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // On the first frame both this check and the NewTexs check below can fire, so the textures
        // are created twice.
        if (LastHalf != HalfResolution)
        {
            LastHalf = HalfResolution;
            CreateScreenTextures();
        }

        if (NewTexs == true)
        {
            CreateScreenTextures();
            NewTexs = false;
        }




        // Must be measured before Pos is overwritten. It is the distance moved since the last
        // render and goes to SoftLight as FrameMove; on the first frame Pos is zero, so it is the
        // distance from the origin.
        float dist = Vector3.Distance(Pos, transform.position);


        Pos = transform.position;
        Rot = transform.forward.normalized;

        if (LastDepth == null)
        {
            LastDepth = new RenderTexture((int)Camera.main.pixelWidth, (int)Camera.main.pixelHeight, 1, RenderTextureFormat.RHalf);
            LastDepth.enableRandomWrite = true;
            LastDepth.Create();
        }
        else {
            // Rebuilt at the new size when the screen resizes, and the old texture is released
            // first.
            if (LastDepth.width != Camera.main.pixelWidth || LastDepth.height != Camera.main.pixelHeight) { 
                LastDepth.Release();
                LastDepth = new RenderTexture((int)Camera.main.pixelWidth, (int)Camera.main.pixelHeight, 1, RenderTextureFormat.RHalf);
                LastDepth.enableRandomWrite = true;
                LastDepth.Create();
            }
        }



        // When SetStats is off, no material parameters are updated, no materials are created, and
        // Soft is not copied into Last.
        if (SetStats) {
             if (mat == null)
            {
                mat = new Material(Shader.Find("Unlit/ApplyLighting"));
            }
            if (mat2 == null)
            {
                mat2 = new Material(Shader.Find("Unlit/SoftLight"));
            }
            if (mat3 == null)
            {
                mat3 = new Material(Shader.Find("Unlit/Finalize"));
            }
            if (mat4 == null)
            {
                mat4 = new Material(Shader.Find("Unlit/BlurPass"));
            }
            if (mat5 == null)
            {
                mat5 = new Material(Shader.Find("Unlit/GrabDepth"));
            }

            // In Unity screen space, y grows upward, so bgtopleft comes from pixel (0, height),
            // bgtopright from (0, 0), bgbotleft from (width, height) and bgbotright from (width,
            // 0). Each is a unit direction from the camera to that corner on the near plane.
            Vector3 topleftit = (cam.ScreenToWorldPoint(new Vector3(0, cam.pixelHeight, cam.nearClipPlane)) - transform.position).normalized;
            Vector3 topRightit = (cam.ScreenToWorldPoint(new Vector3(0, 0, cam.nearClipPlane)) - transform.position).normalized;
            Vector3 bottomLeightit = (cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, cam.nearClipPlane)) - transform.position).normalized;
            Vector3 bottomRight = (cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, 0, cam.nearClipPlane)) - transform.position).normalized;

            mat.SetVector("bgtopleft", topleftit);
            mat.SetVector("bgtopright", topRightit);
            mat.SetVector("bgbotleft", bottomLeightit);
            mat.SetVector("bgbotright", bottomRight);

            mat2.SetVector("bgtopleft", topleftit);
            mat2.SetVector("bgtopright", topRightit);
            mat2.SetVector("bgbotleft", bottomLeightit);
            mat2.SetVector("bgbotright", bottomRight);

            if (OverRideGlobalSampleCount == true)
            {
                if (HalfResolution == true)
                {
                    // At half resolution the sample count is raised by half, so 4 becomes 6.
                    mat.SetFloat("sampcount", (CameraSampleCount) * (1.5f));
                }
                else {
                    mat.SetFloat("sampcount", CameraSampleCount);
                }
            }
            else
            {

                mat.SetFloat("sampcount", BGGISettings.GlobalSampleCount);
            }
            Matrix4x4 q = cam.cameraToWorldMatrix;
            mat.SetMatrix("_viewToWorld", q);

            mat.SetVector("CamviewDir", transform.forward);
            mat2.SetVector("CamviewDir", transform.forward);

            // pxsize is one full-resolution texel; at half resolution pxsizeh is doubled, so a
            // 1920-wide screen gives 1/1920 and 1/960 respectively.
            mat4.SetVector("pxsize", new Vector2(1.0f / cam.pixelWidth, 1.0f / cam.pixelHeight));
            mat2.SetVector("pxsize", new Vector2(1.0f / cam.pixelWidth, 1.0f / cam.pixelHeight));
            if (HalfResolution == false)
            {
                mat4.SetVector("pxsizeh", new Vector2(1.0f / cam.pixelWidth, 1.0f / cam.pixelHeight));
                mat2.SetVector("pxsizeh", new Vector2(1.0f / cam.pixelWidth, 1.0f / cam.pixelHeight));
            }
            else
            {
                mat4.SetVector("pxsizeh", new Vector2(1.0f / cam.pixelWidth, 1.0f / cam.pixelHeight)*2.0f);
                mat2.SetVector("pxsizeh", new Vector2(1.0f / cam.pixelWidth, 1.0f / cam.pixelHeight) * 2.0f);
            }


            mat2.SetFloat("FrameBlend", MaxFrameBlend);


            // Copying before Soft is overwritten lets Last hold the previous frame's final
            // lighting.
            Graphics.Blit(Soft, Last);


            mat2.SetVector("CamFor", transform.forward);
        }
        mat.mainTexture = source;
        mat.SetTexture("LastLight", Last);
        if (RenderLight == true)
        {
            // When RenderLight is off, Current keeps whatever an earlier frame left in it.
            Graphics.Blit(source, Current, mat);
        }

        if (SoftenLight == true)
        {


            mat2.SetTexture("LastDepth", LastDepth);
            mat2.SetTexture("Last", Last);
            mat2.SetFloat("FrameMove", dist);
            // SoftLight combines this frame's Current with Last, LastDepth and the camera
            // movement, and writes the result into Soft.
            Graphics.Blit(Current, Soft, mat2);


            // The first loop runs with BlurAll at 1 and the trail loop with BlurAll at 0.
            mat4.SetFloat("BlurAll", 1.0f);
            mat4.SetFloat("FrameBlend", MaxFrameBlend);
            for (int j = 0; j < BlurPasses; j++)
            {
                Graphics.Blit(Soft, Soft2, mat4);
                Graphics.Blit(Soft2, Soft, mat4);
            }
            mat4.SetFloat("BlurAll", 0.0f);

            for (int j = 0; j < TrailBlurPasses; j++)
            {
                Graphics.Blit(Soft, Soft2, mat4);
                Graphics.Blit(Soft2, Soft, mat4);
            }

            // Finalize combines the source with the lighting texture; the debug value 1 or 0
            // follows DebugLightView.
            mat3.SetTexture("Lighting", Soft);

            if (DebugLightView == true)
            {
                mat3.SetFloat("debug", 1);

            }
            else
            {
                mat3.SetFloat("debug", 0);

            }

            Graphics.Blit(source, destination, mat3);
        }
        else {



            // Without softening, the raw Current lighting is composited directly and no blur runs.
            mat3.SetTexture("Lighting", Current);

            Graphics.Blit(source, destination, mat3);
        }

        if (RenderLight == true)
        {
            // With a null source, mat5 fills LastDepth on its own, ready for the next frame's
            // SoftLight pass.
            Graphics.Blit(null, LastDepth, mat5);
        }

        // Set after this frame's passes, so during the next frame SoftLight sees this frame's
        // direction as the previous one.
        mat2.SetVector("PrevCamviewDir", transform.forward);


    }
}
