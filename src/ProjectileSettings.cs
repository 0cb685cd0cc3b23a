/*
 * Runs one kind of projectile entirely on the GPU through a compute shader. It sizes pooled
 * buffers, binds a long list of per-frame parameters and shared world data, runs a fixed chain of
 * kernels, and draws the surviving instances with one indirect instanced draw. Awake swaps linked
 * effect types (emitted, spawned at start, impact) for loaded instances. Start creates placeholder
 * buffers, the indirect argument buffer and, for animated particles, a combined mesh to bake.
 * Update waits a staggered number of frames, allocates the full pools once, then each frame swaps
 * the two projectile state buffers, dispatches kernels 0 to 3 plus optional 6 and 7, and draws.
 * Other instances feed this one by writing into its ProjectilesAdd buffer under its counter slot,
 * and FireProjectileCpu spawns new projectiles through kernel 4.
 */
using UnityEngine;



public class ProjectileSettings : MonoBehaviour
{
    /// <summary>
    /// Read only when binding the shader's SplashWidth value each frame.
    /// </summary>
    public int SplashGridSize = 1;

    public bool DebugStats;
    public bool NoSpin;
    /// <summary>
    /// When set, Start registers splash settings with ThreadManager and stores the returned id in
    /// MySplash. It is also one of the three conditions that enable kernel 6.
    /// </summary>
    public bool SplashDamageOnHit;
    public bool PassThroughInfiniteTargets;
    public int SplashDamage;
    public float SplashExplosionForce;
    /// <summary>
    /// Holds the id returned by ThreadManager.RegisterSplashId and is sent to the shader as the
    /// float SplashId. It stays 0 when SplashDamageOnHit is off.
    /// </summary>
    public float MySplash;

    public bool BeamProjectile;
    public float BeamDistance = 20;
    public Vector2 RandTexOffset;
    /// <summary>
    /// Rate per second. mrph grows by deltaTime * MorphAmount with no wrap, so a value of 0.5 gives
    /// morphcyc 1 after two seconds.
    /// </summary>
    public float MorphAmount;


    private float mrph;

    public bool AnimatedParticle;
    public Transform[] AnimatedObjects;
    /// <summary>
    /// AnimBakeTime / AnimFrames is the spacing between baked snapshots: with the defaults 4 / 15,
    /// one snapshot is taken about every 0.267 seconds. Both values are also sent to the shader as
    /// AnimTime and AnimFrames.
    /// </summary>
    public float AnimBakeTime = 4;
    public int AnimFrames = 15;
    public float RandForce;
    /// <summary>
    /// Index of the next keyframe to write. The bake finishes when it reaches AnimFrames.
    /// </summary>
    private int fcounter;
    private float frametimer;
    private float animtime;
    /// <summary>
    /// Each key is two Vector3 values, 24 bytes, and the AnimBuff stride of 6 * 4 is derived from
    /// that. Adding a field here requires changing that stride.
    /// </summary>
    [System.Serializable]
    public struct VertKey
    {
        public Vector3 Pos;
        public Vector3 Norm;
    };


    public bool PlaySoundAtStart;
    public int SoundLibraryId;

    /// <summary>
    /// Frame-major layout: frame f occupies entries f * vertexCount to (f + 1) * vertexCount - 1.
    /// For example, 15 frames of a 200-vertex mesh give 3000 entries, and frame 2 starts at index
    /// 400.
    /// </summary>
    public VertKey[] KeyFrames;
    private ComputeBuffer AnimBuff;
    private bool bakenow;
    public float GravitySpeed = 8;
    public float Weight = 0.1f;
    public float airResistance;
    public float LightIntensity = 1;
    public float VerticalRange = 10;
    
    public bool LightSource;
    public Color LightColor;
    private Matrix4x4[] frms;
    public Color FlashColor;
    public float FlashIntensity = 1;
    public float BloodSplatAdd;
    public float BloodVolumeAdd;
    /// <summary>
    /// Passed only to ThreadManager.RegisterSplashId in Start.
    /// </summary>
    public int SplashArea=1;
    public Color BloodColor = Color.red*0.4f;


    public Color[] TestColors;
    private int curtest;

    public bool SpriteFacing;
    public bool VerticalSpriteFacing;
    public bool Spinning;
    public bool FadeOverLife;

    public int DisableCollision;
    /// <summary>
    /// Linked projectile types. Awake may replace them with loaded instances. This instance then
    /// writes new projectiles into their ProjectilesAdd buffers and counter slots.
    /// </summary>
    public ProjectileSettings SpawnAtStart;

    public ProjectileSettings SpawnAtStart2;
    public ProjectileSettings Impact;
    public ProjectileSettings EmitParticle;
    /// <summary>
    /// Seconds between emit dispatches. Awake also divides PoolCount by it to size the emitted
    /// type's pool.
    /// </summary>
    public float EmissionRate = 0.1f;
    private float emittimer;

    public float SpawnForwardAmount;
    public float AddForwardDirection;
    

    public float ImpactRenderDist = 80;
    public int ImpactSpawnAmount = 1;
    public Vector3 ImpactForce = new Vector3(0,5,0);
    public float impactMult = 1;


    public MeshFilter ProjectileMesh;
    public float ScaleOverTime;
    public bool SpeedScale;
    public Vector3 Scale = new Vector3(1, 1, 1);
    public float SpeedScaleFactor = 0.05f;
    public float MinScale = 0.5f;
    public float MaxScale = 8;
    public float ProjectileSpeed = 50;
    public float ExpireTime = 8;
    public float RenderRange = 200;
    /// <summary>
    /// Capacity of every per-projectile buffer and the basis of every per-pool dispatch size.
    /// Update adds camera-fire headroom once and caps it at 30,000,000 before allocating.
    /// </summary>
    public int PoolCount = 2000000;
    public int TeamSplashTest = -10;

    /// <summary>
    /// Taken from Army.GetCountSlot in Start. The kernels get it as CountSlot, and other instances
    /// pass it as EmitSlot, SpawnStart, SpawnStart2 or ImpactSlot when they target this type.
    /// </summary>
    public int CounterSlot;

    public bool StickInGround;


    public ComputeShader ProjRun;
    /// <summary>
    /// Assigned in every instance's Start, so it holds the shader of whichever instance started
    /// last.
    /// </summary>
    public static ComputeShader ProjectileCompute;
    /// <summary>
    /// After pooling, each element is 64 bytes (sixteen floats, the size of a 4x4 matrix) per
    /// pooled projectile. It is bound as Mats to kernels 5 and 2 and as positionBuffer to the
    /// material.
    /// </summary>
    public ComputeBuffer Positions;
    public ComputeBuffer Render;
    /// <summary>
    /// Incoming spawn queue. Kernel 4 fills it here, and kernels of other instances fill it when
    /// they bind it as EmitAdd, StartAdd, StartAdd2 or ImpactAdd.
    /// </summary>
    public ComputeBuffer ProjectilesAdd;
    /// <summary>
    /// Projectiles1 and Projectiles2 alternate as the kernels' input and output each frame, through
    /// Curin and Curout.
    /// </summary>
    public ComputeBuffer Projectiles1;
    public ComputeBuffer Projectiles2;
    public ComputeBuffer Count;
    public ComputeBuffer CountAdd;
    public ComputeBuffer CountLast;
    public ComputeBuffer RenderCount;


    /// <summary>
    /// These point at Projectiles1 and Projectiles2 in alternating order. ComputeBuffer is a class,
    /// so they reference the same buffers rather than copies.
    /// </summary>
    private ComputeBuffer Curin;
    private ComputeBuffer Curout;

    /// <summary>
    /// Indirect argument buffer of five uints, read by DrawMeshInstancedIndirect and bound to
    /// kernel 3 as argbuff.
    /// </summary>
    private ComputeBuffer args;
    public Mesh mesh;
    private Mesh meshtst;
    private Material rendmat;
    int[] cnt;

    /// <summary>
    /// Toggles between 0 and 1 each simulated frame to choose which projectile buffer is input and
    /// which is output.
    /// </summary>
    private int switchcount;

    public int TotalActiveProjectiles;

    public bool CameraFireTest;
    public Transform CustomEmitter;
    /// <summary>
    /// FireProjectileCpu maps this to 1 - Accuracy * 0.01. The default 0.1 becomes 0.999, and 100
    /// becomes 0.
    /// </summary>
    public float Accuracy = 0.1f;
    public int FirePerFrame = 1;
    public float RateDelay;
    /// <summary>
    /// Seconds between camera shots. It also sets the pool headroom added in Update.
    /// </summary>
    public float CamFireRate = 0.2f;
    public float CamProjSpeed = 50;


    public float TestDamage = 50;
    public int TestSplashDam = 0;
    public int TestSplashRadius = 0;
    private float ftimer;

    /// <summary>
    /// One-shot flag. Start sets it, and the first Update past mywait clears it after allocating
    /// the full pools.
    /// </summary>
    private bool PrepareProjectiles;
    private AudioSource src;
    /// <summary>
    /// Counts Updates, but only while Army.KillCounts exists. All later stages are gated on it
    /// passing mywait, mywait + 10 and mywait + 50.
    /// </summary>
    private int cnts;
    private int mywait;


    /// <summary>
    /// Shared counter that hands each starting instance a wait of at least 50 frames, then grows by
    /// 4. The first three instances to start therefore wait 50, 54 and 58 frames.
    /// </summary>
    private static int mw;

    /// <summary>
    /// Holds the five indirect draw arguments built in Start: index count, instance count, index
    /// start, base vertex and start instance.
    /// </summary>
    public uint[] renderSettings;

    /// <summary>
    /// Releases every buffer this instance created, and also the shared static placeholders, then
    /// nulls the fields. Update recreates the placeholders when it finds them null. mw returns to
    /// 50, so the staggering of instances started later begins again from 50.
    /// </summary>
    void OnDestroy()
    {
        if (args != null) { args.Dispose(); }
        if (Count != null) { Count.Dispose(); }
        if (CountAdd != null) { CountAdd.Dispose(); }
        if (CountLast != null) { CountLast.Dispose(); }
        if (RenderCount != null) { RenderCount.Dispose(); }
        if (Positions != null) { Positions.Dispose(); }
        if (ProjectilesAdd != null) { ProjectilesAdd.Dispose(); }
        if (Projectiles1 != null) { Projectiles1.Dispose(); }
        if (Projectiles2 != null) { Projectiles2.Dispose(); }
        if (AnimBuff != null) { AnimBuff.Dispose(); }
        if (blankbuff != null) { blankbuff.Dispose(); }
        if (blankbuff2 != null) { blankbuff2.Dispose(); }
        if (Render != null) { Render.Dispose(); }
        if (Curin != null) { Curin.Dispose(); }
        if (Curout != null) { Curout.Dispose(); }
        blankbuff = null;
        blankbuff2 = null;
        AnimBuff = null;
        args = null;
        Count = null;
        CountAdd = null;
        CountLast = null;
        RenderCount = null;
        Positions = null;
        ProjectilesAdd = null;
        Projectiles1 = null;
        Projectiles2 = null;
        Render = null;
        Curin = null;
        Curout = null;
        mw = 50;

    }
    /// <summary>
    /// Runs before any Start, so the linked types are already loaded instances when Update reads
    /// their ProjectilesAdd and CounterSlot.
    /// </summary>
    void Awake()
    {

        if (EmitParticle != null)
        {
            if (EmitParticle.gameObject.scene.name == null)//not in the an actual scene, so it's a prefab
            {
                EmitParticle = Army.LoadProjectile(EmitParticle);
                // The emitted type must hold what this pool can emit over its emission interval.
                // With PoolCount 2,000,000 and EmissionRate 0.1, the emitted pool is raised to at
                // least 20,000,000. This uses PoolCount before Update adds its headroom.
                if (EmitParticle.PoolCount < PoolCount * (1f / EmissionRate)) { EmitParticle.PoolCount = (int)(PoolCount * (1f / EmissionRate)); }
            }
        }
        if (SpawnAtStart != null)
        {
            if (SpawnAtStart.gameObject.scene.name == null)
            {
                SpawnAtStart = Army.LoadProjectile(SpawnAtStart);

            }
        }
        if (SpawnAtStart2 != null)
        {
            if (SpawnAtStart2.gameObject.scene.name == null)
            {
                SpawnAtStart2 = Army.LoadProjectile(SpawnAtStart2);

            }
        }
        if (Impact != null)
        {
            if (Impact.gameObject.scene.name == null)
            {
                Impact = Army.LoadProjectile(Impact);

            }
        }
    }

    void Start()
    {
        if (SplashDamageOnHit)
        {
            // The returned id is later sent to the shader as SplashId.
            MySplash = ThreadManager.RegisterSplashId(SplashDamage, TeamSplashTest, SplashExplosionForce, SplashArea);
        }
        ProjectileCompute = ProjRun;
        if (AnimatedParticle)
        {
            for (int i = 0; i < AnimatedObjects.Length; i++)
            {
                // Freezes each part in its rest pose until the bake in Update releases it to
                // physics.
                AnimatedObjects[i].GetComponent<Rigidbody>().isKinematic = true;
                AnimatedObjects[i].GetComponent<Rigidbody>().useGravity = false;

            }

        }

        // The static placeholders are shared by all instances. Each Start disposes the current
        // pair and creates a fresh one.
        if (blankbuff != null){blankbuff.Dispose();}
        blankbuff = new ComputeBuffer(1, 4);
        if (blankbuff2 != null) { blankbuff2.Dispose(); }
        blankbuff2 = new ComputeBuffer(1, 4);

        curtest = -1;
        // Claims the current staggered wait and advances the shared counter by 4 for the next
        // instance.
        if (mw < 50) { mw = 50; }
        mywait = mw;
        mw += 4;
        src = gameObject.GetComponent<AudioSource>();
        CounterSlot = Army.GetCountSlot();

        rendmat = ProjectileMesh.GetComponent<Renderer>().material;
        // Clears the material's buffer bindings and vertex count until Update binds this
        // instance's buffers.
        rendmat.SetBuffer("VertAnimm", null);
        rendmat.SetInt("vertcount", 0);
        rendmat.SetBuffer("VertAnimm", null);
        rendmat.SetInt("vertcount", 0);
        rendmat.SetBuffer("positionBuffer", null);
        rendmat.SetBuffer("ProjectileOut", null);

        args = new ComputeBuffer(1, 4 * 5, ComputeBufferType.IndirectArguments);

        mesh = ProjectileMesh.sharedMesh;

        renderSettings = new uint[5];
        renderSettings[0] = (System.UInt32)mesh.GetIndexCount(0);
        // Instance count starts at 0, so nothing is drawn until the GPU writes a count into args.
        renderSettings[1] = (System.UInt32)0;
        renderSettings[2] = (System.UInt32)mesh.GetIndexStart(0);
        renderSettings[3] = (System.UInt32)mesh.GetBaseVertex(0);
        renderSettings[4] = (System.UInt32)0;

        args.SetData(renderSettings);
        Count = new ComputeBuffer(1, 4);

        CountAdd = new ComputeBuffer(1, 4);


        CountLast = new ComputeBuffer(1, 4);
        RenderCount = new ComputeBuffer(1, 4);
        int[] starter = new int[1];
        // Uploads a single zero so the render counter starts empty.
        RenderCount.SetData(starter);

        PrepareProjectiles = true;
        if (AnimatedParticle)
        {
            // Replaces the shared mesh with a combined mesh of all animated parts. This combined
            // mesh is used later for index counts, the vertex count and the draw.
            mesh = new Mesh();
           
            bakenow = true;
            comb = new CombineInstance[AnimatedObjects.Length];
            Matrix4x4 localToWorld = Matrix4x4.identity;
            for (int i = 0; i < comb.Length; i++)
            {

                comb[i].transform = localToWorld;
                comb[i].mesh = AnimatedObjects[i].GetComponent<MeshFilter>().sharedMesh;

            }
            Debug.Log("prjectile combine: " + transform.name);
            mesh.CombineMeshes(comb);
            // Each vertex's colour stores its own index in the red channel. For example, vertex 37
            // gets Color(37, 0, 0, 0).
            Color[] cls = new Color[mesh.vertexCount];
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                cls[i] = new Color(i, 0, 0, 0);
            }
            mesh.colors = cls;
            // Sized from the rest-pose vertex count. Each snapshot combines the same shared
            // meshes, so its vertex count matches, and index keystart + i stays in range.
            KeyFrames = new VertKey[AnimFrames * mesh.vertexCount];

        }

        if (Positions != null){Positions.Dispose();}
        // One-element placeholders keep every buffer field valid until PoolProjectiles replaces
        // them at full size. Other instances may bind this ProjectilesAdd before that happens.
        Positions = new ComputeBuffer(1, 4);
        if (ProjectilesAdd!=null){ProjectilesAdd.Dispose();}
        ProjectilesAdd = new ComputeBuffer(1, 4);
        if (Projectiles1 != null) { Projectiles1.Dispose(); }
        Projectiles1 = new ComputeBuffer(1, 4);
        if (Projectiles2 != null) { Projectiles2.Dispose(); }
        Projectiles2 = new ComputeBuffer(1, 4);
    }
    /// <summary>
    /// Allocates the full pools at the current PoolCount. With PoolCount 2,000,005 this is about
    /// 128 MB for Positions (64 bytes each) and about 80 MB for each of the three 40-byte
    /// projectile buffers.
    /// </summary>
    void PoolProjectiles()
    {
        if (Positions != null) { Positions.Dispose(); }
        Positions = new ComputeBuffer(PoolCount, 16 * 4);
        // Signals Update to bind the new Positions buffer and run kernel 5 once over the pool.
        setpros = true;
        if (ProjectilesAdd != null) { ProjectilesAdd.Dispose(); }
        ProjectilesAdd = new ComputeBuffer(PoolCount, 10 * 4);
        if (Projectiles1 != null) { Projectiles1.Dispose(); }
        Projectiles1 = new ComputeBuffer(PoolCount, 10 * 4);
        if (Projectiles2 != null) { Projectiles2.Dispose(); }
        Projectiles2 = new ComputeBuffer(PoolCount, 10 * 4);
    }
    private bool setpros;
    /// <summary>
    /// Works in stages keyed on cnts. The animation bake runs whenever it is pending. Past mywait,
    /// the pools are allocated once. Past mywait + 10, with the bake done and Army's buffers
    /// present, parameters are bound and kernels run. Past mywait + 50, the draw is issued.
    /// </summary>
    void Update()
    {
        if (MorphAmount > 0) { mrph += Time.deltaTime*MorphAmount; rendmat.SetFloat("morphcyc", mrph); }

        // Offsets are only randomized when RandTexOffset is longer than 0.01. Each frame picks a
        // new offset within 0 to RandTexOffset on each axis.
        if(RandTexOffset.magnitude>0.01)
        {
            rendmat.SetTextureOffset("_MainTex", new Vector2(UnityEngine.Random.value*RandTexOffset.x, UnityEngine.Random.value * RandTexOffset.y));
        }
        if (ProjectileMesh != null)
        {
            if (bakenow)
            {
                // True only on the first bake Update, which releases the parts to physics and
                // pushes them apart. The first snapshot is taken in that same Update, because
                // frametimer starts at 0.
                if (animtime <= 0)
                {

                    for (int i = 0; i < AnimatedObjects.Length; i++)
                    {
                        AnimatedObjects[i].GetComponent<Rigidbody>().isKinematic = false;
                        AnimatedObjects[i].GetComponent<Rigidbody>().useGravity = true;
                        // The explosion centre is 0.3 units below this transform, with a radius of
                        // 10. Each part's force is RandForce scaled by a random factor from 0.25
                        // to 1.25.
                        AnimatedObjects[i].GetComponent<Rigidbody>().AddExplosionForce(RandForce * (UnityEngine.Random.value + 0.25f), transform.position - Vector3.up * 0.3f, 10f);

                    }
                }
                animtime += Time.deltaTime;
                frametimer -= Time.deltaTime;
                if (frametimer <= 0)
                {
                    // Adding the interval instead of resetting keeps the average spacing. After a
                    // long frame the timer can still be at or below zero, and the next Update
                    // takes another snapshot.
                    frametimer += AnimBakeTime / AnimFrames;
                    comb = new CombineInstance[AnimatedObjects.Length];
                    Matrix4x4 localToWorld = Matrix4x4.identity;
                    for (int i = 0; i < comb.Length; i++)
                    {
                        Matrix4x4 cur = AnimatedObjects[i].localToWorldMatrix;
                        // Builds each part's matrix from its local position, world rotation and
                        // lossy scale.
                        cur.SetTRS(AnimatedObjects[i].localPosition, AnimatedObjects[i].rotation, AnimatedObjects[i].lossyScale);
                        comb[i].transform = cur;
                        comb[i].mesh = AnimatedObjects[i].GetComponent<MeshFilter>().sharedMesh;

                    }
                    meshtst = new Mesh();
                    Debug.Log("prjectile combine: " + transform.name);
                    meshtst.CombineMeshes(comb);
                    Vector3[] verts = meshtst.vertices;
                    Vector3[] norms = meshtst.normals;
                    // Start of this frame's block in the frame-major KeyFrames array.
                    int keystart = fcounter * verts.Length;
                    for (int i = 0; i < verts.Length; i++)
                    {
                        KeyFrames[i + keystart].Pos = verts[i];
                        KeyFrames[i + keystart].Norm = norms[i];
                    }
                    fcounter++;
                }
                // The bake ends once every frame has been sampled. The
                // buffer is uploaded once at that point, and simulation and drawing stay blocked
                // until then.
                if (fcounter >= AnimFrames)
                {

                    bakenow = false;

                    if (AnimBuff != null) { AnimBuff.Dispose(); }
                    // Stride 6 * 4 matches the two Vector3 fields of VertKey.
                    AnimBuff = new ComputeBuffer(KeyFrames.Length, 6 * 4);
                    AnimBuff.SetData(KeyFrames);

                }
            }
            bool col = true;
            if (TestColors.Length == 0) { col = false; }
            if (Army.KillCounts != null)
            {
                cnts++;
                if (cnts > mywait)
                {
                    if (PrepareProjectiles)
                    {
                        PrepareProjectiles = false;
                        // Adds room for one second of camera fire. With CamFireRate 0.5, 1 / 0.5 =
                        // 2, so FirePerFrame 3 adds 6. The Mathf.Max guard keeps a zero rate from
                        // dividing by zero, which would give 1000 shots per second instead.
                        PoolCount += FirePerFrame * (int)(1f/Mathf.Max(0.001f, CamFireRate));
                        Debug.Log("Calculated pool count for " + transform.name + " is: " + PoolCount);
                        if (PoolCount > 30000000) { PoolCount = 30000000; }
                        PoolProjectiles();
                        if (setpros)
                        {
                            setpros = false;
                            // Kernel 5 is dispatched only here, once after allocation, in groups
                            // of 64 over the whole pool.
                            ProjRun.SetBuffer(5, "Mats", Positions);
                            ProjRun.SetBuffer(2, "ai", Army.AllAi);
                            ProjRun.SetBuffer(3, "ai", Army.AllAi);
                            ProjRun.SetBuffer(4, "ai", Army.AllAi);
                            ProjRun.SetBuffer(6, "ai", Army.AllAi);
                            ProjRun.SetBuffer(2, "army", Army.AllArmies);
                            ProjRun.SetBuffer(3, "army", Army.AllArmies);
                            ProjRun.SetBuffer(4, "army", Army.AllArmies);
                            ProjRun.SetBuffer(6, "army", Army.AllArmies);
                            ProjRun.Dispatch(5, Mathf.CeilToInt(PoolCount / 64f), 1, 1);
                        }
                    }
                    // The extra 10 frames come after the pools are allocated. The simulation never
                    // runs while a bake is pending.
                    if (cnts > mywait + 10 && bakenow == false && Army.AllAi != null && Army.AllArmies != null)
                    {
                        if(PassThroughInfiniteTargets)
                        {
                            ProjRun.SetInt("passthrough", 1);
                        }
                        else
                        {
                            ProjRun.SetInt("passthrough", 0);
                        }
                        ProjRun.SetInt("poolcount", PoolCount);
                        // Another instance's OnDestroy may have disposed and nulled the shared
                        // placeholders, so they are recreated here.
                        if (blankbuff == null) { blankbuff = new ComputeBuffer(1, 4); }
                        if (blankbuff2 == null) { blankbuff2 = new ComputeBuffer(1, 4); }
                        // Placeholders are bound first so StartAdd and StartAdd2 always have a
                        // buffer. The spawn-at-start targets below overwrite them when present.
                        ProjRun.SetBuffer(1, "StartAdd", blankbuff);
                        ProjRun.SetBuffer(1, "StartAdd2", blankbuff2);
                        // Swaps the two projectile buffers each frame. Kernels read Curin and
                        // write Curout, and next frame the roles reverse.
                        if (switchcount == 0)
                        {
                            Curin = Projectiles1;
                            Curout = Projectiles2;
                            switchcount = 1;
                        }
                        else
                        {
                            Curin = Projectiles2;
                            Curout = Projectiles1;
                            switchcount = 0;
                        }
                        ProjRun.SetInt("sprite", 0);
                        ProjRun.SetFloat("scltime", ScaleOverTime);
                        ProjRun.SetFloat("ForSpawn", SpawnForwardAmount);
                        ProjRun.SetFloat("ForMove", AddForwardDirection);


                        ProjRun.SetBool("beam", BeamProjectile);
                        ProjRun.SetFloat("beamlength", BeamDistance);
                        ProjRun.SetBool("StartSound", PlaySoundAtStart);
                        ProjRun.SetInt("SoundId", SoundLibraryId);
                        ProjRun.SetBuffer(1, "LocalAi", ThreadManager.LocalAiBuffer);
                        ProjRun.SetBuffer(1, "LocalCount", ThreadManager.LocalCounter);
                        if (Spinning)
                        {
                            ProjRun.SetInt("spin", 1);
                        }
                        else
                        {
                            ProjRun.SetInt("spin", 0);
                        }
                        // Vertical facing takes precedence over plain facing: mode 2, then 1,
                        // otherwise 0.
                        if (VerticalSpriteFacing)
                        {
                            ProjRun.SetInt("sprite", 2);
                        }
                        else if (SpriteFacing)
                        {
                            ProjRun.SetInt("sprite", 1);
                        }
                        else
                        {
                            ProjRun.SetInt("sprite", 0);
                        }
                        ProjRun.SetTexture(2, "WaterLevel", NavGrid.LiquidVolumeFloat);
                        ProjRun.SetBool("nospin", NoSpin);
                        ProjRun.SetBool("SplashDamageHit", SplashDamageOnHit);

                        ProjRun.SetFloat("SplashId", MySplash);
                        ProjRun.SetInt("SplashWidth", SplashGridSize);
                        ProjRun.SetFloat("ImpactDistance", ImpactRenderDist);
                        ProjRun.SetFloat("Weight", Weight);
                        ProjRun.SetInt("ImpactSpawn", ImpactSpawnAmount);
                        ProjRun.SetVector("ImpactForce", ImpactForce);

                        ProjRun.SetVector("MapBounds", NavGrid.PlayableBounds);
                        ProjRun.SetFloat("ImpactMult", impactMult);
                        ProjRun.SetFloat("AirResistance", airResistance);
                        ProjRun.SetInt("indexcount", (int)mesh.GetIndexCount(0));
                        ProjRun.SetInt("indexstart", (int)mesh.GetIndexStart(0));
                        ProjRun.SetInt("vertbase", (int)mesh.GetBaseVertex(0));
                        // The step is capped at 0.1 seconds, so a 0.25-second frame is simulated
                        // as 0.1.
                        ProjRun.SetFloat("delta", Mathf.Min(0.1f, Time.deltaTime));
                        ProjRun.SetFloat("gsize", NavGrid.gs);
                        ProjRun.SetFloat("MoveSpeed", ProjectileSpeed);
                        ProjRun.SetFloat("ExpireTime", ExpireTime);
                        ProjRun.SetFloat("RenderRange", RenderRange);
                        ProjRun.SetFloat("Grav", GravitySpeed);

                        if (StickInGround)
                        {
                            ProjRun.SetInt("StickInGround", 1);
                        }
                        else
                        {
                            ProjRun.SetInt("StickInGround", 0);
                        }
                        ProjRun.SetBuffer(2, "Mats", Positions);
                        ProjRun.SetBuffer(1, "ProjectileAdd", ProjectilesAdd);
                        if (AnimatedParticle)
                        {
                            ProjRun.SetFloat("AnimTime", AnimBakeTime);
                            ProjRun.SetInt("AnimFrames", AnimFrames);
                        }
                        else
                        {
                            ProjRun.SetFloat("AnimTime", 0);
                            ProjRun.SetInt("AnimFrames", 0);
                        }
                        if (EmitParticle != null)
                        {
                            // Kernel 7 writes emitted projectiles into the emitted type's queue
                            // under that type's counter slot.
                            ProjRun.SetBuffer(7, "EmitAdd", EmitParticle.ProjectilesAdd);

                            ProjRun.SetInt("EmitSlot", EmitParticle.CounterSlot);
                        }
                        ProjRun.SetInt("SpawnStart", -1);
                        // SpawnStart2 is bound only alongside SpawnStart. A second spawn type
                        // without a first stays unused. Slot -1 means no target.
                        if (SpawnAtStart != null)
                        {
                            ProjRun.SetBuffer(1, "StartAdd", SpawnAtStart.ProjectilesAdd);

                            ProjRun.SetInt("SpawnStart", SpawnAtStart.CounterSlot);
                            ProjRun.SetInt("SpawnStart2", -1);
                            if (SpawnAtStart2!=null)
                            {

                                ProjRun.SetBuffer(1, "StartAdd2", SpawnAtStart2.ProjectilesAdd);

                                ProjRun.SetInt("SpawnStart2", SpawnAtStart2.CounterSlot);
                            }
                        }
                        else
                        {
                            ProjRun.SetInt("SpawnStart", -1);//invalid
                            ProjRun.SetInt("SpawnStart2", -1);//invalid
                        }



                        // The impact type must already have its queue. Otherwise kernel 2 gets
                        // this instance's own queue with slot -1.
                        if (Impact != null && Impact.ProjectilesAdd != null)
                        {

                            ProjRun.SetBuffer(2, "ImpactAdd", Impact.ProjectilesAdd);// collision handling
                            ProjRun.SetInt("ImpactSlot", Impact.CounterSlot);
                        }
                        else//no impact
                        {
                            ProjRun.SetBuffer(2, "ImpactAdd", ProjectilesAdd);
                            ProjRun.SetInt("ImpactSlot", -1);
                        }
                        ProjRun.SetVector("Camfor", Camera.main.transform.forward);
                        ProjRun.SetBuffer(0, "ProjectileIn", Curin);
                        ProjRun.SetBuffer(0, "ProjectileOut", Curin);
                        if (FadeOverLife)
                        {
                            ProjRun.SetFloat("fadelife", 1f);
                        }
                        else
                        {
                            ProjRun.SetFloat("fadelife", 0);
                        }
                        // For any kernel and name, the last SetBuffer before a dispatch is the one
                        // used. This is why ProjectileOut ends as Curout for kernel 0.
                        ProjRun.SetBuffer(0, "ProjectileOut", Curout);
                        ProjRun.SetBuffer(1, "ProjectileOut", Curout);
                        ProjRun.SetBuffer(2, "ProjectileOut", Curout);
                        ProjRun.SetBuffer(3, "ProjectileOut", Curout);
                        
                        ProjRun.SetBuffer(0, "TotalCount", Count);
                        // Kernel 2 gets Count under both the totalCount and TotalCount spellings.
                        ProjRun.SetBuffer(2, "totalCount", Count);
                        ProjRun.SetBuffer(1, "TotalCount", Count);
                        ProjRun.SetBuffer(2, "TotalCount", Count);
                        ProjRun.SetBuffer(3, "TotalCount", Count);
                        // Army.KillCounts is bound as TotalAdd for kernels 1 to 3. The counter
                        // slots index into it.
                        ProjRun.SetBuffer(1, "TotalAdd", Army.KillCounts);
                        ProjRun.SetBuffer(2, "TotalAdd", Army.KillCounts);
                        ProjRun.SetBuffer(3, "TotalAdd", Army.KillCounts);
                    ProjRun.SetBuffer(2, "RandomValues", ThreadManager.RandomValBuffer);
                        ProjRun.SetInt("CountSlot", CounterSlot);
                        ProjRun.SetBuffer(2, "AiDamage", Army.AiDamage);
                        ProjRun.SetBuffer(3, "PreviousCount", CountLast);
                        ProjRun.SetBuffer(0, "PreviousCount", CountLast);
                        ProjRun.SetBuffer(3, "argbuff", args);
                        ProjRun.SetBuffer(2, "RenderCount", RenderCount);
                        ProjRun.SetBuffer(3, "RenderCount", RenderCount);
                        ProjRun.SetVector("scale", Scale);
                        ProjRun.SetBool("SpeedScale", SpeedScale);
                        ProjRun.SetFloat("MinScale", MinScale);
                        ProjRun.SetFloat("MaxScale", MaxScale);
                        ProjRun.SetFloat("SpeedScaleFactor", SpeedScaleFactor);
                        ProjRun.SetVector("CamPos", Camera.main.transform.position);
                        ProjRun.SetTexture(2, "Grid", NavGrid.AiGpuGrid);
                        ProjRun.SetTexture(2, "Ground", NavGrid.GroundDepthTex);
                        ProjRun.SetTexture(2, "BloodSplat", NavGrid.BloodSplat);
                        ProjRun.SetFloat("BloodAdd", BloodSplatAdd);
                        // Converted to an integer in thousandths. For example, 0.25 becomes 250.
                        ProjRun.SetInt("BloodVolAdd", (int) (BloodVolumeAdd*1000));
                        ProjRun.SetVector("LiqColor", BloodColor);
                        ProjRun.SetFloat("GS", NavGrid.us);
                        // GridPos takes the grid origin's x and z as a 2D vector.
                        ProjRun.SetVector("GridPos", new Vector2(NavGrid.gpos.x, NavGrid.gpos.z));
                       
                        ProjRun.SetInt("DisableCollision", DisableCollision);
                        if (Army.AllAi!=null&&Army.AllArmies!=null)
                        {
                            
                            // Rebinding every frame makes the kernels use whatever buffers Army
                            // holds at that moment.
                            ProjRun.SetBuffer(2, "ai", Army.AllAi);
                            ProjRun.SetBuffer(3, "ai", Army.AllAi);
                            ProjRun.SetBuffer(4, "ai", Army.AllAi);
                            ProjRun.SetBuffer(6, "ai", Army.AllAi);
                            ProjRun.SetBuffer(2, "army", Army.AllArmies);
                            ProjRun.SetBuffer(3, "army", Army.AllArmies);
                            ProjRun.SetBuffer(4, "army", Army.AllArmies);
                            ProjRun.SetBuffer(6, "army", Army.AllArmies);
                            ProjRun.SetBuffer(6, "SplashDamages", ThreadManager.SplashBuff);
                            if (CameraFireTest)
                            {
                                // Fires at most once per CamFireRate seconds. ftimer keeps
                                // counting down below zero until input arrives.
                                if (ftimer <= 0 )
                                {
                                    
                                    if(InputManager.AllGlobalInputs[(int)InputManager.GlobalInputNames.UseGodPower].Check() > 0 && !MenuManager.MenuOpen)
                                    {
                                        
                                        if (src != null) { src.Play(); src.pitch = 0.995f + UnityEngine.Random.value * 0.05f; }

                                        // The aim runs from a point 0.75 units below the camera
                                        // toward a point 20 units ahead of it. A CustomEmitter
                                        // replaces this with the emitter's forward direction.
                                        Vector3 dir = Camera.main.transform.position + Camera.main.transform.forward * 20;
                                        
                                        dir = (dir - (Camera.main.transform.position - Vector3.up * 0.75f)).normalized;
                                        if(CustomEmitter!=null) { dir = CustomEmitter.forward; }
                                        ProjRun.SetFloat("rdelay", RateDelay);
                                        ProjRun.SetVector("CamFor", dir);
                                        ProjRun.SetVector("CamFirePos", Camera.main.transform.position - Vector3.up * 0.75f);
                                        if (CustomEmitter != null) { ProjRun.SetVector("CamFirePos", CustomEmitter.position - Vector3.up * 0.75f); }
                                        ProjRun.SetFloat("TestSpeed", CamProjSpeed);
                                        ProjRun.SetFloat("TestDam", (float)TestDamage);
                                        ProjRun.SetFloat("accuracy", Accuracy);
                                        ProjRun.SetBuffer(4, "ProjectileAdd", ProjectilesAdd);
                                        ProjRun.SetBuffer(4, "TotalAdd", Army.KillCounts);
                                        ProjRun.SetBuffer(4, "RandomValues", ThreadManager.RandomValBuffer);
                                        ProjRun.SetInt("spawnamount", FirePerFrame);
                                        // FireProjectileCpu sets the spawn parameters again after
                                        // the lines above. Its values, including the remapped
                                        // accuracy and its start position, are the ones kernel 4
                                        // sees.
                                        FireProjectileCpu(Camera.main.transform.position, dir, (int)TestDamage, CamProjSpeed, Accuracy, FirePerFrame, RateDelay, -10);
                                        ftimer = CamFireRate;

                                    }
                                }
                                ftimer -= Time.deltaTime;
                            }
                            // While ThreadManager.freezeAll is set, no kernels run, but parameters
                            // are still bound.
                            if (!ThreadManager.freezeAll)
                            {
                                ProjRun.Dispatch(0, (Mathf.CeilToInt(PoolCount / 64f)), 1, 1);
                            }
                            if (DebugStats)
                            {
                                // GetData waits for the GPU to finish, so DebugStats stalls each
                                // frame.
                                int[] receiver = new int[1];
                                Count.GetData(receiver);
                                Debug.Log("Total Previous: " + receiver[0]);
                              
                                TotalActiveProjectiles = receiver[0];
                            }
                            if (!ThreadManager.freezeAll)
                            {
                                ProjRun.Dispatch(1, (Mathf.CeilToInt(Mathf.CeilToInt(PoolCount / 64f))), 1, 1);
                            }
                            if (DebugStats)
                            {
                                int[] receiver = new int[1];
                                CountAdd.GetData(receiver);
                                TotalActiveProjectiles += receiver[0];
                                Debug.Log("Total Added: " + receiver[0] +"Grand total " + TotalActiveProjectiles);

                            }
                            if (!ThreadManager.freezeAll)
                            {

                                ProjRun.Dispatch(2, (Mathf.CeilToInt(PoolCount / 64f)), 1, 1);
                                if (EmitParticle != null)
                                {
                                    // The timer resets to 0 rather than subtracting, so at most
                                    // one emit dispatch runs per frame, and any overshoot is
                                    // dropped. With deltaTime 0.04 and rate 0.1, it fires on the
                                    // third frame at 0.12, and the extra 0.02 is lost.
                                    emittimer += Time.deltaTime;
                                    if (emittimer >= EmissionRate)
                                    {
                                        emittimer = 0;
                                        ProjRun.SetBuffer(7, "ProjectileOut", Curout);
                                        ProjRun.SetBuffer(7, "totalCount", Count);
                                        ProjRun.SetBuffer(7, "TotalAdd", Army.KillCounts);
                                        ProjRun.Dispatch(7, Mathf.CeilToInt(PoolCount / 64f), 1, 1);
                                    }
                                }

                                // Kernel 6 runs only for light sources, blood volume or
                                // splash-on-hit projectiles.
                                if (LightSource || BloodVolumeAdd > 0 || SplashDamageOnHit)
                                {
                                    ProjRun.SetBuffer(6, "ProjectileOut", Curout);
                                    ProjRun.SetBuffer(6, "totalCount", Count);
                                    ProjRun.SetBuffer(6, "ai", Army.AllAi);
                                    ProjRun.SetBuffer(6, "TotalAdd", Army.KillCounts);
                                    ProjRun.SetTexture(6, "Light", NavGrid.PointLightsTwoD);
                                    ProjRun.SetVector("lightcolor", LightColor * LightIntensity);
                                    // Sent as a reciprocal. The default VerticalRange 10 gives
                                    // 0.1.
                                    ProjRun.SetFloat("vertrange", 1f / VerticalRange);
                                    ProjRun.SetVector("flashcolor", FlashColor * FlashIntensity);
                                    ProjRun.SetTexture(6, "Ground", NavGrid.GroundDepthTex);
                                    ProjRun.SetTexture(6, "BloodVolume", NavGrid.LiquidVolumeTex);
                                    ProjRun.SetTexture(6, "LiquidColor", NavGrid.LiquidColor);
                                    
                                    ProjRun.Dispatch(6, Mathf.CeilToInt(PoolCount / 64f), 1, 1);
                                }
                                // Kernel 3 runs as a single group. It is the only kernel bound to
                                // the indirect argument buffer, and it runs before the draw that
                                // reads args.
                                ProjRun.Dispatch(3, 1, 1, 1);
                                
                                if (AnimBuff != null)
                                {
                                    rendmat.SetBuffer("VertAnimm", AnimBuff);
                                }
                                rendmat.SetInt("vertcount", mesh.vertexCount);
                                rendmat.SetInt("vertcount", mesh.vertexCount);
                                rendmat.SetBuffer("positionBuffer", Positions);
                                // The material reads Curin, the buffer the kernels read from this
                                // frame, while Curout holds this frame's writes.
                                rendmat.SetBuffer("ProjectileOut", Curin);
                                if (AnimatedParticle)
                                {
                                    rendmat.EnableKeyword("Animated");
                                }
                                if (FadeOverLife)
                                {
                                    ProjRun.SetFloat("fadelife", 1f);
                                    rendmat.SetFloat("fadelife", 1f);
                                    rendmat.SetFloat("life", ExpireTime);
                                }
                                else
                                {
                                    ProjRun.SetFloat("fadelife", 0);
                                    rendmat.SetFloat("fadelife", 0f);
                                }
                            }
                            // Drawing starts 50 frames past the staggered wait. Until then, the
                            // simulation runs without rendering.
                            if (cnts > mywait + 50 && bakenow == false && Army.AllAi!=null && Army.AllArmies!=null)
                            {
                                if (AnimBuff != null)
                                {
                                    rendmat.SetBuffer("VertAnimm", AnimBuff);
                                }
                                rendmat.SetInt("vertcount", mesh.vertexCount);
                                rendmat.SetInt("vertcount", mesh.vertexCount);
                                rendmat.SetBuffer("positionBuffer", Positions);
                                rendmat.SetBuffer("ProjectileOut", Curin);
                                if (AnimatedParticle)
                                {
                                    rendmat.EnableKeyword("Animated");
                                }
                                if (FadeOverLife)
                                {
                                    ProjRun.SetFloat("fadelife", 1f);
                                    rendmat.SetFloat("fadelife", 1f);
                                    rendmat.SetFloat("life", ExpireTime);
                                }
                                else
                                {
                                    ProjRun.SetFloat("fadelife", 0);
                                    rendmat.SetFloat("fadelife", 0f);
                                }
                                // The instance count comes from args on the GPU, so no CPU
                                // readback is needed. Bounds come from InstanceIndirectManage.bnd,
                                // the draw uses layer 10, casts no shadows and receives shadows.
                                Graphics.DrawMeshInstancedIndirect(mesh, 0, rendmat, InstanceIndirectManage.bnd, args, 0, null, UnityEngine.Rendering.ShadowCastingMode.Off, true, 10);

                            }
                        }

                    }

                }
            }
        }
    }

    
    private CombineInstance[] comb;

    /// <summary>
    /// Queues FireAmount new projectiles through kernel 4. It binds the start position, direction,
    /// speed, damage, remapped accuracy, burst delay and the firing AI id into this instance's
    /// ProjectilesAdd under its counter slot. The camera test passes -10 as the id.
    /// </summary>
    public void FireProjectileCpu(Vector3 PositionStart, Vector3 Direction, int Damage , float ProjectileSpeed, float accuracy,int FireAmount, float BurstRate,int AiId)
    {
        // Maps accuracy as 1 - a * 0.01. For example, 5 becomes 0.95.
        accuracy = 1 - (accuracy * 0.01f);
        Vector3 dir = Direction;
                ProjRun.SetInt("CountSlot", CounterSlot);
                ProjRun.SetFloat("rdelay",BurstRate);
                ProjRun.SetFloat("Weight", Weight);
                ProjRun.SetVector("CamFor", dir);
                ProjRun.SetVector("CamFirePos", PositionStart);
                ProjRun.SetFloat("TestSpeed", ProjectileSpeed);
                ProjRun.SetFloat("TestDam", (float)Damage);
                ProjRun.SetFloat("accuracy", accuracy);
                ProjRun.SetBuffer(4, "ProjectileAdd", ProjectilesAdd);
                ProjRun.SetBuffer(4, "TotalAdd", Army.KillCounts);
        ProjRun.SetBuffer(4, "RandomValues", ThreadManager.RandomValBuffer);
        ProjRun.SetInt("aiid", AiId);
                ProjRun.SetInt("spawnamount",FireAmount);
        if (!ThreadManager.freezeAll)
        {
            // Uses groups of 4 spawns. FireAmount 10 gives 3 groups.
            ProjRun.Dispatch(4, Mathf.CeilToInt(((float)FireAmount) / 4f), 1, 1);
        }
    }

    /// <summary>
    /// Shared one-element placeholders bound as StartAdd and StartAdd2. Every instance's Start
    /// replaces them, and any OnDestroy disposes them.
    /// </summary>
    public static ComputeBuffer blankbuff;
    public static ComputeBuffer blankbuff2;

}
