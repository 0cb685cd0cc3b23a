/*
 * Serializable weapon record with runtime state for attacking, ammunition and reloading. Attack
 * starts a rechamber that Update ends after attackDuration. ShotFired takes rounds from the
 * magazine and from the ammo variant's quantity. SetReloading starts a reload that Update voices
 * with evenly spaced sounds and FinishReload completes. Ready combines these flags into one firing
 * check, and CopyArmyData can overwrite the stats from an army asset.
 */
using UnityEngine;

[System.Serializable]
public class SimpleWeapon
{
    public string name;
    public bool unlocked;
    [Header("References")]
    public Army armyData;
    public bool copyArmyAttacks;
    [Space(10f)]
    public WeaponHandler handlerPrefab;
    public int soundLibrary;
    public bool ranged;
    public bool canChargeAttack;
    public bool fullAuto;
    public bool useAmmo;
    [HideInInspector]
    public bool reloading;
    [HideInInspector]
    public bool rechambering;
    /// <summary>
    /// Also the rechamber time that must pass between attacks.
    /// </summary>
    public float attackDuration;
    public float attackRange;
    public float attackCooldown;
    public float chargeAttackDuration;
    public int fireAmount;
    public float damageTimeNormalized;
    public int damage;
    public float projSpeed;
    public ProjectileSettings projectile;
    public AmmunitionVariant ammo;
    public float projSpawnHeight;
    public float accuracy;
    public float burstRate;
    public float reloadTimer;
    public float reloadDuration;
    public float rechamberTimer;
    public int currentMagazine;
    public int magazineCapacity;
    /// <summary>
    /// Index of the next reload sound to play.
    /// </summary>
    private int reloadInt;
    public AudioClip[] reloadSounds;
    public AudioSource soundSource;
    public float equipTime = 0.3f;

    /// <summary>
    /// Copies every field except copyArmyAttacks, which starts false; the reloadSounds array is the
    /// same array object as the source's.
    /// </summary>
    public SimpleWeapon(SimpleWeapon reference)
    {
        name = reference.name;
        unlocked = reference.unlocked;
        armyData = reference.armyData;
        handlerPrefab = reference.handlerPrefab;
        soundLibrary = reference.soundLibrary;
        ranged = reference.ranged;
        canChargeAttack = reference.canChargeAttack;
        fullAuto = reference.fullAuto;
        useAmmo = reference.useAmmo;
        reloading = reference.reloading;
        rechambering = reference.rechambering;
        attackDuration = reference.attackDuration;
        attackRange = reference.attackRange;
        attackCooldown = reference.attackCooldown;
        chargeAttackDuration = reference.chargeAttackDuration;
        fireAmount = reference.fireAmount;
        damageTimeNormalized = reference.damageTimeNormalized;
        damage = reference.damage;
        projSpeed = reference.projSpeed;
        projectile = reference.projectile;
        ammo = reference.ammo;
        projSpawnHeight = reference.projSpawnHeight;
        accuracy = reference.accuracy;
        burstRate = reference.burstRate;
        reloadTimer = reference.reloadTimer;
        reloadDuration = reference.reloadDuration;
        rechamberTimer = reference.rechamberTimer;
        equipTime = reference.equipTime;
        currentMagazine = reference.currentMagazine;
        magazineCapacity = reference.magazineCapacity;
        reloadInt = reference.reloadInt;
        reloadSounds = reference.reloadSounds;
        soundSource = reference.soundSource;
    }

    /// <summary>
    /// Clears the request flag first, so it runs once per request even when there is no army data.
    /// </summary>
    public void CopyArmyData()
    {
        copyArmyAttacks = false;
        if (armyData != null)
        {
            soundLibrary = armyData.SoundLibrary;
            // Derived stats: a charge attack only when the charge range beats the normal range;
            // full auto when an attack takes 0.2 s or less (0.15 gives fullAuto with
            // attackDuration 0.15); a cooldown of half the break time, so 2 gives 1.
            canChargeAttack = armyData.ChargeAttackRange > armyData.AttackRange;
            fullAuto = armyData.AttackSpeed <= 0.2f;
            attackDuration = armyData.AttackSpeed;
            attackRange = armyData.AttackRange;
            attackCooldown = armyData.AttackBreakTime * 0.5f;
            chargeAttackDuration = armyData.ChargeAttackSpeed;
            damageTimeNormalized = armyData.DamageTimeNormalize;
            damage = armyData.Damage;
            projSpeed = armyData.ProjectileVelocity;
            // Ranged fields change only when the army has a projectile; otherwise ranged and the
            // projectile settings keep their previous values.
            if (armyData.Projectile != null)
            {
                ranged = true;
                projectile = armyData.Projectile;
                projSpawnHeight = armyData.ProjectileSpawnHeight;
                accuracy = armyData.Accuracy;
                fireAmount = armyData.BurstCount;
                burstRate = armyData.BurstDelay;
            }
        }
    }

    /// <summary>
    /// reloadTimer is read here but never advanced by this class.
    /// </summary>
    public void Update(float deltaTime)
    {
        if (rechambering)
        {
            rechamberTimer += deltaTime;
            if (rechamberTimer >= attackDuration)
                rechambering = false;
        }
        //play each reload sound once its share of the reload time has passed
        if (reloading && reloadTimer / reloadDuration >= (float)reloadInt / (float)reloadSounds.Length && reloadInt < reloadSounds.Length)
        {
            // With N sounds, sound i plays once reloadTimer / reloadDuration reaches i/N: 4 sounds
            // over 2 s play at 0, 0.5, 1 and 1.5 s. At most one sound plays per call, since
            // reloadInt rises by one.
            if (reloadSounds[reloadInt] != null)
                soundSource.PlayOneShot(reloadSounds[reloadInt]);
            reloadInt++;
        }
    }

    /// <summary>
    /// Fires only when Ready; it starts the rechamber but takes no ammunition, which ShotFired does
    /// separately.
    /// </summary>
    public bool Attack()
    {
        if (Ready())
        {
            rechambering = true;
            rechamberTimer = 0f;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The ammo variant's quantity counts loaded rounds too, so both drop together.
    /// </summary>
    public bool ShotFired()
    {
        if (currentMagazine > 0)
        {
            currentMagazine--;
            ammo.quantity--;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Needs just one round left, then subtracts the whole count from both the magazine and the
    /// ammo quantity.
    /// </summary>
    public bool ShotFired(int count)
    {
        if (currentMagazine > 0)
        {
            currentMagazine -= count;
            ammo.quantity -= count;
            return true;
        }
        return false;
    }

    public void SetRechambering()
    {
        rechambering = true;
        rechamberTimer = 0f;
    }

    /// <summary>
    /// Needs ammo in use, no reload already running, room in the magazine and more rounds in total
    /// than are loaded: with 10 of 30 loaded and a quantity of 10, it cannot reload. Sound 0 plays
    /// at once and reloadInt starts at 1, so Update continues from the second sound.
    /// </summary>
    public bool SetReloading()
    {
        if (useAmmo && !reloading && currentMagazine < magazineCapacity && currentMagazine < ammo.quantity)
        {
            reloading = true;
            reloadInt = 1;
            if (reloadSounds != null && reloadSounds.Length != 0 && reloadSounds[0] != null)
                soundSource.PlayOneShot(reloadSounds[0]);
            return true;
        }
        return false;
    }

    /// <summary>
    /// False while rechambering or reloading, or when the weapon uses ammo and the magazine is
    /// empty.
    /// </summary>
    public bool Ready()
    {
        return !rechambering && !reloading && (!useAmmo || currentMagazine > 0);
    }

    /// <summary>
    /// Since quantity includes loaded rounds, the magazine is simply refilled to the smaller of
    /// capacity and quantity: 30 with 45 left, 12 with 12 left.
    /// </summary>
    public void FinishReload()
    {
        reloading = false;
        currentMagazine = Mathf.Min(magazineCapacity, ammo.quantity);
    }
}
