/*
 * Builds and maintains a square set of GPU grids over Size by Size cells: army navigation flow
 * fields, terrain heights, walk masks, obstacles, area damage, blood and liquid simulation, and 2D
 * point lights. Awake places the grid, optionally fitting it to the armies or to a campaign
 * rectangle, and publishes settings into static fields. Start binds shared buffers, and the first
 * Update calls Create, which allocates the render textures and renders ground heights and
 * non-walkable masks with a hidden top-down camera. Every later Update steps the liquid simulation
 * on a timer. It then runs navigation passes: per-team flow-field dispatches, a moving
 * obstacle-refresh window, and a few FullSearch calls for active targets. Static members such as
 * gpos, us, gs, total, the textures and navGpu let other classes map positions to cells and start
 * searches without holding an instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

public class NavGrid : MonoBehaviour
{
    /// <summary>
    /// When true, Awake skips the army fit even if FitGridToArmies is set.
    /// </summary>
    public bool DisablefitGrid;
    /// <summary>
    /// Static inputs to the fit in Awake, set by other code before the grid wakes; ArmyDistance
    /// becomes the new Size and GridCornerFit the new corner after clamping.
    /// </summary>
    public static bool FitGridToArmies = false;
    public static float ArmyDistance;
    public static Vector3 GridCornerFit;
    public bool DisableNavigationInitialize;
    /// <summary>
    /// Cursor, in cells, of the obstacle-refresh window that Update moves by updateArea each pass
    /// and wraps to zero once both axes pass Size.
    /// </summary>
    public Vector2 CurrentUpdate;
    /// <summary>
    /// Cells per side. Dispatches divide it by 8 or 16 with integer division, so Size 1000 gives
    /// 125 groups of 8 or 62 groups of 16.
    /// </summary>
    public int Size = 1000;
    public bool PauseNav = false;
    public int DepthTexRes = 2048;
    /// <summary>
    /// Fraction of Size refreshed per pass by the moving window; Awake overwrites the inspector
    /// value with 0.02.
    /// </summary>
    public float GridObstacleUpdateSpeed = 0.05f;
    /// <summary>
    /// Static copies of MaxActiveTargets and MaxActiveTargetSearches, so the static AddTarget can
    /// wrap its ring of slots.
    /// </summary>
    public static int maxActiveTargets;
    public static int maxActiveTargetSearches;
    public int StartSearch;
    public static int startSearch;
    public Texture BloodTile;

    public ComputeShader NavGpu = null;
    public static ComputeShader navGpu = null;

    public ComputeShader LiquidPhysics;
    public static ComputeShader liquidPhysics;

    public bool EnableLiquidPhysics;

    public bool LiquidVolumes = false;
    public bool AiLiquidInteract = false;

    /// <summary>
    /// Rain values: RainControl lets other code push the static rainAmount and rainFrequency into
    /// these instance fields each Update.
    /// </summary>
    public int RainAmount = 0;
    public static int rainAmount = 0;
    public static bool RainControl = false;

    public float RainFrequency = 0.5f;

    public static float rainFrequency;

    /// <summary>
    /// Seconds since rain was last sent to the liquid shader; compared with RainFrequency.
    /// </summary>
    float rftime = 0;
    public Color rcol;

    public static bool aiLiquidInteract = false;

    /// <summary>
    /// Seconds since splash particles were last enabled; compared with ParticleSpawnRate.
    /// </summary>
    float pspawn = 0;

    public float ParticleSpawnRate = 0.25f;

    public static int SplashDamageSlotCount = 1;

    public ProjectileSettings SplashParticle;

    public bool StressTest = false;

    public LayerMask Walkable;

    public static LayerMask walkable;

    public LayerMask NotWalkable;

    public LayerMask DynamicObstacles;

    public float GridWidth = 1;

    public int MaxAis = 4;

    public static bool AcceleratePaths;

    /// <summary>
    /// accounter counts passes once the bake is done, until it passes 2000; acmcount is the
    /// adaptive number of nav passes per frame during the bake.
    /// </summary>
    int accounter = 0;
    int Check = 0;
    Vector4[] Stuff;
    int acmcount;

    /// <summary>
    /// Static copy of Size that other classes can read.
    /// </summary>
    public static int size = 1000;

    public bool DebugGrid = false;
    public Shader shad;

    public static List<PointLightTwoD> PointLights;

    /// <summary>
    /// Set to this instance at the end of Create, and cleared in OnDestroy.
    /// </summary>
    public static NavGrid ActiveGrid;

    /// <summary>
    /// Whether OnGUI draws the black overlay and the progress text.
    /// </summary>
    bool fade;


    public static RenderTexture GroundDepthTex;

    public static RenderTexture PointLightsTwoD;

    /// <summary>
    /// Navigation distance fields as 2D texture arrays: GridNav has one slice per team, and
    /// GridNavOrder has one slice per target search slot.
    /// </summary>
    public static RenderTexture GridNav;
    public static RenderTexture GridNavOrder;

    public RenderTexture gridNavOrder;
    public RenderTexture gridNav;

    public static RenderTexture GridNavDirection;
    public static RenderTexture NavOrderDirection;

    public RenderTexture navOrderDirection;

    public static RenderTexture AiGpuGrid;

    public static RenderTexture BloodSplat;

    public RenderTexture pointLightsTwoD;
    public RenderTexture bloodSplat;
    public RenderTexture bloodSplatread;



    public RenderTexture DynamicGrid;

    public RenderTexture GroundDepth;

    public RenderTexture NoWalk;

    public static RenderTexture LiquidVolumeTex;
    public static RenderTexture LiquidVolumeFloat;

    /// <summary>
    /// Area damage is double-buffered. One texture is read as DamageGrid while the other is written
    /// as DamageGridWrite, and ClearDamage swaps them.
    /// </summary>
    public static RenderTexture DamageGrid;

    public static RenderTexture DamageGridWrite;

    public static RenderTexture damageGrid1;
    public static RenderTexture damageGrid2;

    /// <summary>
    /// Either 0 or 1; selects which damage texture ClearDamage clears and turns into the write
    /// target.
    /// </summary>
    public static int currentdamage = 0;


    public RenderTexture LiquidVolumeCurrent;
    
    public static RenderTexture LiquidColor;

    public RenderTexture gridNavDirection;



    public static RenderTexture ObstacleGrid;

    public int MaxActiveTargets = 30;
    public int MaxActiveTargetSearches = 10;

    /// <summary>
    /// Highest valid cell index, Size*Size - 1 after Create; GetGrid clamps its result to this
    /// value.
    /// </summary>
    public static int total;

    /// <summary>
    /// gpos is the world position of cell (0,0), shifted half a cell; us is the cell width and gs
    /// the number of cells per row, all used by GetGrid.
    /// </summary>
    public static Vector3 gpos;
    public static float us;
    public static float gs;

    Color[] Depth;

    /// <summary>
    /// Stopwatch started in TargetSearch; Update sets it back to null on the next frame.
    /// </summary>
    static Stopwatch sw;
    /// <summary>
    /// When set before Awake, CampaignGrid supplies the corner in xyz and the Size in w, and the
    /// flag is cleared after one use.
    /// </summary>
    public static bool UseCampGrid = false;
    public static Vector4 CampaignGrid;
    Texture2DArray Grids;

    public Terrain terr;
    TerrainData td;

    public Texture TerrainHeight;

    /// <summary>
    /// Terrain pixel error saved in Awake and restored in Create, after the ground has been
    /// rendered at full detail.
    /// </summary>
    float lastpx;
    /// <summary>
    /// True until the first nav pass after Create, which then runs 100 extra full dispatches to
    /// seed the paths.
    /// </summary>
    bool startpath;
    int stcnt;
    /// <summary>
    /// Team whose flow field is updated next once the bake is over; it cycles through all teams.
    /// </summary>
    int currentteam;
    /// <summary>
    /// Counts completed team rounds to decide when ClearPaths is sent.
    /// </summary>
    int gtcount;
    int gcount;
    /// <summary>
    /// Create is deferred: Start sets createnow, and Update calls Create once cwait is above zero.
    /// </summary>
    bool createnow;
    int cwait;
    /// <summary>
    /// Time since the last liquid step; the step runs at most once every 0.025 seconds.
    /// </summary>
    float ltimer;
    bool enablethreadmanage;

    /// <summary>
    /// Inspector test: setting DebugHalf sends ValueTest through a 16-bit texture on the GPU and
    /// stores what comes back in ValueReturn.
    /// </summary>
    public bool DebugHalf;
    public float ValueTest;
    public float ValueReturn;
    RenderTexture hlftest;

    /// <summary>
    /// Releases and destroys the GPU textures and buffers. It also resets the statics (grid size,
    /// lists, ActiveGrid, OrderBuffer), so that a grid created later does not see this one's state.
    /// </summary>
    void OnDestroy()
    {
        ObstacleGrid.Release();
        ObstacleGrid = null;
        if (LiquidColor != null) LiquidColor.Release();
        DamageGrid.Release();
        if (LiquidVolumeFloat != null) LiquidVolumeFloat.Release();
        if (LiquidVolumeTex != null) LiquidVolumeTex.Release();

        // The inspector mirror fields are cleared so they do not keep references to textures
        // released here.
        navOrderDirection = null;
        NavOrderDirection.Release();
        Destroy(NavOrderDirection);
        AiGpuGrid.Release();


        gridNavDirection = null;
        GridNavDirection.Release();

        gridNavOrder = null;
        GridNavOrder.Release();
        Destroy(GridNavOrder);
        gridNavDirection = null;
        GridNav.Release();
        GroundDepthTex.Release();
        GroundDepth.Release();
        PointLightsTwoD.Release();
        bloodSplat = null;
        BloodSplat.Release();
        DynamicGrid.Release();
        if (hlftest != null) hlftest.Release();
        if (LiquidVolumeCurrent != null) LiquidVolumeCurrent.Release();
        Destroy(hlftest);
        Destroy(DynamicGrid);
        Destroy(LiquidVolumeCurrent);
        Destroy(LiquidColor);
        Destroy(DamageGrid);
        Destroy(LiquidVolumeFloat);
        Destroy(LiquidVolumeTex);
        OrderBuffer.Dispose();

        // A zero grid size tells the shaders that read the global gsize that no grid is active.
        Shader.SetGlobalFloat("gsize", 0);
        Destroy(AiGpuGrid);
        Destroy(GridNavDirection);
        Destroy(GridNav);
        Destroy(GroundDepthTex);
        Destroy(GroundDepth);
        Destroy(PointLightsTwoD);
        pointLightsTwoD = null;
        Destroy(BloodSplat);

        if (emitbuff != null)
        {
            emitbuff.Dispose();
        }
        // The height readback buffer is disposed and GetNow cleared, so LateUpdate stops calling
        // GetData on it.
        if (GHeights != null)
        {
            GHeights.Dispose();
            GHeights = null;
        }
        GetNow = false;
        total = 0;
        PointLights = null;
        ActiveGrid = null;
        Destroy(ActiveGrid);
        OrderBuffer = null;

        GC.Collect();
    }

    /// <summary>
    /// gridPos is the grid centre, set in Awake. A position passes when it is more than 50 units
    /// inside both edges. With corner 0 and Size 1000 the centre is 500, so x=460 passes (40 &lt;
    /// 450) and x=960 fails (460). The half-width uses Size, not Size*GridWidth.
    /// </summary>
    public static bool CheckBounds(Vector3 pos)
    {
        if (Mathf.Abs(pos.x - gridPos.x) < (staticSize * 0.5f) - 50 && Mathf.Abs(pos.z - gridPos.z) < (staticSize * 0.5f) - 50) { return true; }
        return false;
    }


    /// <summary>
    /// TargetList is a ring of at most maxActiveTargets targets; targetList mirrors it so it shows
    /// in the inspector.
    /// </summary>
    public static List<Target> TargetList;
    public static List<Target> targetList;

    public static int ActiveTargets;
    public static int ActiveSearchTarget;

    int curtarg;

    /// <summary>
    /// 1000 entries of three floats, created in Awake and bound to the AI and nav kernels as
    /// AllOrders.
    /// </summary>
    public static ComputeBuffer OrderBuffer;

    /// <summary>
    /// Set by other code to ask Update for one updateDynamicGrid call; Update clears it first.
    /// </summary>
    public static bool UpdateDynamicGrid;

    static Camera Cam;

    /// <summary>
    /// Gives the target a search slot from a counter that wraps at maxActiveTargetSearches; with 12
    /// slots, the target given slot 11 resets the counter to 0. It then stores the target in the
    /// ring and sets its Team to the ring index.
    /// </summary>
    public static void AddTarget(Target targ)
    {
        targ.SearchGrid = ActiveSearchTarget;
        ActiveSearchTarget++;
        if (ActiveSearchTarget>= maxActiveTargetSearches)
        {
            Debug.Log("maxes searches reached reseting");
            ActiveSearchTarget = 0;
        }

        // When the ring is full, writing restarts at slot 0 and the game object of its old
        // occupant is destroyed. With 12 slots, the 13th target replaces slot 0 and leaves
        // ActiveTargets at 1.
        if (ActiveTargets >= maxActiveTargets)
        {
            ActiveTargets = 0;

            Destroy(TargetList[ActiveTargets].gameObject);
            TargetList[ActiveTargets] = targ;
            TargetList[ActiveTargets].Team = ActiveTargets;

            ActiveTargets = ActiveTargets + 1;

            return;
        }

        // The list grows only until it reaches ActiveTargets. After a wrap, the slots already hold
        // older targets, whose game objects are destroyed before they are replaced.
        if (TargetList.Count <= ActiveTargets)
        {
            TargetList.Add(targ);
        }
        else
        {
            Destroy(TargetList[ActiveTargets].gameObject);
        }

        TargetList[ActiveTargets] = targ;
        TargetList[ActiveTargets].Team = ActiveTargets;

        ActiveTargets = ActiveTargets + 1;
    }

    /// <summary>
    /// Draws the start-up overlay. Once LateUpdate has set started and the bake reaches 80 percent
    /// of the farthest army distance, fvalue falls by deltaTime on each call and lowers the overlay
    /// alpha until fade is switched off.
    /// </summary>
    private void OnGUI()
    {
        if (started)
        {
            if (pathdistancesearched >= Army.FarthestArmies*0.8f)
            {
                fvalue -= Time.deltaTime;
                Fade.SetPixel(0, 0, new Color(0, 0, 0, Mathf.Max(0, fvalue)));
                bfade = new Color(1, 0, 0, 0);
                Fade.Apply();

                if (fvalue <= 0)
                {
                    fade = false;

                }
            }
        }


        if (fade)
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Fade);

            // Progress is pathdistancesearched divided by 80 percent of FarthestArmies, capped at
            // 100. With FarthestArmies 500 the goal is 400, so 100 searched steps show 25%.
            int total = (int)Mathf.Min(100, (Mathf.Max(1, pathdistancesearched) / (Army.FarthestArmies * 0.8f)) * 100);

            if (total < 100)
            {
                // The skin's font size is shared, so it is saved and restored to leave other GUI
                // labels unchanged.
                int fontsize = GUI.skin.label.fontSize;
                GUI.skin.label.fontSize = 24;
                GUI.Label(new Rect(Screen.width / 2-100, Screen.height / 2, 500, 50), "Initializing Battle.. " + total + "%");
                GUI.skin.label.fontSize = 16;
                GUI.Label(new Rect(Screen.width / 2 - 250, (Screen.height / 2) + 80, 700, 40), "Press Space To Skip. (Warning Army Navigation May Fail Briefly If Skipped!)");
                GUI.skin.label.fontSize = fontsize;
            }
        }
    }
    /// <summary>
    /// Places and sizes the grid, applies the campaign and RTS limits, and copies settings into
    /// statics. No GPU grids are made here apart from GridNav and OrderBuffer; Create builds the
    /// rest.
    /// </summary>
    private void Awake()
    {
        walkable = Walkable;
        GridObstacleUpdateSpeed = 0.02f;


        if (CampaignLevel.CampaignActive)
        {
            MaxActiveTargets = 12;
            MaxActiveTargetSearches = 12;
        }

        // A 1x1 placeholder, so GridNav exists before Create replaces it with the full-size team
        // array.
        GridNav = new RenderTexture(1, 1, 0, RenderTextureFormat.R16);

        GridNav.Create();

        // Clamps the fitted corner so a square of ArmyDistance stays inside the original square.
        // With the grid at x=0, Size 1000, ArmyDistance 400 and a corner at 800, x becomes
        // min(800, 600) = 600, and the grid covers 600 to 1000.
        if (FitGridToArmies&& DisablefitGrid==false)
        {
            if (CampaignLevel.CampaignActive == false)
            {
                if (ArmyDistance < Size)
                {
                    GridCornerFit.x = Mathf.Max(GridCornerFit.x, transform.position.x);
                    GridCornerFit.x = Mathf.Min(GridCornerFit.x, (transform.position.x) + Size - ArmyDistance);

                    GridCornerFit.z = Mathf.Max(GridCornerFit.z, transform.position.z);
                    GridCornerFit.z = Mathf.Min(GridCornerFit.z, (transform.position.z) + Size - ArmyDistance);

                    Debug.Log("FITTING GRID TO ARMIES!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    transform.position = new Vector3(GridCornerFit.x, 1500, GridCornerFit.z);
                    Size = (int)ArmyDistance;
                    size = Size;
                    total = Size * Size;
                    gpos = transform.position;
                    gpos.x = Mathf.RoundToInt(gpos.x);
                    gpos.z = Mathf.RoundToInt(gpos.z);
                    transform.position = (gpos);
                    // The half-cell shift (x down, z up) matches the one in Create and the camera
                    // offset, so GetGrid's truncation lands on the cell that was rendered there.
                    gpos.x = gpos.x - (GridWidth / 2);
                    gpos.z = gpos.z + (GridWidth / 2);
                    us = GridWidth;
                    gs = Size;
                }
            }
        }

        // The campaign rectangle takes priority over the army fit because it runs after it and
        // overwrites both the position and Size.
        if (UseCampGrid)
        {
                UseCampGrid = false;
                transform.position = new Vector3(CampaignGrid.x, CampaignGrid.y, CampaignGrid.z);
                Size = (int)CampaignGrid.w;
        }
     
        // The overlay starts fully opaque black; OnGUI later fades it by lowering this one pixel's
        // alpha.
        fvalue = 1;
        Fade = new Texture2D(1, 1);
        Fade.SetPixel(0, 0, new Color(0, 0, 0, 1));
        bfade = new Color(1, 0, 0, 0);
        Fade.Apply();
        // The grid is held at height 1500. gridPos then becomes the centre by adding half of Size
        // in x and z, for CheckBounds.
        transform.position = new Vector3(transform.position.x, 1500, transform.position.z);
        staticSize = Size;
        gridPos = transform.position;
        gridPos.x += staticSize * 0.5f;
        gridPos.z += staticSize * 0.5f;




        if (!CampaignLevel.CampaignActive)
        {
            ThreadManager.SpawnBattleMenuArmies();
        }

        // RTS or campaign play gets the overlay and 12 target and search slots. DisableRts gets
        // the overlay and zero slots, which leaves GridNavOrder with no search slices.
        if (EnableRts || CampaignLevel.CampaignActive)
        {
            fade = true;
            MaxActiveTargets = 12;
            MaxActiveTargetSearches = 12;
        }
        else if (DisableRts)
        {
            fade = true;
            MaxActiveTargets = 0;
            MaxActiveTargetSearches = 0;
        }

        currentdamage = 0;
        Debug.Log("Grid CALLING AWAKE FUNCTION");
        AcceleratePaths = true;
        SplashDamageSlotCount = 1;
        LiquidEmmitters = new List<LiquidEmmitter>();
        txscroll = 0;
        // Each entry is 12 bytes (three floats); Start and every Update bind it to the AI kernels.
        OrderBuffer = new ComputeBuffer(1000, sizeof(float) * 3);




        ActiveTargets = 0;
        ActiveSearchTarget = 0;

        // Published after the campaign and RTS overrides, so AddTarget wraps at the final limits.
        maxActiveTargets = MaxActiveTargets;
        maxActiveTargetSearches = MaxActiveTargetSearches;


        size = Size;

        TargetList = new List<Target>();
        enablethreadmanage = true;

        // A pixel error of 1 keeps terrain detail high until Create has rendered the ground
        // heights; Create then restores the saved value.
        if (terr != null)
        {
            lastpx = terr.heightmapPixelError;
            terr.heightmapPixelError = 1;
        }

        PointLights = new List<PointLightTwoD>();



        Debug.Log("Grid DONE AWAKE FUNCTION");

    }

    /// <summary>
    /// Sets the liquid shader's rain colour and turns rain off, seeds the frame timing used by the
    /// bake, and binds shared buffers. The colour is scaled by 0.8 in every channel, alpha
    /// included.
    /// </summary>
    void Start()
    {
        rcol = new Color(147.0f / 255.0f, 103.0f / 255.0f, 74.0f / 255.0f, (26.0f / 256.0f)) * 0.8f;
        LiquidPhysics.SetInt("Rain", 0);
        LiquidPhysics.SetVector("rcol", rcol);
        acmcount = 1;
        MyDelta = Time.deltaTime;
        LastTime = Time.realtimeSinceStartup;

        // Kernel 1 needs the splash damage buffer from ThreadManager before any nav dispatch runs.
        NavGpu.SetBuffer(1, "SplashDamages", ThreadManager.SplashBuff);

        Debug.Log("Grid CALLING START FUNCTION");

        // Create runs on the first Update rather than here; Update checks this flag.
        createnow = true;
        navGpu = NavGpu;
        Army.AiCompute.SetBuffer(0, "AllOrders", OrderBuffer);
        Army.AiCompute.SetBuffer(1, "AllOrders", OrderBuffer);

        Debug.Log("Grid DONE START FUNCTION");
    }



    /// <summary>
    /// Allocates every Size by Size GPU texture and renders ground heights and the non-walkable
    /// mask with a hidden orthographic camera. It then runs nav kernel 0 once over the whole grid
    /// to build the initial cell data. GetGrid, the nav passes and the liquid step all depend on
    /// what it sets up.
    /// </summary>
    void Create()
    {
        Debug.Log("Grid CALLING CREATE FUNCTION");

        // Kept as the camera target after the ground render, so updateDynamicGrid can re-render
        // dynamic objects into it.
        DynamicGrid = new RenderTexture(Size, Size, 1, RenderTextureFormat.RHalf);
        startpath = true;
        if (terr != null)
        {
            td = terr.terrainData;
        }
        // Last cell index, e.g. 999,999 for Size 1000; GetGrid clamps to it.
        total = (Size * Size) - 1;

        // The corner is rounded to whole units before the half-cell shift, so cells line up with
        // integer world coordinates when GridWidth is 1.
        gpos = transform.position;

        gpos.x = Mathf.RoundToInt(gpos.x);
        gpos.z = Mathf.RoundToInt(gpos.z);

        transform.position = (gpos);

        gpos.x = gpos.x - (GridWidth / 2);
        gpos.z = gpos.z + (GridWidth / 2);
        us = GridWidth;
        gs = Size;

        if (BloodSplat != null)
        {
            BloodSplat.Release();
        }


        // Blood splat texture with mip levels. These are built by the explicit GenerateMips after
        // each liquid step, because automatic mips are off.
        BloodSplat = new RenderTexture(Size, Size, 0, RenderTextureFormat.ARGB32);
        BloodSplat.enableRandomWrite = true;
        BloodSplat.autoGenerateMips = false;
        BloodSplat.useMipMap = true;
        BloodSplat.Create();


        // One byte per cell; nav kernels 0 and 1 read it as Obstacles or Obstables.
        ObstacleGrid = new RenderTexture(Size, Size, 0, RenderTextureFormat.R8);

        ObstacleGrid.enableRandomWrite = true;
        ObstacleGrid.autoGenerateMips = false;
        ObstacleGrid.useMipMap = false;
        ObstacleGrid.Create();

        

        // The liquid volume textures are made only when LiquidVolumes is on; Update creates them
        // later if V switches volumes on afterwards.
        if (LiquidVolumes)
        {
            if (LiquidVolumeTex != null)
            {
                LiquidVolumeTex.Release();
            }
            LiquidVolumeTex = new RenderTexture(Size, Size, 0, RenderTextureFormat.RInt);
            LiquidVolumeTex.enableRandomWrite = true;
            LiquidVolumeTex.useMipMap = false;
            LiquidVolumeTex.Create();

            if (LiquidVolumeFloat != null)
            {
                LiquidVolumeFloat.Release();
            }
            LiquidVolumeFloat = new RenderTexture(Size, Size, 0, RenderTextureFormat.RHalf);
            LiquidVolumeFloat.enableRandomWrite = true;
            LiquidVolumeFloat.useMipMap = true;
            LiquidVolumeFloat.autoGenerateMips = false;
            LiquidVolumeFloat.Create();


            if (LiquidVolumeCurrent != null)
            {
                LiquidVolumeCurrent.Release();
            }
            LiquidVolumeCurrent = new RenderTexture(Size, Size, 0, RenderTextureFormat.ARGB32);
            LiquidVolumeCurrent.enableRandomWrite = true;
            LiquidVolumeCurrent.useMipMap = false;
            LiquidVolumeCurrent.Create();

            if (LiquidColor != null)
            {
                LiquidColor.Release();
            }
            LiquidColor = new RenderTexture(Size, Size, 0, RenderTextureFormat.ARGB32);
            LiquidColor.enableRandomWrite = true;
            LiquidColor.useMipMap = false;
            LiquidColor.Create();

            Shader.SetGlobalTexture("liquidcolor", LiquidColor);
        }

        // Read copy of BloodSplat. Liquid kernel 0 reads it while writing BloodSplat, and Update
        // copies BloodSplat back into it after each step.
        bloodSplatread = new RenderTexture(Size, Size, 0, RenderTextureFormat.ARGB32);
        bloodSplatread.enableRandomWrite = true;
        bloodSplatread.autoGenerateMips = false;
        bloodSplatread.useMipMap = true;
        bloodSplatread.Create();

        // Point lights use half resolution: Size 1000 gives 500 by 500, which LateUpdate reduces
        // through four mip levels.
        PointLightsTwoD = new RenderTexture(Size / 2, Size / 2, 0, RenderTextureFormat.ARGB32);
        PointLightsTwoD.enableRandomWrite = true;
        PointLightsTwoD.autoGenerateMips = false;
        PointLightsTwoD.useMipMap = true;
        PointLightsTwoD.Create();

        pointLightsTwoD = PointLightsTwoD;

        bloodSplat = BloodSplat;

        // Both damage textures have the same format and size, so ClearDamage can swap their roles.
        damageGrid1 = new RenderTexture(Size, Size, 0, RenderTextureFormat.R8);
        damageGrid1.enableRandomWrite = true;
        damageGrid1.useMipMap = false;
        damageGrid1.Create();

        damageGrid2 = new RenderTexture(Size, Size, 0, RenderTextureFormat.R8);
        damageGrid2.enableRandomWrite = true;
        damageGrid2.useMipMap = false;
        damageGrid2.Create();

        DamageGrid = damageGrid1;
        DamageGridWrite = damageGrid2;

        // The AI first reads damageGrid1, the same texture as DamageGrid, until ClearDamage swaps
        // them.
        Army.AiCompute.SetTexture(1, "AreaDamage", damageGrid1);
        Army.AiCompute.SetTexture(0, "AreaDamage", damageGrid1);

        // Direction arrays are 1x1 per slice. GridNavDirection has one slice per team and
        // NavOrderDirection one per target slot.
        GridNavDirection = new RenderTexture(1, 1, 0, RenderTextureFormat.R8);
        GridNavDirection.dimension = TextureDimension.Tex2DArray;
        GridNavDirection.enableRandomWrite = true;
        GridNavDirection.volumeDepth = ThreadManager.Teams.Count;
        GridNavDirection.Create();

        NavOrderDirection = new RenderTexture(1, 1, 0, RenderTextureFormat.R8);
        NavOrderDirection.dimension = TextureDimension.Tex2DArray;
        NavOrderDirection.enableRandomWrite = true;
        NavOrderDirection.volumeDepth = MaxActiveTargets;
        NavOrderDirection.wrapMode = TextureWrapMode.Clamp;
        NavOrderDirection.Create();

        gridNavDirection = GridNavDirection;
        gridNavDirection.dimension = TextureDimension.Tex2DArray;

        // GroundDepth is the camera target and has a depth buffer; GroundDepthTex is the copy
        // without one that every kernel reads.
        GroundDepth = new RenderTexture(Size, Size, 1, RenderTextureFormat.RGFloat);
        GroundDepthTex = new RenderTexture(Size, Size, 0, RenderTextureFormat.RGFloat);
        GroundDepth.wrapMode = TextureWrapMode.Clamp;
        
        GroundDepthTex.wrapMode = TextureWrapMode.Clamp;
        GroundDepth.enableRandomWrite = true;
        GroundDepthTex.enableRandomWrite = true;

        NoWalk = new RenderTexture(Size, Size, 1, RenderTextureFormat.R8);
        NoWalk.enableRandomWrite = true;
        NoWalk.Create();

        GroundDepth.wrapMode = TextureWrapMode.Clamp;
        GroundDepthTex.wrapMode = TextureWrapMode.Clamp;

        AiGpuGrid = new RenderTexture(Size, Size, 0, RenderTextureFormat.RInt);
        AiGpuGrid.wrapMode = TextureWrapMode.Clamp;
        AiGpuGrid.enableRandomWrite = true;
        AiGpuGrid.Create();


        // One 16-bit slice per team. Point filtering keeps samples from blending across cell
        // boundaries.
        GridNav = new RenderTexture(Size, Size, 0, RenderTextureFormat.R16);
        GridNav.dimension = TextureDimension.Tex2DArray;
        GridNav.depth = 0;
        GridNav.enableRandomWrite = true;
        GridNav.wrapMode = TextureWrapMode.Clamp;
        GridNav.filterMode = FilterMode.Point;
        GridNav.volumeDepth = ThreadManager.Teams.Count;
        GridNav.Create();




        // One slice per search slot, matching the SearchGrid values 0 to MaxActiveTargetSearches-1
        // that AddTarget hands out.
        GridNavOrder = new RenderTexture(Size, Size, 0, RenderTextureFormat.R16);
        GridNavOrder.dimension = TextureDimension.Tex2DArray;
        GridNavOrder.enableRandomWrite = true;
        GridNavOrder.wrapMode = TextureWrapMode.Clamp;
        GridNavOrder.filterMode = FilterMode.Point;
        GridNavOrder.volumeDepth = MaxActiveTargetSearches;
        GridNavOrder.Create();


        gridNavOrder = GridNavOrder;


        GroundDepth.useMipMap = true;
        GroundDepth.autoGenerateMips = true;
        GroundDepth.Create();

        
        GroundDepthTex.useMipMap = true;
        GroundDepthTex.autoGenerateMips = true;
        GroundDepthTex.Create();

        // The top-down orthographic camera covers the grid exactly. orthographicSize is half the
        // side, e.g. 500 for Size 1000 and width 1. The camera is centred over the grid, raised
        // 200 units, and shifted half a cell like gpos. Its centre uses the grid object's forward
        // and right, so it matches the grid only while that object is unrotated.
        GameObject gcam = new GameObject("gridcam");
        Cam = gcam.AddComponent<Camera>();
        Cam.clearFlags = CameraClearFlags.SolidColor;
        Cam.enabled = false;
        Cam.orthographic = true;
        Cam.orthographicSize = Size*GridWidth*0.5f;
        Cam.transform.position = transform.position + (transform.forward * Size * GridWidth * 0.5f);
        Cam.transform.position += transform.right * Size * GridWidth * 0.5f;
        Cam.transform.forward = Vector3.down;
        Cam.transform.position += Vector3.up * 200;
        Cam.transform.position +=new Vector3(-0.5f,0,0.5f);
        Cam.farClipPlane = 3000;
        // Pixels where nothing is drawn keep this large negative value, which sets empty ground
        // apart from rendered heights.
        Cam.backgroundColor = new Color(-99999f, -99999f, -99999f, -99999f);
        Cam.targetTexture = GroundDepth;

        // Every object is drawn with the GroundHeight shader, chosen by its RenderType tag, so the
        // textures hold heights rather than lit colour.
        shad = Shader.Find("Unlit/GroundHeight");

        Cam.SetReplacementShader(shad, "RenderType");


        // Walkable layers are rendered into GroundDepth with TestNoWalk 0, then NotWalkable layers
        // into NoWalk with TestNoWalk 1. LOD bias and terrain pixel error are forced to full
        // detail for both renders and restored afterwards. The culling mask is left on
        // NotWalkable, which updateDynamicGrid later relies on.
        RenderTexture.active = GroundDepth;
        Cam.cullingMask = Walkable;
        float gpuBias = QualitySettings.lodBias;
        QualitySettings.lodBias = 35;
        float heighmapPixelErrorHold = TerrainSettings.MapTerrain.heightmapPixelError;
        TerrainSettings.MapTerrain.heightmapPixelError = 0;
        Shader.SetGlobalFloat("TestNoWalk", 0);
        Cam.Render();
        Cam.cullingMask = NotWalkable;
        Shader.SetGlobalFloat("TestNoWalk",1);
        Cam.targetTexture = NoWalk;
        Cam.Render();
        Shader.SetGlobalFloat("TestNoWalk", 0);
        TerrainSettings.MapTerrain.heightmapPixelError = heighmapPixelErrorHold;
        QualitySettings.lodBias = gpuBias;
        Cam.targetTexture = DynamicGrid;
        if (terr != null)
        {
            terr.GetComponent<TerrainSettings>().RenderTerrainNorms();
        }

        ActiveGrid = this;

        if (terr != null)
        {
            terr.heightmapPixelError = lastpx;
        }

        // The rendered heights move into GroundDepthTex. The camera target is destroyed, and
        // GroundDepth then refers to the same texture as GroundDepthTex.
        Graphics.CopyTexture(GroundDepth, GroundDepthTex);
        GroundDepth.DiscardContents();
        Destroy(GroundDepth);
        GroundDepth = GroundDepthTex;

        // Kernel 0 with Start true and offset zero covers the whole grid once (Size/8 groups per
        // axis), building the first grid from ground, no-walk and damage data.
        NavGpu.SetVector("StartOffset", Vector2.zero);

        NavGpu.SetTexture(0, "Grid", AiGpuGrid);
        NavGpu.SetTexture(0, "AreaDamage", DamageGrid);
        NavGpu.SetTexture(1, "AreaDamage", DamageGrid);
        NavGpu.SetTexture(0, "Ground", GroundDepthTex);
        NavGpu.SetTexture(0, "NoWalk", NoWalk);
        NavGpu.SetInt("Res", Size);
        NavGpu.SetBool("Start", true);

        NavGpu.SetTexture(0, "Obstacles", ObstacleGrid);
        NavGpu.SetTexture(1, "Obstacless", ObstacleGrid);

        NavGpu.Dispatch(0, Size / 8, Size / 8, 1);
        Debug.Log("DONE CREATE FUNCTION");
    }

    /// <summary>
    /// Draws the grid outline in the editor: a box (Size-1)*GridWidth wide, centred (Size/2 - 1)
    /// cells from the corner.
    /// </summary>
    private void OnDrawGizmos()
    {
        float triscalehalf = Size - 1;

        Vector3 Position = transform.position;
        Position.x += ((Size * 0.5f) - 1) * GridWidth;
        Position.z += ((Size * 0.5f) - 1) * GridWidth;

        Gizmos.DrawWireCube(Position, new Vector3(GridWidth * triscalehalf, 0.001f, GridWidth * triscalehalf));
    }

    /// <summary>
    /// x is the major axis, so the index is the x cell times gs plus the z cell. With gpos (-0.5,
    /// _, 0.5), us 1 and gs 1000, position (10.2, _, 20.7) gives 10*1000 + 20 = 10020. Only the
    /// final index is clamped to 0..total, so a z outside the grid moves into a neighbouring row.
    /// </summary>
    public static int GetGrid(Vector3 pos)
    {
        float Index = (int)((pos.x - gpos.x) / us) * gs + (int)((pos.z - gpos.z) / us);

        return (int)Mathf.Max(0, Mathf.Min(total, Index));
    }

    private float MyDelta;
    private float LastTime;

    /// <summary>
    /// Builds each mip level from the one above. Kernel 4 reads level i and writes level i+1, and
    /// the size is halved first so the dispatch matches the target. For 500 pixels the levels get
    /// 31, 15, 7 and 3 groups per axis.
    /// </summary>
    public void GenerateLightMips(Texture texture, int MipsLevels)
    {
        int tWidth = texture.width;
        int tHeight = texture.height;
        for (int i = 0; i < MipsLevels; i++)
        {
            tWidth /= 2;
            tHeight /= 2;
            LiquidPhysics.SetTexture(4, "lvl1", texture, i);
            LiquidPhysics.SetTexture(4, "lvl2", texture, i + 1);
            LiquidPhysics.SetFloat("lvl2",i * 0.5f);
            LiquidPhysics.Dispatch(4, tWidth / 8, tHeight / 8, 1);
            
        }
    }

    /// <summary>
    /// Kernel 3 resets the point-light texture every Update; LateUpdate then rebuilds its mips.
    /// </summary>
    public void ClearLight()
    {
        LiquidPhysics.SetTexture(3, "Light", PointLightsTwoD);
        LiquidPhysics.Dispatch(3, PointLightsTwoD.width / 8, PointLightsTwoD.height / 8, 1);

    }

    /// <summary>
    /// Swaps the damage buffers. The texture just cleared by liquid kernel 8 becomes the write
    /// target for AI kernel 12 and projectile kernel 6, and the other becomes DamageGrid, read by
    /// AI kernels 0 and 1. currentdamage alternates 0 and 1 on each call.
    /// </summary>
    public static void ClearDamage()
    {
        if (currentdamage == 1)
        {
            currentdamage = 0;
            liquidPhysics.SetTexture(8, "DamageArea", damageGrid1);
            liquidPhysics.Dispatch(8, damageGrid1.width / 8, damageGrid1.height / 8, 1);
            Army.AiCompute.SetTexture(1, "AreaDamage", damageGrid2);
            Army.AiCompute.SetTexture(0, "AreaDamage", damageGrid2);
            Army.AiCompute.SetTexture(12, "AreaDamageWrite", damageGrid1);
            ProjectileSettings.ProjectileCompute.SetTexture(6, "DamageArea", damageGrid1);
            DamageGrid = damageGrid2;
            DamageGridWrite = damageGrid1;

        }
        else
        {
            currentdamage = currentdamage + 1;
            liquidPhysics.SetTexture(8, "DamageArea", damageGrid2);
            liquidPhysics.Dispatch(8, damageGrid2.width / 8, damageGrid2.height / 8, 1);
            Army.AiCompute.SetTexture(1, "AreaDamage", damageGrid1);
            Army.AiCompute.SetTexture(0, "AreaDamage", damageGrid1);
            Army.AiCompute.SetTexture(12, "AreaDamageWrite", damageGrid2);
            ProjectileSettings.ProjectileCompute.SetTexture(6, "DamageArea", damageGrid2);
            DamageGrid = damageGrid1;
            DamageGridWrite = damageGrid2;
        }
    }

    /// <summary>
    /// Runs after all Updates. It refreshes PlayableBounds and measures the real frame time used to
    /// scale the bake, marks the start-up as begun after 10 frames, reads back requested heights
    /// and builds the light mips.
    /// </summary>
    void LateUpdate()
    {

        // Bounds are packed as (min x, max x, min z, max z), 20 units inside the edges. A grid at
        // x=0 with Size 1000 gives 20 to 980. Size is not scaled by GridWidth here.
        PlayableBounds.x = transform.position.x + 20;
        PlayableBounds.y = transform.position.x + Size - 20;
        PlayableBounds.z = transform.position.z + 20;
        PlayableBounds.w = transform.position.z + Size - 20;

        // Real time rather than Time.deltaTime, so the adaptive bake reacts to actual frame cost.
        MyDelta = Time.realtimeSinceStartup - LastTime;
        LastTime = Time.realtimeSinceStartup;
        stcnter++;
        if (stcnter > 10)
        {
            started = true;
        }
        // Once GetGridSection has set GetNow, the heights are copied into GhReturn every frame.
        // GetData waits for the GPU.
        if (GetNow)
        {
            GHeights.GetData(GhReturn);
        }
        if (PointLightsTwoD != null)
        {
            GenerateLightMips(PointLightsTwoD,4);
        }
    }

    public static bool GetNow;

    static ComputeBuffer GHeights;

    public static float[] GhReturn;
    public float[] ghReturn;

    /// <summary>
    /// Refreshes the inspector mirrors and shader bindings. It steps the liquid simulation, runs
    /// the deferred Create, then does this frame's navigation passes: the team flow fields, the
    /// obstacle-refresh window and the target searches.
    /// </summary>
    private void Update()
    {
        // The static rain values apply for as long as RainControl stays set; it clears itself once
        // rainAmount is zero.
        if (RainControl)
        {
            RainAmount = rainAmount;
            RainFrequency = rainFrequency;
            if (rainAmount == 0)
            {
                RainControl = false;
            }

        }
  
        debugGridCpuSection = DebugGridCpuSection;

        ghReturn = GhReturn;

        // Debug view: a green 100-unit vertical line at each point of the last height sample.
        if (DebugGridCpuSection && GridCpuSection != null)
        {
            gridCpuSection = GridCpuSection;
            for (int i = 0; i < GridCpuSection.Length;i++)
            {
                Debug.DrawLine(GridCpuSection[i], GridCpuSection[i] + (Vector3.up * 100), Color.green);
            }
        }
        
        targetList = TargetList;
        fcount++;

        liquidPhysics = LiquidPhysics;

        aiLiquidInteract = AiLiquidInteract;

        // The flag is cleared before the render, so each request from other code produces one
        // updateDynamicGrid call.
        if (UpdateDynamicGrid)
        {
            UpdateDynamicGrid = false;
            updateDynamicGrid();
        }

        if (Input.GetKeyUp(KeyCode.V))
        {
            LiquidVolumes = !LiquidVolumes;
        }

        // If liquid volumes are switched on with V after Create, the volume, current and colour
        // textures that Create would have made are made here.
        if (LiquidVolumes && LiquidVolumeTex == null)
        {
            Debug.Log("CREATING LIQUID VOLUMES");
            LiquidVolumeTex = new RenderTexture(Size, Size, 0, RenderTextureFormat.RInt);
            LiquidVolumeTex.enableRandomWrite = true;
            LiquidVolumeTex.useMipMap = false;
            LiquidVolumeTex.Create();
            LiquidVolumeFloat = new RenderTexture(Size, Size, 0, RenderTextureFormat.RHalf);
            LiquidVolumeFloat.enableRandomWrite = true;
            LiquidVolumeFloat.useMipMap = true;
            LiquidVolumeFloat.autoGenerateMips = false;
            LiquidVolumeFloat.Create();
            LiquidVolumeCurrent = new RenderTexture(Size, Size, 0, RenderTextureFormat.ARGB32);
            LiquidVolumeCurrent.enableRandomWrite = true;
            LiquidVolumeCurrent.useMipMap = false;
            LiquidVolumeCurrent.Create();
            LiquidColor = new RenderTexture(Size, Size, 0, RenderTextureFormat.ARGB32);
            LiquidColor.enableRandomWrite = true;
            LiquidColor.useMipMap = false;
            LiquidColor.Create();
        }

        // OrderBuffer is bound again every frame, so the AI and nav kernels always read the
        // current buffer.
        Army.AiCompute.SetBuffer(0, "AllOrders", OrderBuffer);
        Army.AiCompute.SetBuffer(1, "AllOrders", OrderBuffer);
        NavGpu.SetBuffer(1, "AllOrders", OrderBuffer);


        // GridNavOrder is non-null only after Create; the inspector limits are then copied again
        // into the statics that AddTarget uses.
        if (GridNavOrder!=null)
        {
            gridNavOrder = GridNavOrder;
            navOrderDirection = NavOrderDirection;
            maxActiveTargets = MaxActiveTargets;
            maxActiveTargetSearches = MaxActiveTargetSearches;
        }



        startSearch = StartSearch;

        if (sw != null)
        {
            sw = null;
        }

        // One-shot test. A pass with read 0 writes ValueTest into a 16-bit texture, and a pass
        // with read 1 reads it into a one-float buffer. GetData waits for the GPU and puts the
        // result in ValueReturn. The buffer is released in the same frame.
        if (DebugHalf)
        {
            DebugHalf = false;
            if (hlftest == null)
            {
                hlftest = new RenderTexture(1, 1, 1, RenderTextureFormat.R16);
                hlftest.enableRandomWrite = true;
                hlftest.Create();
            }
            NavGpu.SetFloat("sendfloat", ValueTest);
            NavGpu.SetTexture(3, "TestHalf", hlftest);
            ComputeBuffer cbuffer = new ComputeBuffer(1, sizeof(float));
            NavGpu.SetBuffer(3, "gethalf", cbuffer);
            NavGpu.SetFloat("read", 0);
            NavGpu.Dispatch(3, 1, 1, 1);

            NavGpu.SetFloat("read", 1);
            NavGpu.Dispatch(3, 1, 1, 1);
            float[] dat = new float[1];
            cbuffer.GetData(dat);
            cbuffer.Release();
            ValueReturn = dat[0];
        }

        gridNav = GridNav;

        if (PointLightsTwoD != null)
        {
            ClearLight();
        }


        // The liquid step runs only when at least 0.025 seconds have gathered, so at most 40 steps
        // per second. Rain is sent only on the step after RainFrequency has passed: with 0.5 it is
        // non-zero in about one step per half second.
        if (EnableLiquidPhysics)
        {
            LiquidPhysics.SetFloat("Delta", Time.deltaTime);
            rftime += Time.deltaTime;
            pspawn += Time.deltaTime;
            if (BloodSplat != null)
            {
                ltimer = ltimer + Time.deltaTime;

                if (ltimer >= 0.025)
                {
                    LiquidPhysics.SetVector("gpos", gpos);
                    LiquidPhysics.SetInt("Check", Check);
                    if (rftime > RainFrequency)
                    {
                        LiquidPhysics.SetInt("Rain", RainAmount);
                        rftime = 0;
                    }
                    else
                    {
                        LiquidPhysics.SetInt("Rain", 0);
                    }
                    LiquidPhysics.SetVector("rcol", rcol);
                    ltimer = 0;
                    // Kernel 0 reads last step's blood from bloodSplatread and writes BloodSplat.
                    // The copy after the step turns this result into next step's input.
                    LiquidPhysics.SetTexture(0, "Result", BloodSplat);
                    LiquidPhysics.SetTexture(0, "Readt", bloodSplatread);
                    LiquidPhysics.SetTexture(0, "Ground", GroundDepthTex);
                    LiquidPhysics.SetFloat("BRes", BloodSplat.width);
                    LiquidPhysics.Dispatch(0, BloodSplat.width / 8, BloodSplat.width / 8, 1);
                    LiquidPhysics.SetInt("Size", Size);

                    if (LiquidVolumes)
                    {
                        LiquidPhysics.SetTexture(5, "DamageArea", DamageGrid);
                        LiquidPhysics.SetTexture(5, "Grid", AiGpuGrid);
                        // The emitter buffer is rebuilt only when the count changes or
                        // UpdateEmitters is set; other steps reuse emitbuff.
                        if (LiquidEmmitters.Count > 0)
                        {
                            if (lastemitcount != LiquidEmmitters.Count || UpdateEmitters)
                            {
                                UpdateEmitters = false;
                                for (int i = 0; i < LiquidEmmitters.Count; i++)
                                {

                                    // A lake emitter fills a rectangle at its own height once
                                    // through kernel 7. The rectangle is centred on the emitter
                                    // and given relative to gpos: a lake at x=300 with width 100
                                    // has its corner at 250 minus gpos.x, with (100/8)+1 = 13
                                    // groups.
                                    if (LiquidEmmitters[i].CreateLake)
                                    {
                                        LiquidPhysics.SetTexture(7, "Ground", GroundDepthTex);
                                        LiquidPhysics.SetTexture(7, "VolumeInt", LiquidVolumeTex);
                                        LiquidPhysics.SetTexture(7, "VolumeColor", LiquidColor);
                                        LiquidPhysics.SetFloat("LakeHeight", LiquidEmmitters[i].transform.position.y);
                                        LiquidPhysics.SetVector("LakeColor", LiquidEmmitters[i].ColorClarity);
                                        Vector3 Lakecorner = LiquidEmmitters[i].transform.position;
                                        Lakecorner.x -= LiquidEmmitters[i].LakeDimmensions.x * 0.5f;
                                        Lakecorner.z -= LiquidEmmitters[i].LakeDimmensions.y * 0.5f;
                                        LiquidPhysics.SetVector("LakeCorner", Lakecorner-gpos);
                                        LiquidPhysics.Dispatch(7, (int)(LiquidEmmitters[i].LakeDimmensions.x / 8)+1, (int)(LiquidEmmitters[i].LakeDimmensions.y / 8)+1, 1);
                                    }
                                }

                                // Lake emitters are removed after filling, so they are not
                                // dispatched again; the loop runs backwards so RemoveAt does not
                                // skip entries.
                                for (int i = LiquidEmmitters.Count - 1; i >= 0; i--)
                                {
                                    if (LiquidEmmitters[i].CreateLake)
                                    {
                                        LiquidEmmitters.RemoveAt(i);
                                    }
                                }

                                // Recorded after the lakes are removed, so an unchanged list does
                                // not trigger another rebuild.
                                lastemitcount = LiquidEmmitters.Count;


                                EmitStruct = new List<liquidemmit>();

                                if (emitbuff != null)
                                {
                                    emitbuff.Dispose();
                                }

                                if (LiquidEmmitters != null && LiquidEmmitters.Count > 0)
                                {
                                    // Stride is 8 floats + 2 ints + 4 floats = 56 bytes. This
                                    // matches liquidemmit: a 4-float colour, two 3-float vectors,
                                    // two floats and two ints.
                                    emitbuff = new ComputeBuffer(LiquidEmmitters.Count, (sizeof(float) * 8) + sizeof(int) * 2 + (sizeof(float) * 4));
                                }
                                else
                                {
                                    // If every emitter was a lake, the list is now empty; a
                                    // one-entry buffer still gives kernels 6 and 7 a valid
                                    // binding.
                                    emitbuff = new ComputeBuffer(1, (sizeof(float) * 8) + sizeof(int) * 2 + (sizeof(float) * 4));
                                }

                                for (int i = 0; i < LiquidEmmitters.Count; i++)
                                {
                                    liquidemmit liq = new liquidemmit();

                                    liq.Position = LiquidEmmitters[i].transform.position;
                                    // Without a drain target the emitter drains to its own
                                    // position.
                                    if (LiquidEmmitters[i].DrainTransfer == null)
                                    {
                                        LiquidEmmitters[i].DrainTransfer = LiquidEmmitters[i].transform;
                                    }
                                    if (LiquidEmmitters[i].DrainTransfer != null)
                                    {
                                        liq.DrainTransfer = LiquidEmmitters[i].DrainTransfer.position;
                                    }
                                    liq.DrainLevel = LiquidEmmitters[i].MinimiumDrainLevel;
                                    liq.color = LiquidEmmitters[i].ColorClarity;
                                    liq.EmissionAmount = LiquidEmmitters[i].EmissionPerSecond;
                                    // With UseScale the x and z radii come from the local scale,
                                    // truncated to ints; otherwise Radius is used for both.
                                    if (LiquidEmmitters[i].UseScale)
                                    {
                                        liq.Radiusx = (int)LiquidEmmitters[i].transform.localScale.x;
                                        liq.Radiusz= (int)LiquidEmmitters[i].transform.localScale.z;
                                    }
                                    else
                                    {
                                        liq.Radiusx = LiquidEmmitters[i].Radius;
                                        liq.Radiusz = LiquidEmmitters[i].Radius;
                                    }
                                    EmitStruct.Add(liq);
                                }
                                emitbuff.SetData(EmitStruct);
                            }
                            LiquidPhysics.SetVector("gpos", gpos);
                            LiquidPhysics.SetBuffer(6, "Emitters", emitbuff);
                            LiquidPhysics.SetTexture(6, "VolumeInt", LiquidVolumeTex);
                            LiquidPhysics.SetTexture(6, "VolumeColor", LiquidColor);
                            LiquidPhysics.SetBuffer(7, "Emitters", emitbuff);
                            LiquidPhysics.SetTexture(7, "VolumeInt", LiquidVolumeTex);
                            LiquidPhysics.SetTexture(7, "VolumeColor", LiquidColor);
                            LiquidPhysics.SetInt("EAmount", LiquidEmmitters.Count);
                            // Kernel 6 adds the emitters' liquid with (Count/4)+1 groups, e.g. 3
                            // groups for 10 emitters; EAmount lets it ignore threads past the end.
                            LiquidPhysics.Dispatch(6, (LiquidEmmitters.Count/4)+1, 1, 1);
                        }
                        // Splash particles are enabled on only one step per ParticleSpawnRate
                        // seconds.
                        if (pspawn > ParticleSpawnRate)
                        {
                            LiquidPhysics.SetBool("SpawnParticles", true);
                            pspawn = 0;
                        }
                        else
                        {
                            LiquidPhysics.SetBool("SpawnParticles", false);
                        }
                        // The volume textures are published globally for rendering, and txscroll
                        // grows with game time to scroll the liquid's look.
                        LiquidPhysics.SetVector("campos", Camera.main.transform.position);
                        Shader.SetGlobalTexture("liquidvolumetex", LiquidVolumeFloat);
                        Shader.SetGlobalTexture("liquidcurrent", LiquidVolumeCurrent);
                        Shader.SetGlobalTexture("liquidcolor", LiquidColor);
                        txscroll += Time.deltaTime;
                        Shader.SetGlobalFloat("txscroll", txscroll);
                        LiquidPhysics.SetTexture(5, "Blood", BloodSplat);
                        LiquidPhysics.SetTexture(5, "VolumeInt", LiquidVolumeTex);
                        LiquidPhysics.SetTexture(5, "VolumeColor", LiquidColor);
                        LiquidPhysics.SetTexture(5, "VolumeFloat", LiquidVolumeFloat);
                        LiquidPhysics.SetTexture(5, "Ground", GroundDepthTex);
                        LiquidPhysics.SetTexture(5, "VolumeCurrent", LiquidVolumeCurrent);

                        // Kernel 5 moves the liquid volume. It can add splash particles through
                        // SplashParticle's buffer, writes kill counts, and reads damage and the AI
                        // grid. It runs over the whole blood-sized grid, and the float volume's
                        // mips are rebuilt afterwards.
                        LiquidPhysics.SetBuffer(5, "ParticleAdd", SplashParticle.ProjectilesAdd);
                        LiquidPhysics.SetBuffer(5, "KillCounts", Army.KillCounts);
                        LiquidPhysics.SetBuffer(5, "RandomValues", ThreadManager.RandomValBuffer);
                        LiquidPhysics.SetInt("TotalPAddId", SplashParticle.CounterSlot);
                        LiquidPhysics.SetInt("LakeID", ThreadManager.LakeID);
                        LiquidPhysics.SetInt("CurrentFlowingID", ThreadManager.CurrentFlowingID);
                        LiquidPhysics.Dispatch(5, BloodSplat.width / 8, BloodSplat.width / 8, 1);
                        LiquidVolumeFloat.GenerateMips();
                    }

                    Graphics.CopyTexture(BloodSplat, bloodSplatread);
                    BloodSplat.GenerateMips();
                    bloodSplatread.GenerateMips();
                    Check++;
                    if (Check > 0)
                    {
                        Check = 0;
                    }
                }
            }
        }

        // Create runs once, on the first Update after Start, before any nav pass reads its
        // textures.
        if (createnow)
        {
            cwait++;
            if (cwait > 0)
            {
                createnow = false;
                Create();
            }
        }

        if (!PauseNav)
        {
            // Res is the AI grid width and equals Size after Create; the flow-field dispatches use
            // Res/16 groups per axis.
            int Res = AiGpuGrid.width;
            NavGpu.SetInt("Res", Size);
            gcount++;

            if (Army.AllArmies != null && Army.AllAi != null)
            {
                // If the team count changes after Create, the per-team arrays are rebuilt with one
                // slice per team. Kernel 2 then resets every slice of GridNav and of GridNavOrder.
                if (GridNav.volumeDepth != ThreadManager.Teams.Count)
                {
                    if (GridNav != null)
                    {
                        GridNav.Release();
                    }
                    GridNav = new RenderTexture(Size, Size, ThreadManager.Teams.Count, RenderTextureFormat.R16);
                    GridNav.depth = 0;
                    GridNav.dimension = TextureDimension.Tex2DArray;
                    GridNav.wrapMode = TextureWrapMode.Clamp;
                    GridNav.filterMode = FilterMode.Point;
                    GridNav.volumeDepth = ThreadManager.Teams.Count;
                    GridNav.enableRandomWrite = true;
                    GridNav.Create();
                    if (GridNavDirection != null)
                    {
                        GridNavDirection.Release();
                    }

                    GridNavDirection = new RenderTexture(1, 1, ThreadManager.Teams.Count, RenderTextureFormat.R8);
                    GridNavDirection.dimension = TextureDimension.Tex2DArray;
                    GridNavDirection.filterMode = FilterMode.Point;
                    GridNavDirection.volumeDepth = ThreadManager.Teams.Count;
                    Debug.Log("team count HEHEHEHEHHEEHHEHEHEHEHEHHEHEHEHEHHEHE " + ThreadManager.Teams.Count);
                    GridNavDirection.enableRandomWrite = true;
                    GridNavDirection.Create();

                    NavGpu.SetTexture(2, "NavTex", GridNav);
                    NavGpu.Dispatch(2, Size / 8, Size / 8, ThreadManager.Teams.Count);


                    NavGpu.SetTexture(2, "NavTex", GridNavOrder);

                    NavGpu.SetTexture(0, "Obstacles", ObstacleGrid);
                    NavGpu.SetTexture(1, "Obstacles", ObstacleGrid);

                    NavGpu.Dispatch(2, Size / 8, Size / 8, GridNavOrder.volumeDepth);
                    Debug.Log("Nav grid creation complete");
                }


                NavGpu.SetInt("Res", Size);


                // Global textures let ground and debug shaders draw blood, nav distances and
                // directions with the same gpos and grid size.
                Shader.SetGlobalTexture("bloodsplatbg", BloodSplat);
                Shader.SetGlobalTexture("bloodtilebg", BloodTile);
                Shader.SetGlobalTexture("navdebug", GridNavDirection);
                Shader.SetGlobalTexture("navdebugdist", GridNav);
                Shader.SetGlobalVector("gpos", gpos);
                Shader.SetGlobalFloat("gsize", Res);

                NavGpu.SetBuffer(1, "army", Army.AllArmies);

                if (Army.AllAi != null)
                {
                    NavGpu.SetBuffer(1, "ai", Army.AllAi);
                }

                NavGpu.SetTexture(1, "Grid", AiGpuGrid);
                NavGpu.SetTexture(1, "AreaDamage", DamageGrid);
                NavGpu.SetTexture(1, "WaterTex", LiquidVolumeFloat);
                NavGpu.SetBuffer(1, "SplashDamages", ThreadManager.SplashBuff);
                NavGpu.SetTexture(1, "Ground", GroundDepthTex);
                NavGpu.SetTexture(1, "NavTex", GridNav);

                NavGpu.SetTexture(0, "Obstacles", ObstacleGrid);
                NavGpu.SetTexture(1, "Obstacles", ObstacleGrid);



                NavGpu.SetTexture(4, "NavTex", GridNav);

                NavGpu.SetTexture(1, "NavDirection", GridNavDirection);

                NavGpu.SetInt("TeamCount", ThreadManager.Teams.Count);
                NavGpu.SetInt("startingteam", 0);
                NavGpu.SetVector("ExcludeY", new Vector2(0, 0));
                NavGpu.SetVector("ExcludeY", new Vector2(0, 0));
                navGpu.SetBool("OneSearch", false);
                Shader.SetGlobalTexture("Ground", GroundDepthTex);
                // During the first 9 passes timebaked keeps the current time as the bake start.
                // Nav passes begin only after 20 frames.
                stcnt++;
                if (stcnt < 10)
                {
                    timebaked = Time.realtimeSinceStartup;
                }
                if (stcnt > 20)
                {
                    // One pass per frame normally. During the bake the count adapts to frame time:
                    // under 0.1 s adds 4, under 0.25 adds 2, under 0.5 adds 1, and slower frames
                    // subtract 1 (minimum 1). At 0.05 s per frame from 1 it goes 5, 9, 13.
                    int pass = 1;
                    if (stcnt > 1 && AcceleratePaths)
                    {
                        // Space, or DisableNavigationInitialize, jumps the progress past the goal,
                        // ending the bake and the overlay at once.
                        if (Input.GetKeyDown(KeyCode.Space))
                        {
                            pathdistancesearched = 9999999;
                        }

                        if (DisableNavigationInitialize)
                        {
                            pathdistancesearched= 999999;

                        }

                        pass = 5;

                        if (pathdistancesearched<Army.FarthestArmies*0.8f)
                        {
                            if (MyDelta < 0.5f)
                            {
                                if (MyDelta < 0.25f)
                                {
                                    if (MyDelta < 0.1f)
                                    {
                                        acmcount = acmcount + 4;
                                    }
                                    else
                                    {
                                        acmcount = acmcount + 2;
                                    }
                                }
                                else
                                {
                                    acmcount = acmcount + 1;
                                }
                            }
                            else
                            {
                                acmcount = Mathf.Max(1, acmcount - 1);
                            }

                            Debug.Log("Cycle Count is " + acmcount + " Delta is " + MyDelta);

                            pass = acmcount;

                            // A frame of 3 seconds or more ends the bake at once.
                            if (MyDelta >= 3)
                            {
                                pathdistancesearched = 99999;
                            }

                            // Logs the bake time once the passes reach the lesser of 5000 and 80
                            // percent of FarthestArmies; timebaked then holds the duration.
                            if (pathdistancesearched + (pass + 1) >= (Mathf.Min(5000, Army.FarthestArmies*0.8f)))
                            {
                                timebaked = Time.realtimeSinceStartup - timebaked;
                                Debug.Log("Bake done. Time: " + timebaked + " Bake distance: " + pathdistancesearched);
                            }


                        }
                        else
                        {
                            // Once the bake is past its goal, accounter jumps to 9999, so the next
                            // increment turns AcceleratePaths off and later frames run one pass.
                            accounter = 9999;
                        }

                        accounter = accounter + 1;
                        if (accounter > 2000)
                        {
                            AcceleratePaths = false;
                            accounter = 0;
                        }
                    }
                    // Each pass widens the searched distance by one. Until it reaches
                    // FarthestArmies, every team's flow field is dispatched. After that, one team
                    // per pass is updated in turn. Each full round adds one more to the distance,
                    // and ClearPaths is set once every 51 rounds and holds for the next round.
                    for (int i = 0; i < pass; i++)
                    {


                        pathdistancesearched++;

                        if (pathdistancesearched < Army.FarthestArmies)
                        {
                            NavGpu.SetTexture(0, "Obstables", ObstacleGrid);
                            NavGpu.SetTexture(1, "Obstables", ObstacleGrid);
                            for (int t = 0; t < ThreadManager.Teams.Count; t++)
                            {
                                NavGpu.SetInt("startingteam", t);
                                NavGpu.Dispatch(1, Res / 16, Res / 16, 1);
                            }
                        }
                        else
                        {
                            NavGpu.SetInt("startingteam", currentteam);
                            NavGpu.Dispatch(1, Res / 16, Res / 16, 1);

                            if (ThreadManager.Teams != null)
                            {
                                if (currentteam < ThreadManager.Teams.Count - 1)
                                {
                                    currentteam = currentteam + 1;
                                }
                                else
                                {
                                    currentteam = 0;
                                    pathdistancesearched = pathdistancesearched + 1;
                                   
                                    if (gtcount > 50)
                                    {
                                        NavGpu.SetBool("ClearPaths", true);
                                        gtcount = 0;
                                    }
                                    else
                                    {
                                        NavGpu.SetBool("ClearPaths", false);
                                    }
                                    gtcount++;
                                }
                            }
                        }

                        // The refresh square is ceil(Size * speed) cells, 20 for Size 1000 and
                        // 0.02. The cursor moves 20 in x per pass, steps 20 in y when x reaches
                        // Size, and wraps after y does, so a full sweep takes about 2,500 passes.
                        // Each dispatch uses ceil(20/8) = 3 groups per axis.
                        int updateArea = Mathf.CeilToInt(Size * GridObstacleUpdateSpeed);
                        if (CurrentUpdate.x >= Size)
                        {
                            if (CurrentUpdate.y >= Size)
                            {
                                CurrentUpdate = Vector2.zero;
                            }
                            else
                            {
                                CurrentUpdate.x = 0;
                                CurrentUpdate.y += updateArea;
                            }
                        }
                        else
                        {
                            CurrentUpdate.x += updateArea;
                        }

                        NavGpu.SetVector("StartOffset", CurrentUpdate);


                        NavGpu.SetTexture(0, "Grid", AiGpuGrid);
                        NavGpu.SetTexture(0, "AreaDamage", DamageGrid);
                        NavGpu.SetTexture(0, "Ground", GroundDepthTex);
                        NavGpu.SetInt("Res", Size);
                        NavGpu.SetBool("Start", false);
                        NavGpu.SetTexture(0, "Obstables", ObstacleGrid);
                        NavGpu.SetTexture(1, "Obstables", ObstacleGrid);
                        NavGpu.Dispatch(0, Mathf.CeilToInt(updateArea / 8f), Mathf.CeilToInt(updateArea / 8f), 1);

                        // More active targets allow more searches per pass: 1 normally, 2 from 8
                        // active targets, 3 from 16.
                        int searchnumber = 1;

                        int activepaths = 0;

                        int amcount = 0;
                        if (TargetList.Count > 0)
                        {
                            for (int j = 0; j < TargetList.Count; j++)
                            {
                                if (TargetList[j].SearchGrid >= 0 && TargetList[j].Active == true)
                                {
                                    activepaths++;
                                }
                            }
                        }
                        if (activepaths >= 8)
                        {
                            searchnumber = 2;
                        }
                        if (activepaths >= 16)
                        {
                            searchnumber = 3;
                        }

                        // Scans from curtarg, which persists between passes, so searches go round
                        // the targets in turn. Targets that are inactive or have a negative
                        // SearchGrid are skipped, and the scan stops after searchnumber searches
                        // or one full loop.
                        if (TargetList.Count > 0)
                        {
                            bool sentorder = false;
                            for (int j = 0; j < TargetList.Count; j++)
                            {
                                if (TargetList[curtarg].SearchGrid >= 0 && TargetList[curtarg].Active == true)
                                {
                                    FullSearch(TargetList[curtarg].transform.position, TargetList[curtarg].Team, TargetList[curtarg].RangeSearchAmount, true, TargetList[curtarg].FormationLength, TargetList[curtarg].SearchGrid, TargetList[curtarg].LastPosition, TargetList[curtarg].TargetsTeam, TargetList[curtarg].AvoidEnemies);

                                    amcount++;
                                    if (amcount >= searchnumber)
                                    {
                                        sentorder = true;
                                    }
                                }
                                curtarg++;
                                if (curtarg >= TargetList.Count)
                                {
                                    curtarg = 0;
                                }
                                if (sentorder)
                                {
                                    break;
                                }
                            }
                        }

                        // The first pass after Create runs kernel 1 100 times over all team slices
                        // to seed the flow fields.
                        if (startpath)
                        {
                            startpath = false;
                            NavGpu.SetInt("startingteam", 0);
                            for (int t = 0; t < 100; t++)
                            {
                                NavGpu.Dispatch(1, Res / 16, Res / 16, (Mathf.CeilToInt(ThreadManager.Teams.Count)));
                            }
                        }
                    }
                }



            }
        }

    }



    static Vector3 gridPos;

    static int staticSize;

    static double tm;

    /// <summary>
    /// Refreshes one rectangle of the AI grid from ground, damage and obstacles with kernel 0, so
    /// other code can update a changed area at once. Groups round (size+4)/8: 20 gives 3 and 10
    /// gives 2 (14/8 = 1.75). Res is the value Update set last.
    /// </summary>
    public static void UpdateGridArea(Vector2 StartPos, Vector2 UpdateRes)
    {
        navGpu.SetVector("StartOffset", StartPos);


        navGpu.SetTexture(0, "Grid", AiGpuGrid);
        navGpu.SetTexture(0, "AreaDamage", DamageGrid);
        navGpu.SetTexture(0, "Ground", GroundDepthTex);

        navGpu.SetBool("Start", false);
        navGpu.SetTexture(0, "Obstables", ObstacleGrid);
        navGpu.SetTexture(1, "Obstables", ObstacleGrid);
        navGpu.Dispatch(0, Mathf.RoundToInt((UpdateRes.x+4) / 8), Mathf.RoundToInt((UpdateRes.y+4) / 8), 1);
    }




    /// <summary>
    /// Runs one local search for a target. Kernel 4 first uses the formation axes; then kernel 1
    /// spreads the field over a square of side Distance centred on the target, into the order slice
    /// SearchGrid when OrderGrid is set. The shared shader state is reset afterwards, so Update's
    /// full dispatches write the team grids.
    /// </summary>
    public static void FullSearch(Vector3 TargPos, int Team, int Distance,bool OrderGrid,int FormationLength,int SearchGrid, Vector3 TargFrom, int TeamOrder, bool AvoidEnemies)
    {
        navGpu.SetBool("HeavyEnemyAvoid", AvoidEnemies);
        navGpu.SetBuffer(5, "KillCounts", Army.KillCounts);



        // Forward is the normalised heading from TargFrom to the target. Right is that heading
        // turned a quarter turn in the xz plane: heading (0,0,1) gives right (1,0,0). A zero
        // heading normalises to zero.
        Vector3 heading = TargPos - TargFrom;
        navGpu.SetVector("FormationForward", heading.normalized);

        
        navGpu.SetVector("FormationRight", new Vector3(heading.z, 0, -heading.x).normalized);

        navGpu.SetVector("targ", TargPos);

        navGpu.SetInt("GridSearch", SearchGrid);


        navGpu.SetInt("formation", FormationLength);

        navGpu.SetInt("tteam", SearchGrid);

        navGpu.SetTexture(4, "Grid", AiGpuGrid);
        navGpu.SetBuffer(4, "army", Army.AllArmies);
        navGpu.SetBuffer(4, "ai", Army.AllAi);
        navGpu.SetTexture(4, "Ground", GroundDepthTex);

        navGpu.SetInt("TargTeam", FormationLength);
        navGpu.SetInt("MyTeam", TeamOrder);

        navGpu.SetTexture(0, "Obstables", ObstacleGrid);
        navGpu.SetTexture(1, "Obstables", ObstacleGrid);

        if (OrderGrid)
        {
            navGpu.SetTexture(1, "NavTex", GridNavOrder);
            navGpu.SetTexture(4, "NavTex", GridNavOrder);
            navGpu.SetTexture(1, "NavDirection", NavOrderDirection);
        }
        else
        {
            navGpu.SetTexture(1, "NavTex", GridNav);
            navGpu.SetTexture(4, "NavTex", GridNav);
            navGpu.SetTexture(1, "NavDirection", GridNavDirection);
        }

        navGpu.SetInt("startingteam", Team);

        // One group of kernel 4 per 16 formation slots plus one: FormationLength 40 gives 3.
        navGpu.Dispatch(4, 1 + FormationLength/16, 1, 1);

        // The offset from gpos is in world units and is used as a cell offset without dividing by
        // us, so cell and unit agree only when GridWidth is 1.
        Vector2 TargPos2D = new Vector2(TargPos.x, TargPos.z) - new Vector2(gpos.x, gpos.z);

        int xstart = (int)TargPos2D.x;
        int ystart = (int)TargPos2D.y;

        // The square starts Distance/2 before the target, clamped at 0. Distance 256 gives 16
        // groups per axis; a Distance under 16 gives zero groups.
        xstart = Mathf.Max(0, xstart - (Distance / 2));
        ystart = Mathf.Max(0, ystart - (Distance / 2));


        navGpu.SetInt("xstart", xstart);
        navGpu.SetInt("ystart", ystart);


        navGpu.SetBool("OneSearch", false);
        navGpu.SetBool("IgnoreEnemy", true);
        navGpu.Dispatch(1, Distance / 16, Distance / 16, 1);




        // The offset and the team textures are restored, so later full-grid dispatches cover the
        // whole grid again and leave the order slices alone.
        navGpu.SetInt("xstart", 0);
        navGpu.SetInt("ystart", 0);



        navGpu.SetTexture(1, "NavTex", GridNav);
        navGpu.SetTexture(4, "NavTex", GridNav);
        navGpu.SetTexture(1, "NavDirection", GridNavDirection);

        navGpu.SetBool("IgnoreEnemy", false);
        navGpu.SetBool("HeavyEnemyAvoid", false);
    }

    /// <summary>
    /// Iterative search for a target. Kernel 5 handles orders and attack state, kernel 2 clears the
    /// slice when StartIteration is 0, and kernel 4 places the formation. It then runs EndIteration
    /// dispatches of kernel 1, growing the dispatch square and widening the exclude window as it
    /// goes; shared shader state is reset at the end.
    /// </summary>
    public static void TargetSearch(Vector3 TargPos, int Target, int Distance, bool OrderGrid, int FormationLength, int StartIteration, int EndIteration,int SearchGrid, Vector3 TargFrom, int TeamOrder, bool AvoidEnemies)
    {
        navGpu.SetBuffer(5, "KillCounts", Army.KillCounts);

        navGpu.SetBool("HeavyEnemyAvoid", AvoidEnemies);

        Vector3 heading = TargPos - TargFrom;
        navGpu.SetVector("FormationForward", heading.normalized);

        navGpu.SetVector("FormationRight", new Vector3(heading.z,0,-heading.x).normalized);

        navGpu.SetInt("GridSearch", SearchGrid);

        navGpu.SetInt("formation", FormationLength);

        navGpu.SetTexture(4, "Grid", AiGpuGrid);
        navGpu.SetTexture(4, "Ground", GroundDepthTex);
        navGpu.SetTexture(0, "Obstables", ObstacleGrid);
        navGpu.SetTexture(1, "Obstables", ObstacleGrid);
        navGpu.SetBuffer(4, "army", Army.AllArmies);
        navGpu.SetBuffer(4, "ai", Army.AllAi);

        navGpu.SetInt("TargTeam", FormationLength);
        navGpu.SetInt("MyTeam", TeamOrder);

        navGpu.SetVector("targ", TargPos);

        navGpu.SetBuffer(5, "army", Army.AllArmies);
        navGpu.SetBuffer(5, "ai", Army.AllAi);
        navGpu.SetTexture(5, "Grid", AiGpuGrid);
        navGpu.SetTexture(5, "Ground", GroundDepthTex);
        navGpu.SetBuffer(5, "AllOrders", OrderBuffer);


        navGpu.SetInt("startingteam", Target);

        navGpu.SetInt("tteam", SearchGrid);

        navGpu.SetInt("AttackStateIndex", Army.AttackStateIndex);

        navGpu.SetInt("PrimaryOrder", FlyCam.primaryOrder);

        navGpu.Dispatch(5, 1, 1, 1);


        int Res = AiGpuGrid.width;


        Vector2 TargPos2D = new Vector2(TargPos.x, TargPos.z) - new Vector2(gpos.x, gpos.z);
        Vector2 excludeX = new Vector2(TargPos2D.x,TargPos2D.x);
        Vector2 excludeY = new Vector2(TargPos2D.y, TargPos2D.y);

        int xstart = (int)TargPos2D.x;
        int ystart = (int)TargPos2D.y;

        int searchstep = 0;
        int stepper = 0;
        navGpu.SetBool("OneSearch", true);

        navGpu.SetBool("IgnoreEnemy", true);
        navGpu.SetFloat("GS", Res);
        navGpu.SetVector("GridPos", gpos);

        if (OrderGrid)
        {
            navGpu.SetTexture(1, "NavTex", GridNavOrder);
            navGpu.SetTexture(2, "NavTex", GridNavOrder);
            navGpu.SetTexture(4, "NavTex", GridNavOrder);
            navGpu.SetTexture(1, "NavDirection", NavOrderDirection);
        }
        else
        {
            navGpu.SetTexture(1, "NavTex", GridNav);
            navGpu.SetTexture(2, "NavTex", GridNav);
            navGpu.SetTexture(4, "NavTex", GridNav);
            navGpu.SetTexture(1, "NavDirection", GridNavDirection);
        }

        // At this point the shader receives xstart and ystart as 0; the local values reach the
        // shader only when the search square grows in the loop.
        searchstep = 1;

        navGpu.SetInt("xstart", Mathf.Max(0, xstart - (Distance / 32)));
        navGpu.SetInt("ystart", Mathf.Max(0, ystart - (Distance / 32)));
        navGpu.SetInt("xstart", 0);
        navGpu.SetInt("ystart", 0);


        sw = new Stopwatch();

        sw.Start();

        navGpu.SetInt("startingteam", Target);
        navGpu.SetInt("steam", SearchGrid);

        if (StartIteration == 0)
        {
            navGpu.Dispatch(2, AiGpuGrid.width / 8, AiGpuGrid.width / 8, 1);
        }

        xstart = Mathf.Max(0, xstart - 8);
        ystart = Mathf.Max(0, ystart - 8);

        navGpu.SetVector("targ", TargPos);

        navGpu.Dispatch(4, 1 + FormationLength / 16, 1, 1);

        navGpu.SetVector("ExcludeX", excludeX);
        navGpu.SetVector("ExcludeY", excludeY);



        int size = 32;
        int spid = 0;
        int offset = 0;
        // A resumed search starts wider: StartIteration 64 gives searchstep 1 + 4 = 5 (integer
        // division before rounding), and a start 2 cells further back.
        if (StartIteration > 0)
        {
            searchstep += (int)Mathf.Round(StartIteration / 16);
            
        }

        xstart = Mathf.Max(0, xstart - (StartIteration / 32));
        ystart = Mathf.Max(0, ystart - (StartIteration / 32));
        // Each iteration dispatches searchstep by searchstep groups. On the 17th iteration the
        // square grows by one group, up to Distance/16, and its start moves back 8 cells. Every
        // second growth the exclude window widens by 8 on each side. Once the limit is reached
        // stepper is not reset, so kernel 4 then runs on every iteration.
        for (int i = 0; i < EndIteration; i++)
        {
            stepper++;
            spid++;
            if (stepper > 16)
            {
                navGpu.SetVector("targ", TargPos);
                navGpu.Dispatch(4, 1 + FormationLength / 16, 1, 1);

                if (searchstep < Distance / 16.0f)
                {
                    searchstep = searchstep + 1;

                    xstart = Mathf.Max(0, xstart - 8);
                    ystart = Mathf.Max(0, ystart - 8);
                    stepper = 0;
                    navGpu.SetInt("xstart", xstart);
                    navGpu.SetInt("ystart", ystart);
                }
                navGpu.SetVector("ExcludeX", excludeX);
                navGpu.SetVector("ExcludeY", excludeY);
                if (spid > size)
                {
                    spid = 0;
                    int exclude = 8;
                    excludeX.x -= exclude;
                    excludeX.y += exclude;

                    excludeY.x -= exclude;
                    excludeY.y += exclude;
                    offset += exclude;

                    

                }
            }


            navGpu.Dispatch(1, searchstep, searchstep, 1);
        }

        navGpu.SetInt("xstart", 0);
        navGpu.SetInt("ystart", 0);



        navGpu.SetTexture(1, "NavTex", GridNav);
        navGpu.SetTexture(4, "NavTex", GridNav);
        navGpu.SetTexture(1, "NavDirection", GridNavDirection);
        navGpu.SetTexture(0, "Obstables", ObstacleGrid);
        navGpu.SetTexture(1, "Obstables", ObstacleGrid);
        navGpu.SetBool("OneSearch", false);

        navGpu.SetBool("IgnoreEnemy", false);
        navGpu.SetInt("steam", 0);



        tm = 0;

        navGpu.SetBool("HeavyEnemyAvoid", false);
    }

    public static void AddNavLayer()
    {
    }

    /// <summary>
    /// Renders the grid camera into DynamicGrid, using the NotWalkable mask left by Create, and
    /// kernel 6 merges that render into the ground heights. It needs Create to have run first,
    /// because Cam and the textures are made there.
    /// </summary>
    public void updateDynamicGrid()
    {

        Cam.Render();
        navGpu.SetTexture(6, "DynGround", Cam.targetTexture);
        navGpu.SetTexture(6, "Ground", GroundDepthTex);
        navGpu.Dispatch(6, GroundDepthTex.width / 8, GroundDepthTex.width / 8, 1);

    }

    /// <summary>
    /// Counts Update calls.
    /// </summary>
    static int fcount;

    float txscroll = 0;

    public static List<LiquidEmmitter> LiquidEmmitters;

    int lastemitcount;

    /// <summary>
    /// GPU copy of EmitStruct, rebuilt when the emitter list changes and disposed in OnDestroy.
    /// </summary>
    ComputeBuffer emitbuff;

    /// <summary>
    /// Holds the bake start time until the bake finishes, then the bake duration.
    /// </summary>
    float timebaked;

    public static bool UpdateEmitters;

    /// <summary>
    /// Bake progress. Nav passes add to it, it is compared with FarthestArmies to switch between
    /// all-team and round-robin dispatches, and OnGUI shows it as a percentage.
    /// </summary>
    int pathdistancesearched;

    int startlerp;

    public static Vector3[] GridCpuSection;
    public Vector3[] gridCpuSection;

    public bool DebugGridCpuSection;
    public static bool debugGridCpuSection;

    /// <summary>
    /// Samples ground heights in a Res by Res square whose corner is rounded to whole units. Kernel
    /// 7 writes them to GHeights with one group. Each call replaces the readback buffer and the
    /// array, and normally sets GetNow so LateUpdate copies the heights into GhReturn.
    /// </summary>
    public static void GetGridSection(int Res,Vector2 CornerPosition)
    {

        CornerPosition.x = Mathf.RoundToInt(CornerPosition.x);
        CornerPosition.y = Mathf.RoundToInt(CornerPosition.y);
        Vector2 CornerPositionLocal = CornerPosition;
        // CornerPosition.y holds world z, so it is converted with gpos.z.
        CornerPositionLocal.x -= gpos.x;
        CornerPositionLocal.y -= gpos.z;
        navGpu.SetTexture(7, "Ground", GroundDepthTex);
        if (GHeights != null)
        {
            GHeights.Dispose();
        }
        GhReturn = new float[Res * Res];
        GHeights = new ComputeBuffer(Res * Res, sizeof(float));
        navGpu.SetBuffer(7, "GridGrab", GHeights);
        navGpu.SetVector("cornr", CornerPositionLocal);
        navGpu.SetInt("GrabRes", Res);
        navGpu.Dispatch(7, 1, 1, 1);

        // In debug mode a point is built per sample, walking along x and stepping y (world z)
        // after each row of Res, and Update draws these points.
        if (debugGridCpuSection)
        {
            GridCpuSection = new Vector3[Res * Res];
            Vector2 IndexPos = CornerPosition;
            int currentx = 0;
            int reta = 0;
            for (int i = 0; i < GridCpuSection.Length; i++)
            {
                GridCpuSection[i] = new Vector3();
                if (currentx >= Res)
                {
                    IndexPos.x = CornerPosition.x;
                    IndexPos.y = IndexPos.y + 1;
                    currentx = 0;
                }
                else
                {
                    IndexPos.x = IndexPos.x + 1;
                }
                GridCpuSection[i].x = IndexPos.x;
                GridCpuSection[i].z = IndexPos.y;
                GridCpuSection[i].y = GhReturn[reta];
                reta++;

                currentx++;
            }

        }
        else
        {
            GetNow = true;
        }
    }
    public static bool EnableRts;

    public static bool DisableRts;

    public static Vector4 PlayableBounds;

    /// <summary>
    /// Must keep its field order and sizes in line with the 56-byte stride used for emitbuff and
    /// with the shader's emitter struct.
    /// </summary>
    [Serializable]
    public struct liquidemmit
    {
        public Color color;
        public Vector3 Position;
        public Vector3 DrainTransfer;
        public float DrainLevel;
        public float EmissionAmount;
        public int Radiusx;
        public int Radiusz;
    }

    public List<liquidemmit> EmitStruct;

    /// <summary>
    /// 1x1 overlay texture whose alpha OnGUI lowers to fade the start-up screen out.
    /// </summary>
    Texture2D Fade;

    Color bfade;

    /// <summary>
    /// Set by LateUpdate after 10 frames; OnGUI starts the fade only then.
    /// </summary>
    bool started = false;

    int stcnter;
    float fvalue;
}
