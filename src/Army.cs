/*
 * Runs one army of GPU-simulated soldiers in Unity, and holds the static state that all armies
 * share. Awake obtains a shared character renderer, which it finds in a cache, loads, or builds
 * from a mod prefab, and allocates per-army buffers. Start registers the army, packs its animation
 * frame table and appends a GPUArmy record. Update spawns the soldiers on its second call, pairs
 * the army with enemy teams and starts the battle. RunGpuAi binds this army's parameters and
 * dispatches compute kernels over its slice of the global AI buffer, while static members hold the
 * merged buffers, the kill-count readback and the selection and order commands. The static lists
 * AllGpuAi and GpuArmies must stay in step with the AllAi and AllArmies buffers, which SetAll and
 * SetArmyData rebuild and DestroyAll tears down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using Unity.Collections;
using UnityEngine.UI;

public class Army : MonoBehaviour
{

    /// <summary>
    /// Scales the formation. SpawnArmy multiplies the lane count by it, and the gizmo and the
    /// farthest-distance estimate use it and its reciprocal, so 2 gives a block twice as wide and
    /// half as deep as 1. It must be non-zero, since OnDrawGizmos and Update divide by it.
    /// </summary>
    public float RankShape = 1;

    /// <summary>
    /// When set, SpawnAi gives each new AI height 0 and state 9956 instead of height -9999 and
    /// state 0, and the compute kernels read those values.
    /// </summary>
    public bool PoolAllInactive;
    public bool InactiveAddtoRemaining;
    /// <summary>
    /// Number of RunGpuAi calls that KillAtStart waits. kstrt must exceed it, so with 50 the kill
    /// flag is raised on the 51st call.
    /// </summary>
    public int FramesToKill = 50;
    public bool NoRts = false;
    public bool MultiplayerAvatars = false;
    /// <summary>
    /// Count of positions accepted by QueSpawnInactive. That method stops accepting once this count
    /// reaches ArmyCount.
    /// </summary>
    [HideInInspector]
    public int ActiveSpawned = 0;
    /// <summary>
    /// Counts RunGpuAi calls only while MultiplayerAvatars is set. Otherwise it stays 0, which
    /// keeps every mltcnt &lt; 8 gate open.
    /// </summary>
    int mltcnt = 0;
    /// <summary>
    /// Offset sent as SpawnStart, advanced by each SpawnInactive batch so that the next batch
    /// starts after the previous one.
    /// </summary>
    int CurrentSpawnInactive = 0;
    [HideInInspector]
    public Mesh CubeWire;

    [System.Serializable]
    public class CustomSpawnArea
    {
        /// <summary>
        /// SpawnAi compares this with SpawnedAi.Count - 1, taken before the new AI is appended. On
        /// a match it replaces only the GPU-side position with SpawnPosition's x and z.
        /// </summary>
        public int AiIndex;
        public Transform SpawnPosition;
    }

    public int VisionAlertness = 1;
    public float FightingSoundMult = 1f;

    [System.Serializable]
    public class BattleUnitSettings
    {
        public string UnitName;
        public string UnitCategory;
    }

    [System.Serializable]
    public class AiRestrictions
    {
        public float MaxPathDistance = 999999f;
        public float MaxAttackAtWillDistance = 999999f;
    }

    public BattleUnitSettings BattleUnitSetting;
    public bool KillAtStart;
    int kstrt;
    public bool DebugRangeFiring;
    public bool SuicidePile;
    public bool Vehicle;
    public bool VanishOnDeath;
    public bool NoBlood;
    public int SoundLibrary;
    public int BackGroundSounds;
    public ProjectileSettings SpawnParticleOnDeath;
    public bool SpawnAtRotation;
    public bool TestOrder;
    public bool UseLatestTarget;
    /// <summary>
    /// With TestOrder set, this is sent as NavOrderTest, and UseLatestTarget overwrites it each
    /// call with Target.LatestTarg. When TestOrder is off, -1 is sent instead.
    /// </summary>
    public int OrderTest;
    /// <summary>
    /// Index into CharacterMesh.MeshData.Lods. Its RenderStates texture and that texture's width
    /// are bound to kernels 0 and 18, so it must be a valid LOD index.
    /// </summary>
    public int muzzleFlashIndexLod;
    public ProjectileSettings BloodParticle;
    /// <summary>
    /// Global AllAi index read back on each call while DebugRangeFiring is set.
    /// </summary>
    public int DudeDebug;
    /// <summary>
    /// Army paired with this one as its mount. Awake copies Team and HoldPosition onto it, adds
    /// this army's MaxHealth to the mount's, and sets MountState to 1 here and 2 on the mount.
    /// </summary>
    public Army Mount;
    /// <summary>
    /// Selects the mod path in Awake, which turns a plain prefab into a CharacterSetup3 and
    /// CharacterRenderer3 pair instead of loading a ready-made renderer.
    /// </summary>
    public bool IsMod;
    public bool LocalMod;
    /// <summary>
    /// When empty, the mod bundle is loaded from the streaming assets folder. Otherwise SubFolder
    /// is used as the bundle's directory.
    /// </summary>
    public string SubFolder;
    /// <summary>
    /// Source of the animator controller for humanoid mods, and of the animation list and the fall,
    /// tumble and get-up data given to every mod character.
    /// </summary>
    public CharacterSetup3 ModAnimationCopy;
    /// <summary>
    /// Copied entry by entry onto any mod prefab that has no LodProcedural component.
    /// </summary>
    public LodProcedural ModLodDefaultSettings;
    /// <summary>
    /// When Awake fills this, armies with the same PrefabName get the same instance through the
    /// LoadedCharacters cache, so counters on it such as spawnAiCount are shared between them.
    /// </summary>
    public CharacterRenderer3 CharacterMesh;
    public GameObject SpawnPrefab;
    /// <summary>
    /// Key for the LoadedCharacters cache. It is also the Resources path or the asset bundle file
    /// name to load from.
    /// </summary>
    public string PrefabName;
    public bool StreamingAsset;
    public Scene PrefabScene;
    public ComputeShader GpuAiCompute;
    public ProjectileSettings Projectile;
    public bool HoldPosition;
    public bool HoldGuard;
    public bool WalkAttack;
    public float ExplodeForceMult = 1f;
    public float ExplodeHeightOffset = 1f;
    public int ParticleAmount = 50;
    public Vector3 LocalHeadLook = Vector3.forward;
    public float ProjectileVelocity = 60f;
    public float Accuracy = 80f;
    public float ProjectileSpawnHeight = 1.2f;
    /// <summary>
    /// Shots per burst. SetAn multiplies the projectile pool growth by it, and it is sent as
    /// BurstAmount, which is forced to 0 when the army has no projectile.
    /// </summary>
    public int BurstCount = 1;
    public float BurstDelay = 0.1f;
    /// <summary>
    /// Instance copy of the static AiHalfProps, taken on the first RunGpuAi call. DestroyAll
    /// releases both references.
    /// </summary>
    public RenderTexture aiHalfProps;

    /// <summary>
    /// Neighbour offsets sent to the kernels as the directions array. They are the eight unit steps
    /// around a cell in x and y, and the last two of the ten entries stay zero.
    /// </summary>
    Vector4[] connects;
    /// <summary>
    /// Number of AI that SpawnArmy creates. It also caps QueSpawnInactive and drives the projectile
    /// pool size, the formation size and the distance estimate.
    /// </summary>
    public int ArmyCount = 1000;
    public float Spacing = 1;
    /// <summary>
    /// CreateGPUArmy sets CollisionSize to 0.7 × GridSpace and Width to GridSpace - 1, so 1 gives
    /// 0.7 and 0, and 2 gives 1.4 and 1.
    /// </summary>
    public int GridSpace = 1;

    #region GPUAIVAR
    /// <summary>
    /// Awake sets WeightRatio = 180 / Weight, so 180 gives 1, 90 gives 2 and 360 gives 0.5. It must
    /// be non-zero.
    /// </summary>
    public float Weight = 180;
    [HideInInspector]
    public float WeightRatio = 1f;
    public int MaxHealth = 100;
    public int Damage = 10;
    /// <summary>
    /// CreateGPUArmy derives BlockSpeed as the block animation's keyframes divided by BlockTime, so
    /// 30 keyframes over 0.5 give 60. It must be non-zero.
    /// </summary>
    public float BlockTime = 0.5f;
    public float BlockProjSpeedNerf = 0.5f;
    public float FireStrafeRate = 0.2f;
    /// <summary>
    /// Also used as the charge range when the army has no charge attacks. RunGpuAi multiplies it by
    /// PreferredRange to get GoalDist, and SetAn uses it to size the projectile pool.
    /// </summary>
    public float AttackRange = 1.2f;
    public float PreferredRange = 1;
    public float ChargeAttackRange = 1.2f;
    /// <summary>
    /// Treated as the attack duration: Start sets each attack's animation speed to its keyframes /
    /// AttackSpeed, so 30 keyframes at 1.5 give 20. Below 0.4, RunGpuAi sends DamageTime 0 instead
    /// of DamageTimeNormalize.
    /// </summary>
    public float AttackSpeed = 1.5f;
    [HideInInspector]
    public float AttackSpeedUnmodified = 1.5f;
    public float DamageTimeNormalize = 0.55f;
    /// <summary>
    /// Same rule for the first charge attack: its keyframes / ChargeAttackSpeed becomes
    /// CalculatedChargeAttackSpeed. The value is also sent as AttackRunSpeed.
    /// </summary>
    public float ChargeAttackSpeed = 2;
    public float AttackBreakTime = 0.8f;
    public float AttackCrossFadeMult = 1f;
    public float WalkSpeed = 1.5f;
    public float JogSpeed = 3f;
    public float RunSpeed = 5f;
    public float RunAttackSpeed = 4f;
    public float TurnSpeedMlt = 1;
    public float MoveAcceleration = 2;
    public int boatSpawnAmount = 100;
    public float boatSpawnRate = 0.2f;
    public float FallAnimSpeedMult = 1f;
    public float TumbleAnimSpeedMult = 1f;
    public float GetUpAnimSpeedMult = 1f;
    #endregion



    #region GPUARMYAI

    /// <summary>
    /// This army's list of Spawnai pairs at 8 bytes each, holding the global AllAi index and the
    /// per-renderer index. RunGpuAi rebuilds it when the spawn count changes and binds it as
    /// aigroup.
    /// </summary>
    public ComputeBuffer MyAi;
    /// <summary>
    /// Frame table built by SetAn, with one Vector2 of start and end frame per animation at 8
    /// bytes. The (first entry, count) pairs in the AnimationList ranges index into it.
    /// </summary>
    ComputeBuffer Reel;
    List<Vector2> AnimReel;
    public int Team;
    public bool Invincible;
    public int SplashDamage;
    public int SplashDamageArea;
    /// <summary>
    /// Splash slot that CreateGPUArmy registers for an army without a projectile and with
    /// SplashDamage &gt; 0. It is sent to kernel 12.
    /// </summary>
    float SplashId;
    public float HitForce;
    public float BlockChance;
    public float BlockProjectileChance;
    public float BlockProjectileForce;
    public float ArmorMelee = 0;
    public float ArmorRanged = 0;
    public float ArmorProjectileForce;
    public bool StrafeDodge = false;
    public bool FireStrafe = false;
    /// <summary>
    /// Holds indices into the character's MeshData.Animations, plus the hidden Vector2 ranges that
    /// SetAn fills with a (first entry, count) pair into Reel. CreateGPUArmy copies those ranges
    /// into GPUArmy.
    /// </summary>
    [System.Serializable]
    public class AnimationList
    {
        public int[] Idle;
        public int IdleCombat;
        [HideInInspector]
        public Vector2 IdleV;
        [HideInInspector]
        public Vector2 IdleCombatV;
        public int Walk = 1;
        public int Jog = 2;
        public int Run = 3;
        [HideInInspector]
        public Vector2 WalkV;
        [HideInInspector]
        public Vector2 JogkV;
        /// <summary>
        /// With the default 0, these point at animation 0. SetAn reads their frames regardless, but
        /// the kernels get them only when StrafeDodge is set.
        /// </summary>
        public int strafeLeft = 0;
        public int strafeRight = 0;
        public int strafeBack = 0;
        public float StrafeSpeedMult = 1f;
        [HideInInspector]
        public Vector2 RunV;
        public int[] Attacks;
        [HideInInspector]
        public Vector2 AttackV;
        public int[] ChargeAttacks;
        [HideInInspector]
        public Vector2 ChargeAttackV;
        public int Block;
        [HideInInspector]
        public Vector2 BlockV;
        public int[] Deaths;
        [HideInInspector]
        public Vector2 DeathsV;
        /// <summary>
        /// Start fills this with one speed per Attacks entry. CreateGPUArmy uses only entry 0, so
        /// the army needs at least one attack.
        /// </summary>
        public float[] CalculatedAttackSpeed;
        public float CalculatedChargeAttackSpeed;
        public float IdleSpeedMult = 1;
        public float WalkSpeedMult = 1;
        public float JogSpeedMult = 1;
        public float RunSpeedMult = 1;
    }
    public AnimationList Animations;
    public AnimationList MountAnimations;
    public float Delta;
    public float DeltaMove;
    public float BrainDelta;
    Vector3 MoveThreadVec;
    bool Spawn; 
    float sttimer;
    /// <summary>
    /// Set in Start. Update consumes it on the call after the one that handles SetAnims and
    /// computes FarthestArmies once.
    /// </summary>
    bool getfarthest;
    /// <summary>
    /// AddEnemy fills this from both sides with armies of other teams, and never adds the same army
    /// twice.
    /// </summary>
    public List<Army> Enemies;
    bool AddEnemies;
    public bool Respawn;

    int CheckGrid = 0;
    int CheckGridTest = 0;
    Vector3 CheckGridPos;
    float CheckGDist;
    int ChooseRanAttack;
    /// <summary>
    /// TotalKills and Dead are overwritten from the kill-count readback. Remaining is incremented
    /// once per SpawnAi.
    /// </summary>
    public int TotalKills = 0;
    public int Remaining = 0;
    public int Dead = 0;
    bool AlreadyDone;
    bool created;
    [HideInInspector]
    public bool MyTurn;
    bool SpawnArmyNow;
    /// <summary>
    /// Makes Update trigger SpawnArmy once. It counts up from 0 and fires when it passes 1, which
    /// is the second Update, then is parked at -10 so the &gt;= 0 test stops the counting.
    /// </summary>
    int spcount;

    /// <summary>
    /// SelectionState, SelectionHp and AttackState are copied from the readback at slots selectid,
    /// AvHpIndex and AttackStateIndex.
    /// </summary>
    public static int SelectionState = 0;
    public static int SelectionHp;
    public static int AttackState;
    public static int AttackStateIndex;
    /// <summary>
    /// Zero means the selection slots are unclaimed. Start claims them when it finds zero, and
    /// DestroyAll sets it back to zero.
    /// </summary>
    static int selectid;

    /// <summary>
    /// Set by DestroyAll so that a readback finishing afterwards is ignored. Awake clears it again.
    /// </summary>
    public static bool GameClosed = false;
    /// <summary>
    /// Set by SetAn when the character has no fall clip. RunGpuAi then skips the fall, tumble and
    /// get-up parameters.
    /// </summary>
    public bool NoFall = false;

    /// <summary>
    /// Uploaded to TriggerBuff at a 28-byte stride: an int, a Vector3, a float and two ints.
    /// DataIndex is a readback slot from GetCountSlot, and RunGpuAi refreshes TotalPresent from the
    /// readback.
    /// </summary>
    [System.Serializable]
    public struct AiTrigger
    {
        public int TriggerIndex;
        public Vector3 TriggerLocation;
        public float TriggerRadius;
        public int DataIndex;
        public int TotalPresent;
    }
    /// <summary>
    /// Entry of the static cache that lets armies with the same PrefabName share one instantiated
    /// renderer.
    /// </summary>
    public class LoadedCharacter
    {
        public string PrefabName;
        public CharacterRenderer3 Loaded;
    }

    /// <summary>
    /// Cache entry that pairs a projectile prefab with the single instance LoadProjectile creates
    /// for it.
    /// </summary>
    public class LoadedProjectile
    {
        public ProjectileSettings Prefab;
        public ProjectileSettings Loaded;
    }

    public bool boatMonopoly;
    public bool modifyBoatSpawn;

    public static int AvHpIndex;

    #endregion


    /// <summary>
    /// A non-empty array turns on AreaSpawning in Awake, which makes SpawnAi check every spawner
    /// for each new AI.
    /// </summary>
    public CustomSpawnArea[] CustomAreaSpawners;
    bool AreaSpawning;

    /// <summary>
    /// One-shot request. While it is set on an army without a projectile but with splash damage,
    /// the next RunGpuAi dispatches kernel 13 once and clears it.
    /// </summary>
    [HideInInspector]
    public bool PlayerSplash;
    /// <summary>
    /// SpawnedAi.Count as of the last MyAi rebuild. Any difference forces another rebuild.
    /// </summary>
    int lastscount;
    /// <summary>
    /// Start gives each entry a readback slot, and a non-empty list enables kernels 15 and 16 in
    /// RunGpuAi.
    /// </summary>
    public List<AiTrigger> AiTriggers;

    public ComputeBuffer TriggerBuff;

    #region Multiplayer
    /// <summary>
    /// Matches AvBuff's 40-byte stride: three Vector3 fields take 36 bytes and the int takes 4.
    /// </summary>
    [System.Serializable]
    public struct MultiplayerTransform
    {
        public Vector3 Position;
        public Vector3 Forward;
        public Vector3 MoveDir;
        public int State;
    }


    /// <summary>
    /// Overwrites the avatar entry at AiIndex. Since SpawnAi appends one entry per AI, AiIndex
    /// follows spawn order. It does nothing when MultiplayerAvatars was off in Awake, and RunGpuAi
    /// copies the list to AvBuff.
    /// </summary>
    public void SyncPlayerAvatar(ref MultiplayerTransform PTransform, int AiIndex)
    {
        if (PlayerAvatars != null)
            PlayerAvatars[AiIndex] = PTransform;
    }

    List<MultiplayerTransform> PlayerAvatars;
    ComputeBuffer AvBuff;

    public AiRestrictions aiRestrictions;

    /// <summary>
    /// Incremented by each SpawnAi and cleared when RunGpuAi rebuilds MyAi.
    /// </summary>
    int SpawnCheck = 0;
    /// <summary>
    /// Length that AllArmies was last created with. SetArmyData and RunGpuAi recreate that buffer
    /// only when GpuArmies.Count differs.
    /// </summary>
    public static int lastarmycount;
    /// <summary>
    /// This army's AI in spawn order. The list index is the local AI number, and each entry's x is
    /// the index into AllGpuAi.
    /// </summary>
    List<Spawnai> SpawnedAi;
    public int TotalAi;
    /// <summary>
    /// Two ints, so 8 bytes, which is the stride MyAi is created with.
    /// </summary>
    public struct Spawnai
    {
        public int x, y;
    }

    /// <summary>
    /// Returns the pair for this army's index-th AI. The List indexer throws for an index outside
    /// SpawnedAi.
    /// </summary>
    public Spawnai GetSpawnAi(int index)
    {
        
        return SpawnedAi[index];
    }


    #endregion

    /// <summary>
    /// Start and end frames that SetAn copies straight from MeshData. They are sent as vectors, not
    /// through Reel.
    /// </summary>
    Vector2 StrafeRight;
    Vector2 StrafeLeft;
    Vector2 StrafeBack;
    [HideInInspector]
    public Vector2 FallAnim;
    [HideInInspector]
    public Vector2 TumbleAnim;
    [HideInInspector]
    public Vector2 GetUpAnim;

    /// <summary>
    /// Per-AI GPU record of 88 bytes: six 4-byte fields (24), CurrentMove and Position (16),
    /// Height, State and SendState (12), CurrentGrid (8), RandomValue and LastAiAndSettle (8),
    /// CurrentSound (8) and PhysicsForce (12). The 88 in NewArmyBuffer must change with it.
    /// </summary>
    [System.Serializable]
    public struct GPUAi
    {
        public int Health;
        public int Army;
        public int CurrentEnemy;
        public int HasDamaged;
        public float EnemyDistance;
        public float AttackTimer;
        public Vector2 CurrentMove;
        public Vector2 Position;
        public float Height;
        public int State;
        public int SendState;
        public Vector2 CurrentGrid;
        public int RandomValue;
        public int LastAiAndSettle;
        public Vector2 CurrentSound;
        public Vector3 PhysicsForce;

    }
    /// <summary>
    /// Per-army GPU record of 208 bytes: 4 ints (16), 20 floats (80), 4 speed multipliers (16), 9
    /// Vector2 ranges (72) and 6 trailing 4-byte fields (24). The 208 used in SetArmyData and
    /// RunGpuAi must track it.
    /// </summary>
    public struct GPUArmy
    {
        public int MaxHealth;
        public int Team;
        public int MyState;
        public int Damage;
        public float AttackRange;
        public float ChargeAttackRange;
        public float AttackSpeed;
        public float AttackRunSpeed;
        public float AttackRunAnimSpeed;
        public float AttackRunTimeSpeed;
        public float AnimAttackSpeed;
        public float AttackBreakTime;
        public float MoveAcceleration;
        public float WalkSpeed;
        public float JogSpeed;
        public float RunSpeed;
        public float BlockChance;
        public float BlockSpeed;
        public float BlockTime;
        public float BlockProjectileChance;
        public float BlockProjectileForce;
        public float ArmorMelee;
        public float ArmorRanged;
        public float ArmorProjectileForce;
        public float WalkSpeedMult, JogSpeedMult, RunSpeedMult, IdleSpeedMult;
        public Vector2 Idle, IdleCombat, Walk, Jog, Run, Attack, ChargeAttack, Block, Death;
        public int RandomVictim;
        public float CollisionSize;
        public float WeightFactor;
        public float Width;
        public float ProjIndex;
        public int NoRts;
    }


    /// <summary>
    /// Global AI buffer that holds every army's GPUAi records in AllGpuAi order. Awake replaces it
    /// with a 2-element buffer, and SetAll resizes it to AllGpuAi.Count.
    /// </summary>
    public static ComputeBuffer AllAi;
    public static RenderTexture AiHalfProps;
    public static ComputeShader AiCompute;
    /// <summary>
    /// After SetAll this holds one zeroed int per AI. Before that, Awake creates a one-element
    /// buffer when none exists.
    /// </summary>
    public static ComputeBuffer AiDamage;
    /// <summary>
    /// 500 ints on the GPU. The readback of this buffer supplies army kills and deaths and the
    /// values at the slots that GetCountSlot hands out.
    /// </summary>
    public static ComputeBuffer KillCounts;
    public static ComputeBuffer AllArmies;
    /// <summary>
    /// Pending readback. GetStuff starts a new one only after this one is done.
    /// </summary>
    static AsyncGPUReadbackRequest request;
    static int[] kls;
    static int[] rem;
    public static int KillCountSlot = 0;
    public static bool GenerateColors;
    /// <summary>
    /// Hands out the current counter value and advances the counter, so calls return 0, then 1, and
    /// so on until DestroyAll resets it. The slots index the 500-int readback.
    /// </summary>
    public static int GetCountSlot()
    {
        KillCountSlot++;
        return KillCountSlot - 1;
    }

    /// <summary>
    /// CPU copy of every army's AI records in spawn order, which SetAll uploads to AllAi.
    /// </summary>
    public static List<GPUAi> AllGpuAi;
    /// <summary>
    /// Army records indexed by MyArmyIndex, which SetArmyData uploads to AllArmies.
    /// </summary>
    public static List<GPUArmy> GpuArmies;
    /// <summary>
    /// Number of AI added since the last SetAll. A positive value makes SetAll rebuild the global
    /// buffers.
    /// </summary>
    public static int SpawnCheckWorld;
    /// <summary>
    /// Each army raises this on its first Update. Because it is static, the first army to run
    /// RunGpuAi clears it for all armies while rebuilding its own MyAi.
    /// </summary>
    static bool NewArmy;
    static int scounter;
    /// <summary>
    /// Total AI across all armies. It sizes the dispatches in CancelOrder and SelectAi.
    /// </summary>
    public static int GlobalTotalAi;

    /// <summary>
    /// Latest readback of KillCounts, which OnCompleteReadback also copies to
    /// ThreadManager.armydata.
    /// </summary>
    public static NativeArray<int> data;
    /// <summary>
    /// Colour lists uploaded to cols1 and cols2 at 16 bytes per Color. Their lengths are sent as
    /// colcount1 and colcount2.
    /// </summary>
    public Color[] ColorChannel1;
    public Color[] ColorChannel2;
    ComputeBuffer cols1, cols2;
    /// <summary>
    /// ProjectilesAdd holds 1000 entries of 52 bytes and CountAdd one int. They are bound when the
    /// army has no projectile or particle of its own, so kernel 1 has its projectile and particle
    /// slots bound whichever branch runs.
    /// </summary>
    ComputeBuffer ProjectilesAdd, CountAdd;
    /// <summary>
    /// 0 by default. Awake sets it to 1 on an army that has a Mount and to 2 on the mount, and it
    /// is sent to the kernels each RunGpuAi.
    /// </summary>
    int MountState;
    /// <summary>
    /// Identity matrix sent as newmat on every call.
    /// </summary>
    Matrix4x4 newmat;
    /// <summary>
    /// Time that Update accumulates since the last RunGpuAi. It is sent as Delta, capped at 0.3,
    /// and restarts on the Update after RunGpuAi runs.
    /// </summary>
    float MyDelta;

    /// <summary>
    /// Points myarmy.CharacterMesh at the renderer cached under prefabname, or loads a new one.
    /// With streadmasset set it takes the first asset of a streaming-assets bundle, otherwise it
    /// uses Resources. A new instance is placed at a random spot with x and z in 0..1000 and y in
    /// -1000..0, then cached.
    /// </summary>
    public static void LoadPrefab(string prefabname, Army myarmy, bool streadmasset)
    {
        if (LoadedCharacters == null)
        {
            LoadedCharacters = new List<LoadedCharacter>();
        }
        bool found = false;
        for (int i = 0; i < LoadedCharacters.Count; i++)
        {
            if (!found && LoadedCharacters[i].PrefabName == prefabname)
            {
                found = true;
                myarmy.CharacterMesh = LoadedCharacters[i].Loaded;
            }
        }

        if (!found)
        {
            LoadedCharacter newcharacter = new LoadedCharacter();

            if (streadmasset)
            {
                AssetBundle lodedasset = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/" + prefabname);
                GameObject testobj = lodedasset.LoadAsset<GameObject>(lodedasset.GetAllAssetNames()[0]);
                testobj = Instantiate(testobj);
                newcharacter.Loaded = testobj.GetComponent<CharacterRenderer3>();
            }
            else
                newcharacter.Loaded = ((GameObject)Instantiate(Resources.Load(prefabname))).GetComponent<CharacterRenderer3>();
            newcharacter.PrefabName = prefabname;
            newcharacter.Loaded.transform.position = new Vector3(Random.value * 1000, Random.value * -1000, Random.value * 1000);
            myarmy.CharacterMesh = newcharacter.Loaded;
            LoadedCharacters.Add(newcharacter);
        }

    }
    void StreamScene()
    {



    }


    public int yoyo()
    {
       return 1;
    }
    public static List<LoadedCharacter> LoadedCharacters;
    public static List<LoadedProjectile> LoadedProjectiles;
    /// <summary>
    /// Returns the one instance kept per projectile prefab, instantiating and caching it on the
    /// first request. Lookup compares prefab references, so armies using the same prefab share that
    /// instance and its settings, such as the PoolCount that SetAn adds to.
    /// </summary>
    public static ProjectileSettings LoadProjectile(ProjectileSettings prefab)
    {
        if (LoadedProjectiles == null)
        {
            LoadedProjectiles = new List<LoadedProjectile>();
        }
        bool found = false;
        for (int i = 0; i < LoadedProjectiles.Count; i++)
        {
            if (!found && LoadedProjectiles[i].Prefab == prefab)
            {
                found = true;

                return LoadedProjectiles[i].Loaded;
            }
        }
        if (!found)
        {
            LoadedProjectile newcharacter = new LoadedProjectile();

            newcharacter.Prefab = prefab;
            newcharacter.Loaded = ((GameObject)Instantiate(prefab.gameObject)).GetComponent<ProjectileSettings>();
            LoadedProjectiles.Add(newcharacter);

            return newcharacter.Loaded;
        }
        return null;
    }
    /// <summary>
    /// Looks up the renderer cached under charactername. It returns null when nothing matches,
    /// including on the first call, which only creates the empty cache.
    /// </summary>
    CharacterRenderer3 CheckForCharacter(string charactername)
    {
        if (LoadedCharacters == null)
        {
            LoadedCharacters = new List<LoadedCharacter>();
        }
        else
        {
            for (int i = 0; i < LoadedCharacters.Count; i++)
            {
                if (LoadedCharacters[i].PrefabName == charactername)
                {
                    return LoadedCharacters[i].Loaded;
                }
            }
        }

        return null;
    }


    #region Modding
    /// <summary>
    /// One-shot flag that the next SetupAnimation call consumes.
    /// </summary>
    bool reverse;
    /// <summary>
    /// Fills anim with the clip, the keyframe count, an empty offset list and the pending reverse
    /// flag. It then clears the flag, so only this one call plays in reverse.
    /// </summary>
    void SetupAnimation(CharacterSetup3.AnimationData anim, AnimationClip clip, int keyframes)
    {
        anim.Clip = clip;
        anim.OtherOffsets = new CharacterSetup3.OffSets[0];
        anim.KeyFrames = keyframes;
        anim.ReverseAnimation = reverse;
        reverse = false;
        
    }
    #endregion
    /// <summary>
    /// Does nothing for a disabled component or in the MenuMain scene. Otherwise it resets queues,
    /// ensures the shared damage and kill-count buffers exist, swaps particle prefab assets for
    /// cached instances and obtains CharacterMesh. It then replaces the global AllAi with a
    /// 2-element buffer, links a mount and uploads the colour buffers. Start depends on
    /// CharacterMesh being set here.
    /// </summary>
    void Awake()
    {
        if (enabled)
        {
            if (SceneManager.GetActiveScene().name != "MenuMain")
            {
                SpawnQues = new List<Vector3>();
                SpawnRot = new List<Vector3>();
                if (MultiplayerAvatars)
                {
                    PlayerAvatars = new List<MultiplayerTransform>();
                }

                // Lets Update start the battle on its first call when a campaign is active.
                CampaignStart = true;
                // Creates a one-int AiDamage only when none exists. SetAll later replaces it with
                // one int per AI.
                if (AiDamage == null)
                {
                    Debug.Log("...............Refreshing ai damages " + transform.name);
                    if (AiDamage != null)
                        AiDamage.Dispose();
                    AiDamage = new ComputeBuffer(1, 4);
                    int[] aiDamages = new int[1];
                    AiDamage.SetData(aiDamages);
                }
                MyDelta = 0.01f;
                newmat = Matrix4x4.identity;
                WeightRatio = 180 / Weight;
                if (CustomAreaSpawners.Length != 0)
                    AreaSpawning = true;
                GameClosed = false;
                // NoBlood follows the global gore setting. With gore off, the blood particle's
                // splat and volume additions are zeroed on the shared instance.
                NoBlood = ThreadManager.NoGore;
                if (BloodParticle != null)
                {
                    // A prefab asset has a scene with no name, so only asset references are
                    // swapped for the shared instance, and particles already in a scene are used
                    // as they are.
                    if (BloodParticle.gameObject.scene.name == null)
                    {
                        BloodParticle = LoadProjectile(BloodParticle);
                    }

                    if (ThreadManager.NoGore)
                    {
                        BloodParticle.BloodSplatAdd = 0;
                        BloodParticle.BloodVolumeAdd = 0;
                    }
                }
                if (SpawnParticleOnDeath != null)
                {
                    if (SpawnParticleOnDeath.gameObject.scene.name == null)
                    {
                        SpawnParticleOnDeath = LoadProjectile(SpawnParticleOnDeath);
                    }
                }
                if (CharacterMesh != null)
                {
                    Debug.Log("!!!!!!!!!!!!!!!!!!!!! character already loaded " + transform.name);
                }
                if (CharacterMesh == null)
                {

                    // Armies with the same PrefabName reuse the renderer that the first army to
                    // load it has cached.
                    CharacterMesh = CheckForCharacter(PrefabName);


                    Debug.Log("CHECKING IF LOADED " + transform.name + " character checking for spawned = " + CharacterMesh);
                    if (IsMod)
                    {
                        if (CharacterMesh == null)
                        {
                            Debug.Log("SETTING UP MOD CHARACTER ''''''''''''''''''");
                            GameObject spawnprefab = null;
                            // A streamed mod is read from its bundle, and Unload(false) releases
                            // the bundle while keeping the loaded prefab asset.
                            if (StreamingAsset)
                            {
                                AssetBundle assetbundl;
                                if (SubFolder == "")
                                    assetbundl = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/" + PrefabName);
                                else
                                    assetbundl = AssetBundle.LoadFromFile(SubFolder + "/" + PrefabName);

                                if (assetbundl == null)
                                {
                                    Debug.Log("FAILED TO LOAD ASSET");
                                }

                                SpawnPrefab = assetbundl.LoadAsset<GameObject>(PrefabName);

                                assetbundl.Unload(false);

                            }
                            if (SpawnPrefab)
                            {
                                spawnprefab = Instantiate(SpawnPrefab);
                            }
                            // The prefab must carry CharacterModSetup, whose animation set style
                            // decides whether the shared animator controller is copied over.
                            CharacterModSetup modset = spawnprefab.GetComponent<CharacterModSetup>();
                            if (modset.humanoidAnimationSet != CharacterModSetup.AnimationSetStyle.NonHuman)
                                spawnprefab.GetComponent<Animator>().runtimeAnimatorController = ModAnimationCopy.GetComponent<Animator>().runtimeAnimatorController;
                            // The animator is set to always animate without root motion, then put
                            // on the first shared animation and evaluated once.
                            spawnprefab.GetComponent<Animator>().cullingMode = AnimatorCullingMode.AlwaysAnimate;
                            spawnprefab.GetComponent<Animator>().applyRootMotion = false;
                            spawnprefab.GetComponent<Animator>().animatePhysics = true;
                            spawnprefab.GetComponent<Animator>().Play(ModAnimationCopy.MeshData.Animations[0].Clip.name, 0);
                            spawnprefab.GetComponent<Animator>().Update(0);
                            // Copies the default LOD settings entry by entry through Clone rather
                            // than sharing the default lists.
                            if (spawnprefab.GetComponent<LodProcedural>() == null && ModLodDefaultSettings != null)
                            {
                                Debug.Log("////////////////////////////////////////lod settings added");
                                LodProcedural lodtest = spawnprefab.AddComponent<LodProcedural>();
                                lodtest.otherSettings = (LodProcedural.OtherSettings)ModLodDefaultSettings.otherSettings.Clone();
                                lodtest.LodToGenerate = new List<LodProcedural.LodSettings>();
                                for (int i = 0; i < ModLodDefaultSettings.LodToGenerate.Count; i++)
                                {
                                    lodtest.LodToGenerate.Add((LodProcedural.LodSettings)ModLodDefaultSettings.LodToGenerate[i].Clone());
                                }
                                lodtest.PlanePrefab = ModLodDefaultSettings.PlanePrefab;
                            }
                            var telvotroShaderSkinned = Shader.Find("TELVOTRO Shaders/TELVOTROStandardSkinned");
                            var telvotroShaderTrans = Shader.Find("TELVOTRO Shaders/TELVOTROTransSkinned");

                            // Every skinned material not already on one of the two custom shaders
                            // is moved to the skinned one. Its metallic gloss map is rebound as
                            // metal, and when that map exists metallic and glossiness are set to
                            // 0.9.
                            for (int i = 0; i < modset.AllMeshes.Length; i++)
                            {
                                if (modset.AllMeshes[i].Skinned != null)
                                {
                                    for (int m = 0; m < modset.AllMeshes[i].Skinned.sharedMaterials.Length; m++)
                                    {
                                        modset.AllMeshes[i].Skinned.enabled = true;
                                        if (modset.AllMeshes[i].Skinned.sharedMaterials[m].shader != telvotroShaderSkinned && modset.AllMeshes[i].Skinned.sharedMaterials[m].shader != telvotroShaderTrans)
                                        {
                                            Texture2D tex1 = (Texture2D)modset.AllMeshes[i].Skinned.sharedMaterials[m].GetTexture("_MetallicGlossMap");

                                            modset.AllMeshes[i].Skinned.sharedMaterials[m].shader = telvotroShaderSkinned;
                                            if (tex1 != null)
                                            {
                                                modset.AllMeshes[i].Skinned.sharedMaterials[m].SetFloat("_Metallic", .9f);
                                                modset.AllMeshes[i].Skinned.sharedMaterials[m].SetFloat("_Glossiness", 0.9f);
                                            }

                                            modset.AllMeshes[i].Skinned.sharedMaterials[m].SetTexture("metal", tex1);
                                        }
                                    }

                                }
                                // Skinned meshes with fewer than two bone weights get bonedist 0
                                // on all their materials.
                                bool cancompute = false;
                                if (modset.AllMeshes[i].Skinned != null && modset.AllMeshes[i].Skinned.sharedMesh.boneWeights == null)
                                {
                                    cancompute = true;
                                }
                                else if (modset.AllMeshes[i].Skinned != null && modset.AllMeshes[i].Skinned.sharedMesh.boneWeights.Length < 2)
                                {
                                    cancompute = true;
                                }
                                if (cancompute)
                                {
                                    for (int m = 0; m < modset.AllMeshes[i].Skinned.sharedMaterials.Length; m++)
                                    {
                                        modset.AllMeshes[i].Skinned.sharedMaterials[m].SetFloat("bonedist", 0f);
                                    }
                                }

                            }

                            // Builds a single LOD with render distance 9999, no excluded bones or
                            // materials and no random bone movement. It uses the mod's skinned
                            // meshes with null entries filtered out.
                            CharacterSetup3 charecterify = spawnprefab.AddComponent<CharacterSetup3>();
                            if (charecterify == null)
                            {
                                Debug.Log("somehow setup is null");
                            }
                            charecterify.MeshData = new CharacterSetup3.CharacterMesh();
                            charecterify.MeshData.HeadBone = modset.HeadBone;
                            charecterify.MeshData.Lods = new CharacterSetup3.Lod[1];
                            charecterify.MeshData.Lods[0] = new CharacterSetup3.Lod();
                            charecterify.MeshData.Lods[0].MaxRenderDist = 9999;
                            charecterify.MeshData.Lods[0].ExcludeMaterials = new int[0];
                            charecterify.MeshData.ExcludeBones = new List<Transform>();

                            charecterify.MeshData.RootBone = modset.RootBone;
                            // For humanoid sets, the root bone is the hips' parent, unless that
                            // parent is the character root itself or does not exist.
                            if (modset.humanoidAnimationSet > 0)
                            {
                                charecterify.MeshData.RootBone = charecterify.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Hips);
                                if (charecterify.MeshData.RootBone.parent != charecterify.transform && charecterify.MeshData.RootBone.parent != null)
                                {
                                    charecterify.MeshData.RootBone = charecterify.MeshData.RootBone.parent.transform;
                                }
                            }
                            charecterify.MeshData.RandomBoneMovements = new CharacterSetup3.BoneOffsets[0];

                            charecterify.MeshData.Lods[0].SkinnedMeshes = new SkinnedMeshRenderer[modset.AllMeshes.Length];
                            for (int i = 0; i < charecterify.MeshData.Lods[0].SkinnedMeshes.Length; i++)
                            {
                                charecterify.MeshData.Lods[0].SkinnedMeshes[i] = modset.AllMeshes[i].Skinned;
                            }
                            charecterify.MeshData.Lods[0].SkinnedMeshes = System.Array.FindAll(charecterify.MeshData.Lods[0].SkinnedMeshes, s => s != null);

                            // These arrays and data are shared by reference with ModAnimationCopy.
                            // For a non-human set, the animation list is replaced below.
                            charecterify.MeshData.Animations = ModAnimationCopy.MeshData.Animations;
                            charecterify.MeshData.FallAnimation = ModAnimationCopy.MeshData.FallAnimation;
                            charecterify.MeshData.TumbleAnimation = ModAnimationCopy.MeshData.TumbleAnimation;
                            charecterify.MeshData.FallGetUp = ModAnimationCopy.MeshData.FallGetUp;



                            // A non-human mod gets its own animation table and loses block, charge
                            // attacks and strafes. StrafeDodge comes back only when both strafe
                            // clips exist.
                            if (modset.humanoidAnimationSet == CharacterModSetup.AnimationSetStyle.NonHuman)
                            {
                                StrafeDodge = false;
                                FireStrafe = false;
                                Animations.strafeBack = 0;
                                Animations.strafeLeft = 0;
                                Animations.strafeRight = 0;
                                Animations.ChargeAttacks = new int[0];
                                Animations.Block = 0;
                                Animations.BlockV = Vector2.zero;
                                // Size is five fixed clips, plus three strafes when both strafe
                                // clips exist, plus the extra idles, attacks and deaths. With 2
                                // extra idles, 3 attacks, 2 deaths and strafes that is 15: idle 0,
                                // walk 1, jog 2, run 3, combat idle 4, extra idles 5-6, attacks
                                // 7-9, deaths 10-11 and strafes 12-14.
                                int animcount = 5;
                                if (modset.customAnimationSettings.StrafeLeft != null && modset.customAnimationSettings.StrafeRight != null)
                                {
                                    animcount += 3;
                                }
                                animcount += modset.customAnimationSettings.IdleOther.Length;
                                animcount += modset.customAnimationSettings.Attacks.Length;
                                animcount += modset.customAnimationSettings.Deaths.Length;
                                CharacterSetup3.AnimationData[] animlist = new CharacterSetup3.AnimationData[animcount];
                                int addcount = 0;

                                //idle
                                animlist[addcount] = new CharacterSetup3.AnimationData();
                                SetupAnimation(animlist[addcount], modset.customAnimationSettings.IdleNormal, 20);
                                Animations.Idle = new int[modset.customAnimationSettings.IdleOther.Length + 1];
                                Animations.Idle[0] = addcount;
                                addcount++;
                                //walk
                                animlist[addcount] = new CharacterSetup3.AnimationData();
                                SetupAnimation(animlist[addcount], modset.customAnimationSettings.Walk, 20);
                                Animations.Walk = addcount;
                                addcount++;
                                //jog
                                animlist[addcount] = new CharacterSetup3.AnimationData();
                                SetupAnimation(animlist[addcount], modset.customAnimationSettings.Jog, 20);
                                Animations.Jog = addcount;
                                addcount++;
                                //Run
                                animlist[addcount] = new CharacterSetup3.AnimationData();
                                SetupAnimation(animlist[addcount], modset.customAnimationSettings.Run, 20);
                                Animations.Run = addcount;
                                addcount++;
                                //idlecombat
                                animlist[addcount] = new CharacterSetup3.AnimationData();
                                SetupAnimation(animlist[addcount], modset.customAnimationSettings.IdleCombat, 20);
                                Animations.IdleCombat = addcount;
                                addcount++;
                                //Extra idles
                                for (int i = 0; i < modset.customAnimationSettings.IdleOther.Length; i++)
                                {
                                    animlist[addcount] = new CharacterSetup3.AnimationData();
                                    SetupAnimation(animlist[addcount], modset.customAnimationSettings.IdleOther[i], 20);
                                    Animations.Idle[i + 1] = addcount;
                                    addcount++;
                                }
                                //Attacks
                                Animations.Attacks = new int[modset.customAnimationSettings.Attacks.Length];
                                for (int i = 0; i < modset.customAnimationSettings.Attacks.Length; i++)
                                {
                                    animlist[addcount] = new CharacterSetup3.AnimationData();
                                    SetupAnimation(animlist[addcount], modset.customAnimationSettings.Attacks[i], 20);
                                    Animations.Attacks[i] = addcount;
                                    addcount++;
                                }
                                //deaths
                                Animations.Deaths = new int[modset.customAnimationSettings.Deaths.Length];
                                for (int i = 0; i < modset.customAnimationSettings.Deaths.Length; i++)
                                {
                                    animlist[addcount] = new CharacterSetup3.AnimationData();
                                    SetupAnimation(animlist[addcount], modset.customAnimationSettings.Deaths[i], 20);
                                    Animations.Deaths[i] = addcount;
                                    addcount++;
                                }
                                //Strafes
                                if ((modset.customAnimationSettings.StrafeLeft != null) && (modset.customAnimationSettings.StrafeRight != null))
                                {
                                    StrafeDodge = true;
                                    //strafeleft

                                    animlist[addcount] = new CharacterSetup3.AnimationData();
                                    SetupAnimation(animlist[addcount], modset.customAnimationSettings.StrafeLeft, 20);
                                    Animations.strafeLeft = addcount;
                                    addcount++;
                                    //straferight

                                    animlist[addcount] = new CharacterSetup3.AnimationData();
                                    SetupAnimation(animlist[addcount], modset.customAnimationSettings.StrafeRight, 20);
                                    Animations.strafeRight = addcount;
                                    addcount++;
                                    //strafeback
                                    reverse = true;
                                    // Strafe back reuses the jog clip. The reverse flag raised
                                    // just above makes this SetupAnimation call play it backwards.
                                    animlist[addcount] = new CharacterSetup3.AnimationData();
                                    SetupAnimation(animlist[addcount], modset.customAnimationSettings.Jog, 20);
                                    Animations.strafeBack = addcount;
                                    addcount++;
                                }
                                //finally assign
                                charecterify.MeshData.Animations = animlist;
                            }

                            CharacterRenderer3 rendermod = spawnprefab.AddComponent<CharacterRenderer3>();
                            rendermod.BaseModArmy = this;
                            rendermod.AllExcludedBones = new List<Transform>();
                            rendermod.AllExcludedBoneParents = new List<Transform>();
                            rendermod.UpdateAnimTest = true;
                            rendermod.PlayTest = true;
                            // Picks the GpuAcc and ProcessLod compute shaders by name from every
                            // loaded ComputeShader. If either is not loaded, its field stays
                            // unset.
                            ComputeShader[] allcomputes = (ComputeShader[])Resources.FindObjectsOfTypeAll(typeof(ComputeShader));
                            for (int i = 0; i < allcomputes.Length; i++)
                            {
                                if (allcomputes[i].name == "GpuAcc")
                                {
                                    rendermod.SkinCompute = allcomputes[i];
                                }
                                if (allcomputes[i].name == "ProcessLod")
                                {
                                    rendermod.LodCompute = allcomputes[i];
                                }
                            }

                            // Calls Awake on the added LOD component first and then on the
                            // renderer.
                            spawnprefab.GetComponent<LodProcedural>().Awake();
                            rendermod.Awake();
                            Debug.Log("DONE, ADDING TO OFFICIAL");
                            CharacterMesh = rendermod;
                            // Caches the built renderer under PrefabName, so later mod armies take
                            // the else branch below and copy its animation indices from
                            // BaseModArmy.
                            LoadedCharacter newcharacter = new LoadedCharacter();
                            if (LoadedCharacters == null)
                            {
                                LoadedCharacters = new List<LoadedCharacter>();
                            }


                            newcharacter.PrefabName = PrefabName;
                            newcharacter.Loaded = CharacterMesh;
                            LoadedCharacters.Add(newcharacter);
                        }
                        else
                        {
                            Debug.Log("ADDING BASE MOD ARMY ANIMATIONS");
                            // Takes the Animations object of the army that built the renderer. It
                            // is shared, not copied.
                            Animations = CharacterMesh.BaseModArmy.Animations;
                        }
                    }
                    else
                    {
                        // Non-mod path: loads from a bundle or from Resources and caches the
                        // result under PrefabName.
                        CharacterMesh = CheckForCharacter(PrefabName);
                        if (CharacterMesh == null)
                        {
                            LoadedCharacter newcharacter = new LoadedCharacter();

                            if (StreamingAsset)
                            {
                                AssetBundle lodedasset = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/" + PrefabName);
                                if (lodedasset == null)
                                {
                                    Debug.Log("FAILED TO LOAD ASSET");
                                }
                                GameObject testobj = lodedasset.LoadAsset<GameObject>(PrefabName);
                                testobj = Instantiate(testobj);
                                testobj.SetActive(true);
                                newcharacter.Loaded = testobj.GetComponent<CharacterRenderer3>();
                                CharacterMesh = newcharacter.Loaded;
                                lodedasset.Unload(false);
                                Debug.Log("//////////////////////////////////////////// streamed in " + newcharacter.Loaded.name);

                            }
                            else
                                CharacterMesh = ((GameObject)Instantiate(Resources.Load(PrefabName))).GetComponent<CharacterRenderer3>();
                            newcharacter.PrefabName = PrefabName;
                            newcharacter.Loaded = CharacterMesh;
                            LoadedCharacters.Add(newcharacter);
                        }

                    }
                }
                selectid = 0;
                // 500 zeroed ints; 500 × 4 bytes is the 2000 bytes that GetStuff reads back.
                if (KillCounts == null)
                {
                    if (KillCounts != null)
                        KillCounts.Dispose();
                    KillCounts = new ComputeBuffer(500, 4);
                    int[] kcs = new int[500];
                    KillCounts.SetData(kcs);
                }

                connects = new Vector4[10];
                connects[0] = new Vector4(1, 0, 0, 0);
                connects[1] = new Vector4(-1, 0, 0, 0);
                connects[2] = new Vector4(0, 1, 0, 0);
                connects[3] = new Vector4(0, -1, 0, 0);
                connects[4] = new Vector4(1, 1, 0, 0);
                connects[5] = new Vector4(-1, 1, 0, 0);
                connects[6] = new Vector4(1, -1, 0, 0);
                connects[7] = new Vector4(-1, -1, 0, 0);
                // Each Awake replaces the global AI buffer with a 2-element one. SetAll later
                // sizes it to the real AI count.
                if (AllAi != null)
                {
                    AllAi.Dispose();
                    AllAi = null;
                }
                if (AllAi == null)
                {

                    AllAi = NewArmyBuffer(2);
                }
                scounter = 0;
                //Check Mountability
                if (Mount != null)
                {
                    Mount.MountState = 2;
                    MountState = 1;
                }
                if (Mount != null)
                {
                    Mount.Team = Team;
                    Mount.HoldPosition = HoldPosition;
                    // Runs once per rider Awake, so a mount with 100 health carrying a rider with
                    // 100 ends up with 200.
                    Mount.MaxHealth += MaxHealth;
                }

                ProjectilesAdd = new ComputeBuffer(1000, 52);
                CountAdd = new ComputeBuffer(1, 4);
                AiCompute = GpuAiCompute;
                // ComputeBuffer needs a positive count, so an empty colour list gets a one-element
                // buffer that is never filled.
                if (ColorChannel1.Length == 0)
                {
                    cols1 = new ComputeBuffer(1, 16);
                }
                if (ColorChannel2.Length == 0)
                {
                    cols2 = new ComputeBuffer(1, 16);
                }
                if (ColorChannel1.Length != 0)
                {
                    cols1 = new ComputeBuffer(ColorChannel1.Length, 16);

                }
                if (ColorChannel2.Length != 0)
                {
                    cols2 = new ComputeBuffer(ColorChannel2.Length, 16);
                }
                if (ColorChannel1.Length != 0)
                    cols1.SetData(ColorChannel1);
                if (ColorChannel2.Length != 0)
                    cols2.SetData(ColorChannel2);


                ArmyForward = transform.forward;
                Spawn = true;
            }
        }
    }

    /// <summary>
    /// Builds this army's GPUArmy record from inspector values and the ranges SetAn produced, so
    /// Start must call SetAn first. It appends the record to GpuArmies, stores its position as
    /// MyArmyIndex and uploads the list.
    /// </summary>
    void CreateGPUArmy()
    {

        GPUArmy newarmy = new GPUArmy();
        newarmy.WeightFactor = WeightRatio;
        newarmy.MyState = 0;
        newarmy.Damage = Damage;
        newarmy.Team = Team;
        newarmy.MaxHealth = MaxHealth;
        newarmy.AttackRange = AttackRange;
        newarmy.CollisionSize = .7f * GridSpace;
        if (NoRts)
            newarmy.NoRts = 1;
        // Without charge attacks, the charge range falls back to the normal attack range.
        if (Animations.ChargeAttacks.Length != 0)
        {
            newarmy.ChargeAttackRange = ChargeAttackRange;

        }
        else
        {
            newarmy.ChargeAttackRange = AttackRange;
        }

        newarmy.AttackSpeed = AttackSpeed;
        newarmy.AnimAttackSpeed = Animations.CalculatedAttackSpeed[0];
        newarmy.AttackBreakTime = AttackBreakTime;
        newarmy.MoveAcceleration = MoveAcceleration;
        newarmy.WalkSpeed = WalkSpeed;
        newarmy.JogSpeed = JogSpeed;
        newarmy.RunSpeed = RunSpeed;
        newarmy.Idle = Animations.IdleV;
        newarmy.IdleCombat = Animations.IdleCombatV;
        newarmy.Death = Animations.DeathsV;
        newarmy.Walk = Animations.WalkV;
        newarmy.Attack = Animations.AttackV;
        newarmy.Jog = Animations.JogkV;
        newarmy.Run = Animations.RunV;
        newarmy.AttackRunAnimSpeed = Animations.CalculatedChargeAttackSpeed;
        newarmy.AttackRunTimeSpeed = AttackSpeed;
        newarmy.BlockProjectileChance = BlockProjectileChance;
        newarmy.BlockProjectileForce = BlockProjectileForce;
        // Melee armour and block chance are scaled by 0.01, so 25 becomes 0.25. Ranged armour is
        // passed on unscaled.
        newarmy.ArmorMelee = ArmorMelee * 0.01f;
        newarmy.ArmorRanged = ArmorRanged;
        newarmy.ArmorProjectileForce = ArmorProjectileForce;
        newarmy.ChargeAttack = Animations.ChargeAttackV;
        newarmy.AttackRunSpeed = ChargeAttackSpeed;
        newarmy.RunSpeedMult = Animations.RunSpeedMult;
        newarmy.WalkSpeedMult = Animations.WalkSpeedMult;
        newarmy.JogSpeedMult = Animations.JogSpeedMult;
        newarmy.IdleSpeedMult = Animations.IdleSpeedMult;
        newarmy.Width = GridSpace - 1;
        newarmy.ProjIndex = 0;
        // A projectile with SplashDamageOnHit stores its registered id in ProjIndex. An army
        // without a projectile but with SplashDamage > 0 keeps the id in SplashId for kernel 12.
        if (Projectile != null)
        {
            if (Projectile.SplashDamageOnHit)
            {
                newarmy.ProjIndex = ThreadManager.RegisterSplashId(SplashDamage, Team, HitForce, SplashDamageArea);
            }
        }
        else
        if (SplashDamage > 0)
        {            
            SplashId = ThreadManager.RegisterSplashId(SplashDamage, Team, HitForce, SplashDamageArea);
            Debug.Log("SPPPPLLLLLASSSSSSSHHHHH  IIIIDDDDD IS " + SplashId + " " + transform.name);
        }

        newarmy.BlockChance = BlockChance * 0.01f;
        newarmy.BlockTime = BlockTime;
        CharacterSetup3 setup = CharacterMesh.GetComponent<CharacterSetup3>();
        // Block keyframes divided by BlockTime, for example 30 / 0.5 = 60.
        newarmy.BlockSpeed = ((1.0f / BlockTime) * setup.MeshData.Animations[Animations.Block].KeyFrames);
        newarmy.Block = Animations.BlockV;
        if (GpuArmies == null)
        {
            GpuArmies = new List<GPUArmy>();
        }

        GpuArmies.Add(newarmy);
        // Position in GpuArmies, which SpawnAi writes into each AI's Army field.
        MyArmyIndex = GpuArmies.Count - 1;
        SetArmyData();

    }

    /// <summary>
    /// Packs the army's frame ranges into Reel in a fixed order: idles, combat idle, walk, jog,
    /// run, block, attacks, charge attacks, deaths. It stores each group's (first entry, count) in
    /// the matching range field. With 2 idles, 3 attacks, 1 charge and 2 deaths that gives IdleV
    /// (0,2), IdleCombatV (2,1), WalkV (3,1), JogkV (4,1), RunV (5,1), BlockV (6,1), AttackV (7,3),
    /// ChargeAttackV (10,1) and DeathsV (11,2), 13 rows in all.
    /// </summary>
    void SetAn()
    {
        if (Projectile != null)
        {
            // Grows the shared projectile pool by one per soldier plus a range term. For 1000
            // soldiers, range 50, burst 1, speed 1.5 and break 0.8 that is 1000 + 100 × 1 / 1.9,
            // about 1052.
            float distancemult = ((float)AttackRange / (float)500) * ArmyCount;
            Projectile.PoolCount += (int)(ArmyCount + distancemult * BurstCount * (1f / (AttackSpeed + (AttackBreakTime * 0.5f))));
        }

        CharacterSetup3 setup = CharacterMesh.gameObject.GetComponent<CharacterSetup3>();

        AnimReel = new List<Vector2>();
        int beginatt = 0;
        int countatt = 0;

        for (int i = 0; i < Animations.Idle.Length; i++)
        {
            countatt++;
            AnimReel.Add(new Vector2(setup.MeshData.Animations[Animations.Idle[i]].StartFrame, setup.MeshData.Animations[Animations.Idle[i]].EndFrame));
        }
        Animations.IdleV = new Vector2(beginatt, countatt);
        beginatt = countatt;
        countatt = 0;
        AnimReel.Add(new Vector2(setup.MeshData.Animations[Animations.IdleCombat].StartFrame, setup.MeshData.Animations[Animations.IdleCombat].EndFrame));
        Animations.IdleCombatV = new Vector2(beginatt, 1);
        beginatt++;

        AnimReel.Add(new Vector2(setup.MeshData.Animations[Animations.Walk].StartFrame, setup.MeshData.Animations[Animations.Walk].EndFrame));
        Animations.WalkV = new Vector2(beginatt, 1);
        beginatt++;

        AnimReel.Add(new Vector2(setup.MeshData.Animations[Animations.Jog].StartFrame, setup.MeshData.Animations[Animations.Jog].EndFrame));
        Animations.JogkV = new Vector2(beginatt, 1);
        beginatt++;

        AnimReel.Add(new Vector2(setup.MeshData.Animations[Animations.Run].StartFrame, setup.MeshData.Animations[Animations.Run].EndFrame));
        Animations.RunV = new Vector2(beginatt, 1);
        beginatt++;

        Debug.Log("object is " + transform.name);
        AnimReel.Add(new Vector2(setup.MeshData.Animations[Animations.Block].StartFrame, setup.MeshData.Animations[Animations.Block].EndFrame));
        Animations.BlockV = new Vector2(beginatt, 1);
        beginatt++;

        for (int i = 0; i < Animations.Attacks.Length; i++)
        {
            countatt++;
            AnimReel.Add(new Vector2(setup.MeshData.Animations[Animations.Attacks[i]].StartFrame, setup.MeshData.Animations[Animations.Attacks[i]].EndFrame));
        }
        Animations.AttackV = new Vector2(beginatt, countatt);
        beginatt += countatt;
        countatt = 0;
        for (int i = 0; i < Animations.ChargeAttacks.Length; i++)
        {
            countatt++;
            AnimReel.Add(new Vector2(setup.MeshData.Animations[Animations.ChargeAttacks[i]].StartFrame, setup.MeshData.Animations[Animations.ChargeAttacks[i]].EndFrame));
        }
        Animations.ChargeAttackV = new Vector2(beginatt, countatt);
        beginatt += countatt;
        countatt = 0;
        for (int i = 0; i < Animations.Deaths.Length; i++)
        {
            countatt++;
            AnimReel.Add(new Vector2(setup.MeshData.Animations[Animations.Deaths[i]].StartFrame, setup.MeshData.Animations[Animations.Deaths[i]].EndFrame));
        }
        Animations.DeathsV = new Vector2(beginatt, countatt);

        // Reel always has at least the five fixed rows, so the buffer count is never zero.
        Reel = new ComputeBuffer(AnimReel.Count, 8);
        Reel.SetData(AnimReel);


        // Strafe frames are read even when strafing is off, in which case index 0 yields animation
        // 0's frames.
        StrafeLeft.x = setup.MeshData.Animations[Animations.strafeLeft].StartFrame;
        StrafeLeft.y = setup.MeshData.Animations[Animations.strafeLeft].EndFrame;
        StrafeRight.x = setup.MeshData.Animations[Animations.strafeRight].StartFrame;
        StrafeRight.y = setup.MeshData.Animations[Animations.strafeRight].EndFrame;
        StrafeBack.x = setup.MeshData.Animations[Animations.strafeBack].StartFrame;
        StrafeBack.y = setup.MeshData.Animations[Animations.strafeBack].EndFrame;

        // Fall, tumble and get-up ranges are taken only when a fall clip exists.
        if (setup.MeshData.FallAnimation.Clip != null)
        {
            FallAnim.x = setup.MeshData.FallAnimation.StartFrame;
            FallAnim.y = setup.MeshData.FallAnimation.EndFrame;
            TumbleAnim.x = setup.MeshData.TumbleAnimation.StartFrame;
            TumbleAnim.y = setup.MeshData.TumbleAnimation.EndFrame;
            GetUpAnim.x = setup.MeshData.FallGetUp.StartFrame;
            GetUpAnim.y = setup.MeshData.FallGetUp.EndFrame;
        }
        else
            NoFall = true;
    }

    bool SetAnims;
    /// <summary>
    /// Does nothing in MenuMain. Order matters: projectile swap, team registration, trigger and
    /// selection slots, per-attack speeds, then SetAn and CreateGPUArmy, because CreateGPUArmy
    /// reads the speeds and ranges from the earlier steps. SetAnims and getfarthest are handled by
    /// the next two Updates.
    /// </summary>
    void Start()
    {
        if (SceneManager.GetActiveScene().name != "MenuMain")
        {


            if (Projectile != null)
            {
                if (Projectile.gameObject.scene.name == null)
                {
                    Projectile = LoadProjectile(Projectile);
                    if (ThreadManager.NoGore)
                    {
                        Projectile.BloodSplatAdd = 0;
                        Projectile.BloodVolumeAdd = 0;
                    }
                }
            }
            
            getfarthest = true;
            ThreadManager.AddTeam(this);

            if (AiTriggers.Count > 0)
            {
                for (int i = 0; i < AiTriggers.Count; i++)
                {
                    AiTrigger newtrig = AiTriggers[i];
                    newtrig.DataIndex = GetCountSlot();
                    AiTriggers[i] = newtrig;
                }

                TriggerBuff = new ComputeBuffer(AiTriggers.Count, 28);
                TriggerBuff.SetData(AiTriggers);
            }
            // The first army to start claims AttackStateIndex, selectid and AvHpIndex; with no
            // trigger slots taken before, these are 0, 1 and 2. Later armies find selectid
            // non-zero and skip this.
            if (selectid == 0)
            {
                AttackStateIndex = GetCountSlot();
                selectid = GetCountSlot();
                AvHpIndex = GetCountSlot();
            }
            SetAnims = true;
            if (SpawnedAi == null)
            {
                SpawnedAi = new List<Spawnai>();
            }
            if (AllGpuAi == null)
            {
                AllGpuAi = new List<GPUAi>();
            }
            Animations.CalculatedAttackSpeed = new float[Animations.Attacks.Length];
            CharacterSetup3 setup = CharacterMesh.GetComponent<CharacterSetup3>();
            for (int i = 0; i < Animations.Attacks.Length; i++)
            {
                Animations.CalculatedAttackSpeed[i] = (1.0f / AttackSpeed) * setup.MeshData.Animations[Animations.Attacks[i]].KeyFrames;
            }
            if (Animations.ChargeAttacks.Length != 0)
            {
                Animations.CalculatedChargeAttackSpeed = (1.0f / ChargeAttackSpeed) * setup.MeshData.Animations[Animations.ChargeAttacks[0]].KeyFrames;
            }
            sttimer = 0;
            SetAn();
            CreateGPUArmy();
        }
    }
    /// <summary>
    /// Makes the two armies enemies of each other, checking each list first so repeated calls add
    /// nothing twice.
    /// </summary>
    void AddEnemy(Army army)
    {

        if (!army.Enemies.Contains(this))
        {
            army.Enemies.Add(this);
        }

        if (!Enemies.Contains(army))
        {
            Enemies.Add(army);
        }

    }
    /// <summary>
    /// Adds one soldier. It spawns the visual on CharacterMesh, appends a GPUAi record to AllGpuAi
    /// and records the (global index, per-renderer index) pair in SpawnedAi. No GPU buffer is
    /// touched; SpawnCheck and SpawnCheckWorld make RunGpuAi and SetAll rebuild them.
    /// </summary>
    public void SpawnAi(Vector3 Position, Quaternion Rotation, bool HasMount, int mount)
    {
        Remaining++;
        CharacterMesh.SpawnCharacter(Position, Rotation);
        CharacterMesh.spawnAiCount++;
        GPUAi newai = new GPUAi();
        newai.Health = MaxHealth;
        newai.LastAiAndSettle = 0;
        newai.HasDamaged = 0;
        newai.EnemyDistance = 999999;
        newai.AttackTimer = 0f;
        newai.CurrentMove = Vector2.one * 0.01f;
        newai.State = 0;
        newai.CurrentGrid = new Vector2();
        newai.SendState = 0;
        newai.Army = MyArmyIndex;
        // RandomValue is the random-table cursor plus one, read before the cursor advances below.
        newai.RandomValue = ThreadManager.rndtrack + 1;
        newai.CurrentEnemy = -1;
        newai.Position = new Vector2(Position.x, Position.z);
        newai.AttackTimer = 0;
        if (PoolAllInactive)
            newai.Height = 0;
        else
            newai.Height = -9999;
        newai.CurrentSound = new Vector2();
        newai.PhysicsForce = Vector3.zero;
        if (PoolAllInactive)
            newai.State = 9956;
        Spawnai spawnai = new Spawnai();

        // One avatar entry per AI, placed at y 0 and facing the spawn rotation, so PlayerAvatars
        // indices follow spawn order.
        if (MultiplayerAvatars)
        {
            MultiplayerTransform mt = new MultiplayerTransform();
            mt.Position = Position;
            mt.Position.y = 0;
            mt.MoveDir = Vector3.zero;
            mt.Forward = Rotation * Vector3.forward;
            PlayerAvatars.Add(mt);
        }


        // The cursor advances by one and wraps to 1 when it reaches length - 20, so with 1000
        // values it cycles through 1..980.
        if (ThreadManager.rndtrack < ThreadManager.RandomValues.Length - 20)
        {
            ThreadManager.rndtrack++;
        }
        else
        {
            ThreadManager.rndtrack = 1;
        }

        if (AllGpuAi == null)
        {
            AllGpuAi = new List<GPUAi>();
        }
        SpawnCheck++;
        SpawnCheckWorld++;
        if (AreaSpawning)
        {
            for (int i = 0; i < CustomAreaSpawners.Length; i++)
            {
                if (CustomAreaSpawners[i].AiIndex == SpawnedAi.Count - 1)
                {
                    Debug.Log("AI SPAWNED IN SPECIFIED POSITION...........................................................");
                    newai.Position = new Vector2(CustomAreaSpawners[i].SpawnPosition.position.x, CustomAreaSpawners[i].SpawnPosition.position.z);
                }
            }

        }
        AllGpuAi.Add(newai);
        // x is the index into AllGpuAi and AllAi. y counts all AI spawned on this renderer, which
        // armies sharing a CharacterMesh count together.
        spawnai.x = AllGpuAi.Count - 1;

        spawnai.y = CharacterMesh.spawnAiCount - 1;


        SpawnedAi.Add(spawnai);
        // TotalAi counts this army's spawns and GlobalTotalAi counts every army's.
        TotalAi++;
        GlobalTotalAi++;
    }


    /// <summary>
    /// Creates a buffer of count GPUAi records at 88 bytes each.
    /// </summary>
    public static ComputeBuffer NewArmyBuffer(int count)
    {
        return new ComputeBuffer(count, 88);
    }


    /// <summary>
    /// Uploads Data in one SetData call, so the buffer must already hold at least Data.Length
    /// elements.
    /// </summary>
    public static void SetBufferLarge(ref ComputeBuffer computeBuffer, System.Array Data, int MaxSizePer)
    {
        computeBuffer.SetData(Data);
    }
    /// <summary>
    /// Rebuilds the global GPU state once new AI exist. It sizes AllAi to AllGpuAi and fills it,
    /// creates a square half-float texture array with 10 layers and random write, and creates a
    /// zeroed AiDamage with one int per AI. The side is floor(sqrt(n)) + 1, so 1000 AI give 32 × 32
    /// = 1024 texels per layer. Clearing SpawnCheckWorld makes later calls do nothing until more AI
    /// spawn.
    /// </summary>
    public static void SetAll()
    {
        if (SpawnCheckWorld > 0)
        {
            Debug.Log("Preparing to set all ai " + SpawnCheckWorld);
            GenerateColors = true;
            if (AllAi != null)
                AllAi.Dispose();
            AllAi = NewArmyBuffer(AllGpuAi.Count);
            renderstateres = (int)Mathf.Sqrt(AllGpuAi.Count) + 1;
            if (AiHalfProps != null)
            {
                Destroy(AiHalfProps);
            }
            AiHalfProps = new RenderTexture(renderstateres, renderstateres, 0, RenderTextureFormat.RHalf);
            AiHalfProps.dimension = TextureDimension.Tex2DArray;
            AiHalfProps.volumeDepth = 10;
            AiHalfProps.enableRandomWrite = true;
            AiHalfProps.Create();


            Debug.Log("Setting all world gpu ai " + SpawnCheckWorld);
            SetBufferLarge(ref AllAi, AllGpuAi.ToArray(), 500);
            if (AiDamage != null)
                AiDamage.Dispose();
            AiDamage = new ComputeBuffer(AllGpuAi.Count, 4);
            int[] aiDamages = new int[AllGpuAi.Count];
            AiDamage.SetData(aiDamages);
            Debug.Log("COMPLETE ");
            SpawnCheckWorld = 0;
        }
    }


    /// <summary>
    /// Dispatches kernel 3 over this army's AI with the colour lists, random table and bone-offset
    /// texture. SpawnedAi.Count / 32 is integer division, so CeilToInt has nothing to round and the
    /// + 1 adds the group for the remainder: 100 AI give 3 + 1 = 4 groups, and 96 also give 4.
    /// </summary>
    public void Gpucolors()
    {
        GpuAiCompute.SetInt("colcount1", ColorChannel1.Length);
        GpuAiCompute.SetInt("colcount2", ColorChannel2.Length);

        if (CharacterMesh.BoneOffs != null)
            GpuAiCompute.SetInt("XRes", CharacterMesh.BoneOffs.width);
        GpuAiCompute.SetInt("Max", SpawnedAi.Count);
        GpuAiCompute.SetBuffer(3, "aigroup", MyAi);
        GpuAiCompute.SetBuffer(3, "RandomValues", ThreadManager.RandomValBuffer);
        GpuAiCompute.SetTexture(3, "Cols", CharacterMesh.BoneOffs);
        GpuAiCompute.SetTexture(1, "Cols", CharacterMesh.BoneOffs);
        GpuAiCompute.SetBuffer(3, "Colors1", cols1);
        GpuAiCompute.SetBuffer(3, "Colors2", cols2);
        GpuAiCompute.SetBuffer(3, "ai", AllAi);
        GpuAiCompute.Dispatch(3, Mathf.CeilToInt(SpawnedAi.Count / 32) + 1, 1, 1);
    }
    /// <summary>
    /// Dispatches kernel 4 over every AI with CancelOrder set and the order to cancel. SelectAi
    /// clears that flag before its own dispatch.
    /// </summary>
    public static void CancelOrder(int order)
    {
        AiCompute.SetBuffer(4, "ai", AllAi);
        AiCompute.SetBuffer(4, "army", AllArmies);
        AiCompute.SetTexture(4, "HalfProps", AiHalfProps);
        AiCompute.SetInt("OrderCancel", order);
        AiCompute.SetBool("CancelOrder", true);
        AiCompute.SetBuffer(4, "KillCounts", KillCounts);
        // GlobalTotalAi / 32f is rounded up by CeilToInt, so the remainder gets a group. 100 AI
        // give 4 groups.
        AiCompute.Dispatch(4, Mathf.CeilToInt(GlobalTotalAi / 32f), 1, 1);
    }
    /// <summary>
    /// Side length of AiHalfProps, set by SetAll and sent as XResArmy.
    /// </summary>
    static int renderstateres;
    /// <summary>
    /// First dispatches kernel 5 as a single group with the selection and average-health slots.
    /// Then it dispatches kernel 4 over every AI with the team, order id, Camera.main's axes, field
    /// of view in radians, near clip, selection box and screen size. Camera.main must exist.
    /// </summary>
    public static void SelectAi(int team, int orderid, Vector2 BoxPos, Vector2 BoxScale)
    {
        AiCompute.SetBuffer(4, "SelectRender", Selectionrender.IdBuff);
        AiCompute.SetBuffer(4, "KillCounts", KillCounts);
        AiCompute.SetBuffer(5, "KillCounts", KillCounts);
        AiCompute.SetInt("selectid", selectid);
        AiCompute.SetInt("AverageHpIndex", AvHpIndex);
        AiCompute.Dispatch(5, 1, 1, 1);
        AiCompute.SetBool("CancelOrder", false);
        AiCompute.SetBuffer(4, "ai", AllAi);
        AiCompute.SetInt("TeamSelected", team);
        AiCompute.SetBuffer(4, "army", AllArmies);
        AiCompute.SetTexture(4, "HalfProps", AiHalfProps);
        AiCompute.SetInt("CurrentOrder", orderid);
        AiCompute.SetVector("CamForward", Camera.main.transform.forward);
        AiCompute.SetVector("CamRight", Camera.main.transform.right);
        AiCompute.SetVector("CamUp", Camera.main.transform.up);
        AiCompute.SetFloat("CamFov", Camera.main.fieldOfView * Mathf.Deg2Rad);
        AiCompute.SetVector("boxpos", BoxPos);
        AiCompute.SetVector("boxscale", BoxScale);
        AiCompute.SetVector("Dimension", new Vector2(Screen.width, Screen.height));
        AiCompute.SetFloat("nearrend", Camera.main.nearClipPlane);
        AiCompute.Dispatch(4, Mathf.CeilToInt(GlobalTotalAi / 32f), 1, 1);
    }


    /// <summary>
    /// Uploads GpuArmies to AllArmies, recreating the 208-byte-stride buffer only when the army
    /// count differs from lastarmycount.
    /// </summary>
    public static void SetArmyData()
    {
        if (lastarmycount != GpuArmies.Count)
        {
            if (AllArmies != null)
                AllArmies.Dispose();
            AllArmies = new ComputeBuffer(GpuArmies.Count, 208);
            Debug.Log("Created army buffer success");
            lastarmycount = GpuArmies.Count;
        }
        AllArmies.SetData(GpuArmies);
    }
    /// <summary>
    /// Per-call driver for this army's GPU simulation. When the spawn list changed, it rebuilds
    /// MyAi and skips the main kernels for that call; otherwise it binds all parameters and runs
    /// kernels 8, 0 and 1, then liquid and vision. Physics events, splash, triggers and avatars
    /// follow in either case. With MultiplayerAvatars set, the main kernels run on calls 1 to 7,
    /// avatar data uploads from call 9 and kernel 18 runs from call 11.
    /// </summary>
    public void RunGpuAi()
    {
        if (aiHalfProps == null)
            aiHalfProps = Army.AiHalfProps;

        if (MultiplayerAvatars)
        {
            mltcnt++;
        }
        GpuAiCompute.SetFloat("atcross", AttackCrossFadeMult);
        bool newa = false;
        // Nothing below runs until GpuArmies exists and the renderer has its matrix buffer.
        if (GpuArmies != null && CharacterMesh.MatrixBuffer != null)
        {
            if (SpawnCheck > 0 || NewArmy || lastscount != SpawnedAi.Count)
            {

               
                lastscount = SpawnedAi.Count;
                NewArmy = false;
                if (MyAi != null)
                    MyAi.Dispose();

                if (SpawnedAi.Count > 0)
                {
                    // Stride 8 matches Spawnai's two ints.
                    MyAi = new ComputeBuffer(SpawnedAi.Count, 8);
                    SetBufferLarge(ref MyAi, SpawnedAi.ToArray(), 4000);
                    SpawnCheck = 0;

                    if (lastarmycount != GpuArmies.Count)
                    {
                        if (AllArmies != null)
                            AllArmies.Dispose();
                        AllArmies = new ComputeBuffer(GpuArmies.Count, 208);
                        Debug.Log("Created army buffer success");
                        lastarmycount = GpuArmies.Count;
                    }

                    newa = true;
                }
            }
            if (!newa)
            {
                GpuAiCompute.SetFloat("FightingSoundMult", FightingSoundMult);
                // A value other than 0, 1 or 2 leaves FightingSound as it was last set.
                if (BackGroundSounds == 0)
                {
                    GpuAiCompute.SetInt("FightingSound", ThreadManager.NoFightId);
                }
                if (BackGroundSounds == 1)
                {
                    GpuAiCompute.SetInt("FightingSound", ThreadManager.SwordFightId);
                }
                if (BackGroundSounds == 2)
                {
                    GpuAiCompute.SetInt("FightingSound", ThreadManager.GunFightId);
                }

                if (StrafeDodge)
                {
                    GpuAiCompute.SetInt("EnableStrafe", 1);
                    GpuAiCompute.SetFloat("StrafeSpeed", Animations.StrafeSpeedMult);
                    GpuAiCompute.SetVector("StrafeRight", StrafeRight);
                    GpuAiCompute.SetVector("StrafeLeft", StrafeLeft);
                    GpuAiCompute.SetVector("StrafeBack", StrafeBack);
                }
                else
                {
                    GpuAiCompute.SetInt("EnableStrafe", 0);
                    GpuAiCompute.SetFloat("StrafeSpeed", 1f);
                }

                if (TestOrder)
                {
                    if (UseLatestTarget)
                        OrderTest = Target.LatestTarg;
                    GpuAiCompute.SetInt("NavOrderTest", OrderTest);
                }
                else
                {
                    GpuAiCompute.SetInt("NavOrderTest", -1);
                }
                // Positions queued by QueSpawnInactive are sent as one batch, and both queues are
                // emptied.
                if (SpawnQues.Count > 0)
                {
                    SpawnInactive(SpawnQues.ToArray(), SpawnRot.ToArray(), SpawnQues.Count, Vector3.zero);
                    SpawnQues.Clear();
                    SpawnRot.Clear();
                }

                GpuAiCompute.SetBool("InactiveAddtoRemaining", InactiveAddtoRemaining);
                GpuAiCompute.SetVectorArray("directions", connects);


                GPUArmy myarmy = GpuArmies[MyArmyIndex];
                GpuAiCompute.SetBool("Vehicle", Vehicle);
                GpuAiCompute.SetFloat("HitForce", HitForce);
                GpuAiCompute.SetBool("NoFall", NoFall);
                if (!NoFall)
                {
                    GpuAiCompute.SetVector("FallAnim", FallAnim);
                    GpuAiCompute.SetFloat("FallAnimSpeed", FallAnimSpeedMult);
                    GpuAiCompute.SetVector("TumbleAnim", TumbleAnim);
                    GpuAiCompute.SetFloat("TumbleAnimSpeed", TumbleAnimSpeedMult);
                    GpuAiCompute.SetVector("GetUpAnim", GetUpAnim);
                    GpuAiCompute.SetFloat("GetUpAnimSpeed", GetUpAnimSpeedMult);
                }
                // A long gap between calls is capped, so 0.5 s of accumulated time is sent as 0.3.
                GpuAiCompute.SetFloat("Delta", Mathf.Min(0.3f,MyDelta));
                GpuAiCompute.SetMatrix("newmat", newmat);

                GpuAiCompute.SetTexture(0, "GroundSamp", NavGrid.GroundDepthTex);
                GpuAiCompute.SetTexture(1, "GroundSamp", NavGrid.GroundDepthTex);
               
                GpuArmies[MyArmyIndex] = myarmy;
                if (SuicidePile)
                {
                    GpuAiCompute.SetInt("suicidepile", 2);
                }
                else
                {
                    GpuAiCompute.SetInt("suicidepile", 0);
                }

                GpuAiCompute.SetInt("teamcheck", Team);
                if (ArmyCount > 10)
                {
                    GpuAiCompute.SetInt("searchmlt", VisionAlertness);
                }
                else
                {
                    GpuAiCompute.SetInt("searchmlt", 4);
                }
                GpuAiCompute.SetInt("searchmlt", VisionAlertness);
                GpuAiCompute.SetInt("Max", SpawnedAi.Count);
                GpuAiCompute.SetInt("MountState", MountState);
                GpuAiCompute.SetBuffer(0, "Colors1", cols1);
                GpuAiCompute.SetBuffer(0, "Colors2", cols2);
                GpuAiCompute.SetInt("colcount1", ColorChannel1.Length);
                GpuAiCompute.SetInt("colcount2", ColorChannel2.Length);

                GpuAiCompute.SetInt("Order", 2);
                GpuAiCompute.SetInt("AdditionalOrder", 4);
       
                GpuAiCompute.SetInt("RangeTarget", 5);
                GpuAiCompute.SetInt("RangeTargTime", 6);
                GpuAiCompute.SetInt("EnemyVis", 7);
                GpuAiCompute.SetInt("VisionCnt", 8);
                GpuAiCompute.SetInt("AlertTimer", 9);
                GpuAiCompute.SetBool("Invincible", Invincible);
                // PreferredRange times AttackRange, for example 1 × 1.2 = 1.2.
                GpuAiCompute.SetFloat("GoalDist", PreferredRange * AttackRange);
                AiCompute.SetBool("noblood", NoBlood);
                GpuAiCompute.SetInt("CrowdSoundId", ThreadManager.CrowdSoundId);
                GpuAiCompute.SetInt("CrowdSmallId", ThreadManager.CrowdSmallId);
                GpuAiCompute.SetFloat("BlockProjSpeedNerf", BlockProjSpeedNerf);
                if (FireStrafe)
                    GpuAiCompute.SetFloat("FireStrafe", 1);
                else
                    GpuAiCompute.SetFloat("FireStrafe", 0);
          
                GpuAiCompute.SetInt("XRes", CharacterMesh.MeshData.Lods[muzzleFlashIndexLod].RenderStates.width);
                GpuAiCompute.SetInt("XResArmy", renderstateres);
                GpuAiCompute.SetTexture(1, "Cols", CharacterMesh.BoneOffs);
                GpuAiCompute.SetTexture(0, "cols", CharacterMesh.BoneOffs);
           
                GpuAiCompute.SetInt("XRes", CharacterMesh.BoneOffs.width);
                GpuAiCompute.SetInt("IdleTimer", 0);
                GpuAiCompute.SetInt("AnimTimer", 1);
                GpuAiCompute.SetInt("State", 2);
                GpuAiCompute.SetFloat("MaxHealth", MaxHealth);
                GpuAiCompute.SetFloat("IdleTurnMult", TurnSpeedMlt);
                GpuAiCompute.SetInt("TeamTarget", 3);
                GpuAiCompute.SetBuffer(0, "aigroup", MyAi);
                GpuAiCompute.SetBuffer(8, "aigroup", MyAi);
                GpuAiCompute.SetTexture(0, "HalfProps", AiHalfProps);
                GpuAiCompute.SetTexture(1, "halfProps", AiHalfProps);
                GpuAiCompute.SetBuffer(0, "Reel", Reel);
                GpuAiCompute.SetBuffer(0, "RandomValues", ThreadManager.RandomValBuffer);
                GpuAiCompute.SetBuffer(7, "RandomValues", ThreadManager.RandomValBuffer);
                GpuAiCompute.SetBuffer(8, "RandomValues", ThreadManager.RandomValBuffer);
                GpuAiCompute.SetBuffer(0, "ai", AllAi);
                GpuAiCompute.SetBuffer(8, "ai", AllAi);
                GpuAiCompute.SetBuffer(0, "Mats", CharacterMesh.MatrixBuffer);

                GpuAiCompute.SetBuffer(1, "SplashDamages", ThreadManager.SplashBuff);

                GpuAiCompute.SetBuffer(8, "ai", AllAi);
                GpuAiCompute.SetBuffer(0, "AnimPlayInfo", CharacterMesh.AnimPlayInfo);
                GpuAiCompute.SetBuffer(1, "animPlayInfo", CharacterMesh.AnimPlayInfo);
                GpuAiCompute.SetBuffer(0, "positionlerp", CharacterMesh.PositionLerps);
                GpuAiCompute.SetBuffer(0, "army", AllArmies);
                GpuAiCompute.SetBuffer(8, "armywrite", AllArmies);
                GpuAiCompute.SetTexture(0, "Grid", NavGrid.AiGpuGrid);
                GpuAiCompute.SetTexture(0, "Obstacles", NavGrid.ObstacleGrid);
                GpuAiCompute.SetTexture(0, "Ground", NavGrid.GroundDepthTex);
                GpuAiCompute.SetTexture(1, "ground", NavGrid.GroundDepthTex);
                GpuAiCompute.SetTexture(7, "Ground", NavGrid.GroundDepthTex);
                GpuAiCompute.SetTexture(0, "NavDirection", NavGrid.GridNavDirection);
                GpuAiCompute.SetTexture(0, "NavOrders", NavGrid.NavOrderDirection);
                GpuAiCompute.SetTexture(0, "NavTexOrder", NavGrid.GridNavOrder);
                if (NavGrid.GridNav != null)
                    GpuAiCompute.SetTexture(0, "NavTex", NavGrid.GridNav);

                GpuAiCompute.SetFloat("GS", NavGrid.us);
                GpuAiCompute.SetFloat("GridWidth", NavGrid.gs * NavGrid.us);
                GpuAiCompute.SetVector("GridPos", new Vector2(NavGrid.gpos.x, NavGrid.gpos.z));
                GpuAiCompute.SetBuffer(0, "KillCounts", KillCounts);
                GpuAiCompute.SetBuffer(1, "KillCounts", KillCounts);

                GpuAiCompute.SetBuffer(0, "aiDamage", AiDamage);
                GpuAiCompute.SetBuffer(1, "AiDamage", AiDamage);
                GpuAiCompute.SetFloat("ExplodeForceMult", ExplodeForceMult);
                GpuAiCompute.SetFloat("ExHeight", ExplodeHeightOffset);
                GpuAiCompute.SetFloat("BurstDelay", BurstDelay);
                GpuAiCompute.SetInt("BurstAmount", BurstCount);

                GpuAiCompute.SetFloat("MaxPathDistance", aiRestrictions.MaxPathDistance);
                GpuAiCompute.SetFloat("MaxAttackAtWillDistance", aiRestrictions.MaxAttackAtWillDistance);
                if(CampaignLevel.CampaignActive)
                    GpuAiCompute.SetBool("nokillspawn", true);
                else
                    GpuAiCompute.SetBool("nokillspawn", false);

                // StartForward and MoveTest both follow the transform's current facing, MoveTest
                // as just its x and z.
                GpuAiCompute.SetVector("StartForward", transform.forward.normalized);
                Vector2 testforward = new Vector2(transform.forward.x, transform.forward.z);
                GpuAiCompute.SetVector("MoveTest", testforward);
                if (ThreadManager.Teams != null)
                    GpuAiCompute.SetFloat("teamcount", ThreadManager.Teams.Count);
                GpuAiCompute.SetInt("TotalAi", AllGpuAi.Count);
                GpuAiCompute.SetInt("TotalArmies", GpuArmies.Count);
                GpuAiCompute.SetInt("RandomCount", ThreadManager.RandomValues.Length);
                GpuAiCompute.SetInt("GridSpace", GridSpace);
                GpuAiCompute.SetTexture(0, "WaterLevel", NavGrid.LiquidVolumeFloat);

                if (VanishOnDeath)
                    GpuAiCompute.SetInt("DeathVanish", 1);
                else
                    GpuAiCompute.SetInt("DeathVanish", 0);
                if (BloodParticle != null)
                {
                    GpuAiCompute.SetInt("HasBlood", 1);
                }
                else
                {
                    GpuAiCompute.SetInt("HasBlood", 0);
                }
                if(AttackSpeed < 0.4f)
                {
                    GpuAiCompute.SetFloat("DamageTime", 0.0f);
                }
                else
                    GpuAiCompute.SetFloat("DamageTime", DamageTimeNormalize);
                GpuAiCompute.SetBool("HoldGuard", HoldGuard);
                GpuAiCompute.SetBool("WalkAttack", WalkAttack);
                // HoldGuard also sets HoldPosition on the component, so HoldPosition stays set
                // after HoldGuard is cleared.
                if (HoldGuard)
                {
                    HoldPosition = true;
                    GpuAiCompute.SetFloat("GuardRange", 35);
                }
                else
                    GpuAiCompute.SetFloat("GuardRange", 0);
                if (HoldPosition)
                {
                    GpuAiCompute.SetInt("holdposition", 1);
                }
                else
                {
                    GpuAiCompute.SetInt("holdposition", 0);
                }

                if (Projectile != null)
                {
                    GpuAiCompute.SetInt("ranged", 2);
                }
                else
                {
                    GpuAiCompute.SetInt("ranged", 0);
                }
                GpuAiCompute.SetVector("Identity", new Vector4(Quaternion.identity.x, Quaternion.identity.y, Quaternion.identity.z, Quaternion.identity.w));
                // CamDir is the camera's forward tilted by adding 0.3 to y before normalising.
                // CamPos is the camera position itself.
                Vector3 campos = Camera.main.transform.forward;
                campos.y += 0.3f;
                GpuAiCompute.SetVector("CamPos", Camera.main.transform.position);
                GpuAiCompute.SetVector("CamDir", campos.normalized);
                GpuAiCompute.SetVector("locallooktest", LocalHeadLook);
                GpuAiCompute.SetBool("HasSplash",false);
                if (Projectile == null)
                {
                    if (SplashDamage > 0)
                    {
                        GpuAiCompute.SetBool("HasSplash", true);
                    }
                }
                GpuAiCompute.SetTexture(0, "RenderState", CharacterMesh.MeshData.Lods[muzzleFlashIndexLod].RenderStates);

                GpuAiCompute.SetFloat("ProjectileSpawnHeight", ProjectileSpawnHeight);
                // Accuracy is inverted and scaled: 80 is sent as 0.2 and 100 as 0.
                GpuAiCompute.SetFloat("accuracy", (100 - Accuracy) * 0.01f);
                GpuAiCompute.SetFloat("RangedVelocity", ProjectileVelocity);
                if (Projectile != null)
                {
                    // GravDrop is 8 / GravitySpeed above 1, so 4 gives 2. Speeds of 1 or less,
                    // including 0, send 0 and so never divide by zero.
                    if (Projectile.GravitySpeed <= 1)
                    {
                        GpuAiCompute.SetFloat("GravDrop", 0);
                    }
                    else
                    {
                        GpuAiCompute.SetFloat("GravDrop", 8 / Projectile.GravitySpeed);
                    }
                }



                //Update id of group currently alive
                if (mltcnt < 8)
                {
                    GpuAiCompute.Dispatch(8, 1, 1, 1); //this will run every frame as of now, could probably just get called whenever a new army is spawned or one dies
                }
                // On the call where kstrt passes FramesToKill, killall is 1 for kernel 0's
                // dispatch and is reset to 0 right after. KillAtStart is cleared, so this happens
                // once.
                if (KillAtStart)
                {
                    kstrt++;
                    if (kstrt > FramesToKill)
                    {
                        GpuAiCompute.SetFloat("killall", 1);
                        KillAtStart = false;

                    }
                }

                if (!ThreadManager.freezeAll)
                {
                    // SpawnedAi.Count / 8f is float division, so CeilToInt rounds partial groups
                    // up: 100 AI give 13 groups.
                    if (mltcnt < 8)
                        GpuAiCompute.Dispatch(0, Mathf.CeilToInt(SpawnedAi.Count / 8f), 1, 1);
                }
                GpuAiCompute.SetFloat("killall", 0);
                if (DebugRangeFiring)
                {
                    // Reads one record back synchronously, which waits for the GPU, and logs when
                    // its SendState is positive.
                    Army.GPUAi[] getai = new Army.GPUAi[1];

                    AllAi.GetData(getai, 0, DudeDebug, 1);
                    if (getai[0].SendState > 0)
                    {
                        Debug.Log("dude firing. Frame " + curframe);
                    }
                }

                // TotalAddId and ProjectileAdd point at the shared projectile's counter and
                // buffer. Without a projectile, the army's own ProjectilesAdd is bound and
                // BurstAmount is 0.
                if (Projectile != null)
                {
                    GpuAiCompute.SetInt("TotalAddId", Projectile.CounterSlot);
                }
                else
                {
                    GpuAiCompute.SetInt("TotalAddId", 0);
                }
                if (Projectile != null)
                {
                    GpuAiCompute.SetBuffer(1, "ProjectileAdd", Projectile.ProjectilesAdd);
                    GpuAiCompute.SetInt("BurstAmount", BurstCount);
                }
                else
                {
                    GpuAiCompute.SetInt("TotalAddId", 0);

                    GpuAiCompute.SetBuffer(1, "ProjectileAdd", ProjectilesAdd);
                    GpuAiCompute.SetInt("BurstAmount", 0);
                }

                GpuAiCompute.SetBool("SpawnAtRotation", SpawnAtRotation);
                // With both particle kinds set, the blood particle is bound second, so its slot
                // and buffer win.
                if (SpawnParticleOnDeath != null || BloodParticle != null)
                {
                    if (SpawnParticleOnDeath != null)
                    {
                        GpuAiCompute.SetInt("TotalPAddId", SpawnParticleOnDeath.CounterSlot);
                        GpuAiCompute.SetBuffer(1, "ParticleAdd", SpawnParticleOnDeath.ProjectilesAdd);
                    }
                    if (BloodParticle != null)
                    {
                        GpuAiCompute.SetInt("TotalPAddId", BloodParticle.CounterSlot);
                        GpuAiCompute.SetBuffer(1, "ParticleAdd", BloodParticle.ProjectilesAdd);
                    }
                }
                else
                {
                        GpuAiCompute.SetBuffer(1, "TotalPAdd", CountAdd);
                        GpuAiCompute.SetBuffer(1, "ParticleAdd", ProjectilesAdd);
                }
                GpuAiCompute.SetInt("ParticleAmount", ParticleAmount);
                GpuAiCompute.SetBuffer(1, "ai", AllAi);
                GpuAiCompute.SetBuffer(1, "mats", CharacterMesh.MatrixBuffer);
                GpuAiCompute.SetBuffer(1, "army", AllArmies);
                GpuAiCompute.SetBuffer(1, "aigroup", MyAi);
                GpuAiCompute.SetBuffer(1, "RandomValues", ThreadManager.RandomValBuffer);
                if (!ThreadManager.freezeAll)
                {
                    if (mltcnt < 8)
                        GpuAiCompute.Dispatch(1, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);
                }
                //liquid
                if (NavGrid.aiLiquidInteract)
                {
                    GpuAiCompute.SetBuffer(6, "aigroup", MyAi);
                    GpuAiCompute.SetBuffer(6, "ai", AllAi);
                    GpuAiCompute.SetTexture(6, "VolumeInt", NavGrid.LiquidVolumeTex);
                    GpuAiCompute.SetTexture(6, "HalfProps", Army.AiHalfProps);
                    GpuAiCompute.Dispatch(6, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);
                }
                //vision
                if (!ThreadManager.DisableVision)
                {
                    GpuAiCompute.SetBuffer(7, "army", AllArmies);
                    GpuAiCompute.SetBuffer(7, "aigroup", MyAi);
                    GpuAiCompute.SetBuffer(7, "ai", AllAi);
                    GpuAiCompute.SetTexture(7, "HalfProps", AiHalfProps);
                    GpuAiCompute.Dispatch(7, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);
                }
            }
            //Apply Physics
            if (PhysicsEvent.CurrentPhysicsEvents != null)
            {
                if (PhysicsEvent.CurrentPhysicsEvents.Count > 0)
                {
                    // Kernel 14 runs once per event that is active or not click-activated. Each
                    // dispatch covers this army's AI with that event's position, direction,
                    // forces, radii and damage.
                    if (mltcnt < 8)
                        for (int i = 0; i < PhysicsEvent.CurrentPhysicsEvents.Count; i++)
                        {
                            if (PhysicsEvent.CurrentPhysicsEvents[i].IsActive || !PhysicsEvent.CurrentPhysicsEvents[i].ClickActivated)
                            {
                                GpuAiCompute.SetBuffer(14, "RandomValues", ThreadManager.RandomValBuffer);
                                GpuAiCompute.SetBuffer(14, "army", AllArmies);
                                GpuAiCompute.SetBuffer(14, "aigroup", MyAi);
                                GpuAiCompute.SetBuffer(14, "ai", AllAi);
                                GpuAiCompute.SetVector("PhysTestPos", PhysicsEvent.CurrentPhysicsEvents[i].SourcePosition);
                                GpuAiCompute.SetVector("PhysDirection", PhysicsEvent.CurrentPhysicsEvents[i].SourceDirection);
                                GpuAiCompute.SetBool("usedirection", PhysicsEvent.CurrentPhysicsEvents[i].DirectionForce);
                                GpuAiCompute.SetFloat("PhysTestForce", PhysicsEvent.CurrentPhysicsEvents[i].ForceAdd);
                                GpuAiCompute.SetFloat("PhysCenterForce", PhysicsEvent.CurrentPhysicsEvents[i].CenterForceAdd);
                                GpuAiCompute.SetFloat("PhysTestRadius", PhysicsEvent.CurrentPhysicsEvents[i].Radius);
                                GpuAiCompute.SetBool("ConstantForce", PhysicsEvent.CurrentPhysicsEvents[i].ConstantForce);

                                GpuAiCompute.SetFloat("PhysTestSecForce", PhysicsEvent.CurrentPhysicsEvents[i].SecondaryForceAdd);
                                GpuAiCompute.SetFloat("PhysTestSecRadius", PhysicsEvent.CurrentPhysicsEvents[i].SecondaryRadius);
                                GpuAiCompute.SetInt("PDamage", PhysicsEvent.CurrentPhysicsEvents[i].Damage);
                                GpuAiCompute.SetBuffer(14, "AiDamage", AiDamage);
                                GpuAiCompute.SetFloat("TwisterForce", PhysicsEvent.CurrentPhysicsEvents[i].TwisterForce);
                                GpuAiCompute.Dispatch(14, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);
                            }
                        }
                }
            }
            // Only an army without a projectile and with SplashDamage > 0 runs kernel 12, using
            // the SplashId registered in CreateGPUArmy.
            if (Projectile == null)
            {
                if (SplashDamage > 0 && mltcnt < 8)
                {
                    GpuAiCompute.SetBuffer(12, "army", AllArmies);
                    GpuAiCompute.SetBuffer(12, "aigroup", MyAi);
                    GpuAiCompute.SetBuffer(12, "ai", AllAi);
                    GpuAiCompute.SetInt("SplashWidth", SplashDamageArea);
                    GpuAiCompute.SetFloat("SplashId", SplashId);
                    GpuAiCompute.SetTexture(12, "Ground", NavGrid.GroundDepthTex);
                    GpuAiCompute.SetBuffer(12, "AnimPlayInfo", CharacterMesh.AnimPlayInfo);
                    if (PlayerSplash)
                    {
                        PlayerSplash = false;                        
                        GpuAiCompute.SetBuffer(13, "ai", AllAi);
                        GpuAiCompute.Dispatch(13, 1, 1, 1);
                    }
                    GpuAiCompute.Dispatch(12, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);

                }
            }
            // Kernel 16 runs as one group before kernel 15 runs over the AI. Each trigger's
            // TotalPresent is then copied from ThreadManager.armydata, which comes from the
            // asynchronous readback and so trails the GPU. Entries whose DataIndex is not below
            // armydata.Length - 1 are skipped.
            if (AiTriggers.Count > 0 && ThreadManager.armydata != null)
            { 
                if(CampaignLevel.allTriggers!=null && mltcnt < 8)
                {
                    GpuAiCompute.SetBuffer(15, "army", AllArmies);
                    GpuAiCompute.SetBuffer(15, "aigroup", MyAi);
                    GpuAiCompute.SetBuffer(15, "ai", AllAi);

                    GpuAiCompute.SetBuffer(15, "KillCounts", KillCounts);
                    GpuAiCompute.SetBuffer(16, "KillCounts", KillCounts);
                    GpuAiCompute.SetBuffer(15, "Triggers", TriggerBuff);
                    GpuAiCompute.SetBuffer(16, "Triggers", TriggerBuff);
                    GpuAiCompute.SetInt("triggercount", AiTriggers.Count);
                    GpuAiCompute.Dispatch(16, 1, 1, 1);
                    GpuAiCompute.Dispatch(15, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);

                    for (int i = 0; i < AiTriggers.Count; i++)
                    {
                        if (AiTriggers[i].DataIndex < ThreadManager.armydata.Length - 1)
                        {
                            AiTrigger newtrig = AiTriggers[i];
                            newtrig.TotalPresent = ThreadManager.armydata[AiTriggers[i].DataIndex];
                            
                            AiTriggers[i] = newtrig;
                            // TriggerIndex must be a valid index into CampaignLevel.allTriggers.
                            CampaignLevel.allTriggers[AiTriggers[i].TriggerIndex].OnTriggerEnter.AmountPresent = newtrig.TotalPresent;
                        }
                    }

                }
            }


            // AvBuff is created on first use and recreated whenever the avatar count changes, then
            // refilled on every call.
            if (MultiplayerAvatars && mltcnt > 8)
            {
                if (PlayerAvatars.Count > 0 && AvBuff == null)
                {
                    AvBuff = new ComputeBuffer(PlayerAvatars.Count, 40);
                    Debug.Log("new buff " + AvBuff.count);
                    
                }
                if (PlayerAvatars.Count > 0 && AvBuff.count != PlayerAvatars.Count)
                {
                    Debug.Log("new buff " + AvBuff.count);
                    AvBuff.Dispose();
                    AvBuff = new ComputeBuffer(PlayerAvatars.Count, 40);
                }
                if (AvBuff != null)
                {
                    AvBuff.SetData(PlayerAvatars);
                }
            }
            // Kernel 18 reads Projectile's counter slot and buffer, so an avatar army needs a
            // projectile.
            if (MultiplayerAvatars && mltcnt > 10 && AvBuff != null)
            {
                GpuAiCompute.SetTexture(18, "RenderState", CharacterMesh.MeshData.Lods[muzzleFlashIndexLod].RenderStates);
                GpuAiCompute.SetFloat("accuracy", (100 - Accuracy) * 0.01f);
                GpuAiCompute.SetFloat("ProjectileSpawnHeight", ProjectileSpawnHeight);
                GpuAiCompute.SetInt("TotalAddId", Projectile.CounterSlot);

                GpuAiCompute.SetBuffer(18, "KillCounts", KillCounts);
                GpuAiCompute.SetBuffer(18, "ProjectileAdd", Projectile.ProjectilesAdd);
                GpuAiCompute.SetBuffer(18, "RandomValues", ThreadManager.RandomValBuffer);
                GpuAiCompute.SetBuffer(18, "army", AllArmies);
                GpuAiCompute.SetBuffer(18, "aigroup", MyAi);
                GpuAiCompute.SetBuffer(18, "ai", AllAi);
                GpuAiCompute.SetBuffer(18, "PAvatars", AvBuff);
                GpuAiCompute.SetTexture(18, "Ground", NavGrid.GroundDepthTex);
                GpuAiCompute.SetBuffer(18, "mats", CharacterMesh.MatrixBuffer);
                GpuAiCompute.SetBuffer(18, "AnimPlayInfo", CharacterMesh.AnimPlayInfo);
                GpuAiCompute.SetBuffer(18, "Reel", Reel);


                GpuAiCompute.Dispatch(18, Mathf.CeilToInt(SpawnedAi.Count / 32f), 1, 1);
            }

            // Adds this army's AI to the shared counter. ResetDelta makes the next Update restart
            // the time accumulation.
            ThreadManager.CountedAi += SpawnedAi.Count;
            ResetDelta = true;
        }
    }
    bool ResetDelta;
    int curframe;

    public bool CheckForAliveAi;
    public int TeamCheck;
    public bool DebugAliveAis;
    public int AliveAi;
    public List<GPUAi> DebugAis;
    float NextEnemyDistance;
    int nextarmy;
    int nextenemy;
    float TestDistance1;
    /// <summary>
    /// Each frame it handles, in order: an optional alive-AI debug count, the one-time SpawnArmy on
    /// the second call, and delta accumulation for RunGpuAi. Then enemy pairing on the first call
    /// after Start, the farthest-army estimate on the next call, and the battle start from the K
    /// key or an active campaign.
    /// </summary>
    private void Update()
    {
        // Reads every AI back synchronously and counts living ones whose army's team is TeamCheck,
        // across all armies. The flag is cleared, so each request counts once.
        if (CheckForAliveAi)
        {
            CheckForAliveAi = false;
            GPUAi[] aiDat = new GPUAi[AllGpuAi.Count];
            AllAi.GetData(aiDat);
            AliveAi = 0;
            if (DebugAliveAis)
                DebugAis = new List<GPUAi>();
            for (int i = 0; i < aiDat.Length; i++)
            {
                if (aiDat[i].Health > 0)
                {
                    if (GpuArmies[aiDat[i].Army].Team == TeamCheck)
                    {
                        AliveAi++;
                        if (DebugAliveAis)
                            DebugAis.Add(aiDat[i]);
                    }
                }
            }
        }
        if (spcount >= 0)
            spcount++;
        if(spcount > 1)
        {
            SpawnArmyNow = true;
            spcount = -10;
        }
        if (SpawnArmyNow)
        {
            
            SpawnArmyNow = false;
            SpawnArmy();
        }
        curframe++;
        if (ResetDelta)
        {
            MyDelta = 0;
            ResetDelta = false;
        }
        MyDelta += Time.deltaTime;
        AlreadyDone = false;

        // On the first Update after Start, registers in ThreadManager.AddArmy and pairs with every
        // army of another team found there or in ThreadManager.AllArmies, then raises NewArmy.
        if (SetAnims)
        {
            SetAnims = false;
            ThreadManager.AddArmy.Add(this);

            for (int i = 0; i < ThreadManager.AddArmy.Count; i++)
            {
                if (ThreadManager.AddArmy[i].Team != Team)
                {
                    AddEnemy(ThreadManager.AddArmy[i]);
                }

            }
            for (int i = 0; i < ThreadManager.AllArmies.Count; i++)
            {
                if (ThreadManager.AllArmies[i].Team != Team)
                {
                    AddEnemy(ThreadManager.AllArmies[i]);

                }
            }
            NewArmy = true;
        }
        else if (getfarthest)
        {
            getfarthest = false;
            float distanceadd = 0;
            // Half-depth estimate: sqrt(count) × 0.5 × Spacing × 0.8 × the larger of RankShape and
            // its reciprocal. FarthestArmies keeps the largest own half-depth + distance + enemy
            // half-depth; two 100-soldier armies with Spacing 1 and RankShape 1 placed 50 apart
            // give 4 + 50 + 4 = 58.
            float smalldist = Mathf.Sqrt(ArmyCount) * 0.5f * Spacing * (Mathf.Max(RankShape, 1 / RankShape) * 0.8f);
            for (int i = 0; i < ThreadManager.AllArmies.Count; i++)
            {
                if (ThreadManager.AllArmies[i].Team != Team)
                {
                    distanceadd = Mathf.Sqrt(ThreadManager.AllArmies[i].ArmyCount) * 0.5f * ThreadManager.AllArmies[i].Spacing * (Mathf.Max(ThreadManager.AllArmies[i].RankShape, 1 / ThreadManager.AllArmies[i].RankShape) * 0.8f);
                    Debug.Log("Rank distance add " + distanceadd);
                    distanceadd += Vector3.Distance(ThreadManager.AllArmies[i].transform.position, transform.position);
                    distanceadd += smalldist;
                    FarthestArmies = Mathf.Max(FarthestArmies, distanceadd);
                }

            }
            Debug.Log("Farthest army distance " + FarthestArmies);
        }
        // In a campaign, CampaignStart fires this on the first Update; otherwise releasing K fires
        // it for every army. It sets MyState 1 in this army's record, uploads all records and
        // raises StartBattle.
        if (Input.GetKeyUp(KeyCode.K) || (CampaignStart && CampaignLevel.CampaignActive))
        {
            CampaignStart = false;
            ga = GpuArmies[MyArmyIndex];
            ga.MyState = 1;
            GpuArmies[MyArmyIndex] = ga;
            AllArmies.SetData(GpuArmies);

            ThreadManager.StartBattle = true;
        }
        if (Input.GetKey(KeyCode.R))
        {
            if (Input.GetKey(KeyCode.B))
            {
            }
        }
    }
    public bool CampaignStart;
    public int MyArmyIndex;
    GPUArmy ga;

    /// <summary>
    /// Lays out ArmyCount soldiers in rows that start half a row to the right of the transform and
    /// run left, each new row stepping back by Spacing, with x and z jitter within ±Spacing/4.
    /// lanecount is round(sqrt(ArmyCount)), at least 1, times RankShape, truncated. A row closes
    /// only when inrow exceeds lanecount, so each row holds lanecount + 1. With 100 soldiers,
    /// RankShape 1 and Spacing 1 that gives rows of 11: nine full rows and one soldier in a tenth.
    /// </summary>
    public void SpawnArmy()
    {
        int lanecount = (int)(Mathf.Max(1, Mathf.Round(Mathf.Sqrt(ArmyCount))) * RankShape);
        Vector3 rowstart = transform.position + transform.right * Spacing * lanecount * 0.5f;
        Vector3 spawnposition = rowstart;
        Vector3 forward = transform.forward;
        Vector3 left = -transform.right;
        Quaternion rotation = transform.rotation;
        int inrow = 0;
        Vector3 jitter = new Vector3();
        float jitterrange = Spacing * 0.5f;
        float jitterhalf = jitterrange * 0.5f;
        bool hasmount = false;
        if (Mount != null)
            hasmount = true;
        for (int i = 0; i < ArmyCount; i++)
        {
            jitter.x = Random.value * jitterrange - jitterhalf;
            jitter.z = Random.value * jitterrange - jitterhalf;
            SpawnAi(spawnposition + jitter, rotation, hasmount, -1);
            spawnposition += left * Spacing;
            inrow++;
            if (inrow > lanecount)
            {
                rowstart -= forward * Spacing;
                spawnposition = rowstart;
                inrow = 0;
            }
        }
    }

    /// <summary>
    /// Largest estimate from any army's Update, kept with Mathf.Max.
    /// </summary>
    public static float FarthestArmies;


    #region GPUVAR
    public Vector3 ArmyForward;
    Vector3 NewMove;
    bool found;
    int ArmyState;
    #endregion

    public void OnGUI()
    {
    }
    private void LateUpdate()
    {
    }
    /// <summary>
    /// Draws the formation footprint as a flat wire box, with lane = round(sqrt(ArmyCount)) and a
    /// minimum of 1. Width is Spacing × lane × RankShape and depth is Spacing × lane / RankShape,
    /// centred half a depth behind the transform. 100 soldiers with Spacing 1 and RankShape 2 give
    /// a 20 × 5 box centred 2.5 behind.
    /// </summary>
    void OnDrawGizmos()
    {
        int lane1 = (int)Mathf.Max(1, Mathf.Round(Mathf.Sqrt(ArmyCount)));
        Vector3 gizmoCenter = transform.position - transform.forward * ((lane1 * Spacing / RankShape) * 0.5f);
        // The cube mesh comes from a temporary primitive that is destroyed at once, and is then
        // cached.
        if (CubeWire == null)
        {
            GameObject cub = GameObject.CreatePrimitive(PrimitiveType.Cube);
            CubeWire = cub.GetComponent<MeshFilter>().sharedMesh;
            DestroyImmediate(cub);
        }
        Gizmos.DrawWireMesh(CubeWire, 0, gizmoCenter, transform.rotation, new Vector3(Spacing * lane1 * RankShape,0.001f, Spacing / RankShape * lane1));
    }
    /// <summary>
    /// Once the previous request is done, starts an asynchronous readback of the first 2000 bytes
    /// of KillCounts, which are all 500 ints. Results arrive in OnCompleteReadback.
    /// </summary>
    public static void GetStuff()
    {
        if (KillCounts != null)
        {
            if (request.done)
                request = AsyncGPUReadback.Request(KillCounts, 2000, 0, OnCompleteReadback);
        }
    }

    List<Vector3> SpawnQues;
    List<Vector3> SpawnRot;

    /// <summary>
    /// Queues one position and facing for the next RunGpuAi batch. Requests beyond ArmyCount
    /// accepted in total are dropped.
    /// </summary>
    public void QueSpawnInactive(Vector3 Position, Vector3 forward)
    {
        if(ActiveSpawned < ArmyCount)
        {
            ActiveSpawned++;
            SpawnQues.Add(Position);
            SpawnRot.Add(forward);
        }
    }
    /// <summary>
    /// Dispatches kernel 17 to place amount AI starting at CurrentSpawnInactive, then advances that
    /// offset by amount. The position and facing buffers are recreated on each call at 12 bytes per
    /// Vector3, and ceil(amount / 4) groups are used, so 10 positions give 3.
    /// </summary>
    public void SpawnInactive(Vector3[] Positions, Vector3[] Forwards, int amount, Vector3 PhysicsForce)
    {
        GpuAiCompute.SetBuffer(17, "aigroup", MyAi);
        GpuAiCompute.SetBuffer(17, "ai", AllAi);
        GpuAiCompute.SetInt("SpawnAmount", amount);
        GpuAiCompute.SetInt("SpawnStart", CurrentSpawnInactive);
        GpuAiCompute.SetVector("Force", PhysicsForce);
        GpuAiCompute.SetBuffer(17, "AnimPlayInfo", CharacterMesh.AnimPlayInfo);

        if (spawnpos != null)
        {
            spawnpos.Dispose();
        }
        spawnpos = new ComputeBuffer(Positions.Length, 12);
        spawnpos.SetData(Positions);


        if (spawnrot != null)
        {
            spawnrot.Dispose();
        }
        spawnrot = new ComputeBuffer(Forwards.Length, 12);
        spawnrot.SetData(Forwards);

        GpuAiCompute.SetBuffer(17, "SpawnRot", spawnrot);
        GpuAiCompute.SetBuffer(17, "SpawnPos", spawnpos);
        GpuAiCompute.SetBuffer(17, "Mats", CharacterMesh.MatrixBuffer);

        GpuAiCompute.Dispatch(17, Mathf.CeilToInt(amount / 4f), 1, 1);

        CurrentSpawnInactive += amount;
    }
    ComputeBuffer spawnpos, spawnrot;
    /// <summary>
    /// Ignores the result until ThreadManager.cnter exceeds 12, and also on error or after
    /// GameClosed. Otherwise it copies the ints to ThreadManager.armydata, reads the three
    /// selection slots, and sets each army's TotalKills from slot MyArmyIndex and Dead from slot
    /// MyArmyIndex + army count. With 3 armies, army 1 reads kills at 1 and deaths at 4.
    /// </summary>
    static void OnCompleteReadback(AsyncGPUReadbackRequest request)
    {
        if (ThreadManager.cnter > 12 && request.done && !request.hasError && !GameClosed)
        {

            data = request.GetData<int>();
            ThreadManager.armydata = data.ToArray();
            SelectionState = data[selectid];
            SelectionHp = data[AvHpIndex];
            AttackState = data[AttackStateIndex];
            if (data.Length > 0)
            {
                if (ThreadManager.AllArmies != null)
                {
                    for (int i = 0; i < ThreadManager.AllArmies.Count; i++)
                    {
                        ThreadManager.AllArmies[i].TotalKills = data[ThreadManager.AllArmies[i].MyArmyIndex];
                        ThreadManager.AllArmies[i].Dead = data[ThreadManager.AllArmies[i].MyArmyIndex + GpuArmies.Count];
                    }
                }
            }
        }


    }


    private void OnDestroy()
    {
        DestroyAll();
    }

    /// <summary>
    /// Disposes this army's buffers and also the static ones shared by all armies, and resets every
    /// static counter, cache and list, so destroying any one Army tears down the shared GPU state
    /// for all of them. GameClosed is set before the buffers are released, so a readback completing
    /// later is ignored.
    /// </summary>
    private void DestroyAll()
    {

        if (AvBuff != null)
        {
            AvBuff.Dispose();
            AvBuff = null;
        }



        data = default(NativeArray<int>);
        GameClosed = true;
        LoadedCharacters = null;
        selectid = 0;
        lastarmycount = 0;
        if (ProjectilesAdd != null)
        {
            ProjectilesAdd.Dispose();
        }

        Debug.Log("calling dispose of damage");
        if (AiDamage != null)
        {
            AiDamage.Dispose();
            AiDamage = null;
        }
        if (AllArmies != null)
        {
            AllArmies.Dispose();
        }
        if (MyAi != null)
        {
            MyAi.Dispose();
        }
        if (Reel != null)
        {
            Reel.Dispose();
        }
        if (cols1 != null)
        {
            cols1.Dispose();
        }
        if (cols2 != null)
        {
            cols2.Dispose();
        }
        if (KillCounts != null)
        {
            KillCounts.Dispose();
            KillCounts = null;
        }
        if (CountAdd != null)
        {
            CountAdd.Dispose();
            CountAdd = null;
        }
        if (AllAi != null)
        {
            AllAi.Dispose();
            AllAi = null;
        }
        if (AllArmies != null)
        {
            AllArmies.Dispose();
        }
        renderstateres = 0;
        if (AiHalfProps != null)
        {
            AiHalfProps.Release();
            Destroy(AiHalfProps);
        }

        if (aiHalfProps != null)
        {
            aiHalfProps.Release();
            Destroy(aiHalfProps);
        }

        rem = null;

        GenerateColors = false;
        scounter = 0;
        GlobalTotalAi = 0;

        kls = null;
        rem = null;
        KillCountSlot = 0;
        GenerateColors = false;
        SpawnCheckWorld = 0;
        NewArmy = false;         
        scounter = 0;
        GlobalTotalAi = 0;
        SelectionState = 0;
        SelectionHp = 0;
        AttackState = 0;
        AttackStateIndex = 0;
        selectid = 0;
        NoFall = false;
        AvHpIndex = 0;
        lastarmycount = 0;
        LoadedCharacters = null;
        LoadedProjectiles = null;
        AllGpuAi = null;
        GpuArmies = null;
        GpuArmies = null;
        SpawnedAi = null;        
        SpawnCheckWorld = 0;
        NewArmy = false;
    }
}
