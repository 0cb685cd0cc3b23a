/*
 * Models a weapon as a set of melee and ranged attacks that share cooldown logic through the
 * abstract AttackDetails base. A Weapon copies its attacks from a template, either through the
 * copy constructor or through InitializeFromPrefab. Initialize then flattens them into one attacks
 * array, melee first and then ranged, and builds one AmmoMagazine per distinct ammo type, giving
 * each ranged attack the index of its magazine. Attack(ID) indexes that flattened array, and
 * ranged attacks that use ammo fire only while their magazine holds rounds. Activate restarts the
 * cooldown, and ranged attacks also queue a recoil camera offset. Initialize must run before
 * Attack, because attacks and magazines are null until it does.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Weapon
{
    public string name;

    [Header("References")]
    public Army armyData;
    /// <summary>
    /// CopyArmyData clears this flag.
    /// </summary>
    public bool copyArmyAttacks;
    [Space(10)]
    public bool createCopy;
    [Space(10)]
    public WeaponHandler handlerPrefab;
    /// <summary>
    /// Built by Initialize; each RangedAttack's ammoID indexes into this array.
    /// </summary>
    private AmmoMagazine[] magazines;

    [Header("Attacks")]
    private AttackDetails[] attacks;
    public MeleeAttack[] meleeAttacks;
    public RangedAttack[] rangedAttacks;
    public bool powerAttackAvailable = true;
    public bool normalAttackAvailable = true;

    /// <summary>
    /// HideInInspector hides the field but keeps it serialized, so a stored value still overrides
    /// the default of 2.
    /// </summary>
    [HideInInspector]
    public float weight = 2;
    public float equipTime = 0.3f;

    public Weapon()
    {

    }

    /// <summary>
    /// Builds independent attack objects through their copy constructors, so each copy's cooldown
    /// timers are its own. armyData, copyArmyAttacks and createCopy are not copied, and Initialize
    /// is not called, so attacks stays null until the caller runs Initialize. A null meleeAttacks
    /// or rangedAttacks on the source throws a NullReferenceException.
    /// </summary>
    public Weapon(Weapon weap)
    {
        name = weap.name;

        handlerPrefab = weap.handlerPrefab;

        powerAttackAvailable = weap.powerAttackAvailable;
        normalAttackAvailable = weap.normalAttackAvailable;

        weight = weap.weight;
        equipTime = weap.equipTime;

        meleeAttacks = new MeleeAttack[weap.meleeAttacks.Length];
        for (int i = 0; i < meleeAttacks.Length; i++)
        {
            meleeAttacks[i] = new MeleeAttack(weap.meleeAttacks[i]);
        }

        rangedAttacks = new RangedAttack[weap.rangedAttacks.Length];
        for (int i = 0; i < rangedAttacks.Length; i++)
        {
            rangedAttacks[i] = new RangedAttack(weap.rangedAttacks[i]);
        }
    }

    /// <summary>
    /// Performs the same copy as the copy constructor but into an existing instance, then calls
    /// Initialize, so the weapon is ready for Attack when this returns.
    /// </summary>
    public void InitializeFromPrefab(Weapon weap)
    {
        name = weap.name;

        handlerPrefab = weap.handlerPrefab;

        powerAttackAvailable = weap.powerAttackAvailable;
        normalAttackAvailable = weap.normalAttackAvailable;

        weight = weap.weight;
        equipTime = weap.equipTime;

        meleeAttacks = new MeleeAttack[weap.meleeAttacks.Length];
        for (int i = 0; i < meleeAttacks.Length; i++)
        {
            meleeAttacks[i] = new MeleeAttack(weap.meleeAttacks[i]);
        }

        rangedAttacks = new RangedAttack[weap.rangedAttacks.Length];
        for (int i = 0; i < rangedAttacks.Length; i++)
        {
            rangedAttacks[i] = new RangedAttack(weap.rangedAttacks[i]);
        }

        Initialize();
    }

    /// <summary>
    /// Example: melee [M0] and ranged [R0 using ammo A, R1 using B, R2 using A] give attacks [M0,
    /// R0, R1, R2], ammo IDs R0=0, R1=1, R2=0, and magazines [A, B]. Calling this again rebuilds
    /// both arrays from scratch.
    /// </summary>
    public void Initialize()
    {
        attacks = new AttackDetails[meleeAttacks.Length + rangedAttacks.Length];

        for (int i = 0; i < meleeAttacks.Length; i++)
        {
            attacks[i] = meleeAttacks[i];
        }

        for (int i = 0; i < rangedAttacks.Length; i++)
        {
            // Ranged attacks are offset by the melee count; with two melee attacks,
            // rangedAttacks[0] lands at index 2.
            attacks[meleeAttacks.Length + i] = rangedAttacks[i];
        }

        bool newMag = true;
        List<AmmoMagazine> mags = new List<AmmoMagazine>();

        for (int i = 0; i < attacks.Length; i++)
        {
            // Every ranged attack gets a magazine slot, including those with useAmmo false; those
            // simply never check it in Attack.
            if (attacks[i] is RangedAttack)
            {
                newMag = true;
                for (int j = 0; j < mags.Count; j++)
                {
                    // Attacks with equal ammoType share the first magazine created for that type.
                    if (mags[j].ammoType == ((RangedAttack)attacks[i]).ammoType)
                    {
                        attacks[i].SetAmmoID(j);
                        newMag = false;
                        break;
                    }
                }

                if (newMag)
                {
                    // The new magazine's index is the list count before Add, so IDs run 0, 1, 2 in
                    // order of first appearance.
                    attacks[i].SetAmmoID(mags.Count);
                    mags.Add(new AmmoMagazine(((RangedAttack)attacks[i]).ammoType));
                }
            }
        }

        // New AmmoMagazine objects have currentMagazine at the int default of 0, so after each
        // Initialize, attacks that use ammo cannot fire until something sets that count.
        magazines = mags.ToArray();
    }

    public void Attack(int ID)
    {
        // IDs at or past the end of attacks are ignored. Because && short-circuits, Ready is not
        // evaluated for them.
        if (ID < attacks.Length && attacks[ID].Ready())
        {
            int magazineID = 0;

            // Melee attacks report false with index 0 and activate without a magazine check;
            // ranged attacks report useAmmo and their assigned index.
            if (attacks[ID].NeedAmmo(out magazineID))
            {
                if (magazines[magazineID].currentMagazine > 0)
                {
                    attacks[ID].Activate();
                }
            }
            else
            {
                attacks[ID].Activate();
            }
        }
    }

    //Manually do this if you update the armyData
    public void CopyArmyData()
    {
        copyArmyAttacks = false;

        if (armyData != null)
        {

        }
    }
}

[System.Serializable]
public abstract class AttackDetails
{
    public GameObject attackEffect;

    public SoundEffect[] attackSoundEffects;
    public SoundEffect[] fleshHitSoundEffects;
    public SoundEffect[] armorHitSoundEffects;

    /// <summary>
    /// Starts at 0 in a new instance, so a freshly copied attack is ready at once. It can go
    /// slightly negative, which Ready treats the same as zero.
    /// </summary>
    private float cooldownTimer;
    public float defaultCooldown;

    public AnimationClip attackAnimation;
    private Animation anim;
    public float animReadyRatio;

    public int damage = 10;
    public float headshotMultiplier = 2;

    /// <summary>
    /// Returns whether this attack draws from a magazine, with the magazine's index in the owning
    /// Weapon written to ammoID.
    /// </summary>
    public abstract bool NeedAmmo(out int ammoID);
    public abstract void SetAmmoID(int ammoID);

    public virtual void Update(float deltaTime, bool crouch)
    {
        if(cooldownTimer > 0)
        {
            cooldownTimer -= deltaTime;
        }
    }

    public virtual bool Ready()
    {
        if(cooldownTimer > 0)
        {
            return false;
        }
        return true;
    }
    public virtual void Activate()
    {
        cooldownTimer = defaultCooldown;
    }
}

[System.Serializable]
public class MeleeAttack : AttackDetails
{
    public float meleeRange = 1.5f;

    /// <summary>
    /// Copies each value field. The effect, animation and sound arrays are assigned by reference,
    /// so the copy shares them with its template.
    /// </summary>
    public MeleeAttack(MeleeAttack att)
    {
        meleeRange = att.meleeRange;

        attackEffect = att.attackEffect;

        attackSoundEffects = att.attackSoundEffects;
        fleshHitSoundEffects = att.fleshHitSoundEffects;
        armorHitSoundEffects = att.armorHitSoundEffects;

        damage = att.damage;
        headshotMultiplier = att.headshotMultiplier;

        defaultCooldown = att.defaultCooldown;

        attackAnimation = att.attackAnimation;
        animReadyRatio = att.animReadyRatio;
    }

    /// <summary>
    /// Behaves like an as-cast: it returns null for a null argument or any non-MeleeAttack object.
    /// </summary>
    public static MeleeAttack Parse(object o)
    {
        if (o == null)
        {
            return null;
        }
        try
        {
            if (o is MeleeAttack)
            {
                return (MeleeAttack)o;
            }
        }
        catch
        {
            return null;
        }
        return null;
    }

    /// <summary>
    /// Reports no ammo, so Weapon.Attack activates a melee attack without looking at any magazine.
    /// </summary>
    public override bool NeedAmmo(out int ammoID)
    {
        ammoID = 0;
        return false;
    }

    public override void SetAmmoID(int ammoID)
    {
        
    }
}

[System.Serializable]
public class RangedAttack : AttackDetails
{
    [Header("Ranged Weapon Parameters")]
    [Tooltip("If this is false, the attack will not use ammo \nand will not reference ammo stats")]
    public bool useAmmo;
    public AmmoType ammoType;
    /// <summary>
    /// Index into the owning Weapon's magazines, assigned by Weapon.Initialize.
    /// </summary>
    private int ammoID;

    public ProjectilePhysics projectilePhysics;
    public float projectileVelocity;

    private Renderer[] projectileRenderers;

    [HideInInspector]
    public bool reloading;
    [HideInInspector]
    public bool rechambering;

    [Tooltip("Automatic, semi-automatic, bolt action")]
    public ReceiverType fireTypes;
    private float rechamberTimer;
    [Tooltip("If this is true, it will use the fireRate number, \nif it is false, it will use the rechamberDuration number \nUse the rechamber number for bolt-action weapons, \nand fireRate for others")]
    public bool useFireRate = true;
    public float fireRate = 500;
    [Tooltip("Rounds per minute of the weapon, \nthe inverse of this number is the rechamber \nduration in minutes")]
    public float rechamberDuration = 1.5f;

    [Header("Accuracy")]
    private float currentAccuracy = 0;
    [Tooltip("Only needed if fireType is burst")]
    public float burstFireCount = 0;

    public float hipAccuracy = 1;
    public float aimAccuracy = 0.1f;
    public float moveHipAccuracy = 2;
    public float moveAimAccuracy = 0.2f;
    public float worstAccuracy = 5;
    public float hipBloom = 0.1f;
    public float aimBloom = 0.05f;

    [Header("Recoil")]

    public float verticalRecoil = 0.3f;
    [Tooltip("Tolerance is a +/- change on the recoil, \nso at default values, vertical recoil is 0.25 to 0.35")]
    public float verticalTolerance = 0.05f;
    public float horizontalRecoil = 0.0f;
    [Tooltip("Tolerance is a +/- change on the recoil, \nso at default values, horizontal recoil is -0.1 to 0.1")]
    public float horizontalTolerance = 0.05f;
    [Tooltip("Also used for aiming bloom reduction")]
    public float recoilReduction = 10;

    /// <summary>
    /// Rolled recoil for this attack: x is verticalRecoil ± verticalTolerance and y is
    /// horizontalRecoil ± horizontalTolerance. With the defaults, x falls between 0.25 and 0.35 and
    /// y between -0.05 and 0.05.
    /// </summary>
    private Vector3 recoilMult;

    public RangedAttack(RangedAttack att)
    {
        ammoType = att.ammoType;
        projectilePhysics = att.projectilePhysics;
        projectileVelocity = att.projectileVelocity;

        useAmmo = att.useAmmo;
        fireTypes = att.fireTypes;
        useFireRate = att.useFireRate;
        fireRate = att.fireRate;
        rechamberDuration = att.rechamberDuration;
        burstFireCount = att.burstFireCount;

        hipAccuracy = att.hipAccuracy;
        aimAccuracy = att.aimAccuracy;
        moveHipAccuracy = att.moveHipAccuracy;
        moveAimAccuracy = att.moveAimAccuracy;
        worstAccuracy = att.worstAccuracy;
        hipBloom = att.hipBloom;
        aimBloom = att.aimBloom;

        verticalRecoil = att.verticalRecoil;
        verticalTolerance = att.verticalTolerance;
        horizontalRecoil = att.horizontalRecoil;
        horizontalTolerance = att.horizontalTolerance;
        recoilReduction = att.recoilReduction;

        // Random.value lies in [0, 1], so Random.value * 2 - 1 lies in [-1, 1]. The roll happens
        // once here, so every shot from this copy reuses the same recoil unless it is exactly
        // zero.
        recoilMult = new Vector3(verticalRecoil + (verticalTolerance * ((Random.value * 2) - 1)), horizontalRecoil + (horizontalTolerance * ((Random.value * 2) - 1)), 0);

        attackEffect = att.attackEffect;

        attackSoundEffects = att.attackSoundEffects;
        fleshHitSoundEffects = att.fleshHitSoundEffects;
        armorHitSoundEffects = att.armorHitSoundEffects;

        damage = att.damage;
        headshotMultiplier = att.headshotMultiplier;

        defaultCooldown = att.defaultCooldown;

        attackAnimation = att.attackAnimation;
        animReadyRatio = att.animReadyRatio;
    }

    public override void Update(float deltaTime, bool crouch)
    {
        base.Update(deltaTime, crouch);

        CheckAccuracy(deltaTime, crouch);
    }

    /// <summary>
    /// Reloading or rechambering block the attack before the base cooldown is even checked.
    /// </summary>
    public override bool Ready()
    {
        if(reloading || rechambering)
        {
            return false;
        }
        return base.Ready();
    }

    /// <summary>
    /// The cooldown is started before the shot, so Ready is already false by the time the recoil is
    /// queued.
    /// </summary>
    public override void Activate()
    {
        base.Activate();

        FireShot();
    }

    void FireShot()
    {
        // Rolls the recoil here if it is still the zero vector, so a shot never queues a
        // zero-magnitude offset from an unset value.
        if (recoilMult == Vector3.zero)
        {
            recoilMult = new Vector3(verticalRecoil + (verticalTolerance * ((Random.value * 2) - 1)), horizontalRecoil + (horizontalTolerance * ((Random.value * 2) - 1)), 0);
        }
        // Uses the recoil curve on all three axes and recoilMult as the offset. The duration is
        // rechamberDuration capped at 0.2, so 1.5 gives 0.2 and 0.1 gives 0.1.
        ExamplePlayer.CamOffsetManager.AddAddCamOffset(ExamplePlayer.CamOffsetManager.NewCameraOffset(new Curve3D() { curveX = ExamplePlayer.CamOffsetManager.curves.recoil, curveY = ExamplePlayer.CamOffsetManager.curves.recoil, curveZ = ExamplePlayer.CamOffsetManager.curves.recoil }, false, true, Mathf.Min(rechamberDuration, 0.2f), recoilMult), true, false);

        ApplyBloom();
    }

    private void ApplyBloom()
    {
    }

    void CheckAccuracy(float deltaTime, bool crouch)
    {

    }

    /// <summary>
    /// Behaves like an as-cast: it returns null for a null argument or any non-RangedAttack object.
    /// </summary>
    public static RangedAttack Parse(object o)
    {
        if (o == null)
        {
            return null;
        }
        try
        {
            if (o is RangedAttack)
            {
                return (RangedAttack)o;
            }
        }
        catch
        {
            return null;
        }
        return null;
    }

    /// <summary>
    /// When useAmmo is false, Attack skips the magazine check even though Initialize gave this
    /// attack a magazine index.
    /// </summary>
    public override bool NeedAmmo(out int ammoID)
    {
        ammoID = this.ammoID;
        return useAmmo;
    }

    public override void SetAmmoID(int ammoID)
    {
        this.ammoID = ammoID;
    }
}

/// <summary>
/// One instance per distinct ammo type in a Weapon. Only ammoType is set on construction, and every
/// other field starts at its default.
/// </summary>
public class AmmoMagazine
{
    public AmmoType ammoType;
    public AmmunitionVariant currentVariant;
    private float reloadDuration;
    private float reloadTimer;
    public float shortReloadDuration;
    public float longReloadDuration;

    [Tooltip("Number of shots before it needs to reload")]
    public int magazineSize;
    public int currentMagazine;

    public AmmoMagazine(AmmoType type)
    {
        ammoType = type;
    }
}
