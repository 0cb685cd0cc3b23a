/*
 * Coordinates a battle scene each frame. Awake and Start build the audio pool, the GPU buffers and
 * the count slots. Update then steers music and ambient loops from counters in the shared armydata
 * array, and turns AI sound events from the last LocalAis readback into pooled AudioSource plays.
 * It also dispatches army AI round-robin against a per-frame budget, uploading queued rays and
 * water-damage flags whenever a pass completes. Static fields mirror inspector values and hold
 * shared lists and buffers, so OnDestroy resets them for the next scene. OnGUI works out
 * battle-over and winner state from team totals and draws the score overlay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Collections;
using UnityEngine.Rendering;

using UnityEngine.Audio;

#pragma warning disable 0414

public class ThreadManager : MonoBehaviour
{

    /// <summary>
    /// Awake overwrites this from the saved character graphics setting. Update copies it into the
    /// static lodQuality each frame.
    /// </summary>
    public float LodQuality = 1;
    public static float lodQuality = 1;

    public int CharacterMipBias = 1;

    /// <summary>
    /// Another ThreadManager used as an asset library. When set, Awake copies its sound arrays,
    /// boundary prefab, flood prefab and unlocked powers, and Start instantiates its TimeOfDay
    /// prefab if none is present.
    /// </summary>
    public ThreadManager SoundLibraryRef;

    public TimeOfDayUEBStwo TimeOfDay;

    /// <summary>
    /// Settings for one selectable power. Awake copies only entries marked Unlocked from the
    /// library into ActivePowers and gives each its own projectile instance. CoolTimer and
    /// SpawnedPref are runtime state kept out of the inspector.
    /// </summary>
    [System.Serializable]
    public class GodPower
    {
        public bool Unlocked;
        public bool ActiveDuringHoldClick;
        public string GodPowerName;
        public ProjectileSettings Projectile;
        public GameObject SpawnOb;
        public bool ChildCamera;
        public float MaxSpawnDist;
        public float CoolDown;
        [HideInInspector]
        public float CoolTimer;
        [HideInInspector]
        public GameObject SpawnedPref;
    }

    public GodPower[] Powers;
    public static List<GodPower> ActivePowers;

    /// <summary>
    /// Awake sets this to -1 when the library has any powers, so no power starts selected.
    /// </summary>
    public static int CurrentActivePower;

    public bool Testfld;
    public GameObject Floody;

    /// <summary>
    /// Countdown in seconds until Floody is spawned once. When TestDxElev.DxElevenGood holds, Start
    /// loads it from PlayerPrefs (default 60) and OnDestroy saves it, so the countdown carries over
    /// between sessions.
    /// </summary>
    float fltimer;
    bool flspawned;

    public static int characterMipBias;
    public bool disableVision;
    public static bool DisableVision;

    public bool ShowStats = true;

    public bool ShowBigFps;

    public bool ShowScore = true;

    /// <summary>
    /// Recomputed in Update as LocalAis.Length / AiFrameSpread, so 500 local AI spread over 4
    /// frames gives 125.
    /// </summary>
    public int AiSoundsPerFrame;

    public int SoundStart;

    /// <summary>
    /// Number of pooled sources playing this frame, counted in Update and passed to the compute
    /// shader as SoundsPlaying.
    /// </summary>
    public int SoundsPlaying;

    public float VolumeBoost;

    /// <summary>
    /// Size of the short-clip ring at the front of Sources. Swing, hit, block and arrow sounds
    /// cycle through indices 0 to ShortClipSoundReserve - 2. Voice sounds wrap back to
    /// ShortClipSoundReserve, so after their first wrap the two rings use separate sources.
    /// </summary>
    public int ShortClipSoundReserve = 60;

    public bool EnableSound = true;


    /// <summary>
    /// Length of LocalAis and capacity of LocalAiBuffer, also sent to the shader as MaxSounds.
    /// </summary>
    public int MaxLocalAi = 500;

    public int DefaultCharacterLayer = 10;
    public static int defaultCharacterLayer;

    public int ShadowCharacterLayer = 11;
    public static int shadowCharacterLayer;

    public AudioMixerGroup Default;
    public AudioMixerGroup SEMIdistantsound;
    public AudioMixerGroup distantsound;

    public int RenderCalls;
    public static int renderCalls;
    public static int CurrentSoundId;

    //Sound spread needs to be the AiFramespread+1.
    public int AiFrameSpread = 4;

    /// <summary>
    /// Upper bound, in frames, of the random start delay given to each pooled sound; Awake derives
    /// it from AiFrameSpread.
    /// </summary>
    public int SoundSpread = 5;

    public float FPSLimit = 60;
    /// <summary>
    /// Inspector freeze switches. Update copies each into its static twin every frame so other
    /// classes can read them without a reference.
    /// </summary>
    public bool FreezeAll;
    public static bool freezeAll;
    public bool FreezeAi;
    public bool TestFreezeBug;
    /// <summary>
    /// Counts frames from Awake. Past 300, Update clears TestFreezeBug, which until then blocks the
    /// pass-completion work and the WorldDelta update.
    /// </summary>
    int aidelay = 0;
    public bool FreezeRendering;
    public static bool freezeRendering;
    public bool FreezeAnim;
    public static bool freezeAnim;
    public bool FreezeLod;
    public static bool freezeLod;


    public float CrowdSoundVolume = 0.5f;
    public float GunFightVolume = 0.7f;
    public float SwordFightVolume = 0.6f;
    public float MusicVolume = 1f;

    public Matrix4x4 mat;


    /// <summary>
    /// Per-frame AI budget that Update recomputes as the total AI count divided by the number of
    /// frames a pass is spread over.
    /// </summary>
    public int GoalAiPerFrame;

    public static bool gpuai = false;

    /// <summary>
    /// Counts frames from Awake until it passes 15. Armies start dispatching once it exceeds 5,
    /// readbacks and sound requests once it exceeds 12, and Army.GetStuff runs every frame after
    /// that.
    /// </summary>
    public static int cnter = 0;
    int cnt;

    public int ArmyCount;

    float fpcount = 0;
    public static List<CharacterRenderer3> AllCharacters;
    /// <summary>
    /// Armies registered since the last Update. Update appends them to AllArmies before the
    /// dispatch loop and then clears this list.
    /// </summary>
    public static List<Army> AddArmy;

    public bool NoThreading;
    /// <summary>
    /// Armies in dispatch order. LocalAis entries with a non-negative Army field, and
    /// troopsRemainingOverride, index into this list.
    /// </summary>
    public static List<Army> AllArmies;


    float TrnsDeltCount1;
    float AiDeltCount1;
    float AiDeltCount2;
    float AiDeltCount3;

    float waterdamage;
    bool dowatdam;

    float TransFPS;
    float AiBehaveFPS;
    float AiBrainFPS;
    float AiMoveFPS;

    bool Looping = false;

    /// <summary>
    /// Real-time FPS measurement: frames and real seconds accumulate until half a second has
    /// passed, then truefps is recalculated for the FPS labels.
    /// </summary>
    float truetime = 0;
    float adddelta = 0;
    float truefps = 0;
    float counter = 0;


    /// <summary>
    /// Groups armies by team number; AddTeam fills it. OnGUI recomputes TotalKills, Remaining and
    /// TotalLost from the armies every time it draws the score.
    /// </summary>
    public class Team
    {
        public int TeamNumber;
        public List<Army> Armies;

        public int TotalKills;
        public int Remaining;
        public int TotalLost;
    }

    /// <summary>
    /// One sound library, chosen per AI by its army's SoundLibrary or by the negated Army field of
    /// a local AI. PitchAdd and VoiceVolumeMult shape idle and death voices, and RangeAdd extends
    /// the hearing distance of short clips. FirePitchVar sets how widely swing and fire clips vary
    /// in pitch.
    /// </summary>
    [System.Serializable]
    public class SoundSection
    {
        public string LibraryName;
        public float PitchAdd;
        public float RangeAdd;
        public float VoiceVolumeMult = 1;

        public AudioClip[] IdleDialog;
        public AudioClip[] AttackDialog;
        public AudioClip[] SwingFire;
        public AudioClip[] HitMelee;
        public AudioClip[] DeathSounds;

        public float FirePitchVar = 0.25f;
        public int Index = 0;
    }


    public static List<Team> Teams;

    bool RestartTransform;
    bool ExitToMenu = false;

    /// <summary>
    /// Awake sizes this at 10000 floats, and GenerateRandom refills and uploads it to
    /// RandomValBuffer (4-byte stride) every Update.
    /// </summary>
    public static float[] RandomValues;
    public static ComputeBuffer RandomValBuffer;

    public static int rndtrack = 0;

    int GpuStart;
    public bool disableGetData;
    public static bool DisableGetData;
    /// <summary>
    /// Simulation step for army AI, set at the end of Update to deltaTime times the number of
    /// frames a pass spans, capped at 0.15.
    /// </summary>
    public static float WorldDelta;
    /// <summary>
    /// Index of the next army to dispatch, so the round robin resumes where the previous frame's
    /// budget ran out.
    /// </summary>
    int lastend;

    int i = 0;
    public static float Lerp = 0;
    /// <summary>
    /// AI counted against GoalAiPerFrame in the current frame; Update zeroes it after the dispatch
    /// loops.
    /// </summary>
    public static int CountedAi = 0;
    /// <summary>
    /// CPU copy of the local AI buffer, replaced by each completed readback. The sound pass takes
    /// event codes, positions and movement from it.
    /// </summary>
    public static Army.GPUAi[] LocalAis;
    public Army.GPUAi[] Localais;
    public static ComputeBuffer LocalAiBuffer;

    /// <summary>
    /// HasRequested stays set from the request in Update until OnCompleteReadback accepts non-empty
    /// data, and Update issues no new request while it is set.
    /// </summary>
    AsyncGPUReadbackRequest request;
    static NativeArray<Army.GPUAi> data;
    static bool HasRequested;

    /// <summary>
    /// Queues a ray for the GPU AI. On the next completed pass, Update copies the whole queue into
    /// GpuRays and clears it. RayQue is created in Start and set to null in OnDestroy.
    /// </summary>
    public static void GpuRayCastGlobal(Vector3 StartPos, Vector3 Direction, float Distance, int Damage, int Team)
    {
        GpuRay ray = new GpuRay();
        ray.Start = StartPos;
        ray.Direction = Direction;
        ray.Distance = Distance;
        ray.Damage = Damage;
        ray.Team = Team;
        ThreadManager.RayRequest = true;
        ThreadManager.RayQue.Add(ray);
    }

    public AudioSource srcetest;
    public int CurrentSource;
    public int CurrentSourceShort = 0;
    /// <summary>
    /// Pool of 300 sources built in Awake. SourceIds holds the LocalAis index each source follows,
    /// and SourcePlayFrame the frames left before it starts; all three lists share indices.
    /// </summary>
    public List<AudioSource> Sources;
    List<int> SourceIds;
    List<float> SourcePlayFrame;
    /// <summary>
    /// Seconds between the last two completed readbacks. Update grows the timer, and
    /// OnCompleteReadback moves it into the delta and restarts it.
    /// </summary>
    public static float LocalAiUpdateDelta = 0;
    static float LocalAiUpdateTimer = 0;
    public static bool StartBattle;
    public static bool BattleOver;

    public AudioSource CrowdSource;
    public AudioSource CrowdSmallSource;
    bool StartCrowdsound;
    public AudioSource GunfightSource;
    public AudioSource SwordfightSource;
    /// <summary>
    /// Smoothed volumes that Update eases toward targets derived from the fight and crowd counters,
    /// before scaling them by camera height.
    /// </summary>
    float crowdvol;
    float crowdsmallvol;
    float gunfightvol;
    float swordfightvol;

    /// <summary>
    /// armydata slots where the compute shader accumulates fight, crowd, river and lake counts.
    /// Start allocates them through Army.GetCountSlot, and Update reads them and passes the indices
    /// back to kernel 2.
    /// </summary>
    public static int NoFightId = 0;
    public static int SwordFightId = 0;
    public static int GunFightId = 0;
    public static int CrowdSoundId = 0;

    public static int CrowdSmallId = 0;
    int SwordsFighting = 0;
    int GunsFighting = 0;
    int NoIdFighting = 0;
    int PeopleTalking = 0;
    int PeopleLocalTalking = 0;

    public int Lakes = 0;

    public int StreamsFlowing = 0;

    public AudioSource Lake;
    int riversoundcurrent;
    /// <summary>
    /// Looping river ambiences. Update selects index 1, 2 or 3 by flow size, so at least four
    /// entries are needed.
    /// </summary>
    public AudioSource[] RiverSounds;

    int getfightcounter = 0;
    float fighttimer = 0;

    public static int LakeID = 0;
    public static int CurrentFlowingID = 0;

    /// <summary>
    /// Shared counter array indexed by slots from Army.GetCountSlot. Update reads the sound and
    /// player slots from it whenever it is non-null and mirrors it into Armydata.
    /// </summary>
    public static int[] armydata;
    public int[] Armydata;

    public static ThreadManager me;

    /// <summary>
    /// Set in Update when a dispatch pass completes and cleared in the next LateUpdate, so it is
    /// true only between those two calls.
    /// </summary>
    bool damwait = false;
    bool damwait2 = false;
    int clearcount = 0;
    /// <summary>
    /// Makes Army.SetArmyData run once, the first time army 0 is reached in the dispatch loop after
    /// Awake.
    /// </summary>
    bool setarmystart;
    public static Transform LocalPlayerCollision;
    /// <summary>
    /// Block and arrow hit sounds placed in the current 0.2 second window; more than 8 turns on
    /// HitOverLoad in the shader.
    /// </summary>
    int RangeHitCount = 0;

    float httime = 0;

    /// <summary>
    /// Player damage and kills read from the armydata slots playerDslot and playerKslot. The
    /// statics keep the last values read, and the instance fields copy them for the inspector.
    /// </summary>
    public static int PlayerDamageTotal = 0;
    public static int PlayerKillsTotal = 0;
    public int playerDamageTotal;
    public int playerKillsTotal;
    public int playerDslot;
    [HideInInspector]
    public int playerKslot;

    public static bool NoGore;
    public static float FontAlphaFade;

    /// <summary>
    /// Display switches set elsewhere. NoTeamScores hides the per-team lines, and together with
    /// ShowTRoopsRemaining it shows a single remaining count for the team numbered TeamToShow.
    /// </summary>
    public static bool NoTeamScores;
    public static bool ShowTRoopsRemaining;
    public static int TeamToShow;

    /// <summary>
    /// Index into AllArmies whose Dead value replaces the team total in the single remaining count;
    /// any negative value uses the team total.
    /// </summary>
    static int troopsRemainingOverride = -1;

    public AudioClip[] MusicPlaylist;
    public AudioClip BeforeBattleSong;
    public AudioClip AfterBattleSong;

    public static bool MuteMusic;
    bool lastmute = false;

    AudioSource MusicSource;

    /// <summary>
    /// The two crossfade players. MusicSource points at whichever one is rising, while the other
    /// fades out.
    /// </summary>
    AudioSource musicSource1;
    AudioSource musicSource2;

    float startpresong;

    /// <summary>
    /// Previous pick of GetRandomSong, starting at -1, used to avoid playing the same clip twice in
    /// a row where the draws allow.
    /// </summary>
    int lastsong;

    public SoundSection[] AllSoundLibraries;

    public AudioClip[] ArrowHit;

    public AudioClip[] BulletHit;

    public AudioClip[] HitBlockSounds;

    public Transform BoundsRight;
    public Transform BoundsLeft;
    public Transform BoundsForw;
    public Transform BoundsBack;
    public static Material BoundMat;

    /// <summary>
    /// Counts frames until Update places the four boundary walls, then is set far below zero so the
    /// placement is not repeated.
    /// </summary>
    int bndcount = 0;

    public static int winningteam;



    public static List<GpuRay> RayQue = null;
    static bool RayRequest = false;

    public ComputeBuffer GpuRays;

    /// <summary>
    /// AI inspection tool. When enabled, Update creates its buffers and two marker cubes lazily and
    /// runs kernel 9 every frame. The red cube marks entry 0 of the result and the green cube the
    /// selected entry 1.
    /// </summary>
    [System.Serializable]
    public class AiDebug
    {
        public bool EnableAiDebug;
        public Army.GPUAi Selected;
        public Army.GPUAi[] AiDebuggingSelected;
        public ComputeBuffer DebugBuff;
        public ComputeBuffer RememberSelected;
        public Transform SelectorCube;
        public Transform SelectedCube;
    }

    public AiDebug AiDebugging;


    /// <summary>
    /// Nine 4-byte values, 36 bytes, which is the stride Start and Update use for GpuRays; SetData
    /// copies this layout as is.
    /// </summary>
    public struct GpuRay
    {
        public Vector3 Start;
        public Vector3 Direction;
        public float Distance;

        public int Damage;
        public int Team;
    }



    /// <summary>
    /// Four 4-byte fields, 16 bytes, matching the 4 * 4 stride Update uses when it rebuilds
    /// SplashBuff.
    /// </summary>
    public struct Splash
    {
        public int Damage;
        public int Team;
        public float ExplosionForce;
        public int SplashWidth;
    }

    public static float SplashIdCounter = 0;
    public static List<Splash> SplashDamages;
    public static ComputeBuffer SplashBuff;
    static bool splashChange = false;


    /// <summary>
    /// Static state outlives the scene, so this disposes the compute buffers and returns the shared
    /// lists, counters and flags to their starting values. The flood countdown is saved to
    /// PlayerPrefs first when TestDxElev.DxElevenGood holds.
    /// </summary>
    private void OnDestroy()
    {
        NoTeamScores = false;
        ShowTRoopsRemaining = false;
        if (TestDxElev.DxElevenGood)
        {
            PlayerPrefs.SetFloat("DXT", fltimer);
        }
        ThreadManager.PlayerDamageTotal = 0;
        ThreadManager.PlayerKillsTotal = 0;

        playerDamageTotal = 0;
        playerKillsTotal = 0;

        // GpuRays is created in Start, so this relies on Start having run.
        GpuRays.Dispose();
        GpuRays = null;


        BattleMenu.ArmiesToSpawn = null;
        Army.KillCountSlot = 200;
        armydata = null;
        StartBattle = false;

        if (LocalAiBuffer != null)
            LocalAiBuffer.Dispose();
        if (LocalCounter != null)
            LocalCounter.Dispose();
        cnter = 0;
        gpuai = false;
        LocalAiBuffer = null;
        LocalCounter = null;

        // Clearing before dropping the reference empties the list for any other holder of the same
        // List object.
        AllArmies.Clear();
        AllCharacters = null;
        AddArmy = null;
        AllArmies = null;
        Teams = null;
        RandomValues = null;
        if (RandomValBuffer != null)
            RandomValBuffer.Dispose();
        rndtrack = 0;
        CountedAi = 0;
        me = null;

        AllCharacters = null;
        AllArmies = null;
        AddArmy = null;
        Teams = null;

        LocalAis = null;
        Localais = null;

        if (AiDebugging.DebugBuff != null)
            AiDebugging.DebugBuff.Dispose();

        if (AiDebugging.RememberSelected != null)
            AiDebugging.RememberSelected.Dispose();
        AiDebugging = null;

        if (SplashBuff != null)
            SplashBuff.Dispose();
        SplashBuff = null;
        SplashDamages = null;

        renderCalls = 0;
        CurrentSoundId = 0;
        // The layer statics are restored from this instance's inspector values rather than zeroed.
        defaultCharacterLayer = DefaultCharacterLayer;
        shadowCharacterLayer = ShadowCharacterLayer;

        AllCharacters = null;
        AddArmy = null;
        AllArmies = null;
        Teams = null;
        RandomValues = null;
        RandomValBuffer = null;
        rndtrack = 0;

        DisableGetData = false;
        WorldDelta = 0.01f;
        Lerp = 0;
        CountedAi = 0;


        LocalAis = null;

        HasRequested = false;

        LocalAiUpdateDelta = 0;
        LocalAiUpdateTimer = 0;
        StartBattle = false;

        cnter = 0;
        NoFightId = 0;
        SwordFightId = 0;
        GunFightId = 0;
        CrowdSoundId = 0;

        LakeID = 0;
        CurrentFlowingID = 0;

        armydata = null;

        me = null;

        RayQue = null;
        RayRequest = false;

    }

    /// <summary>
    /// Instantiates each army queued by the battle menu at its chosen position and copies count,
    /// team, facing, spacing, formation and orders onto it. Custom units also overwrite combat and
    /// movement stats. Team values below zero become 0 on both the queued prefab and the spawned
    /// copy.
    /// </summary>
    public static void SpawnBattleMenuArmies()
    {
        Debug.Log("Checking for menu armies");
        if (BattleMenu.ArmiesToSpawn != null && BattleMenu.ArmiesToSpawn.Count > 0)
        {
            Debug.Log("menu Armies found..");
            for (int i = 0; i < BattleMenu.ArmiesToSpawn.Count; i++)
            {
                GameObject prefarmy = GameObject.Instantiate(BattleMenu.ArmiesToSpawn[i].ArmyTospawn.gameObject, BattleMenu.ArmiesToSpawn[i].WorldPosition, Quaternion.identity);
                Army army = prefarmy.GetComponent<Army>();
                // For mod armies, the queued source object is kept across scene loads. A mod that
                // is not local is first placed under a newly created empty parent.
                if (army.IsMod == true && army.LocalMod == false)
                {
                    Debug.Log("is mod!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    GameObject daftobj = new GameObject("fuck you unity");
                    BattleMenu.ArmiesToSpawn[i].ArmyTospawn.transform.parent = daftobj.transform;
                }
                if (army.IsMod == true)
                {
                    GameObject.DontDestroyOnLoad(BattleMenu.ArmiesToSpawn[i].ArmyTospawn.gameObject);
                }
                prefarmy.SetActive(true);
                BattleMenu.ArmiesToSpawn[i].ArmyTospawn.Team = Mathf.Max(0, BattleMenu.ArmiesToSpawn[i].Team);
                // The menu rotation is applied negated about the Y axis.
                prefarmy.transform.eulerAngles = new Vector3(0, -BattleMenu.ArmiesToSpawn[i].Rotation, 0);
                army.ArmyCount = BattleMenu.ArmiesToSpawn[i].Amount;
                army.Team = Mathf.Max(0, BattleMenu.ArmiesToSpawn[i].Team);
                army.Spacing *= BattleMenu.ArmiesToSpawn[i].Spacing;
                army.RankShape = BattleMenu.ArmiesToSpawn[i].RankShape;

                if (BattleMenu.ArmiesToSpawn[i].IsCustom)
                {
                    army.MaxHealth = BattleMenu.ArmiesToSpawn[i].CustomUnit.Health;
                    army.ProjectileVelocity = BattleMenu.ArmiesToSpawn[i].CustomUnit.ProjectileSpeed;
                    army.Damage = BattleMenu.ArmiesToSpawn[i].CustomUnit.Damage;
                    // Dividing both times by the multiplier speeds attacks up: a multiplier of 2
                    // turns a 1.0 s attack into 0.5 s.
                    army.AttackSpeed /= BattleMenu.ArmiesToSpawn[i].CustomUnit.AttackSpeedMult;
                    army.AttackBreakTime /= BattleMenu.ArmiesToSpawn[i].CustomUnit.AttackSpeedMult;
                    army.HitForce = BattleMenu.ArmiesToSpawn[i].CustomUnit.ImpaceForce;
                    army.BlockChance = BattleMenu.ArmiesToSpawn[i].CustomUnit.MeleeBlock;
                    army.BlockProjectileChance = BattleMenu.ArmiesToSpawn[i].CustomUnit.RangeBlock;
                    army.BlockProjectileForce = BattleMenu.ArmiesToSpawn[i].CustomUnit.RangeBlockForce;
                    army.ArmorMelee = BattleMenu.ArmiesToSpawn[i].CustomUnit.MeleeArmor;
                    army.ArmorRanged = BattleMenu.ArmiesToSpawn[i].CustomUnit.RangeArmor;
                    army.ArmorProjectileForce = BattleMenu.ArmiesToSpawn[i].CustomUnit.RangeArmorForce;
                    // Walk and jog speeds keep their ratio to run speed. RunSpeed 6 with a custom
                    // MoveSpeed of 9 gives 1.5, so a walk speed of 2 becomes 3.
                    float speedperc =BattleMenu.ArmiesToSpawn[i].CustomUnit.MoveSpeed/army.RunSpeed;
                    army.RunSpeed = BattleMenu.ArmiesToSpawn[i].CustomUnit.MoveSpeed;
                    army.WalkSpeed *= speedperc;
                    army.JogSpeed *= speedperc;

                    // Splash damage is kept only when both damage and radius are positive;
                    // otherwise both are zeroed.
                    if (BattleMenu.ArmiesToSpawn[i].CustomUnit.SplashDamage>0 && BattleMenu.ArmiesToSpawn[i].CustomUnit.SplashRadius > 0)
                    {
                        army.SplashDamage = BattleMenu.ArmiesToSpawn[i].CustomUnit.SplashDamage;
                        army.SplashDamageArea = BattleMenu.ArmiesToSpawn[i].CustomUnit.SplashRadius;
                    }
                    else
                    {
                        army.SplashDamage = 0;
                        army.SplashDamageArea = 0;
                    }
                   // The projectile's CamProjSpeed replaces the velocity only when the prefab had
                   // no projectile. This test runs before the custom projectile is assigned two
                   // lines below.
                   if (BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile != null && army.Projectile == null)
                   {
                        army.ProjectileVelocity = BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile.CamProjSpeed;
                   }

                   army.Accuracy = BattleMenu.ArmiesToSpawn[i].CustomUnit.Accuracy;
                   army.Projectile = BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile;
                    army.AttackRange = BattleMenu.ArmiesToSpawn[i].CustomUnit.AttackRange;


                   // Beam projectiles cap the attack range at the beam distance: a range of 120
                   // with an 80 beam becomes 80.
                   if (BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile != null)
                    {
                        if(BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile.BeamProjectile)
                        {
                            if(army.AttackRange>BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile.BeamDistance)
                            {
                                army.AttackRange = BattleMenu.ArmiesToSpawn[i].CustomUnit.Projectile.BeamDistance;
                            }
                        }
                    }

                    // With a speed multiplier above 2, a break time under one second is dropped to
                    // zero.
                    if(BattleMenu.ArmiesToSpawn[i].CustomUnit.AttackSpeedMult>2 && army.AttackBreakTime<1)
                    {
                        army.AttackBreakTime = 0;
                    }

                    // Attack times under 0.1 s are raised to 0.1, and ranged units make up the
                    // rate with bursts. For 0.04 s, 0.1 / 0.04 = 2.5, giving BurstCount 3 and a
                    // BurstDelay of 0.08 s.
                    if(army.AttackSpeed<0.1f)
                    {
                        if(army.Projectile != null)
                        {
                            float percentage = 0.1f / army.AttackSpeed;
                            army.BurstCount = 1 + (int)percentage;
                            army.BurstDelay = army.AttackSpeed * 2;
                        }
                        army.AttackSpeed = 0.1f;
                    }
                }

                // Orders 0 releases the hold, 1 holds position, and 2 holds and guards; any other
                // value keeps the prefab's settings.
                if (BattleMenu.ArmiesToSpawn[i].Orders == 0)
                {
                    army.HoldPosition = false;
                }
                if (BattleMenu.ArmiesToSpawn[i].Orders == 1)
                {
                    army.HoldPosition = true;
                }
                if (BattleMenu.ArmiesToSpawn[i].Orders == 2)
                {
                    army.HoldPosition = true;
                    army.HoldGuard = true;
                }
            }
        }
    }

    /// <summary>
    /// Stores a splash description and returns its id, which grows by 1/256 per call. The n-th
    /// splash since Awake returns n / 256 (the third returns 0.01171875) and sits at list index id
    /// * 256 - 1. splashChange makes the next Update rebuild SplashBuff from the whole list.
    /// </summary>
    public static float RegisterSplashId(int Damage, int Team, float ExplosionForce, int SplashWidth)
    {
        Splash NewSplash = new Splash();
        NewSplash.Damage = Damage;
        NewSplash.ExplosionForce = ExplosionForce;
        NewSplash.Team = Team;
        NewSplash.SplashWidth = SplashWidth;
        ThreadManager.SplashIdCounter += 1 / 256f;
        splashChange = true;
        if (SplashDamages == null)
            SplashDamages = new List<Splash>();
        ThreadManager.SplashDamages.Add(NewSplash);

        Debug.Log("SSSSSSSSSSSSSSSSSSSSSSSSSSSSSPlash damage buffer change.  count " + SplashDamages.Count + " Splash id: " + SplashIdCounter);
        return SplashIdCounter;
    }


    void Awake()
    {

        FontAlphaFade = 1;


        // Saved character quality 0 to 5 picks the LOD scale, so the default of 4 gives 0.9. Any
        // other value keeps the inspector setting.
        int graphqual = PlayerPrefs.GetInt("charactergraphics", 4);
        if (graphqual == 0)
            this.LodQuality = 0.4f;
        if (graphqual == 1)
            this.LodQuality = 0.55f;
        if (graphqual == 2)
            this.LodQuality = 0.68f;
        if (graphqual == 3)
            this.LodQuality = 0.79f;
        if (graphqual == 4)
            this.LodQuality = 0.9f;
        if (graphqual == 5)
            this.LodQuality = 1f;

        lastsong = -1;
        WorldDelta = 0.01f;
        System.GC.Collect();

        SplashDamages = new List<Splash>();
        // One-element placeholder so the buffer exists before any splash is registered. Update
        // replaces it with a 16-byte-stride buffer on the first change.
        SplashBuff = new ComputeBuffer(1, 4 * 2);

        SplashIdCounter = 0;

        if (SoundLibraryRef != null)
        {
            BattleMenu.ChangeWeatherTime = false;
            this.Floody = this.SoundLibraryRef.Floody;

            this.AllSoundLibraries = this.SoundLibraryRef.AllSoundLibraries;

            this.ArrowHit = this.SoundLibraryRef.ArrowHit;

            this.BulletHit = this.SoundLibraryRef.BulletHit;

            this.HitBlockSounds = SoundLibraryRef.HitBlockSounds;

            this.MusicPlaylist = this.SoundLibraryRef.MusicPlaylist;

            // All four walls are cloned from the library's BoundsRight prefab and differ only in
            // the placement Update gives them. BoundMat exposes their shared material statically.
            BoundsRight = Instantiate(SoundLibraryRef.BoundsRight).transform;
            BoundsLeft = Instantiate(SoundLibraryRef.BoundsRight).transform;
            BoundsForw = Instantiate(SoundLibraryRef.BoundsRight).transform;
            BoundsBack = Instantiate(SoundLibraryRef.BoundsRight).transform;
            BoundMat = BoundsRight.GetComponent<Renderer>().sharedMaterial;



            // Clips are copied by index, so the library needs at least as many river sources as
            // this instance.
            for (int i = 0; i < RiverSounds.Length; i++)
            {
                this.RiverSounds[i].clip = SoundLibraryRef.RiverSounds[i].clip;
            }


            this.Lake.clip = SoundLibraryRef.Lake.clip;

            ActivePowers = new List<GodPower>();
            if (this.SoundLibraryRef.Powers.Length > 0)
            {
                CurrentActivePower = -1;
                for (int i = 0; i < SoundLibraryRef.Powers.Length; i++)
                {
                    if (this.SoundLibraryRef.Powers[i].Unlocked)
                    {
                        GodPower powertoadd = new GodPower();
                        powertoadd.GodPowerName = this.SoundLibraryRef.Powers[i].GodPowerName;
                        powertoadd.Projectile = this.SoundLibraryRef.Powers[i].Projectile;
                        powertoadd.SpawnOb = this.SoundLibraryRef.Powers[i].SpawnOb;
                        powertoadd.CoolDown = this.SoundLibraryRef.Powers[i].CoolDown;
                        powertoadd.ActiveDuringHoldClick = this.SoundLibraryRef.Powers[i].ActiveDuringHoldClick;
                        powertoadd.ChildCamera = this.SoundLibraryRef.Powers[i].ChildCamera;
                        powertoadd.MaxSpawnDist = this.SoundLibraryRef.Powers[i].MaxSpawnDist;
                        ActivePowers.Add(powertoadd);
                        if (ActivePowers[ActivePowers.Count - 1].Projectile != null)
                        {
                            // Each active power gets its own projectile instance, so changing it
                            // leaves the library's prefab untouched.
                            ActivePowers[ActivePowers.Count - 1].Projectile = Instantiate(this.SoundLibraryRef.Powers[i].Projectile.gameObject).GetComponent<ProjectileSettings>();
                            ActivePowers[ActivePowers.Count - 1].Projectile.CameraFireTest = false;
                        }
                    }
                }
            }

        }

        // With an empty playlist no players are created and MusicSource stays null; the music code
        // in Update checks for both.
        if (MusicPlaylist.Length > 0)
        {
            GameObject mplayer = new GameObject("music player");
            musicSource1 = mplayer.AddComponent<AudioSource>();
            GameObject mplayer2 = new GameObject("music player");
            musicSource2 = mplayer2.AddComponent<AudioSource>();
            MusicSource = musicSource1;
            MusicSource.loop = true;
            MusicSource.volume = MusicVolume;
            startpresong = 5;
        }


        setarmystart = true;
        Army.KillCountSlot = 200;
        AllCharacters = new List<CharacterRenderer3>(0);
        AllArmies = new List<Army>(0);
        AddArmy = new List<Army>(0);
        // Teams is kept if AddTeam already created it, so teams registered before Awake are not
        // lost.
        if (Teams == null)
        {
            Teams = new List<Team>(0);
        }
        if (LocalCounter != null)
            LocalCounter.Dispose();

        SoundSpread = AiFrameSpread+1;

        Army.SpawnCheckWorld = 0;
        cnter = 0;
        Army.GlobalTotalAi = 0;

        // The voice ring starts at 50. After reaching the last source, it wraps to
        // ShortClipSoundReserve.
        CurrentSource = 50;
        CurrentSourceShort = 0;

        StartBattle = false;

        Sources = new List<AudioSource>();
        SourceIds = new List<int>();
        SourcePlayFrame = new List<float>();
        StartCrowdsound = true;

        // Builds the pool from the srcetest template, parented to this object, with one id and one
        // delay entry per source.
        for (int i = 0; i < 300; i++)
        {
            GameObject newsrc = Instantiate(srcetest.gameObject);
            newsrc.transform.parent = this.transform;
            this.Sources.Add(newsrc.GetComponent<AudioSource>());
            SourceIds.Add(0);
            SourcePlayFrame.Add(0);
        }

        defaultCharacterLayer = DefaultCharacterLayer;
        shadowCharacterLayer = ShadowCharacterLayer;
        gpuai = true;
        RandomValues = new float[10000];
        RandomValBuffer = new ComputeBuffer(10000, 4);
        GenerateRandom();
    }


    /// <summary>
    /// Sets up time of day, then GPU state that needs Army.AiCompute: the ray buffer, the armydata
    /// count slots, and the local AI buffer and counter, each bound to the kernels that read them.
    /// </summary>
    void Start()
    {
        if (SoundLibraryRef != null)
        {
            // A time-of-day object is configured when none exists or the menu chose a weather.
            // Menu weather n selects preset n - 1, so 0 becomes -1, which TimeOfDayUEBStwo treats
            // as a random preset per hour.
            if (TimeOfDayUEBStwo.Present == false || BattleMenu.weather > 0)
            {
                GameObject tod = null;
                if (TimeOfDayUEBStwo.Present)
                {
                    tod = TimeOfDayUEBStwo.tod;
                }
                else
                {
                    tod = Instantiate(SoundLibraryRef.TimeOfDay.gameObject);
                }
                // Campaign levels use a fixed 9:00, preset 0 and frozen time instead of the menu
                // choices.
                if (CampaignLevel.CampaignActive == true)
                {
                    tod.GetComponent<TimeOfDayUEBStwo>().CurrentTime = 9;
                    tod.GetComponent<TimeOfDayUEBStwo>().SetAllWeather = 0;
                    tod.GetComponent<TimeOfDayUEBStwo>().FreezeTime = true;

                }
                else
                {
                    tod.GetComponent<TimeOfDayUEBStwo>().CurrentTime = BattleMenu.time;

                tod.GetComponent<TimeOfDayUEBStwo>().SetAllWeather = BattleMenu.weather - 1;


                    tod.GetComponent<TimeOfDayUEBStwo>().FreezeTime = BattleMenu.freezetime;
                }
            }
        }

        BattleOver = false;
        winningteam = -1;
        if (TestDxElev.DxElevenGood)
        {
            fltimer = PlayerPrefs.GetFloat("DXT", 60);
        }
        MusicVolume = PlayerPrefs.GetFloat("musicvolume", 0.8f);
        if(BattleMenu.ArmiesToSpawn!=null)
        {
            ShowScore = true;
        }
        // A plane that TestGridToCpu keeps following the main camera, published through
        // LocalPlayerCollision.
        LocalPlayerCollision = GameObject.CreatePrimitive(PrimitiveType.Plane).transform;
        LocalPlayerCollision.name = "Local collision";
        LocalPlayerCollision.gameObject.AddComponent<TestGridToCpu>().ObjectFollow = Camera.main.transform;
        // One-ray buffer so kernels 0 and 1 have GRays bound before any ray is queued.
        GpuRays = new ComputeBuffer(1, 9 * 4);
        RayQue = new List<GpuRay>();
        Army.AiCompute.SetBuffer(0, "GRays", GpuRays);
        Army.AiCompute.SetBuffer(1, "GRays", GpuRays);


        // The order of these calls fixes which armydata entry each counter uses; Update reads them
        // back through these indices.
        NoFightId = Army.GetCountSlot();
        SwordFightId = Army.GetCountSlot();
        GunFightId = Army.GetCountSlot();
        CrowdSoundId = Army.GetCountSlot();
        CrowdSmallId = Army.GetCountSlot();

        CurrentFlowingID = Army.GetCountSlot();
        LakeID = Army.GetCountSlot();

        playerDslot = Army.GetCountSlot();
        playerKslot = Army.GetCountSlot();

        HasRequested = false;
        CurrentSoundId = 2;
        // The zeroed CPU array is uploaded so the buffer starts with empty entries.
        LocalAis = new Army.GPUAi[MaxLocalAi];
        if (LocalAiBuffer != null)
            LocalAiBuffer.Dispose();
        LocalAiBuffer = Army.NewArmyBuffer(MaxLocalAi);
        LocalAiBuffer.SetData(LocalAis);
        Army.AiCompute.SetBuffer(1, "LocalAi", LocalAiBuffer);
        Army.AiCompute.SetInt("MaxSounds", MaxLocalAi);

        if (LocalCounter != null)
            LocalCounter.Dispose();
        // Single-int counter bound to kernel 1 as LocalCount and seeded with a fixed starting
        // value.
        LocalCounter = new ComputeBuffer(1, 4);
        int[] reload = new int[1];
        reload[0] = 4;
        LocalCounter.SetData(reload);
        Army.AiCompute.SetBuffer(1, "LocalCount", LocalCounter);
    }


    public static ComputeBuffer LocalCounter;

    /// <summary>
    /// Rebinds the local AI buffer to kernels 1 and 18, and the counter to kernel 1, every frame.
    /// It then publishes this frame's render call tally and zeroes the static so the next frame
    /// counts from zero.
    /// </summary>
    void LateUpdate()
    {
        if (damwait)
        {
            damwait = false;
        }
    
        Army.AiCompute.SetBuffer(1, "LocalAi", LocalAiBuffer);
        Army.AiCompute.SetBuffer(18, "LocalAi", LocalAiBuffer);
        Army.AiCompute.SetBuffer(1, "LocalCount", LocalCounter);
     
        RenderCalls = renderCalls;
        renderCalls = 0;

        Localais = LocalAis;
    }

    /// <summary>
    /// Runs when the async readback of LocalAiBuffer finishes. Data is taken only without error,
    /// after the startup frames and while playing, and HasRequested is cleared only for a non-empty
    /// result. ToArray copies the values out of the NativeArray the request owns.
    /// </summary>
    static void OnCompleteReadback(AsyncGPUReadbackRequest request)
    {
        if (request.hasError == false && cnter > 12 && Application.isPlaying == true)
        {
            data = request.GetData<Army.GPUAi>(0);
            if (data.Length > 0)
            {
                LocalAis = data.ToArray();
                HasRequested = false;
                LocalAiUpdateDelta = LocalAiUpdateTimer;
                LocalAiUpdateTimer = 0;
            }
        }
    }

    /// <summary>
    /// Refills all 10000 values and uploads them; Update calls this every frame, so the GPU gets
    /// fresh values each frame.
    /// </summary>
    void GenerateRandom()
    {
        for (int i = 0; i < RandomValues.Length; i++)
        {
            RandomValues[i] = UnityEngine.Random.value;
        }
        RandomValBuffer.SetData(RandomValues);

    
    }

    /// <summary>
    /// Appends the army to the team with the same number, creating Teams and the team when needed.
    /// </summary>
    public static void AddTeam(Army army)
    {
        if (Teams == null)
        {
            Teams = new List<Team>();
        }
        int Slot = -1;
        for (int i = 0; i < Teams.Count; i++)
        {
            if (Teams[i].TeamNumber == army.Team)
            {
                Slot = i;
            }
        }
        if (Slot >= 0)
        {
            Teams[Slot].Armies.Add(army);
            return;
        }
        Team NewTeam = new Team();
        NewTeam.Armies = new List<Army>();
        NewTeam.Armies.Add(army);
        NewTeam.TeamNumber = army.Team;
        ThreadManager.Teams.Add(NewTeam);
    }

    /// <summary>
    /// Draws a playlist index as Random.value times the length, rounded and clamped to the last
    /// index. With 4 clips, 0.9 gives 3.6, rounds to 4 and clamps to 3. Up to five draws are made
    /// to avoid repeating lastsong, and after that a repeat is accepted. An empty playlist returns
    /// 0.
    /// </summary>
    int GetRandomSong()
    {
        int song = 0;
        if (MusicPlaylist.Length > 0)
        {
            song = Mathf.Min(MusicPlaylist.Length - 1, Mathf.RoundToInt(UnityEngine.Random.value * MusicPlaylist.Length));
            if (song == lastsong)
            {
                song = Mathf.Min(MusicPlaylist.Length - 1, Mathf.RoundToInt(UnityEngine.Random.value * MusicPlaylist.Length));
            }
            if (song == lastsong)
            {
                song = Mathf.Min(MusicPlaylist.Length - 1, Mathf.RoundToInt(UnityEngine.Random.value * MusicPlaylist.Length));
            }
            if (song == lastsong)
            {
                song = Mathf.Min(MusicPlaylist.Length - 1, Mathf.RoundToInt(UnityEngine.Random.value * MusicPlaylist.Length));
            }
            if (song == lastsong)
            {
                song = Mathf.Min(MusicPlaylist.Length - 1, Mathf.RoundToInt(UnityEngine.Random.value * MusicPlaylist.Length));
            }
            lastsong = song;
        }
        return song;
    }

    void Update()
    {

        // Rebuilds the splash buffer at the current list size after RegisterSplashId has added to
        // it.
        if (splashChange)
        {
            splashChange = false;
            if (SplashBuff != null)
                SplashBuff.Dispose();
            SplashBuff = new ComputeBuffer(SplashDamages.Count, 4 * 4);
            SplashBuff.SetData(SplashDamages);
        }

        // Waits ten frames, then places the four walls on the nav grid edges, scaled to the grid
        // size and 1500 tall. With gpos at the origin and size 1000, the right wall sits at x
        // 1000, z 500; the left at x 0, z 500; the forward wall at z 1000, x 500; and the back
        // wall at z 0, x 500.
        if (bndcount > -1)
        {
            bndcount++;
            if (bndcount > 10)
            {
                float yHeight = TerrainSettings.MapTerrain.transform.position.y;
                BoundsRight.forward = new Vector3(1, 0, 0);
                Vector3 post = NavGrid.gpos;
                post.x += NavGrid.size;
                post.z += NavGrid.size * 0.5f;
                post.y = yHeight;
                BoundsRight.position = post;
                BoundsRight.localScale = new Vector3(NavGrid.size, 1500, NavGrid.size);


                BoundsLeft.forward = new Vector3(-1, 0, 0);
                post = NavGrid.gpos;
                post.z += NavGrid.size * 0.5f;
                post.y = yHeight;
                BoundsLeft.position = post;
                BoundsLeft.localScale = new Vector3(NavGrid.size, 1500, NavGrid.size);

                BoundsForw.forward = new Vector3(0, 0, 1);
                post = NavGrid.gpos;
                post.z += NavGrid.size;
                post.x += NavGrid.size * 0.5f;
                post.y = yHeight;
                BoundsForw.position = post;
                BoundsForw.localScale = new Vector3(NavGrid.size, 1500, NavGrid.size);

                BoundsBack.forward = new Vector3(0, 0, -1);
                post = NavGrid.gpos;
                post.x += NavGrid.size * 0.5f;
                post.y = yHeight;
                BoundsBack.position = post;
                BoundsBack.localScale = new Vector3(NavGrid.size, 1500, NavGrid.size);
                bndcount = -999999;
            }
        }


        // Once fltimer runs out, Floody is spawned a single time at the origin.
        if (Testfld || TestDxElev.DxElevenGood)
        {
            fltimer -= Time.deltaTime;
            if (flspawned == false && fltimer < 0)
            {
                flspawned = true;
                Instantiate(this.Floody).transform.position = Vector3.zero;
                Debug.Log("YARRRRRRRRRRRR");
            }
        }

        // While muted, the current player fades at 2 per second, then stops with its playhead 0.2
        // s before the end. On unmute, the crossfade check below treats that position as a
        // finished song.
        if(MuteMusic == true && MusicSource != null && MusicSource.isPlaying)
        {
            MusicSource.volume -= Time.deltaTime * 2;
            if (MusicSource.volume <= 0.01f)
            {

                MusicSource.Stop();
                MusicSource.time = MusicSource.clip.length - 0.2f;
            }
        }

        if(lastmute != MuteMusic)
        {
            lastmute = MuteMusic;
            if(MuteMusic == false && MusicSource != null)
            {
                MusicSource.Play();
                MusicSource.volume = MusicVolume;
            }
        }

        // Music runs only after the battle starts, with a playlist and no mute.
        if (StartBattle == true && MusicPlaylist.Length > 0 && MuteMusic == false)
        {
            if (MusicPlaylist[0] != null)
            {
                if (MusicSource != null)
                {
                    // The first clip starts without looping so that the end-of-clip check can
                    // switch songs.
                    if (MusicSource.clip == null)
                    {
                        MusicSource.loop = false;
                        MusicSource.clip = MusicPlaylist[GetRandomSong()];
                        MusicSource.Play();
                        MusicSource.volume = MusicVolume;
                    }
                    // Switches to the other player when under four seconds remain, or when the
                    // battle is over and the after-battle song is not yet playing.
                    if (MusicSource.time > MusicSource.clip.length - 4 || (BattleOver == true && MusicSource.clip != AfterBattleSong))
                    {
                        if (MusicSource == musicSource1)
                        {
                            MusicSource = musicSource2;

                        }
                        else
                        {
                            MusicSource = musicSource1;
                        }
                        if (BattleOver == true)
                        {
                            MusicSource.clip = AfterBattleSong;
                        }
                        else
                        {
                            MusicSource.clip = MusicPlaylist[GetRandomSong()];
                        }
                        MusicSource.Play();

                    }
                    // The outgoing player fades at 0.5 per second, and the incoming one rises at 1
                    // per second up to MusicVolume.
                    if (musicSource1 != MusicSource)
                    {
                        musicSource1.volume -= Time.deltaTime * 0.5f;
                    }
                    else
                    {
                        if (musicSource1.volume < MusicVolume)
                        {
                            musicSource1.volume += Time.deltaTime;
                        }
                    }
                    if (musicSource2 != MusicSource)
                    {
                         musicSource2.volume -= Time.deltaTime * 0.5f;
                    }
                    else
                    {
                        if (musicSource2.volume < MusicVolume)
                        {
                            musicSource2.volume += Time.deltaTime;
                        }
                    }
                }

            }

        }

        Armydata = armydata;
        if (armydata != null)
        {
            // Player totals are read only when armydata is long enough to hold playerKslot.
            if(armydata.Length > playerKslot)
            {
                Army.AiCompute.SetInt("playerDslot", playerDslot);
                Army.AiCompute.SetInt("playerKslot", playerKslot);
                ThreadManager.PlayerDamageTotal = armydata[playerDslot];
                ThreadManager.PlayerKillsTotal = armydata[playerKslot];
            }

            playerDamageTotal = ThreadManager.PlayerDamageTotal;
            // Copied from the static total, which holds the last value read within bounds.
            playerKillsTotal = ThreadManager.PlayerKillsTotal;
            
        }
        ThreadManager.lodQuality = this.LodQuality;

        if (LocalAiBuffer != null)
            Army.AiCompute.SetBuffer(1, "LocalAi", LocalAiBuffer);
        Army.AiCompute.SetBuffer(0, "GRays", GpuRays);
        Army.AiCompute.SetBuffer(1, "GRays", GpuRays);

        // Kernel 9 picks the AI under the camera direction and, on mouse release, remembers it.
        // GetData waits for the dispatch. GPUAi.Position holds x and z, and Height gives the
        // cube's y.
        if (this.AiDebugging.EnableAiDebug == true)
        {

            if (AiDebugging.AiDebuggingSelected.Length == 0)
            {
                AiDebugging.AiDebuggingSelected = new Army.GPUAi[2];
                AiDebugging.RememberSelected = new ComputeBuffer(1, 1 * 4);
                AiDebugging.DebugBuff = Army.NewArmyBuffer(2);
                AiDebugging.SelectorCube = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                AiDebugging.SelectorCube.GetComponent<Renderer>().material.color = Color.red;
                AiDebugging.SelectedCube = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                AiDebugging.SelectedCube.GetComponent<Renderer>().material.color = Color.green;
            }

            Army.AiCompute.SetBuffer(9, "ai", Army.AllAi);
            Army.AiCompute.SetBuffer(9, "debugai", this.AiDebugging.DebugBuff);
            Army.AiCompute.SetTexture(9, "Grid", NavGrid.AiGpuGrid);
            Army.AiCompute.SetTexture(9, "Ground", NavGrid.GroundDepthTex);
            Army.AiCompute.SetInt("selectdebugnow", 0);
            Army.AiCompute.SetBuffer(9, "rememberselect", AiDebugging.RememberSelected);
            Army.AiCompute.SetVector("MyCamDir", Camera.main.transform.forward);
            if (Input.GetKeyUp(KeyCode.Mouse0))
            {
                Army.AiCompute.SetInt("selectdebugnow", 1);
            }
            Army.AiCompute.Dispatch(9, 1, 1, 1);
            AiDebugging.DebugBuff.GetData(AiDebugging.AiDebuggingSelected);
            AiDebugging.SelectorCube.position = new Vector3(AiDebugging.AiDebuggingSelected[0].Position.x, AiDebugging.AiDebuggingSelected[0].Height, AiDebugging.AiDebuggingSelected[0].Position.y);
            AiDebugging.SelectedCube.position = new Vector3(AiDebugging.AiDebuggingSelected[1].Position.x, AiDebugging.AiDebuggingSelected[1].Height, AiDebugging.AiDebuggingSelected[1].Position.y);

            AiDebugging.Selected = AiDebugging.AiDebuggingSelected[1];
        }

        // While the quit prompt is shown, Y unlocks the cursor and loads MenuMain, and N dismisses
        // it.
        if (ExitToMenu)
        {
            if (Input.GetKeyUp(KeyCode.Y))
            {
                Cursor.lockState = CursorLockMode.None;
                SceneManager.LoadScene("MenuMain");
            }
            if (Input.GetKeyUp(KeyCode.N))
            {
                ExitToMenu = false;
            }
        }

        ThreadManager.DisableVision = this.disableVision;

        // Fight and water counters are read after at least AiFrameSpread + 4 frames and 0.2 s.
        // With a spread of 4, that means 8 frames and 0.2 s, whichever comes later.
        if (armydata != null)
        {
            getfightcounter++;
            fighttimer += Time.deltaTime;
            if (getfightcounter >= AiFrameSpread + 4 && fighttimer >= 0.2f)//faster fight checks are fun.
            {
                getfightcounter = 0;
                fighttimer = 0;
                NoIdFighting = armydata[NoFightId];
                SwordsFighting = armydata[SwordFightId];
                GunsFighting = armydata[GunFightId];
                PeopleTalking = armydata[CrowdSoundId];
                PeopleLocalTalking = armydata[CrowdSmallId];

                Lakes = armydata[LakeID];
                StreamsFlowing = armydata[CurrentFlowingID];
                Army.AiCompute.SetBuffer(2, "KillCounts", Army.KillCounts);
                Army.AiCompute.SetInt("gunsfighting", GunFightId);
                Army.AiCompute.SetInt("swordsfighting", SwordFightId);
                Army.AiCompute.SetInt("nofighting", NoFightId);
                Army.AiCompute.SetInt("crowdid", CrowdSoundId);
                Army.AiCompute.SetInt("crowsmalldid", CrowdSmallId);
                Army.AiCompute.SetInt("CurrentFlowingID", CurrentFlowingID);
                Army.AiCompute.SetInt("LakeID", LakeID);
                // Kernel 2 is dispatched with the slot indices so the shader knows where to
                // accumulate these counts.
                Army.AiCompute.Dispatch(2, 1, 1, 1);

            }
        }
        aidelay++;
        LocalAiUpdateTimer += Time.deltaTime;
        characterMipBias = this.CharacterMipBias;
        if (aidelay > 300)
        {
            this.TestFreezeBug = false;
        }

        // Flow above 2000 picks river sound 1, above 40000 picks 2, and above 200000 picks 3. Up
        // to 2000 no clip is selected, and every playing river fades out.
        if (StreamsFlowing > 100)
        {

            riversoundcurrent = -1;
            if (StreamsFlowing > 2000)
            {
                riversoundcurrent = 1;
            }
            if (StreamsFlowing > 40000)
            {
                riversoundcurrent = 2;
            }
            if (StreamsFlowing > 200000)
            {
                riversoundcurrent = 3;
            }
            if (riversoundcurrent >= 0)
            {
                // Volume falls with camera height over a span that grows with the flow tier. Tier
                // 1 at height 250 gives 1 - 250 / 1000 = 0.75, for a target of 0.45.
                float tall = 1 - Mathf.Min(1, (UEBSTwoLighting.CamHeight / (500 * (riversoundcurrent + 1))));
                if (RiverSounds[riversoundcurrent].isPlaying == false)
                    RiverSounds[riversoundcurrent].Play();
                RiverSounds[riversoundcurrent].volume = Mathf.Lerp(RiverSounds[riversoundcurrent].volume, 0.6f * tall, Time.deltaTime * 2);
            }
        }
        else
        {
            riversoundcurrent = -1;
        }

        for (int i = 0; i < RiverSounds.Length; i++)
        {
            if (i != riversoundcurrent)
            {
                if (RiverSounds[i].isPlaying == true)
                {
                    RiverSounds[i].volume = Mathf.Lerp(RiverSounds[i].volume, 0, Time.deltaTime);
                    if (RiverSounds[i].volume <= 0.01f)
                    {
                        RiverSounds[i].Stop();
                    }
                }
            }
        }

        // The lake target volume is Lakes / 2000, capped at 0.23, so 200 lake cells give 0.1.
        if (Lakes > 0)
        {
            if (Lake.isPlaying == false)
                Lake.Play();
            float lmax = Mathf.Min(0.23f, (Lakes / 2000f));
            Lake.volume = Mathf.Lerp(Lake.volume, lmax, Time.deltaTime * 10);
        }
        else
        {
            if (Lake.isPlaying == true)
            {
                Lake.volume = Mathf.Lerp(Lake.volume, 0, Time.deltaTime * 8);
                if (Lake.volume <= 0.01f)
                {
                    Lake.Stop();
                }
            }
        }

        // Camera height lowers ambience, to at most half. At height 50, 50^1.5 / 1000 ≈ 0.35 gives
        // 0.65. The gunfire variant divides by 2000, so it reaches the 0.5 floor at a greater
        // height.
        float height = 1 - Mathf.Min(0.5f, Mathf.Pow(UEBSTwoLighting.CamHeight, 1.5f) / 1000);

        float gheight = 1 - Mathf.Min(0.5f, Mathf.Pow(UEBSTwoLighting.CamHeight, 1.5f) / 2000);

        if (CrowdSource.isPlaying == false)
        {
            CrowdSource.Play();
        }

        // Each target scales a counter against a saturation count (2000 talkers, 4 local talkers,
        // 3000 guns, 2000 swords) times the category volume, then eases toward it.
        float crowdnewvol = Mathf.Min(1, (PeopleTalking / 2000f)) * (this.CrowdSoundVolume);
        crowdvol = Mathf.Lerp(crowdvol, crowdnewvol, Time.deltaTime * 2);

        float crowdsmallnewvol = Mathf.Min(1, (PeopleLocalTalking / 4f)) * (this.CrowdSoundVolume)*0.7f;
        crowdsmallvol = Mathf.Lerp(crowdsmallvol, crowdsmallnewvol, Time.deltaTime * 1.5f);

        float gunnewvol = Mathf.Min(1, (GunsFighting / 3000f)) * (this.GunFightVolume);
        gunfightvol = Mathf.Lerp(gunfightvol, gunnewvol, Time.deltaTime * 3);

        float swordnewvol = Mathf.Min(1, (SwordsFighting / 2000f)) * (this.SwordFightVolume);
        swordfightvol = Mathf.Lerp(swordfightvol, swordnewvol, Time.deltaTime * 3);



        CrowdSource.volume = crowdvol * height;
        CrowdSmallSource.volume = crowdsmallvol * height;

        GunfightSource.volume = gunfightvol * gheight;
        SwordfightSource.volume = swordfightvol * height;

        if (EnableSound == true)
        {
            float defaultdist = 12;
            float semic = 22;
            Vector3 pos = new Vector3();
            int curarmy = 0;
            Vector3 playerpos = Camera.main.transform.position;
            bool hassound = false;
            // Each frame scans all LocalAis from the latest readback and starts pooled sounds for
            // new events.
            AiSoundsPerFrame = LocalAis.Length / (AiFrameSpread);
            int ranper = SoundSpread;
            for (int i = 0; i < LocalAis.Length; i++)
            {
                hassound = false;
                // Only AI stamped with the previous play id have a pending event, which limits
                // each readback's events to a single play.
                if ((int)LocalAis[i].CurrentSound.y == CurrentSoundId - 1)
                {
                    // A negative Army field holds a sound library index directly and is reset to 0
                    // once used. Otherwise the army's SoundLibrary is used.
                    if (LocalAis[i].Army < 0)
                    {
                        curarmy = Mathf.Abs(LocalAis[i].Army);
                        LocalAis[i].Army = 0;
                    } else
                    {
                        curarmy = AllArmies[LocalAis[i].Army].SoundLibrary;
                    }
                    
                    pos.x = LocalAis[i].Position.x;
                    pos.y = LocalAis[i].Height + 1.5f;
                    pos.z = LocalAis[i].Position.y;

                    // CurrentSound.x holds the event code: 0 idle voice, 2 swing or fire, 3 melee
                    // hit, 5 block hit, 10 arrow hit, 4 death. Adding 0.1 before truncating keeps
                    // a value like 1.9999 from becoming 1.
                    if ((int)(LocalAis[i].CurrentSound.x + 0.1f) == 0)
                    {
                        if (AllSoundLibraries[curarmy].IdleDialog.Length > 0)
                        {
                            Sources[CurrentSource].clip = AllSoundLibraries[curarmy].IdleDialog[(int)(UnityEngine.Random.value * AllSoundLibraries[curarmy].IdleDialog.Length)];
                            Sources[CurrentSource].transform.position = pos;
                            Sources[CurrentSource].maxDistance = 40;
                            Sources[CurrentSource].volume = 0.65f * AllSoundLibraries[curarmy].VoiceVolumeMult;
                            Sources[CurrentSource].pitch = 0.85f + UnityEngine.Random.value * 0.15f + AllSoundLibraries[curarmy].PitchAdd;
                            // The clip starts after a random delay of up to SoundSpread frames,
                            // spreading a burst of events over several frames.
                            SourcePlayFrame[CurrentSource] = UnityEngine.Random.value * ranper;
                            SourceIds[CurrentSource] = i;
                            hassound = true;
                        }
                    }
                    if ((int)(LocalAis[i].CurrentSound.x + 0.1f) == 2)
                    {
                        if (AllSoundLibraries[curarmy].SwingFire.Length > 0)
                        {
                            Sources[CurrentSourceShort].maxDistance = 40 + AllSoundLibraries[curarmy].RangeAdd;
                            Sources[CurrentSourceShort].clip = AllSoundLibraries[curarmy].SwingFire[(int)(UnityEngine.Random.value * AllSoundLibraries[curarmy].SwingFire.Length)];
                            Sources[CurrentSourceShort].transform.position = pos;
                            Sources[CurrentSourceShort].volume = 0.45f;
                            Sources[CurrentSourceShort].pitch = 1 - AllSoundLibraries[curarmy].FirePitchVar * 0.5f + UnityEngine.Random.value * AllSoundLibraries[curarmy].FirePitchVar * 1.1f;
                            SourcePlayFrame[CurrentSourceShort] = UnityEngine.Random.value * ranper;
                            SourceIds[CurrentSourceShort] = i;

                            // Short clips wrap within the reserve. With the default of 60, indices
                            // 0 to 58 are used.
                            if (CurrentSourceShort < ShortClipSoundReserve - 2)
                            {
                                CurrentSourceShort++;
                            }
                            else
                            {
                                CurrentSourceShort = 0;
                            }
                        }
                    }

                    if ((int)(LocalAis[i].CurrentSound.x + 0.1f) == 3)
                    {
                        if (AllSoundLibraries[curarmy].HitMelee.Length > 0)
                        {
                            Sources[CurrentSourceShort].maxDistance = 40 + AllSoundLibraries[curarmy].RangeAdd;
                            Sources[CurrentSourceShort].clip = AllSoundLibraries[curarmy].HitMelee[(int)(UnityEngine.Random.value * AllSoundLibraries[curarmy].HitMelee.Length)];
                            Sources[CurrentSourceShort].transform.position = pos;
                            Sources[CurrentSourceShort].volume = 0.4f;
                            Sources[CurrentSourceShort].pitch = 0.8f + UnityEngine.Random.value * 0.35f;
                            SourcePlayFrame[CurrentSourceShort] = UnityEngine.Random.value * ranper;
                            SourceIds[CurrentSourceShort] = i;
                            if (CurrentSourceShort < ShortClipSoundReserve - 2)
                            {
                                CurrentSourceShort++;
                            }
                            else
                            {
                                CurrentSourceShort = 0;
                            }
                        }
                    }
                    if ((int)(LocalAis[i].CurrentSound.x + 0.1f) == 5)
                    {
                        if (HitBlockSounds.Length > 0)
                        {
                            RangeHitCount++;
                            Sources[CurrentSourceShort].maxDistance = 40 + AllSoundLibraries[curarmy].RangeAdd;
                            Sources[CurrentSourceShort].clip = HitBlockSounds[(int)(UnityEngine.Random.value * HitBlockSounds.Length)];
                            Sources[CurrentSourceShort].transform.position = pos;
                            Sources[CurrentSourceShort].volume = 0.45f;
                            Sources[CurrentSourceShort].pitch = 0.8f + UnityEngine.Random.value * 0.35f;
                            SourcePlayFrame[CurrentSourceShort] = UnityEngine.Random.value * ranper;
                            SourceIds[CurrentSourceShort] = i;
                            if (CurrentSourceShort < ShortClipSoundReserve - 2)
                            {
                                CurrentSourceShort++;
                            }
                            else
                            {
                                CurrentSourceShort = 0;
                            }
                        }
                    }

                    if ((int)(LocalAis[i].CurrentSound.x + 0.1f) == 10)
                    {
                        if (ArrowHit.Length > 0)
                        {
                            RangeHitCount++;
                            Sources[CurrentSourceShort].maxDistance = 40 + AllSoundLibraries[curarmy].RangeAdd;
                            Sources[CurrentSourceShort].clip = ArrowHit[(int)(UnityEngine.Random.value * ArrowHit.Length)];
                            Sources[CurrentSourceShort].transform.position = pos;
                            Sources[CurrentSourceShort].volume = 0.8f;
                            Sources[CurrentSourceShort].pitch = 0.8f + UnityEngine.Random.value * 0.35f;
                            SourcePlayFrame[CurrentSourceShort] = UnityEngine.Random.value * ranper;
                            SourceIds[CurrentSourceShort] = i;
                            if (CurrentSourceShort < ShortClipSoundReserve - 2)
                            {
                                CurrentSourceShort++;
                            }
                            else
                            {
                                CurrentSourceShort = 0;
                            }
                        }
                    }

                    if ((int)(LocalAis[i].CurrentSound.x + 0.1f) == 4) {
                        if (AllSoundLibraries[curarmy].DeathSounds.Length > 0)
                        {
                            Sources[CurrentSource].maxDistance = 40;
                            Sources[CurrentSource].clip = AllSoundLibraries[curarmy].DeathSounds[(int)(UnityEngine.Random.value * AllSoundLibraries[curarmy].DeathSounds.Length)];
                            Sources[CurrentSource].transform.position = pos;
                            Sources[CurrentSource].volume = 0.7f * AllSoundLibraries[curarmy].VoiceVolumeMult;
                            Sources[CurrentSource].pitch = 0.9f + UnityEngine.Random.value * 0.2f;
                            SourcePlayFrame[CurrentSource] = UnityEngine.Random.value * ranper;
                            SourceIds[CurrentSource] = i;
                            hassound = true;
                        }
                    }

                    // Idle and death voices advance the voice ring. With 300 sources and a reserve
                    // of 60, it cycles 60 to 299 after its first wrap.
                    if (hassound == true)
                    {
                        if (CurrentSource < Sources.Count - 1)
                        {

                            CurrentSource++;
                        }
                        else
                        {

                            CurrentSource = ShortClipSoundReserve;
                        }
                    }
                }


            }

            // Every 0.2 s, more than 8 block or arrow hits in the window sets HitOverLoad for the
            // shader.
            if (httime >= 0.2f)
            {
                httime = 0;
                if (RangeHitCount > 8)
                {
                    Army.AiCompute.SetBool("HitOverLoad", true);
                }
                else
                {
                    Army.AiCompute.SetBool("HitOverLoad", false);
                }
                RangeHitCount = 0;
            }
            httime += Time.deltaTime;

                float dist = 0;
            SoundsPlaying = 0;
            float pdelt = Time.deltaTime;
            Vector3 neworigin = new Vector3();
            // Handles delayed starts, moves playing sources with their AI, and routes each to a
            // mixer group by distance.
            for (int i = 0; i < Sources.Count; i++)
            {
                if (Sources[i].isPlaying == true || SourcePlayFrame[i] > 0)
                {
                    if (SourcePlayFrame[i] > 0)
                    {
                        // The delay counts frames: 2.5 becomes 1.5 and then 0.5, and the source
                        // starts on the third frame, when it reaches -0.5.
                        SourcePlayFrame[i] -= 1;//1 frame
                        if (SourcePlayFrame[i] <= (0))
                        {
                            Sources[i].Play();
                        }
                        // In slow motion, delayed sources take the time scale as their pitch.
                        if (Time.timeScale < 0.9f)
                        {
                            Sources[i].pitch = Time.timeScale;
                        }
                    }

                    if (Sources[i].isPlaying == true)
                    {
                        // Moving AI carry their sound along: CurrentMove.x and y plus PhysicsForce
                        // x and z give the horizontal step for this frame.
                        if (LocalAis[SourceIds[i]].CurrentMove.magnitude > 0.1f)
                        {
                            neworigin.x = (LocalAis[SourceIds[i]].CurrentMove.x+LocalAis[SourceIds[i]].PhysicsForce.x) * pdelt;
                            neworigin.z = (LocalAis[SourceIds[i]].CurrentMove.y + LocalAis[SourceIds[i]].PhysicsForce.z) * pdelt;
                            Sources[i].transform.position += neworigin;
                        }
                        SoundsPlaying++;
                        dist = Vector3.Distance(Sources[i].transform.position, playerpos);
                        // Within 12 units uses the default group, from 12 to 22 the semi-distant
                        // group, and beyond 22 the distant group.
                        if (dist > defaultdist)
                        {
                            if (dist > semic)
                            {
                                Sources[i].outputAudioMixerGroup = distantsound;
                            }
                            else
                            {
                                Sources[i].outputAudioMixerGroup = SEMIdistantsound;
                            }
                        }
                        else
                        {
                            Sources[i].outputAudioMixerGroup = Default;
                        }

                    }

                }
            }
            Army.AiCompute.SetInt("SoundsPlaying", SoundsPlaying);
            // Starts the next readback and raises the play id sent to the AI and projectile
            // shaders. The following sound pass then picks up AI stamped with the id that was
            // current before this increment.
            if (HasRequested == false && cnter > 12 && EnableSound==true)
            {

                request = AsyncGPUReadback.Request(LocalAiBuffer, OnCompleteReadback);
                HasRequested = true;
                CurrentSoundId++;
                Army.AiCompute.SetInt("GlobalSoundPlayId", CurrentSoundId);
                Army.AiCompute.SetInt("GlobalSoundPlayId", CurrentSoundId);
                ProjectileSettings.ProjectileCompute.SetInt("GlobalSoundPlayId", CurrentSoundId);
            }
        }

        // Holding L and O together loads the DesertMap scene.
        if (Input.GetKey(KeyCode.L))
        {
            Debug.Log("L HELD");
            if (Input.GetKey(KeyCode.O))
            {
                Debug.Log("O HELD");
                SceneManager.LoadScene("DesertMap");
            }
        }


        ThreadManager.freezeAll = this.FreezeAll;
        ThreadManager.freezeRendering = this.FreezeRendering;
        ThreadManager.freezeAnim = this.FreezeAnim;
        ThreadManager.freezeLod = this.FreezeLod;

        ThreadManager.defaultCharacterLayer = this.DefaultCharacterLayer;
        ThreadManager.shadowCharacterLayer = this.ShadowCharacterLayer;


        ThreadManager.DisableGetData = this.disableGetData;


        GenerateRandom();



        cnt++;
        if (AddArmy.Count > 0)
        {
            for (int i = 0; i < AddArmy.Count; i++)
            {
                AllArmies.Add(AddArmy[i]);
            }
            AddArmy.Clear();
        }
        // Real-time FPS: 30 frames over 0.5 s give 60.
        adddelta += Time.realtimeSinceStartup - truetime;
        counter += 1;
        if (adddelta >= 0.5f)
        {
            truefps = counter / adddelta;
            adddelta = 0;
            counter = 0;
        }
        truetime = Time.realtimeSinceStartup;
        fpcount += Time.deltaTime;
        TrnsDeltCount1 += Time.deltaTime;
        AiDeltCount2 += Time.deltaTime;
        AiDeltCount1 += Time.deltaTime;
        AiDeltCount3 += Time.deltaTime;
        Army.SetAll();

        if (cnter > 15)
        {
            Army.GetStuff();
        }
        else
        {
            cnter++;
        }
        // The budget is the total AI count divided by the smaller of the army count and
        // AiFrameSpread. Armies of 1000, 2000 and 3000 with a spread of 4 give 6000 / 3 = 2000.
        // With no armies it is 0.
        int i0 = 0;//this is how many ai we run each frame
        GoalAiPerFrame = 0;
        for (int i = 0; i < AllArmies.Count; i++)
        {
            GoalAiPerFrame += AllArmies[i].TotalAi;
        }

        if (AllArmies.Count > 0)
        {
            GoalAiPerFrame /= Mathf.Min(AllArmies.Count, AiFrameSpread);
        }
        else
        {
            GoalAiPerFrame /= AiFrameSpread;
        }
       

        bool dorandom = false;

        // Water damage is armed after half a second and sent with the next completed pass.
        waterdamage += Time.deltaTime;
        if (waterdamage > 0.5f)
        {
            dowatdam = true;
        }

        // Round robin from lastend. Armies are dispatched while CountedAi is under the budget, and
        // later ones wait for a following frame. Dispatching the last army resets lastend and
        // marks a completed pass.
        if (cnter > 5)
        {
            for (int i = lastend; i < AllArmies.Count; i++)
            {
                if (i == 0 && setarmystart == true)
                {
                    Army.SetArmyData();
                    setarmystart = false;
                }

                if (ThreadManager.CountedAi < GoalAiPerFrame)
                {
                    AllArmies[i].RunGpuAi();
                    i0++;
                    if (i >= AllArmies.Count - 1)
                    {
                        lastend = 0;
                        dorandom = true;
                        // Pending color generation runs across all armies once a pass completes.
                        if (Army.GenerateColors == true)
                        {
                            Army.GenerateColors = false;
                            for (int s = 0; s < AllArmies.Count; s++)
                            {
                                AllArmies[s].Gpucolors();
                            }
                        }
                    }
                    else
                    {
                        lastend++;
                    }
                }



            }
        }
        // Pass-completion work and the time step are skipped while FreezeAi or TestFreezeBug is
        // set.
        if (FreezeAi == false && TestFreezeBug == false)
        {
            if (dorandom)
            {
                clearcount++;

                damwait = true;
                // After a completed pass, any budget left over restarts dispatch from the first
                // army within this frame.
                for (int i = 0; i < AllArmies.Count; i++)
                {

                    if (ThreadManager.CountedAi < GoalAiPerFrame)
                    {
                        AllArmies[i].RunGpuAi();
                        i0++;
                        if (i >= AllArmies.Count - 1)
                        {
                            lastend = 0;
                        }
                        else
                        {
                            lastend++;
                        }
                    }
                }
                NavGrid.ClearDamage();
                if (dowatdam == true)
                {
                    waterdamage = 0;
                    dowatdam = false;
                    Army.AiCompute.SetBool("WaterDamage", true);
                }
                else
                {
                    Army.AiCompute.SetBool("WaterDamage", false);
                }
                // Queued rays replace GpuRays with a buffer sized to the queue and are rebound to
                // kernel 1. Otherwise RayCount is 0, and rays queued without a request are
                // dropped.
                if (RayRequest)
                {
                    Army.AiCompute.SetInt("RayCount", RayQue.Count);
                    GpuRays.Dispose();
                    GpuRays = new ComputeBuffer(RayQue.Count, (3 + 3 + 1 + 1 + 1) * 4);
                    GpuRays.SetData(RayQue);
                    Army.AiCompute.SetBuffer(1, "GRays", GpuRays);
                    RayRequest = false;
                    RayQue.Clear();
                }
                else
                {
                    Army.AiCompute.SetInt("RayCount", 0);
                    if (RayQue.Count > 0)
                    {
                        RayQue.Clear();
                    }
                }
            }

            // At 60 FPS with four or more armies and a spread of 4, WorldDelta is 0.0167 * 4 ≈
            // 0.067 and Lerp is 0.8 / 4 = 0.2.
            float mulit = AiFrameSpread;
            if (AllArmies.Count > 0)
            {
                mulit = Mathf.Min(AllArmies.Count, mulit);
            }
            ThreadManager.CountedAi = 0;
            ThreadManager.WorldDelta = Mathf.Min(0.15f, Time.deltaTime * mulit);
            ThreadManager.Lerp = 1 / ((float)mulit) * 0.8f;
        }
    }

    /// <summary>
    /// Draws text in black at the rect, then again in the current color with the rect's min corner
    /// moved up and left by ceil(FontSize / 12) pixels: 4 px for size 40. The label font size is
    /// restored afterwards and GUI.color ends at full alpha. Nothing is drawn while a menu is open.
    /// </summary>
    public static void ShadowLabel(Rect rect, string text, int FontSize)
    {
        if (!MenuManager.MenuOpen)
        {
            int tmpf = GUI.skin.label.fontSize;
            GUI.skin.label.fontSize = FontSize;
            Color tmpcl = GUI.color;
            tmpcl.a = FontAlphaFade;

            GUI.color = new Color(0, 0, 0, FontAlphaFade);
            GUI.Label(rect, text);
            rect.xMin -= Mathf.CeilToInt(FontSize / 12f);
            rect.yMin -= Mathf.CeilToInt(FontSize / 12f);
            GUI.color = tmpcl;
            GUI.Label(rect, text);
            GUI.skin.label.fontSize = tmpf;
            tmpcl.a = 1;
            GUI.color = tmpcl;
        }
    }

    void OnGUI()
    {
        if (!Cinematic.IsPlaying)
        {
            if (ExitToMenu)
            {
                ThreadManager.ShadowLabel(new Rect(Screen.width / 2 - 60, Screen.height / 2, 400, 40), "Are you sure you want to quit to menu? Y/N",20);
            }

            if (fltimer < -15)
            {
                ThreadManager.ShadowLabel(new Rect(Screen.width / 2 + 20, Screen.height / 2 - 150, 400, 40), "YAAAARRRRRR!!!  :D",20);
            }

            if (ShowBigFps)
            {
                int tmpf = GUI.skin.label.fontSize;
                GUI.skin.label.fontSize = 40;
                Color tmpcl = GUI.color;
                GUI.color = Color.black;
                GUI.Label(new Rect(Screen.width / 2 - 200, Screen.height / 1.4f, 800, 60), "Game FPS: " + (int)truefps);
                GUI.color = tmpcl;
                GUI.Label(new Rect(Screen.width / 2 - 200 + 4, Screen.height / 1.4f - 4, 800, 60), "Game FPS: " + (int)truefps);
                GUI.skin.label.fontSize = tmpf;
            }
            if (ShowStats == true || ShowScore == true)
            {


                if (ShowStats == true)
                {
                    GUI.Label(new Rect(10, 10, 200, 30), "Game FPS: " + (int)truefps);
                    GUI.Label(new Rect(10, 30, 200, 30), "Resolution: " + Screen.width + "X" + Screen.height);
                    GUI.Label(new Rect(10, 50, 200, 30), "Lighting Quality: " + UEBSTwoLighting.LightQuality);
                }

                int offset = 10;
                int offsetX = Screen.width - 400;

                // An army's Dead value is summed as the team's remaining troops, and a team whose
                // sum is zero or less counts as out. In campaigns the winner is the team number;
                // otherwise it is the list index, which the label below uses to index Teams.
                winningteam = -1;
                int teamover = 0;
                for (int i = 0; i < Teams.Count; i++)
                {
                    int deads = 0;
                    for (int o = 0; o < Teams[i].Armies.Count; o++)
                    {
                        deads += Teams[i].Armies[o].Dead;
                    }
                    if (deads <= 0)
                    {
                        teamover++;
                    }
                    if (deads > 0)
                    {
                        if (CampaignLevel.CampaignActive == true)
                        {
                            winningteam = Teams[i].TeamNumber;
                        }
                        else
                        {
                            winningteam = i;
                        }
                    }
                }
                // The battle is over when at most one team remains, which also holds with no teams
                // at all.
                if (teamover >= Teams.Count - 1)
                {
                    ThreadManager.BattleOver = true;
                }
                else
                {
                    ThreadManager.BattleOver = false;
                }

                if (StartBattle == true)
                {
                    if(CampaignLevel.CampaignActive == false && BattleOver == true && winningteam >= 0)
                    {
                        ThreadManager.ShadowLabel(new Rect(Screen.width / 2 - 200, Screen.height / 2.6f, 800, 60), "Team " + (Teams[winningteam].TeamNumber + 1)+ " ("+Teams[winningteam].Armies[0].BattleUnitSetting.UnitName + ") Won!", 40);
                    }
                }
                else
                {
                    if (FlyCam.CinematicMode == false || FlyCam.StartCinematicMode == true)
                    {
                        if(CampaignLevel.CampaignActive == false)
                        {
                            ThreadManager.ShadowLabel(new Rect(Screen.width / 2 - 200, Screen.height / 3f, 800, 60), "Press K To Start Battle", 40);
                        }
                    }

                }

                if (ShowScore == true)
                {
                    // Scales the overlay to screen height: at 1080 pixels the factor is 1.08,
                    // giving font size 17 and a right-hand column starting 432 pixels from the
                    // edge.
                    float x2 = (Screen.height / 1000f);
                    offsetX = (int)(Screen.width - (400f * x2));
                    Color tmpcl = GUI.color;
                    int tmpf = GUI.skin.label.fontSize;
                    GUI.skin.label.fontSize = (int)(16 * x2);
                    int troopstotal = 0;
                    for (int i = 0; i < Teams.Count; i++)
                    {
                        Teams[i].Remaining = 0;
                        Teams[i].TotalKills = 0;
                        Teams[i].TotalLost = 0;
                        troopstotal = 0;
                        for (int o = 0; o < Teams[i].Armies.Count; o++)
                        {
                            Teams[i].TotalKills += Teams[i].Armies[o].TotalKills;
                            Teams[i].Remaining += Teams[i].Armies[o].Dead;
                            troopstotal += Teams[i].Armies[o].ArmyCount;
                        }
                        // Losses are the troops spawned minus those remaining.
                        Teams[i].TotalLost = troopstotal - Teams[i].Remaining;

                        if ((FlyCam.CinematicMode == false || FlyCam.StartCinematicMode == true))
                        {
                            if(NoTeamScores == false)
                            {
                            

                                GUI.color = Color.black;
                                GUI.Label(new Rect(offsetX, offset, 1000, 20 + x2 * 10), "Team " + (Teams[i].TeamNumber + 1) + ".  Total Kills: " + Teams[i].TotalKills + ". Troops remaining: " + Teams[i].Remaining);
                                GUI.color = tmpcl;
                                GUI.Label(new Rect(offsetX + (x2 + 1), offset - 1, 1000, 20 + x2 * 10), "Team " + (Teams[i].TeamNumber + 1) + ".  Total Kills: " + Teams[i].TotalKills + ". Troops remaining: " + Teams[i].Remaining);
                            }
                        }
                        offset += (int)(20 * x2);
                    }

                    if (FlyCam.CinematicMode == false && NoTeamScores == true && ShowTRoopsRemaining == true)
                    {
                        int foundteam = FindTeam(TeamToShow);
                        if (foundteam >= 0)
                        {
                            GUI.color = Color.black;
                            if(troopsRemainingOverride > 0)
                            {
                                Debug.Log("troops remain override " + AllArmies[troopsRemainingOverride].Dead);
                            }
                            if (troopsRemainingOverride < 0)
                            {
                                GUI.Label(new Rect(offsetX, offset, 1000, 30), "Troops Remaining: " + Teams[foundteam].Remaining);
                            }
                            else
                            {
                                GUI.Label(new Rect(offsetX, offset, 1000, 30), "Troops Remaining: " + AllArmies[troopsRemainingOverride].Dead);
                            }
                            GUI.color = tmpcl;
                            if (troopsRemainingOverride < 0)
                            {
                                GUI.Label(new Rect(offsetX + (x2 + 1), offset - 1, 1000, 30), "Troops Remaining: " + Teams[foundteam].Remaining);
                            }
                            else
                            {
                                GUI.Label(new Rect(offsetX + (x2 + 1), offset - 1, 1000, 30), "Troops Remaining: " + AllArmies[troopsRemainingOverride].Dead);
                            }
                        }
                    }
                    GUI.skin.label.fontSize = tmpf;
                    GUI.color = tmpcl;
                }
            }
        }
    }

    /// <summary>
    /// Sets the AllArmies index shown as the remaining count; pass -1 to return to the team total.
    /// </summary>
    public static void SetTroopsRemainOverride(int index)
    {
        troopsRemainingOverride = index;
    }

    /// <summary>
    /// Returns the list index of the team with this number, or -1.
    /// </summary>
    int FindTeam(int team)
    {
        for (int i = 0; i < Teams.Count; i++)
        {
            if (Teams[i].TeamNumber == team)
                return i;
        }
        return -1;
    }


    public void ExecuteGPUAi()
    {
    }
}
