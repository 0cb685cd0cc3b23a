/*
 * Turns attack requests into shots for one unit. An Initialize overload copies stats from an army
 * or from one weapon, and CombatCameraUpdate supplies the aim ray. StartAttack arms one attack and
 * Attack uses it up. Ranged attacks raycast from the camera, add random camera recoil, fire a
 * projectile (possibly a magazine-limited burst) and grow the bloom; melee casts a ray through
 * ThreadManager.
 */
using UnityEngine;

public class CombatController : MonoBehaviour
{
    private Army myArmy;
    private SimpleWeapon weapon;
    private ProjectileSettings projectile;

    private Transform headTransform;
    private Vector3 characterForward;
    private Vector3 camPosition;
    private Vector3 camForward;
    private LayerMask attackLayers;

    private bool ranged, attacking;
    private int myID, team, damage, fireAmount;
    private float range, projSpeed, projSpawnHeight, accuracy, burstRate, horizontalRecoil, scopeRatio;
    private Vector3 recoilMult;

    /// <summary>
    /// Spread that ApplyBloom raises after each ranged shot; the fields below are its per-stance
    /// baselines, increments and cap.
    /// </summary>
    private float currentAccuracy = 0.1f;
    private float hipAccuracy = 1f;
    private float aimAccuracy = 0.1f;
    private float moveHipAccuracy = 2f;
    private float moveAimAccuracy = 0.2f;
    private float worstAccuracy = 5f;
    private float hipBloom = 0.1f;
    private float aimBloom = 0.05f;
    private float verticalRecoil = -.7f;
    private float verticalTolerance = 0.2f;
    private float horizontalTolerance = 0.2f;

    /// <summary>
    /// Unlike the weapon overload, this records team and unit ID, which melee casts and projectiles
    /// carry; ranged stats are copied only when the army has a projectile.
    /// </summary>
    public void Initialize(Transform headTransform, Army army, int unitID, LayerMask attLayers)
    {
        myArmy = army;
        this.headTransform = headTransform;
        damage = myArmy.Damage;
        range = myArmy.AttackRange;
        projSpeed = myArmy.ProjectileVelocity;
        team = myArmy.Team;
        myID = unitID;
        attackLayers = attLayers;

        if (myArmy.Projectile != null)
        {
            ranged = true;
            projectile = myArmy.Projectile;
            projSpawnHeight = myArmy.ProjectileSpawnHeight;
            accuracy = myArmy.Accuracy;
            fireAmount = myArmy.BurstCount;
            burstRate = myArmy.BurstDelay;
        }
    }

    /// <summary>
    /// Leaves team and myID as they were, and keeps weapon so Attack can cap bursts by its magazine
    /// and report shots.
    /// </summary>
    public void Initialize(SimpleWeapon weap)
    {
        weapon = weap;
        damage = weap.damage;
        range = weap.attackRange;
        projSpeed = weap.projSpeed;

        ranged = weap.projectile != null;
        if (ranged)
        {
            projectile = weap.projectile;
            projSpawnHeight = weap.projSpawnHeight;
            accuracy = weap.accuracy;
            fireAmount = weap.fireAmount;
            burstRate = weap.burstRate;
        }
    }

    public void CombatUpdate(Vector3 forward)
    {
        characterForward = forward;
    }

    /// <summary>
    /// Should be current before Attack, because the ranged aim raycast starts here.
    /// </summary>
    public void CombatCameraUpdate(Vector3 camPos, Vector3 camForward)
    {
        camPosition = camPos;
        this.camForward = camForward;
    }

    public void StartAttack()
    {
        attacking = true;
    }

    /// <summary>
    /// Does nothing unless StartAttack ran since the last call, because the flag is cleared on
    /// entry, so each StartAttack yields at most one attack.
    /// </summary>
    public void Attack(Vector3 attackDirection, float moveSpeed, bool scope)
    {
        if (attacking)
        {
            attacking = false;
            if (ranged)
            {
                //Actual attack direction based on raycast.
                Vector3 projDirection;
                RaycastHit hit;
                // Aims from the spawn point at whatever the camera centre hits within 100 units,
                // so the shot converges on the crosshair; with no hit, camForward is used as is.
                if (Physics.Raycast(camPosition, camForward, out hit, 100f, attackLayers))
                {
                    projDirection = Vector3.Normalize(hit.point - (transform.position + Vector3.up * projSpawnHeight));
                }
                else
                {
                    projDirection = camForward;
                }

                //Set recoil.
                recoilMult = new Vector3(verticalRecoil + verticalTolerance * (Random.value * 2 - 1), horizontalRecoil + horizontalTolerance * (Random.value * 2 - 1), 0);

                // recoilMult is a vertical kick of -0.7 plus or minus 0.2 (so -0.9 to -0.5) and
                // horizontalRecoil plus or minus 0.2, since Random.value * 2 - 1 spans -1 to 1.
                ExamplePlayer.CamOffsetManager.AddAddCamOffset(ExamplePlayer.CamOffsetManager.NewCameraOffset(new Curve3D { curveX = ExamplePlayer.CamOffsetManager.curves.recoil, curveY = ExamplePlayer.CamOffsetManager.curves.recoil }, false, true, 0.1f, recoilMult), true, false);

                //Shoot projectile.
                float projAccuracy = accuracy + 0.7f * scopeRatio *(100 - accuracy);

                // projAccuracy moves accuracy 70% of the way to 100 at full scope: 60 with
                // scopeRatio 1 gives 60 + 0.7 * 40 = 88, and scopeRatio 0 keeps 60. A zero
                // burstRate fires all fireAmount projectiles in one call but reports one shot.
                if (burstRate == 0)
                {
                    projectile.FireProjectileCpu(transform.position + Vector3.up * projSpawnHeight, projDirection, damage, projSpeed, projAccuracy, fireAmount, burstRate, myID);

                    if (weapon != null)
                    {
                        weapon.ShotFired(1);
                    }
                }

                else
                {
                    int fireCount = fireAmount;
                    
                    // Ammo-using weapons cap a burst at the rounds left: fireAmount 3 with 2 in
                    // the magazine fires and reports 2.
                    if (weapon != null && weapon.useAmmo && fireCount > 1)
                    {
                        fireCount = Mathf.Min(fireCount, weapon.currentMagazine);
                    }

                    projectile.FireProjectileCpu(transform.position + Vector3.up * projSpawnHeight, projDirection, damage, projSpeed, projAccuracy, fireCount, burstRate, myID);

                    if (weapon != null)
                    {
                        weapon.ShotFired(fireCount);
                    }
                }

                ApplyBloom(moveSpeed, scope);
            }

            else
            {
                // Melee casts from one unit above the unit's origin. The splash flag is only set
                // when the army-based Initialize has set myArmy.
                ThreadManager.GpuRayCastGlobal(transform.position + Vector3.up, attackDirection, range, damage, team); 
                if (myArmy != null)
                {
                    myArmy.PlayerSplash = true;
                }
            }
        }
    }

    public void Scope(float ratio)
    {
        scopeRatio = ratio;
    }

    /// <summary>
    /// Each shot adds the stance's bloom but never leaves spread below that stance's baseline plus
    /// bloom: standing hip fire from 0.1 gives max(0.2, 1.1) = 1.1, and the next shot gives
    /// max(1.2, 1.1) = 1.2.
    /// </summary>
    private void ApplyBloom(float moveSpeed, bool scope)
    {
        //Apply bloom
        if (scope)
        {
            if (moveSpeed > 0)
            {
                currentAccuracy = Mathf.Max(currentAccuracy + aimBloom, moveAimAccuracy + aimBloom);
            }
            else
            {
                currentAccuracy = Mathf.Max(currentAccuracy + aimBloom, aimAccuracy + aimBloom);
            }
        }
        else
        {
            if (moveSpeed > 0)
            {
                currentAccuracy = Mathf.Max(currentAccuracy + hipBloom, moveHipAccuracy + hipBloom);
            }

            else
            {
                currentAccuracy = Mathf.Max(currentAccuracy + hipBloom, hipAccuracy + hipBloom);
            }
        }

        // However many shots stack, spread stops at 5.
        currentAccuracy = Mathf.Min(currentAccuracy, worstAccuracy);
    }
}
