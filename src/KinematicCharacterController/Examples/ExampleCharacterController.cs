/*
 * Drives a player-controlled unit built on KinematicCharacterMotor: movement, facing, knockback,
 * death, melee or ranged attacks, weapon switching and reload timing. SetInputs fills the move and
 * look vectors and per-frame flags such as scopeBlock and the jump request. StandardUpdate,
 * stepped by Time.deltaTime, then advances the scope, attack, state, death and weapon timers and
 * picks animations. The motor's UpdateRotation, UpdateVelocity and AfterCharacterUpdate read the
 * same fields and CurrentCharacterState to move the body. PossessUnit must run first, because it
 * sets the camera, combat controller, animator and IK references that later calls use without null
 * checks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace KinematicCharacterController.Examples
{
    /// <summary>
    /// UpdateRotation, UpdateVelocity and AfterCharacterUpdate all branch on CurrentCharacterState.
    /// StandardUpdate ends the timed states Attack and ChargeAttack when stateTimer reaches
    /// stateDuration. UpdateVelocity leaves Ragdoll once the external physics force clears. Dead is
    /// entered from StandardUpdate or UpdateVelocity after health runs out.
    /// </summary>
    public class ExampleCharacterController : BaseCharacterController
    {
    
        [Header("Stable Movement")]
        public float MaxStableMoveSpeed = 10f;
        /// <summary>
        /// Rate for the exponential blend 1 - exp(-k * dt) toward the target velocity on stable
        /// ground. With 15 and dt = 1/60, each step closes about 22% of the remaining gap.
        /// </summary>
        public float StableMovementSharpness = 15f;
        /// <summary>
        /// Exponential turning rate. UpdateRotation doubles it when camDistRatio is above zero and
        /// uses a tenth of it for vehicle heading, so a value of 10 gives 20 and 1 respectively.
        /// </summary>
        public float OrientationSharpness = 10f;
        /// <summary>
        /// Exponential rate at which vehicleUp follows the ground normal in UpdateRotation. It is
        /// only used when vehicle is set.
        /// </summary>
        private float vehicleOrientationSharpness = 4f;
        /// <summary>
        /// Read only by the player SetInputs overload. TowardsCamera makes the look vector the
        /// camera's planar direction. TowardsMovement makes it the normalized move vector, which is
        /// zero when there is no input.
        /// </summary>
        public OrientationMethod OrientationMethod;
    
        [Header("Air Movement")]
        public float AirAccelerationSpeed = 5f;
        /// <summary>
        /// Airborne velocity is divided by (1 + Drag * dt) each step; 0.1 at dt 0.02 removes about
        /// 0.2% per step.
        /// </summary>
        public float Drag = 0.1f;
        [Header("Jumping")]
        public bool AllowJumpingWhenSliding;
        public float JumpSpeed = 10f;
        /// <summary>
        /// How long a jump pressed slightly early stays pending. AfterCharacterUpdate drops the
        /// request once _timeSinceJumpRequested exceeds this value.
        /// </summary>
        public float JumpPreGroundingGraceTime;
        /// <summary>
        /// Window after losing valid ground during which a jump is still accepted, measured by
        /// _timeSinceLastAbleToJump.
        /// </summary>
        public float JumpPostGroundingGraceTime;
        [Header("Misc")]
        public List<Collider> IgnoredColliders = new List<Collider>();
        /// <summary>
        /// When set, every state's rotation is finally tilted so the character's up points against
        /// Gravity.
        /// </summary>
        public bool OrientTowardsGravity;
        /// <summary>
        /// Added as Gravity * dt whenever the character is airborne. It also defines the plane for
        /// air control and, negated, the up target for OrientTowardsGravity.
        /// </summary>
        public Vector3 Gravity = new Vector3(0, -30f, 0);
        /// <summary>
        /// Scaled to half height on crouch and back to 1 on a successful uncrouch, mirroring the
        /// capsule change.
        /// </summary>
        public Transform MeshRoot;
        /// <summary>
        /// Origin of every attack direction: the aim point minus this position, normalized. The aim
        /// point is the camera position pushed attack range along the ground-tangent camera
        /// forward. Also handed to CombatController.Initialize.
        /// </summary>
        public Transform CameraFollowPoint;
        /// <summary>
        /// Name of the animation last requested for the full body, written by Animate when setBody
        /// is true. It is compared before each Animate call, so a running clip is only retimed, not
        /// restarted. Setting it to Null forces the next request to replay.
        /// </summary>
        public CharacterAnimState bodyAnim;
        /// <summary>
        /// Same bookkeeping for the torso. Leaving an attack state resets it to Null, so the
        /// following attack's torsoAnim checks pass.
        /// </summary>
        public CharacterAnimState torsoAnim;
        /// <summary>
        /// Handles returned by the animator for the current body and torso clips. Speed is adjusted
        /// on them in place, and ReturnAnimationState swaps in refreshed handles with the same
        /// stateID.
        /// </summary>
        private BGAnimationState bodyState;
        private BGAnimationState torsoState;
    
        // State
        public CharacterState CurrentCharacterState { get; private set; }
    
        /// <summary>
        /// Overlap buffer for the uncrouch test. Only the hit count is used, so eight slots are
        /// enough to detect an obstruction.
        /// </summary>
        private Collider[] _probedColliders = new Collider[8];
        private Vector3 _moveInputVector;
        private Vector3 _lookInputVector;
        private bool _jumpRequested = false;
        private bool _jumpConsumed = false;
        private bool _jumpedThisFrame = false;
        /// <summary>
        /// Starts at infinity so no request counts as recent before the first jump press.
        /// </summary>
        private float _timeSinceJumpRequested = Mathf.Infinity;
        private float _timeSinceLastAbleToJump = 0f;
        /// <summary>
        /// Velocity queued by AddVelocity. The Default branch of UpdateVelocity adds it once and
        /// then zeroes it; while in Ragdoll it keeps accumulating until Default is reached.
        /// </summary>
        private Vector3 _internalVelocityAdd = Vector3.zero;
        /// <summary>
        /// Crouch intent from input versus the actual capsule state. They differ while an uncrouch
        /// is blocked, and AfterCharacterUpdate retries each step.
        /// </summary>
        private bool _shouldBeCrouching = false;
        private bool _isCrouching = false;
        private Vector3 lastInnerNormal = Vector3.zero;
        private Vector3 lastOuterNormal = Vector3.zero;
        private ExampleCharacterCamera camera;
        private CharacterAnimator myAnimator;
        private CombatController myCombatController;
        private IKTest myIK;
        private AnimationManager animManager;
        private Inventory inventory;
        /// <summary>
        /// Weapon from the inventory. When null, every timing, range and sound value comes from the
        /// Army stats stored in this class instead.
        /// </summary>
        [System.NonSerialized] public SimpleWeapon currentWeapon;
        /// <summary>
        /// Spawned weapon instances in each hand. Having either one enables the scope-related
        /// movement and facing rules. EquipWeapon destroys both before spawning new ones.
        /// </summary>
        private WeaponHandler weapObjectRight;
        private WeaponHandler weapObjectLeft;
        /// <summary>
        /// Renderers that LateUpdate switches on and off to show bursts. They come from the weapon
        /// handlers or, when no weapon object exists, from matching skinned meshes of a mesh LOD.
        /// </summary>
        private Renderer[] muzzleFlash;
        /// <summary>
        /// True when the army has a projectile. It enables IK scoping and the
        /// reload-during-cooldown branch, and turns off the default swing sound.
        /// </summary>
        private bool ranged;
        private bool fullAuto;
        private bool canChargeAttack;
        private bool canStrafeAttack;
        private bool canStrafe;
        private bool canBackstep;
        private bool sameIdle;
        private bool playSound;
        private bool hasMuzzleFlash;
        private bool doMuzzleFlash;
        private bool useDefaultAttackSound;
        private bool gettingUp;
        /// <summary>
        /// Set from CharacterRenderer3.FourLegs. It switches steering to hull-relative input,
        /// slope-following body tilt and a separately aimed turret.
        /// </summary>
        [HideInInspector] public bool vehicle;
        private bool reloading;
        private bool otherReloading;
        /// <summary>
        /// Direction in which lowerArmsTimer moves: true lowers the arms toward lowerArmsDuration,
        /// false raises them back toward zero. Attacking with a weapon needs the arms fully up.
        /// </summary>
        private bool lowerArms;
        /// <summary>
        /// Pending swap to nextWeaponID. The swap happens once the arms are fully lowered, and the
        /// flag clears when the new weapon's arms are fully raised.
        /// </summary>
        private bool changeWeapon;
        private bool hasAimAnim;
        /// <summary>
        /// From PlayerCameraSettings.AttackWaitIsReload. When set, a ranged Attack state ending in
        /// StandardUpdate lowers the arms for the cooldown, shown as a reload.
        /// </summary>
        private bool reloadDuringCooldown;
        private Transform turret;
        /// <summary>
        /// Attack sounds, ammo clicks and the weapon's own sounds share attackSource; cheers use a
        /// separate source so they do not cut off attacks.
        /// </summary>
        private AudioSource attackSource;
        private AudioSource cheerSource;
        private AudioClip defaultAttackSound;
        /// <summary>
        /// Index into ExamplePlayer.threadManager.AllSoundLibraries. Every use first checks it
        /// against the array length and stays silent when it is out of range.
        /// </summary>
        private int soundLibrary;
        private System.Random rnd;
        private int fireAmount;
        /// <summary>
        /// Flashes shown so far in the current burst, plus the indices of the equipped and the
        /// pending inventory weapon.
        /// </summary>
        private int muzzFlashCounter, weaponID, nextWeaponID;
        /// <summary>
        /// Placeholder speeds. ApplyUnitStats replaces all three with the army's speeds times 1.2.
        /// MaxStableMoveSpeed is compared with runSpeed to tell whether the character is sprinting.
        /// </summary>
        private float jogSpeed = 10f;
        private float runSpeed = 10f;
        private float walkSpeed = 10f;
        private float awareRange;
        /// <summary>
        /// Pause after an attack, set to half of the army's AttackBreakTime. It gates attacks and,
        /// for cooldown reloads, marks the time by which the arms must be back up.
        /// </summary>
        private float attackCooldown;
        private float chargeAttackDuration = 1f;
        private float attackDuration = 1f;
        private float moveAxisForward;
        /// <summary>
        /// Crossfade used when starting attacks. It is also subtracted when a timed state ends, so
        /// the state's overrun carries into Default's stateTimer.
        /// </summary>
        private float crossfadeTime = 0.2f;
        private float defaultCrossfadeTime = 0.2f;
        private float chargeAttackMoveRatio = 0.7f;
        /// <summary>
        /// Time spent in the current timed action and its length. StandardUpdate returns Attack and
        /// ChargeAttack to Default when stateTimer reaches stateDuration; get-up uses the same
        /// pair.
        /// </summary>
        private float stateTimer;
        private float stateDuration;
        /// <summary>
        /// Fraction of the attack length at which damage is dealt. With attackDuration 1 and 0.4
        /// here, StandardUpdate starts issuing the attack 0.4 s after attackTimer was reset. It
        /// also splits ChargeAttack into a running phase and a braking phase.
        /// </summary>
        private float damageTimeNormalized;
        /// <summary>
        /// Margin added to walk and jog speeds when classifying motion. A character moving exactly
        /// at jog speed therefore still counts as jogging, not running.
        /// </summary>
        private float speedTolerance = 0.01f;
        /// <summary>
        /// Seconds after the last attack during which the combat idle is preferred. Attack resets
        /// inCombatTimer, and HandleMovementAnimation advances it.
        /// </summary>
        private float inCombatDuration = 5f;
        private float inCombatTimer;
        private float cheerTimer;
        private float cheerCooldown = 1f;
        /// <summary>
        /// Seconds between flashes within a burst. Zero means one flash per attack, because
        /// LateUpdate stops after the first.
        /// </summary>
        private float burstDelay;
        private float muzzFlashTimer;
        private float flashTimer;
        /// <summary>
        /// How long each flash stays visible before LateUpdate hides it.
        /// </summary>
        private float flashDuration = 0.01f;
        private float cheerPitchAdd = 1f;
        /// <summary>
        /// Seconds since the current attack began. It drives damage timing, reload gating and the
        /// sprint lockout, and ApplyUnitStats preloads it so the first attack is allowed at once.
        /// </summary>
        private float attackTimer;
        private float vehicleTurnSpeed;
        private float turretTurnSpeed = 3f;
        private float swingVolume = 0.4f;
        private float tumbleSpeed = 8f;
        private float maxTumbleAnimSpeed = 1.5f;
        /// <summary>
        /// Arm-lowering progress: 0 means arms up, lowerArmsDuration means fully lowered. The ratio
        /// timer/duration goes to both IK and animator.
        /// </summary>
        private float lowerArmsTimer = 0f;
        private float lowerArmsDuration = 0.3f;
        private float defaultLowerArmsDuration = 0.3f;
        /// <summary>
        /// Ramps between 0 and scopeDuration. StandardUpdate turns it into a 0-to-1 ratio, so 0.2 s
        /// of steady scoping reaches full zoom.
        /// </summary>
        private float scopeTimer;
        private float scopeDuration = 0.2f;
        /// <summary>
        /// Set by ScopeBlock or Block during the frame and cleared partway through StandardUpdate.
        /// A scope or block must therefore be requested again every frame to persist.
        /// </summary>
        private bool scopeBlock;
        /// <summary>
        /// dead is set once health runs out. fullDead follows after deadDuration and switches
        /// ragdoll and knockback velocity into a stop-and-settle mode.
        /// </summary>
        private bool dead, fullDead;
        private float deadTimer;
        private float deadDuration = 0.2f;
        private float idleDurationMult;
        /// <summary>
        /// Turret rotation relative to the avatar, captured at possession. It is reapplied after
        /// the turret's look rotation so the model keeps its authored offset.
        /// </summary>
        private Quaternion turretRotation;
        public AudioClip ammoClick;
        /// <summary>
        /// Camera data pushed by CombatCameraUpdate, used to compute the aim point for attacks and
        /// for Attack-state facing.
        /// </summary>
        private Vector3 camPosition;
        private Vector3 camForward;
        private float attackRange;
        /// <summary>
        /// Camera ratio from CombatCameraUpdate. Above zero, the character faces the camera and the
        /// scoping rules apply. At zero, backstepping and sprinting backwards are allowed.
        /// </summary>
        private float camDistRatio;
        /// <summary>
        /// Force from the previous motor step. An unchanged vertical component below 1 is treated
        /// as a sustained push, so gravity is allowed to act on vertical speed.
        /// </summary>
        private Vector3 previousPhysicsForce = Vector3.zero;
        /// <summary>
        /// Smoothed ground normal, used as the vehicle's up for body tilt and for the turret's
        /// plane.
        /// </summary>
        [HideInInspector] public Vector3 vehicleUp;
        /// <summary>
        /// Turret aim direction, kept in the plane perpendicular to vehicleUp.
        /// </summary>
        [HideInInspector] public Vector3 turretForward;

        /// <summary>
        /// TransitionToState fires OnStateExit for whatever value the property started with, then
        /// OnStateEnter(Default). While currentWeapon is null, that Default entry does nothing.
        /// </summary>
        void Start()
        {
            rnd = new System.Random();
            TransitionToState(CharacterState.Default);
        }

        /// <summary>
        /// Handles movement state transitions and enter/exit callbacks
        /// </summary>
        public void TransitionToState(CharacterState newState)
        {
            switch (newState)
            {
                
                case CharacterState.Default:
                    break;
                case CharacterState.ChargeAttack:
                    break;
                case CharacterState.Attack:
                    break;
                case CharacterState.Ragdoll:
                    break;
            }
            
            // Exit runs before the state changes and enter runs after, so each callback receives
            // the other state as an argument. A transition to the same state still runs both
            // callbacks, which Attack relies on to restart an attack.
            CharacterState tmpInitialState = CurrentCharacterState;
            OnStateExit(tmpInitialState, newState);
            CurrentCharacterState = newState;
            OnStateEnter(newState, tmpInitialState);
        }

        /// <summary>
        /// Event when entering a state
        /// </summary>
        public void OnStateEnter(CharacterState state, CharacterState fromState)
        {
            switch (state)
            {
                case CharacterState.Default:
                    // Entering Default with an empty magazine, once the attack animation is over,
                    // starts a reload straight away through the same SetReloading check that
                    // Attack and Reload use.
                    if (currentWeapon != null)
                    {
                        if (currentWeapon.currentMagazine <= 0 && attackTimer >= currentWeapon.attackDuration)
                        {
                            if (currentWeapon.SetReloading())
                            {
                                StartReloading();
                            }
                        }
                    }
                    break;
                case CharacterState.ChargeAttack:
                    // Both attack states notify the combat controller on entry. Strafe-attacking
                    // units stay in Default and notify from Attack instead.
                    myCombatController.StartAttack();
                    break;
                case CharacterState.Attack:
                    myCombatController.StartAttack();
                    break;
                case CharacterState.Ragdoll:
                    // In ragdoll the camera is forced to third person. The flags differ from the
                    // death lock, and the get-up branch in StandardUpdate or a vehicle's ragdoll
                    // exit releases it.
                    camera.LockThirdPerson(true, true);

                    break;
                case CharacterState.Dead:
                    // Grounding is re-enabled because LaunchDude turned it off, which lets a body
                    // that dies in the air settle. The death clip plays on both body and torso,
                    // and the camera stays locked.
                    Motor.allowGrounding = true;
                    bodyState = Animate(0, CharacterAnimState.Death, 1, crossfadeTime, false, true, true);
                    camera.LockThirdPerson(true, false);
                    myIK.Death();
                    break;
            }
        }

        /// <summary>
        /// Event when exiting a state
        /// </summary>
        public void OnStateExit(CharacterState state, CharacterState toState)
        {
            switch (state)
            {
                
                case CharacterState.ChargeAttack:
                    // Clearing torsoAnim lets the next attack animation pass the torsoAnim !=
                    // Attack checks in Attack.
                    torsoAnim = CharacterAnimState.Null;
                    break;
                case CharacterState.Attack:
                    torsoAnim = CharacterAnimState.Null;
                    break;
                case CharacterState.Ragdoll:
                    // Recovering on foot starts a 1.2 s get-up, and the camera stays locked until
                    // StandardUpdate sees stateTimer reach stateDuration. Vehicles skip the get-up
                    // and unlock at once; a transition to Dead leaves the lock in place.
                    if (toState != CharacterState.Dead && !vehicle)
                    {
                        gettingUp = true;
                            stateTimer = 0f;
                            stateDuration = 1.2f;
                            bodyState = Animate(0, CharacterAnimState.GetUp, 1.5f, crossfadeTime, false, true, true);
                    }
                    else if (toState != CharacterState.Dead)
                    {
                        camera.LockThirdPerson(false, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// This is called every frame by ExamplePlayer in order to tell the character what its inputs are
        /// </summary>
        public void SetInputs(ref PlayerCharacterInputs inputs)
        {
            // The raw forward axis is kept because facing, vehicle steering and Sprint read its
            // sign separately from the clamped vector.
            moveAxisForward = inputs.MoveAxisForward;
            // ClampMagnitude caps diagonals: input (1, 0, 1), of length 1.414, becomes (0.707, 0,
            // 0.707). Partial stick values below length 1 pass through unchanged.
            Vector3 moveInputVector = Vector3.ClampMagnitude(new Vector3(inputs.MoveAxisRight, 0f, inputs.MoveAxisForward), 1f);
            // Clamp input
            // Calculate camera direction and rotation on the character plane
            Vector3 cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.forward, Motor.CharacterUp).normalized;
            // A camera looking straight along the character's up projects to zero, so the camera's
            // own up vector supplies the planar heading instead.
            if (cameraPlanarDirection.sqrMagnitude == 0f)
            {
                cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.up, Motor.CharacterUp).normalized;
            }
            Quaternion cameraPlanarRotation = Quaternion.LookRotation(cameraPlanarDirection, Motor.CharacterUp);

            // For vehicles, input is rotated by the hull's current heading, so forward means along
            // the hull whatever the camera does. The look direction is taken on the vehicleUp
            // plane for the turret.
            if (vehicle)
            {
                cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.forward, vehicleUp).normalized;
                
                _moveInputVector = Quaternion.LookRotation(Motor.CharacterForward, Motor.CharacterUp) * moveInputVector;
            }
            else
            {
                _moveInputVector = cameraPlanarRotation * moveInputVector;
            }

            switch (OrientationMethod)
            {
                case OrientationMethod.TowardsCamera:
                    // The look vector is the camera's flattened direction here, which makes
                    // scoping, strafing and turret aiming follow the camera.
                    _lookInputVector = cameraPlanarDirection;
                    break;
                case OrientationMethod.TowardsMovement:
                    _lookInputVector = _moveInputVector.normalized;
                    break;
            }
            
            //check is scoping is allowed, then scope if player is
            if (!inputs.canScope && camDistRatio > 0f)
            {
                if (weapObjectRight != null || weapObjectLeft != null)
                {
                    if (!canStrafeAttack)
                    {
                        inputs.scopeBlock = false;
                    }
                }
            }
            // Scoping is refused while dead, ragdolled, reloading or switching weapons.
            if (inputs.scopeBlock && CurrentCharacterState is not CharacterState.Dead and not CharacterState.Ragdoll && !reloading && !changeWeapon)
            {
                ScopeBlock();
            }
            bool moveBlocked = false;
            // A non-strafe-attack unit holding a weapon stands still while scoped with
            // camDistRatio above zero. Speed is forced to 0 and the sprint logic is skipped.
            if (weapObjectRight != null || weapObjectLeft != null)
            {
                if (scopeBlock && !canStrafeAttack && camDistRatio > 0f)
                {
                    MaxStableMoveSpeed = 0f;
                    moveBlocked = true;
                }
            }
            
            //sprint
            if (!moveBlocked)
            {
                if (inputs.sprintDown && (!inputs.scopeBlock || reloading))
                {
                    Sprint();
                }
                else if (inputs.scopeBlock && MaxStableMoveSpeed == runSpeed)
                {
                    Jog();
                }
                else if (inputs.sprintUp)
                {
                    Jog();
                }
                else if (!scopeBlock && MaxStableMoveSpeed == 0f)
                {
                    Jog();
                }
            }

            //cheer
            if (inputs.cheer && cheerTimer >= cheerCooldown)
            {
                // The timer is reset here and advanced in LateUpdate, which limits cheers to one
                // per cheerCooldown seconds.
                cheerTimer = 0f;
                PlayCheerSound();
            }
            
            // Jump and crouch input is only taken in Default. Presses during attacks, ragdoll or
            // death are dropped, not queued.
            switch (CurrentCharacterState)
            {
                case CharacterState.Default:
                    {

                        // Jumping input
                        if (inputs.JumpDown)
                        {
                            // Recording the request with a fresh timer lets UpdateVelocity honour
                            // a jump pressed just before landing, within
                            // JumpPreGroundingGraceTime.
                            _timeSinceJumpRequested = 0f;
                            _jumpRequested = true;
                        }
                
                
                        // Crouching input
                        if (inputs.CrouchDown)
                        {
                            _shouldBeCrouching = true;
                    
                            if (!_isCrouching)
                            {
                                _isCrouching = true;
                                // Radius 0.5, height 1 and offset 0.5 keep the capsule's base on
                                // the ground while halving its height. The tall capsule returns
                                // only after AfterCharacterUpdate finds room.
                                Motor.SetCapsuleDimensions(0.5f, 1f, 0.5f);
                                MeshRoot.localScale = new Vector3(1f, 0.5f, 1f);
                            }

                            Walk();
                        }
                        else if (inputs.CrouchUp)
                        {
                            // Only the intent is cleared here; the capsule grows back in
                            // AfterCharacterUpdate if the overlap test passes.
                            _shouldBeCrouching = false;
                            Jog();
                        }
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Frame logic outside the motor cycle, stepped with Time.deltaTime, so it expects one call
        /// per frame. The order matters: scope ratio, damage timing, timed-state timeout, death,
        /// clearing scopeBlock, weapon reload and arm lowering, then animation selection and the
        /// animator update.
        /// </summary>
        public void StandardUpdate()
        {
            //Scope
            float deltaTimeLocal = Time.deltaTime;
            attackTimer += deltaTimeLocal;
            // Scope is only held below jog speed plus tolerance. Ranged units with a weapon and
            // camDistRatio above zero must also be nearly stationary unless they can
            // strafe-attack; otherwise the timer winds back down. With scopeDuration 0.2 and dt
            // 0.05, full zoom takes four frames.
            if (scopeBlock && Motor.Velocity.magnitude < jogSpeed + speedTolerance)
            {
                if (ranged && (weapObjectRight != null || weapObjectLeft != null) && camDistRatio > 0){
                    if (canStrafeAttack)
                    {
                        if (scopeTimer < scopeDuration)
                        {
                            scopeTimer = Mathf.Min(scopeDuration, scopeTimer + deltaTimeLocal);
                        }
                    }
                    else if (Motor.Velocity.magnitude < speedTolerance)
                    {
                        if (scopeTimer < scopeDuration)
                        {
                            scopeTimer = Mathf.Min(scopeDuration, scopeTimer + deltaTimeLocal);
                        }
                    }
                    else if (scopeTimer > 0)
                    {
                        scopeTimer = Mathf.Max(0, scopeTimer - deltaTimeLocal);
                    }
                    
                }
                else if (scopeTimer < scopeDuration)
                {
                    scopeTimer = Mathf.Min(scopeDuration, scopeTimer + deltaTimeLocal);
                }
            }
            else if (scopeTimer > 0)
            {
                scopeTimer = Mathf.Max(0, scopeTimer - deltaTimeLocal);
            }
            // This 0-to-1 ratio goes to the camera and the combat controller. IK only bends for
            // ranged units, and the animator only gets the ratio when IK has a scope target from a
            // spawned weapon.
            float normalizedScope = scopeTimer / scopeDuration;
            camera.Scope(normalizedScope);
            myCombatController.Scope(normalizedScope);
            if (ranged)
            {
                myIK.Scope(normalizedScope);
            }
            if (myIK.HasScopeTarget())
            {
                myAnimator.SetScopeRatio(normalizedScope);
            }
            else
            {
                myAnimator.SetScopeRatio(0f);
            }
            
            //damage
            if (currentWeapon != null)
            {
                switch (CurrentCharacterState)
                {
                    case CharacterState.Ragdoll:
                        break;
                    case CharacterState.Dead:
                        break;
                    case CharacterState.Default:
                        if (canStrafeAttack && attackTimer / currentWeapon.attackDuration >= currentWeapon.damageTimeNormalized)
                        {
                            PlayAttackStuff();
                            myCombatController.Attack(Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * currentWeapon.attackRange - CameraFollowPoint.position), Motor.Velocity.magnitude, scopeBlock);
                        }
                        break;
                    case CharacterState.ChargeAttack:
                        if (attackTimer / currentWeapon.attackDuration >= currentWeapon.damageTimeNormalized)
                        {
                            PlayAttackStuff();
                            myCombatController.Attack(Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * currentWeapon.attackRange - CameraFollowPoint.position), Motor.Velocity.magnitude, scopeBlock);
                        }
                        break;
                    case CharacterState.Attack:
                        if (attackTimer / currentWeapon.attackDuration >= currentWeapon.damageTimeNormalized)
                        {
                            PlayAttackStuff();
                            myCombatController.Attack(Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * currentWeapon.attackRange - CameraFollowPoint.position), Motor.Velocity.magnitude, scopeBlock);
                        }
                        break;
                }
            }else
            {
                // Same damage timing, using the army's attackDuration, damageTimeNormalized and
                // attackRange when no inventory weapon is equipped.
                switch (CurrentCharacterState)
                {
                    case CharacterState.Ragdoll:
                        break;
                    case CharacterState.Dead:
                        break;
                    case CharacterState.Default:
                        if (canStrafeAttack && attackTimer / attackDuration >= damageTimeNormalized)
                        {
                            PlayAttackStuff();
                            myCombatController.Attack(Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * attackRange - CameraFollowPoint.position), Motor.Velocity.magnitude, scopeBlock);
                        }
                        break;
                    case CharacterState.ChargeAttack:
                        if (attackTimer / attackDuration >= damageTimeNormalized)
                        {
                            PlayAttackStuff();
                            myCombatController.Attack(Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * attackRange - CameraFollowPoint.position), Motor.Velocity.magnitude, scopeBlock);
                        }
                        break;
                    case CharacterState.Attack:
                        if (attackTimer / attackDuration >= damageTimeNormalized)
                        {
                            PlayAttackStuff();
                            myCombatController.Attack(Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * attackRange - CameraFollowPoint.position), Motor.Velocity.magnitude, scopeBlock);
                        }
                        break;
                }
            }
            
            // Timed states end here. stateTimer is reduced by stateDuration minus crossfadeTime
            // instead of being zeroed: with duration 1, crossfade 0.2 and stateTimer 1.03, it
            // becomes 0.23, so Default starts as if the crossfade had already elapsed.
            if (!(CurrentCharacterState is CharacterState.Dead or CharacterState.Ragdoll or CharacterState.Default) && stateTimer >= stateDuration)
            {
                // Ranged units with reloadDuringCooldown start an arm-lowering reload when an
                // Attack state ends. The no-weapon branch further down raises the arms again by
                // the end of attackCooldown.
                if (ranged && CurrentCharacterState == CharacterState.Attack && reloadDuringCooldown)
                {
                    reloading = true;
                    lowerArms = true;
                    lowerArmsTimer = 0;
                    lowerArmsDuration = defaultLowerArmsDuration;
                }
                
                stateTimer -= stateDuration - crossfadeTime;
                TransitionToState(CharacterState.Default);
            }
            // The timer advances after the timeout check, so a state ends on the first frame its
            // accumulated time reaches its duration.
            stateTimer += deltaTimeLocal;

            // Get-up finishes when its 1.2 s stateDuration elapses. Only then is the camera
            // released and gettingUp cleared, which resumes movement and turning.
            if (gettingUp && stateTimer >= stateDuration)
            {
                camera.LockThirdPerson(false, true);
                gettingUp = false;
            }

            // Health is read from the externally controlled unit each frame; CharacterDeath only
            // takes effect the first time.
            if (ThirdPersoncam.ControledAi.Health <= 0)
            {
                CharacterDeath();
            }
            if (dead)
            {
                deadTimer += deltaTimeLocal;

                // After deadDuration the body is fullDead. It enters Dead at once unless it is
                // ragdolling; a ragdolling body waits until it is slower than 5 and touching
                // ground, so a launched body finishes its flight first.
                if (deadTimer >= deadDuration)
                {
                    fullDead = true;

                    if (CurrentCharacterState != CharacterState.Ragdoll || (Motor.Velocity.magnitude < 5f && Motor.GroundingStatus.FoundAnyGround))
                    {
                        if (CurrentCharacterState != CharacterState.Dead)
                        {
                            TransitionToState(CharacterState.Dead);
                        }
                    }
                }
            }

            // Cleared after each use, so the next SetInputs or Block call must set it again; one
            // missed frame drops the scope.
            scopeBlock = false;
            
            if (currentWeapon != null)
            {
                // Weapon timers only run in Default, so a reload pauses during attacks, ragdoll
                // and death.
                if (CurrentCharacterState == CharacterState.Default)
                {
                    currentWeapon.Update(deltaTimeLocal);
                    // An empty magazine retries Reload every frame; Reload itself waits until the
                    // arms are up and the attack animation has finished.
                    if (currentWeapon.currentMagazine <= 0)
                    {
                        Reload();
                    }

                    if (reloading)
                    {
                        currentWeapon.reloadTimer += deltaTimeLocal;
                        // When the reload time is up, the weapon refills and the arms snap to
                        // raised unless a weapon switch is pending, whose lowering has to
                        // continue.
                        if (currentWeapon.reloadTimer >= currentWeapon.reloadDuration)
                        {
                            reloading = false;
                            currentWeapon.FinishReload();
                            if (!changeWeapon)
                            {
                                lowerArms = false;
                                lowerArmsTimer = 0f;
                                SetLowerArmsRatio(0f);

                            }
                        }
                        else if (!changeWeapon && currentWeapon.reloadTimer >= currentWeapon.reloadDuration - lowerArmsDuration)
                        {
                            // During the last lowerArmsDuration seconds of a reload the arms start
                            // rising, timed to finish with the reload. With reloadDuration 2 and
                            // lowerArmsDuration 0.3, the rise starts at 1.7 s and lasts the
                            // remaining time.
                            SetLowerArms(false, Mathf.Min(lowerArmsDuration, currentWeapon.reloadDuration - currentWeapon.reloadTimer));
                        }
                    }
                    
                    // While lowering, the timer climbs to lowerArmsDuration. A pending switch
                    // equips nextWeaponID at full lowering, and EquipWeapon flips lowerArms to
                    // false so the swap fires only once.
                    if (lowerArms)
                    {
                        if (lowerArmsTimer < lowerArmsDuration)
                        {
                            lowerArmsTimer = Mathf.Min(lowerArmsTimer + deltaTimeLocal, lowerArmsDuration);
                            SetLowerArmsRatio(lowerArmsTimer / lowerArmsDuration);
                            if (changeWeapon)
                            {
                                if (lowerArmsTimer >= lowerArmsDuration)
                                {
                                    EquipWeapon(nextWeaponID);
                                }                            
                            }
                        }
                        else if (changeWeapon)
                        {
                            EquipWeapon(nextWeaponID);
                        }
                    }else if (lowerArmsTimer > 0)
                    {
                        // Raising winds the timer back to zero. changeWeapon stays set until the
                        // new weapon is fully up, which keeps scoping refused and keeps reload
                        // completion from forcing the arms up.
                        lowerArmsTimer = Mathf.Max(lowerArmsTimer - deltaTimeLocal, 0f);
                        SetLowerArmsRatio(lowerArmsTimer / lowerArmsDuration);
                        if (changeWeapon)
                        {
                            changeWeapon = lowerArmsTimer > 0f;
                        }
                    }
                }
            }else if (ranged && reloading)
            {
                // Cooldown reload for units without an inventory weapon: lower fully, hold until
                // within lowerArmsDuration of attackCooldown, then raise. Setting lowerArmsTimer
                // to attackCooldown - stateTimer makes the rise end at the cooldown; cooldown 1
                // with stateTimer 0.75 leaves a 0.25 s rise. When the timer reaches zero,
                // reloading ends.
                if (lowerArms)
                {
                    if (lowerArmsTimer < lowerArmsDuration)
                    {
                        lowerArmsTimer = Mathf.Min(lowerArmsTimer + deltaTimeLocal, lowerArmsDuration);
                        SetLowerArmsRatio(lowerArmsTimer / lowerArmsDuration);
                    }
                    else if (stateTimer > attackCooldown - lowerArmsDuration)
                    {
                        lowerArms = false;
                        lowerArmsTimer = attackCooldown - stateTimer;
                    }
                }else if (lowerArmsTimer > 0)
                {
                    lowerArmsTimer = Mathf.Max(lowerArmsTimer - deltaTimeLocal, 0f);
                    SetLowerArmsRatio(lowerArmsTimer / lowerArmsDuration);
                }
                else
                {
                    reloading = false;
                }
            }

            // Animation is chosen after every state change of the frame, so it reflects this
            // frame's state and the motor's current velocity.
            HandleMovementAnimation(deltaTimeLocal);
            
            myAnimator.StandardUpdate(deltaTimeLocal);
        }

        /// <summary>
        /// This is called every frame by AI in order to tell the character what its inputs are
        /// </summary>
        public void SetInputs(ref AICharacterInputs inputs)
        {
            // AI input is already in world space, so this path does no camera projection, speed
            // changes, scoping or jump handling.
            _moveInputVector = inputs.MoveVector;
            _lookInputVector = inputs.LookVector;
        }

        /// <summary>
        /// The motor calls this before each update; nothing needs preparing here.
        /// </summary>
        public override void BeforeCharacterUpdate(float deltaTime)
        {
        }

        /// <summary>
        /// (Called by KinematicCharacterMotor during its update cycle)
        /// This is where the character's rotation is set
        /// </summary>
        public override void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
        {
            Vector3 targetDirection;
            // Vehicle tilt is applied to the avatar only. vehicleUp eases toward the ground
            // normal, and the IK root is rotated from world up to it, while the motor's rotation
            // keeps the capsule upright.
            if (vehicle)
            {
                vehicleUp = Vector3.Slerp(vehicleUp,
                    Motor.GroundingStatus.GroundNormal, 1f - Mathf.Exp(-vehicleOrientationSharpness * deltaTime));
                vehicleUp = vehicleUp.normalized;
                myIK.transform.rotation = Quaternion.FromToRotation(Vector3.up, vehicleUp) * currentRotation;
            }
            // Stays zero unless a vehicle branch below sets it. The turret block reads it to carry
            // the turret along with the hull's turn.
            Vector3 nextTurretForward = Vector3.zero;
            switch (CurrentCharacterState)
            {
                case CharacterState.Default:
                    {
                        // No turning happens during get-up or when the sharpness is zero.
                        if (OrientationSharpness > 0f && !gettingUp)
                        {
                            // The vehicle target is the move vector times the sign of the forward
                            // axis, so reversing does not spin the hull round and steering inverts
                            // as when backing a car. Mathf.Sign(0) is 1, so pure sideways input
                            // turns toward that side. At a tenth of the rate, sharpness 10 at 60
                            // fps closes about 1.7% of the angle per frame.
                            if (vehicle)
                            {
                                // Smoothly interpolate from current to target look direction
                                targetDirection = Vector3.Slerp(Motor.CharacterForward,
                                    _moveInputVector * Mathf.Sign(moveAxisForward),
                                    1f - Mathf.Exp(-OrientationSharpness * 0.1f * deltaTime));
                                nextTurretForward = targetDirection.normalized;

                                // Set the current rotation (which will be used by the KinematicCharacterMotor)
                                currentRotation = Quaternion.LookRotation(nextTurretForward, Motor.CharacterUp);
                            }else if (camDistRatio > 0f)
                            {
                                // With camDistRatio above zero the body tracks the look direction
                                // at double rate. If it still trails by more than the 0.866 dot
                                // threshold, it is rebuilt as 0.866 of the look vector plus 0.5 of
                                // the unit perpendicular. Since 0.866² + 0.5² ≈ 1, the result is
                                // nearly unit length and sits on the threshold, which caps how far
                                // the body lags.
                                targetDirection = Vector3.Slerp(Motor.CharacterForward,
                                _lookInputVector,
                                1f - Mathf.Exp(-OrientationSharpness * 2f * deltaTime));
                                Vector3 smtd = targetDirection.normalized;
                                if (Vector3.Dot(smtd, _lookInputVector) < 0.866f)
                                {
                                    Vector3 r = _lookInputVector * 0.866f;
                                    targetDirection = (smtd - _lookInputVector * Vector3.Dot(smtd, _lookInputVector));
                                    smtd = Vector3.Normalize(r + targetDirection.normalized * 0.5f);
                                } 
                                currentRotation = Quaternion.LookRotation(smtd, Motor.CharacterUp);
                            }
                            else if (_moveInputVector != Vector3.zero)
                            {
                                // Facing while moving with camDistRatio at zero: pure sideways
                                // input with strafe animations faces the look direction. Backwards
                                // input at run speed turns toward the movement, and backwards
                                // input with a backstep animation faces away from it, so the
                                // character walks backwards. Anything else faces the movement.
                                Vector3 frz;
                                if (moveAxisForward == 0 && canStrafe)
                                {
                                    targetDirection = Vector3.Slerp(Motor.CharacterForward,
                                        _lookInputVector,
                                        1f - Mathf.Exp(-OrientationSharpness * deltaTime));
                                    frz = targetDirection.normalized;
                                }else if (moveAxisForward < 0 && MaxStableMoveSpeed == runSpeed) {
                                    targetDirection = Vector3.Slerp(Motor.CharacterForward,
                                        _moveInputVector,
                                        1f - Mathf.Exp(-OrientationSharpness * deltaTime));
                                    frz = targetDirection.normalized;
                                }else if (moveAxisForward < 0 && canBackstep && camDistRatio == 0f)
                                {
                                    targetDirection = Vector3.Slerp(Motor.CharacterForward,
                                        -_moveInputVector,
                                        1f - Mathf.Exp(-OrientationSharpness * deltaTime));
                                    frz = targetDirection.normalized;
                                }
                                else
                                {
                                    targetDirection = Vector3.Slerp(Motor.CharacterForward,
                                        _moveInputVector,
                                        1f - Mathf.Exp(-OrientationSharpness * deltaTime));
                                    frz = targetDirection.normalized;
                                }
                                currentRotation = Quaternion.LookRotation(frz, Motor.CharacterUp);
                            }else if (stateTimer < defaultCrossfadeTime)
                            {
                                // Standing still, the body turns toward the look direction only
                                // while stateTimer is below defaultCrossfadeTime, then holds its
                                // heading.
                                targetDirection = Vector3.Slerp(Motor.CharacterForward,
                                _lookInputVector,
                                1f - Mathf.Exp(-OrientationSharpness * deltaTime));
                                Vector3 smtd = targetDirection.normalized;
                                currentRotation = Quaternion.LookRotation(smtd, Motor.CharacterUp);
                            }
                        }

                        if (OrientTowardsGravity)
                        {
                            // Rotate from current up to invert gravity
                            currentRotation = Quaternion.FromToRotation(currentRotation * Vector3.up, -Gravity) * currentRotation;
                        }

                        break;
                    }
                case CharacterState.ChargeAttack:
                    {
                        // A charge turns toward the look direction only while there is move input;
                        // without input the heading is kept.
                        if (_moveInputVector != Vector3.zero && OrientationSharpness > 0f)
                        {
                            // Smoothly interpolate from current to target look direction
                            targetDirection = Vector3.Slerp(Motor.CharacterForward,
                                _lookInputVector,
                                1f - Mathf.Exp(-OrientationSharpness * deltaTime));
                            Vector3 smtd = targetDirection.normalized;

                            // Set the current rotation (which will be used by the KinematicCharacterMotor)
                            currentRotation = Quaternion.LookRotation(smtd, Motor.CharacterUp);
                        }

                        if (OrientTowardsGravity)
                        {
                            // Rotate from current up to invert gravity
                            currentRotation = Quaternion.FromToRotation(currentRotation * Vector3.up, -Gravity) * currentRotation;
                        }
                        break;
                    }
                case CharacterState.Attack:
                {
                    // Attack facing mirrors Default for vehicles and for camDistRatio above zero.
                    // Otherwise the body turns toward the same aim point that sets the damage
                    // direction.
                    if (vehicle)
                    {
                        // Smoothly interpolate from current to target look direction
                        targetDirection = Vector3.Slerp(Motor.CharacterForward,
                            _moveInputVector * Mathf.Sign(moveAxisForward),
                            1f - Mathf.Exp(-OrientationSharpness * 0.1f * deltaTime));
                        nextTurretForward = targetDirection.normalized;

                        // Set the current rotation (which will be used by the KinematicCharacterMotor)
                        currentRotation = Quaternion.LookRotation(nextTurretForward, Motor.CharacterUp);
                    }else if (camDistRatio > 0f)
                    {
                        targetDirection = Vector3.Slerp(Motor.CharacterForward,
                            _lookInputVector,
                            1f - Mathf.Exp(-OrientationSharpness * 2f * deltaTime));
                        Vector3 smtd = targetDirection.normalized;
                        if (Vector3.Dot(smtd, _lookInputVector) < 0.866f)
                        {
                            Vector3 r = _lookInputVector * 0.866f;
                            targetDirection = (smtd - _lookInputVector * Vector3.Dot(smtd, _lookInputVector));
                            smtd = Vector3.Normalize(r + targetDirection.normalized * 0.5f);
                        }

                        currentRotation = Quaternion.LookRotation(smtd, Motor.CharacterUp);
                    }else if (_lookInputVector != Vector3.zero && OrientationSharpness > 0f)
                    {
                        targetDirection = Vector3.Slerp(Motor.CharacterForward,
                        Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * attackRange - CameraFollowPoint.position),
                        1f - Mathf.Exp(-OrientationSharpness * deltaTime));
                    Vector3 smtd = targetDirection.normalized;
                    currentRotation = Quaternion.LookRotation(smtd, Motor.CharacterUp);
                    }

                    if (OrientTowardsGravity)
                    {
                        // Rotate from current up to invert gravity
                        currentRotation = Quaternion.FromToRotation(currentRotation * Vector3.up, -Gravity) * currentRotation;
                    }

                    break;
                }
                case CharacterState.Ragdoll:
                {
                    // In ragdoll a vehicle keeps steering. A body on foot faces its horizontal
                    // travel only when faster than tumbleSpeed; otherwise it keeps its heading.
                    if (vehicle)
                    {
                        targetDirection = Vector3.Slerp(Motor.CharacterForward,
                                    _moveInputVector * Mathf.Sign(moveAxisForward),
                                    1f - Mathf.Exp(-OrientationSharpness * 0.1f * deltaTime));
                        nextTurretForward = targetDirection.normalized;

                        // Set the current rotation (which will be used by the KinematicCharacterMotor)
                        currentRotation = Quaternion.LookRotation(nextTurretForward, Motor.CharacterUp);
                    }else
                    {
                        if (new Vector2(Motor.Velocity.x, Motor.Velocity.z).magnitude > tumbleSpeed)
                        {
                           Vector3 currentUp = (Motor.CharacterForward); 
                           targetDirection = new Vector3(Motor.Velocity.x, 0f, Motor.Velocity.z); 
                           targetDirection = Vector3.Slerp(currentUp, targetDirection.normalized, 1f - Mathf.Exp(-OrientationSharpness * deltaTime)); 
                           Vector3 smoothedGravityDir = targetDirection.normalized; 
                           currentRotation = Quaternion.LookRotation(smoothedGravityDir, Motor.CharacterUp); 
                        }
                    }
                    break;
                }
            }
            // The turret updates once the hull rotation is known. turretForward is first turned by
            // the hull's turn this step, flattened onto the vehicleUp plane by the double cross
            // product, and that change is passed to the camera. It then turns toward the flattened
            // look vector by at most turretTurnSpeed * dt * 60 degrees, about 3 per frame at 60
            // fps, signed by the cross product along vehicleUp.
            if (vehicle && CurrentCharacterState != CharacterState.Ragdoll)
            {
                Vector3 oldDir = turretForward;
                turretForward = Vector3.Cross(vehicleUp, Vector3.Cross(Quaternion.FromToRotation(Motor.CharacterForward, nextTurretForward) * turretForward, vehicleUp)).normalized;
                camera.VehicleTurn(Quaternion.FromToRotation(oldDir, turretForward));
                targetDirection = Vector3.Cross(vehicleUp, Vector3.Cross(_lookInputVector, vehicleUp)).normalized;
                Vector3 targetTurretDirection = targetDirection.normalized;
                Quaternion tempQ = Quaternion.Euler((vehicleUp) * Mathf.Min((turretTurnSpeed * deltaTime * 60f), Vector3.Angle(turretForward, targetTurretDirection)) * Mathf.Sign(Vector3.Dot(vehicleUp, Vector3.Cross(turretForward, targetTurretDirection))));
                turretForward = tempQ * turretForward;
                // The stored turretRotation offset is applied after the look rotation, so the
                // turret model keeps its authored pose relative to the aim.
                turret.rotation = Quaternion.LookRotation(turretForward, vehicleUp) * turretRotation;
                
            }
            // Publishes the final facing to Army.AiCompute under "cpuplayerdir" on every motor
            // step.
            Army.AiCompute.SetVector("cpuplayerdir", currentRotation * Vector3.forward);

        }
        
        /// <summary>
        /// (Called by KinematicCharacterMotor during its update cycle)
        /// This is where the character's velocity is set
        /// </summary>
        public override void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {

            // Knockback strength is the horizontal force plus a fifth of the vertical force. A
            // force of (4, 10, 3) gives 5 + 2 = 7, above the launch threshold of 6 used below.
            float knockbackDist = new Vector2(ThirdPersoncam.ControledAi.PhysicsForce.x, ThirdPersoncam.ControledAi.PhysicsForce.z).magnitude;
            knockbackDist += Mathf.Abs(ThirdPersoncam.ControledAi.PhysicsForce.y * 0.2f);

            if (CurrentCharacterState == CharacterState.Ragdoll)
            {
                // A dead ragdoll brakes to a stop on stable ground, brakes more slowly at rate 1
                // on unstable ground, and falls with gravity and drag in the air.
                if (fullDead)
                {
                    Vector3 targetMovementVelocity = Vector3.zero;
                    if (Motor.GroundingStatus.IsStableOnGround)
                    {
                        OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                
                        // Smoothly interpolate from current to target velocity
                        currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
                    }
                    else if (Motor.GroundingStatus.FoundAnyGround)
                    {
                        OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                        currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-1f * deltaTime));
                    }
                    else
                    {
                        currentVelocity += Gravity * deltaTime;
                        currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                    }
                }
                else if (ThirdPersoncam.ControledAi.PhysicsForce == Vector3.zero)
                {
                    // Once the external force is gone the ragdoll ends and grounding is allowed
                    // again. The state becomes Dead if health is gone, otherwise Default, whose
                    // exit from Ragdoll starts the get-up in OnStateExit.
                    Motor.allowGrounding = true;
                    if (ThirdPersoncam.ControledAi.Health <= 0)
                    {
                        if (CurrentCharacterState != CharacterState.Dead)
                        {
                            TransitionToState(CharacterState.Dead);
                        }
                    }
                    else
                    {
                        TransitionToState(CharacterState.Default);
                    }
                    
                }else if (ThirdPersoncam.ControledAi.PhysicsForce.y == previousPhysicsForce.y && ThirdPersoncam.ControledAi.PhysicsForce.y < 1f)
                {
                    // A force whose vertical part is unchanged and below 1 counts as a sustained
                    // horizontal push. Horizontal velocity is set to it, vertical velocity keeps
                    // gaining gravity, and the result is bent along the ground when touching any.
                    currentVelocity = new Vector3(ThirdPersoncam.ControledAi.PhysicsForce.x, (currentVelocity.y + (Gravity.y * deltaTime)), ThirdPersoncam.ControledAi.PhysicsForce.z);
                    if (Motor.GroundingStatus.FoundAnyGround)
                    {
                        OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                    }
                }else
                {
                    // A new or strong vertical force replaces the velocity outright, which is what
                    // throws the body.
                    currentVelocity = ThirdPersoncam.ControledAi.PhysicsForce;
                }
                
            }else if (knockbackDist > 6f)
            {
                // Only a character standing on stable ground is launched. After a launch the state
                // is Ragdoll, which the switch further down has no case for, so the velocity set
                // here stands for this step.
                if (Motor.GroundingStatus.IsStableOnGround && CurrentCharacterState != CharacterState.Dead)
                {
                    LaunchDude(new Vector2(ThirdPersoncam.ControledAi.PhysicsForce.x, ThirdPersoncam.ControledAi.PhysicsForce.z).magnitude);
                }

                // Same fullDead braking and force rules as the ragdoll branch, applied to a strong
                // knockback outside ragdoll.
                if (fullDead)
                {
                    Vector3 targetMovementVelocity = Vector3.zero;
                    if (Motor.GroundingStatus.IsStableOnGround)
                    {
                        OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                
                        // Smoothly interpolate from current to target velocity
                        currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
                    }
                    else if (Motor.GroundingStatus.FoundAnyGround)
                    {
                        OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                        currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-1f * deltaTime));
                    }
                    else
                    {
                        currentVelocity += Gravity * deltaTime;
                        currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                    }
                }
                else if (ThirdPersoncam.ControledAi.PhysicsForce.y == previousPhysicsForce.y && ThirdPersoncam.ControledAi.PhysicsForce.y < 1f)
                {
                    currentVelocity = new Vector3(ThirdPersoncam.ControledAi.PhysicsForce.x, (currentVelocity.y + (Gravity.y * deltaTime)), ThirdPersoncam.ControledAi.PhysicsForce.z);
                    if (Motor.GroundingStatus.FoundAnyGround)
                    {
                        OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                    }
                }else
                {
                    currentVelocity = ThirdPersoncam.ControledAi.PhysicsForce;
                }
            }

            // Stored after both comparisons, so the next step can tell a sustained force from a
            // new one.
            previousPhysicsForce = ThirdPersoncam.ControledAi.PhysicsForce;

            switch (CurrentCharacterState)
            {
                case CharacterState.Default:
                    {
                        // Ground movement
                        Vector3 targetMovementVelocity = Vector3.zero;
                        if (Motor.GroundingStatus.IsStableOnGround)
                        {
                            // While getting up the target stays zero, so the character brakes in
                            // place.
                            if (!gettingUp)
                            {
                                OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                                // Vehicles drive only along the hull: forward projected onto the
                                // ground plane, scaled by the forward axis (negative values
                                // reverse) and by max speed. Sideways input only steers.
                                if (vehicle)
                                {
                                    // Reorient velocity on slope
                                    targetMovementVelocity = Vector3.Normalize(Motor.CharacterForward - effectiveGroundNormal* Vector3.Dot(Motor.CharacterForward, effectiveGroundNormal)) * moveAxisForward * MaxStableMoveSpeed;
                                }else
                                {
                                    // Cross(move, up) is horizontal and perpendicular to the
                                    // input; crossing the ground normal with it lays the input
                                    // direction along the slope. The input magnitude is then
                                    // reapplied, so half stick gives half speed.
                                    Vector3 tempCross = Vector3.Cross(_moveInputVector, Motor.CharacterUp);
                                    // Reorient velocity on slope
                                    targetMovementVelocity = Vector3.Cross(effectiveGroundNormal, tempCross).normalized * _moveInputVector.magnitude * MaxStableMoveSpeed;
                                }
                            }
                            

                            // Smoothly interpolate from current to target velocity
                            currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
                        }
                        else
                        {
                            // Add move input
                            if (_moveInputVector.sqrMagnitude > 0f)
                            {
                                // Air-control target. Only its part perpendicular to gravity is
                                // approached, at AirAccelerationSpeed per second of the remaining
                                // gap.
                                targetMovementVelocity = _moveInputVector * MaxStableMoveSpeed;

                                // Prevent climbing on un-stable slopes with air movement
                                if (Motor.GroundingStatus.FoundAnyGround)
                                {
                                    // The obstruction normal is the ground normal flattened
                                    // against the character's up. Removing that component from the
                                    // target stops air input from pushing into an unstable slope.
                                    Vector3 perpenticularObstructionNormal = Vector3.Cross(Vector3.Cross(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal), Motor.CharacterUp).normalized;
                                    targetMovementVelocity = Vector3.ProjectOnPlane(targetMovementVelocity, perpenticularObstructionNormal);
                                }

                                Vector3 velocityDiff = Vector3.ProjectOnPlane(targetMovementVelocity - currentVelocity, Gravity);
                                currentVelocity += velocityDiff * AirAccelerationSpeed * deltaTime;
                            }

                            // Gravity
                            currentVelocity += Gravity * deltaTime;

                            // Drag
                            currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                        }

                        // Handle jumping
                        _jumpedThisFrame = false;
                        _timeSinceJumpRequested += deltaTime;
                        // A request is honoured once per grounding. It needs _jumpConsumed false,
                        // plus either valid ground now or a time since last valid ground within
                        // JumpPostGroundingGraceTime.
                        if (_jumpRequested)
                        {
                            // See if we actually are allowed to jump
                            if (!_jumpConsumed && ((AllowJumpingWhenSliding ? Motor.GroundingStatus.FoundAnyGround : Motor.GroundingStatus.IsStableOnGround) || _timeSinceLastAbleToJump <= JumpPostGroundingGraceTime))
                            {
                                // Calculate jump direction before ungrounding
                                Vector3 jumpDirection = Motor.CharacterUp;
                                // On unstable ground the jump pushes along the ground normal, away
                                // from the slope, instead of straight up.
                                if (Motor.GroundingStatus.FoundAnyGround && !Motor.GroundingStatus.IsStableOnGround)
                                {
                                    jumpDirection = Motor.GroundingStatus.GroundNormal;
                                }

                                // Makes the character skip ground probing/snapping on its next update. 
                                // If this line weren't here, the character would remain snapped to the ground when trying to jump. Try commenting this line out and see.
                                Motor.ForceUnground();

                                // Add to the return velocity and reset jump state
                                currentVelocity += (jumpDirection * JumpSpeed) - Vector3.Project(currentVelocity, Motor.CharacterUp);
                                // The jump replaced only the up component of velocity: (3, -2, 0)
                                // with up (0, 1, 0) and JumpSpeed 10 becomes (3, 10, 0). Marking
                                // the jump consumed and done this frame stops AfterCharacterUpdate
                                // from re-arming it while ground is still reported.
                                _jumpRequested = false;
                                _jumpConsumed = true;
                                _jumpedThisFrame = true;
                            }
                        }

                        // Take into account additive velocity
                        if (_internalVelocityAdd.sqrMagnitude > 0f)
                        {
                            // Queued velocity is applied once, after jumping, and then cleared.
                            currentVelocity += _internalVelocityAdd;
                            _internalVelocityAdd = Vector3.zero;
                        }
                        break;
                    }
                case CharacterState.Attack:
                    {
                        // Ground movement
                        Vector3 targetMovementVelocity = Vector3.zero;
                        // Strafe-attack units keep Default-style ground and air movement while
                        // attacking; other units brake to a stop.
                        if (canStrafeAttack)
                        {
                            if (Motor.GroundingStatus.IsStableOnGround)
                            {
                            
                                OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                                Vector3 tempCross = Vector3.Cross(_moveInputVector, Motor.CharacterUp);
                                // Reorient velocity on slope
                                targetMovementVelocity = Vector3.Cross(effectiveGroundNormal, tempCross).normalized * _moveInputVector.magnitude * MaxStableMoveSpeed;

                                // Smoothly interpolate from current to target velocity
                                currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
                            }
                            else
                            {
                                // Add move input
                                if (_moveInputVector.sqrMagnitude > 0f)
                                {
                                    targetMovementVelocity = _moveInputVector * MaxStableMoveSpeed;

                                    // Prevent climbing on un-stable slopes with air movement
                                    if (Motor.GroundingStatus.FoundAnyGround)
                                    {
                                        Vector3 perpenticularObstructionNormal = Vector3.Cross(Vector3.Cross(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal), Motor.CharacterUp).normalized;
                                        targetMovementVelocity = Vector3.ProjectOnPlane(targetMovementVelocity, perpenticularObstructionNormal);
                                    }

                                    Vector3 velocityDiff = Vector3.ProjectOnPlane(targetMovementVelocity - currentVelocity, Gravity);
                                    currentVelocity += velocityDiff * AirAccelerationSpeed * deltaTime;
                                }

                                // Gravity
                                currentVelocity += Gravity * deltaTime;

                                // Drag
                                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                            }
                        }
                        else
                        {
                            if (Motor.GroundingStatus.IsStableOnGround)
                            {
                            
                                OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);

                                // Smoothly interpolate from current to target velocity
                                currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
                            }
                            else
                            {
                                // Add move input
                                if (_moveInputVector.sqrMagnitude > 0f)
                                {
                                    // In the air the target is zero, so move input only pulls
                                    // horizontal velocity toward zero. Without input the momentum
                                    // is kept, apart from drag.
                                    targetMovementVelocity = Vector3.zero;

                                    Vector3 velocityDiff = Vector3.ProjectOnPlane(targetMovementVelocity - currentVelocity, Gravity);
                                    currentVelocity += velocityDiff * AirAccelerationSpeed * deltaTime;
                                }

                                // Gravity
                                currentVelocity += Gravity * deltaTime;

                                // Drag
                                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                            }
                        }
                        break;
                    }
                case CharacterState.ChargeAttack:
                    {
                        // ChargeAttack moves at runSpeed until the damage point and brakes after
                        // it. With stateDuration 1 and damageTimeNormalized 0.4, the first 0.4 s
                        // keep speed.
                        if (stateTimer / stateDuration < damageTimeNormalized)
                        {
                            Vector3 targetMovementVelocity = Vector3.zero;
                            if (Motor.GroundingStatus.IsStableOnGround)
                            {
                                if (_moveInputVector.sqrMagnitude > 0f)
                                {
                                    OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                                    Vector3 tempCross = Vector3.Cross(_moveInputVector, Motor.CharacterUp);
                                    // Reorient velocity on slope
                                    targetMovementVelocity = Vector3.Cross(effectiveGroundNormal, tempCross).normalized * _moveInputVector.magnitude * runSpeed;
                                    currentVelocity =
                                        Vector3.Lerp(currentVelocity, targetMovementVelocity,
                                            1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
                                }
                                else
                                {
                                    // Without input the current direction is kept and its speed
                                    // pulled toward runSpeed. A zero velocity stays zero, because
                                    // its normalized form is zero.
                                    OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);

                                    currentVelocity =
                                        Vector3.Lerp(currentVelocity, currentVelocity.normalized * runSpeed,
                                            1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
                                }
                            }
                            else
                            {
                                // Add move input
                                if (_moveInputVector.sqrMagnitude > 0f)
                                {
                                    targetMovementVelocity = _moveInputVector * runSpeed;

                                    // Prevent climbing on un-stable slopes with air movement
                                    if (Motor.GroundingStatus.FoundAnyGround)
                                    {
                                        Vector3 perpenticularObstructionNormal = Vector3.Cross(Vector3.Cross(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal), Motor.CharacterUp).normalized;
                                        targetMovementVelocity = Vector3.ProjectOnPlane(targetMovementVelocity, perpenticularObstructionNormal);
                                    }

                                    Vector3 velocityDiff = Vector3.ProjectOnPlane(targetMovementVelocity - currentVelocity, Gravity);
                                    currentVelocity += velocityDiff * AirAccelerationSpeed * deltaTime;
                                }

                                // Gravity
                                currentVelocity += Gravity * deltaTime;

                                // Drag
                                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                            }
                        }
                        else
                        {
                            // Ground movement
                            Vector3 targetMovementVelocity = Vector3.zero;
                            // After the damage point the charge brakes to zero on the ground; in
                            // the air, input only slows horizontal speed.
                            if (Motor.GroundingStatus.IsStableOnGround)
                            {
                                OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                                currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
                            }
                            else
                            {
                                // Add move input
                                if (_moveInputVector.sqrMagnitude > 0f)
                                {
                                    targetMovementVelocity = Vector3.zero;

                                    Vector3 velocityDiff = Vector3.ProjectOnPlane(targetMovementVelocity - currentVelocity, Gravity);
                                    currentVelocity += velocityDiff * AirAccelerationSpeed * deltaTime;
                                }

                                // Gravity
                                currentVelocity += Gravity * deltaTime;

                                // Drag
                                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                            }
                        }

                        break;
                    }
                case CharacterState.Dead:
                {
                    // Ground movement
                    Vector3 targetMovementVelocity = Vector3.zero;
                    // Dead bodies only brake on stable ground and otherwise fall; unstable ground
                    // counts as air here.
                    if (Motor.GroundingStatus.IsStableOnGround)
                    {
                        OrientVelocityToGround(ref currentVelocity, out Vector3 effectiveGroundNormal);
                
                        // Smoothly interpolate from current to target velocity
                        currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
                    }
                    else
                    {
                        currentVelocity += Gravity * deltaTime;
                        currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                    }

                    break;
                }
            }

            // Arm IK is switched on while ragdolled or while sprinting in Default.
            myIK.SetArms(CurrentCharacterState == CharacterState.Ragdoll || (CurrentCharacterState == CharacterState.Default && MaxStableMoveSpeed == runSpeed));

            // The combat controller receives the facing bent along the ground on every motor step.
            myCombatController.CombatUpdate(Motor.GetDirectionTangentToSurface(Motor.CharacterForward, Motor.GroundingStatus.GroundNormal));

            // During knockback the value published as "cpuplayermove" is the force scaled by dt *
            // 16, not the velocity.
            if (ThirdPersoncam.ControledAi.PhysicsForce != Vector3.zero)
            {
                Army.AiCompute.SetVector("cpuplayermove", ThirdPersoncam.ControledAi.PhysicsForce * deltaTime * 16f);
            }else
            {
                Army.AiCompute.SetVector("cpuplayermove", currentVelocity);
            }

            // Health is checked here as well as in StandardUpdate. Outside ragdoll, zero health
            // starts the death timer.
            if (ThirdPersoncam.ControledAi.Health <= 0 && CurrentCharacterState != CharacterState.Ragdoll)
            {
                CharacterDeath();
            }
        }
        /// <summary>
        /// Re-aims velocity along the ground while keeping its speed, and returns the normal it
        /// used. Near ledges where snapping is prevented, it picks the normal on the side being
        /// moved toward: moving away from the ground point (dot &gt;= 0) takes OuterGroundNormal,
        /// moving back toward it takes InnerGroundNormal.
        /// </summary>
        private void OrientVelocityToGround(ref Vector3 velocity, out Vector3 effectiveGroundNormal)
        {
            effectiveGroundNormal = Motor.GroundingStatus.GroundNormal;
            
            if (velocity.sqrMagnitude > 0f && Motor.GroundingStatus.SnappingPrevented)
            {
                // Take the normal from where we're coming from
                Vector3 groundPointToCharacter = Motor.TransientPosition - Motor.GroundingStatus.GroundPoint;
                if (Vector3.Dot(velocity, groundPointToCharacter) >= 0f)
                {
                    effectiveGroundNormal = Motor.GroundingStatus.OuterGroundNormal;
                }
                else
                {
                    effectiveGroundNormal = Motor.GroundingStatus.InnerGroundNormal;
                }
            }
            
            
             // Reorient velocity on slope
            velocity = Motor.GetDirectionTangentToSurface(velocity, effectiveGroundNormal) * velocity.magnitude;
        }

        /// <summary>
        /// (Called by KinematicCharacterMotor during its update cycle)
        /// This is called after the character has finished its movement update
        /// </summary>
        public override void AfterCharacterUpdate(float deltaTime)
        {
            // Post-move bookkeeping for jumping and crouching runs only in Default. The final
            // position is then published to ThirdPersoncam.CpuPlayerPosition in every state.
            CharacterState tmpCurrentCharacterState = CurrentCharacterState;
            switch (tmpCurrentCharacterState)
            {
                case CharacterState.Default:
                    {
                        // Handle jump-related values
                        {
                            // Handle jumping pre-ground grace period
                            if (_jumpRequested && _timeSinceJumpRequested > JumpPreGroundingGraceTime)
                            {
                                _jumpRequested = false;
                            }

                            if (AllowJumpingWhenSliding ? Motor.GroundingStatus.FoundAnyGround : Motor.GroundingStatus.IsStableOnGround)
                            {
                                // If we're on a ground surface, reset jumping values
                                if (!_jumpedThisFrame)
                                {
                                    // _jumpedThisFrame protects the jump just made, because
                                    // grounding can still report ground in the step where the jump
                                    // started.
                                    _jumpConsumed = false;
                                }

                                // Held at zero while on valid ground, so the post-grounding grace
                                // window only starts counting once ground is lost.
                                _timeSinceLastAbleToJump = 0f;
                            }
                            else
                            {
                                // Keep track of time since we were last able to jump (for grace period)
                                _timeSinceLastAbleToJump += deltaTime;
                            }
                        }

                        // Handle uncrouching
                        if (_isCrouching && !_shouldBeCrouching)
                        {
                            // Do an overlap test with the character's standing height to see if there are any obstructions
                            Motor.SetCapsuleDimensions(0.5f, 2f, 1f);
                            // The capsule is enlarged first because CharacterOverlap tests the
                            // motor's current capsule at its transient pose. Triggers are ignored,
                            // and any solid hit keeps the crouch until a later step.
                            if (Motor.CharacterOverlap(
                                Motor.TransientPosition,
                                Motor.TransientRotation,
                                _probedColliders,
                                Motor.CollidableLayers,
                                QueryTriggerInteraction.Ignore) > 0)
                            {
                                // If obstructions, just stick to crouching dimensions
                                Motor.SetCapsuleDimensions(0.5f, 1f, 0.5f);
                            }
                            else
                            {
                                // If no obstructions, uncrouch
                                MeshRoot.localScale = new Vector3(1f, 1f, 1f);
                                _isCrouching = false;
                            }
                        }

                        break;
                    }
                case CharacterState.Attack:
                    break;
                case CharacterState.ChargeAttack:
                    break;
            }

            ThirdPersoncam.CpuPlayerPosition = Motor.TransientPosition;
        }

        /// <summary>
        /// Detects the edges of stable grounding by comparing with the previous step; the hooks it
        /// calls are empty.
        /// </summary>
        public override void PostGroundingUpdate(float deltaTime)
        {
            // Handle landing and leaving ground
            if (Motor.GroundingStatus.IsStableOnGround && !Motor.LastGroundingStatus.IsStableOnGround)
            {
                OnLanded();
            }
            else if (!Motor.GroundingStatus.IsStableOnGround && Motor.LastGroundingStatus.IsStableOnGround)
            {
                OnLeaveStableGround();
            }
        }

        /// <summary>
        /// An empty list short-circuits. Otherwise each checked collider costs a linear search
        /// through IgnoredColliders.
        /// </summary>
        public override bool IsColliderValidForCollisions(Collider coll)
        {
            if (IgnoredColliders.Count == 0)
            {
                return true;
            }

            if (IgnoredColliders.Contains(coll))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hit callbacks the motor requires; they do nothing here.
        /// </summary>
        public override void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
         
        }

        public override void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
            
        }

        /// <summary>
        /// Adds velocity only in Default and Ragdoll; calls in the attack or dead states are
        /// dropped. Velocity added during Ragdoll waits in _internalVelocityAdd until Default is
        /// reached.
        /// </summary>
        public void AddVelocity(Vector3 velocity)
        {
            switch (CurrentCharacterState)
            {
                case CharacterState.Default:
                {
                    _internalVelocityAdd += velocity;
                    break;
                }case CharacterState.Ragdoll:
                {
                    _internalVelocityAdd += velocity;
                    break;
                }
            }
        }

        public override void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
                Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
        {
            
        }

        protected void OnLanded()
        {

        }

        protected void OnLeaveStableGround()
        {
          
        }

        /// <summary>
        /// Unity calls LateUpdate after all Update calls. So the animator's two late passes, the IK
        /// and the camera offset manager run after the frame's pose changes, in this order, with
        /// camForward feeding the second animator pass.
        /// </summary>
        private void LateUpdate()
        {
            float deltaTimeLocal = Time.deltaTime;
            
            myAnimator.ExternalLateUpdate1(deltaTimeLocal);
            myIK.ExternalLateUpdate();
            ExamplePlayer.CamOffsetManager.ExternalLateUpdate();
            myAnimator.ExternalLateUpdate2(camForward);

            if (cheerTimer < cheerCooldown)
            {
                // The cheer timer only grows until it reaches the cooldown.
                cheerTimer += deltaTimeLocal;
            }
            
            if (doMuzzleFlash)
            {
                // The enabled state is sampled before hiding, so a flash hidden this frame is not
                // shown again in the same frame.
                bool tempBool = muzzleFlash[0].enabled;

                // Each flash is hidden once flashTimer reaches flashDuration.
                if (flashTimer >= flashDuration)
                {
                    for (int i = 0; i < muzzleFlash.Length; i++)
                    {
                        muzzleFlash[i].enabled = false;
                    }
                }

                // A burst ends after fireAmount flashes, or after the first flash when burstDelay
                // is zero, and every flash renderer is turned off.
                if (muzzFlashCounter >= fireAmount || (burstDelay == 0f && muzzFlashCounter > 0))
                {
                    doMuzzleFlash = false;
                    for (int i = 0; i < muzzleFlash.Length; i++)
                    {
                        muzzleFlash[i].enabled = false;
                    }
                    return;
                }
                
                // PlayAttackStuff presets muzzFlashTimer to burstDelay, so the first flash fires
                // on the next LateUpdate. A long frame can count several shots: burstDelay 0.05
                // and muzzFlashTimer 0.12 count 2 shots and leave 0.02.
                if (muzzFlashTimer >= burstDelay)
                {
                    int addCounter = burstDelay == 0f ? 1 : (int)(muzzFlashTimer / burstDelay);
                    muzzFlashCounter += addCounter;
                    muzzFlashTimer -= addCounter * burstDelay;
                    if (!tempBool)
                    {
                        flashTimer = 0f;
                        for (int i = 0; i < muzzleFlash.Length; i++)
                        {
                            muzzleFlash[i].enabled = true;
                        }
                    }
                }
                flashTimer += deltaTimeLocal;
                muzzFlashTimer += deltaTimeLocal;
            }
        }

        /// <summary>
        /// Binds this controller to a unit; it must run before StandardUpdate or the motor
        /// callbacks, which use the references set here. Stats are applied before the animator is
        /// initialised with walk, jog and run speeds. The weapon is spawned after the animator
        /// exists, because spawning asks it for attach points.
        /// </summary>
        public void PossessUnit(ExampleCharacterCamera camera, Army army, CharacterSetup3 charSetup, GameObject avatar, Transform head, int unitID, AudioSource attSource, AudioSource chrSource, AudioClip defaultSwingSound, LayerMask attLayers)
        {
            weapObjectRight = null;
            weapObjectLeft = null;
            // Reciprocal of ten times the army's idle multiplier; an IdleSpeedMult of 0.5 gives 1
            // / 5 = 0.2.
            idleDurationMult = 1f / (army.Animations.IdleSpeedMult * 10f);
            this.camera = camera;
            myCombatController = GetComponent<CombatController>();
            myCombatController.Initialize(CameraFollowPoint, army, unitID, attLayers);
            ApplyUnitStats(army);
            attackSource = attSource;
            cheerSource = chrSource;
            defaultAttackSound = defaultSwingSound;
            vehicle = charSetup.GetComponent<CharacterRenderer3>().FourLegs;
            turret = head;
            // When the combat idle is the same clip as the first idle, HandleMovementAnimation
            // plays plain Idle unless an aim animation applies while the camera ratio is above
            // zero.
            sameIdle = army.Animations.IdleCombat == army.Animations.Idle[0];
            reloadDuringCooldown = charSetup.PlayerCameraSettings.AttackWaitIsReload;
            if (charSetup.PlayerCameraSettings.AimAnim != null)
            {
                hasAimAnim = charSetup.PlayerCameraSettings.AimAnim.Clip != null;
            }

            // SetupTurret needs turret, which is assigned just above.
            if (vehicle)
            {
                SetupTurret(avatar.transform);
            }

            myIK = avatar.GetComponent<IKTest>();
            BGAnimator tempAnimator = avatar.GetComponent<BGAnimator>();
            tempAnimator.animate = true;
            // Every collider under the avatar, inactive ones included, is disabled before the
            // avatar is activated.
            Collider[] colliders = tempAnimator.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = false;
            }
            tempAnimator.gameObject.SetActive(true);
            myAnimator = GetComponent<CharacterAnimator>();
            // Initialize reports through out parameters whether strafe and backstep animations
            // exist; these flags gate the facing and animation choices.
            myAnimator.Initialize(this, tempAnimator, head, charSetup, army.Animations, walkSpeed, jogSpeed, runSpeed, defaultCrossfadeTime, out canStrafe, out canBackstep);
            animManager = avatar.GetComponent<AnimationManager>();
            // Without an AnimationManager the unit uses the single prefab from its camera
            // settings. With one, the avatar's built-in weapon objects are hidden and an inventory
            // is built instead.
            if (animManager == null)
            {
                if (charSetup.PlayerCameraSettings.WeaponPrefab != null)
                {
                    SpawnWeapon(charSetup.PlayerCameraSettings, charSetup.PlayerCameraSettings.WeaponPrefab, avatar);
                }
            }else
            {
                for (int i = 0; i < animManager.weaponObjects.Length; i++)
                {
                    if (animManager.weaponObjects[i] != null)
                    {
                        animManager.weaponObjects[i].SetActive(false);
                    }
                }
                ItemLibrary itemLib = army.GetComponent<ItemLibrary>();
                if (itemLib != null)
                {
                    itemLib.Initialize();
                    List<AmmunitionVariant> tempAmmo = new List<AmmunitionVariant>();
                    for (int i = 0; i < itemLib.AllAmmo.Length; i++)
                    {
                        // One ammo entry per ammo type, starting at 20 rounds; each type is the
                        // position index cast to AmmoType.
                        tempAmmo.Add(new AmmunitionVariant((AmmoType)i, 20));
                    }
                    List<SimpleWeapon> tempWeapons = new List<SimpleWeapon>();
                    for (int i = 0; i < itemLib.AllSimpleWeapons.Length; i++)
                    {
                        tempWeapons.Add(new SimpleWeapon(itemLib.AllSimpleWeapons[i]));
                    }
                    inventory = new Inventory()
                    {
                        ammo = tempAmmo.ToArray(),
                        weapons = tempWeapons.ToArray()
                    };
                    // Only the first weapon starts unlocked and is equipped at once, so the
                    // library must provide at least one weapon.
                    inventory.weapons[0].unlocked = true;
                    EquipWeapon(0);
                }
            }

            // Units without any spawned weapon object take their flash renderers from the mesh
            // data instead.
            if (weapObjectRight == null && weapObjectLeft == null)
            {
                SetupMuzzleFlash(army, charSetup, avatar);
            }

            // Starting pose: combat idle if the unit fought recently or an enemy is within
            // awareRange, otherwise plain idle, with no crossfade.
            if (inCombatTimer < inCombatDuration || ThirdPersoncam.ControledAi.EnemyDistance < awareRange)
            {
                bodyState = Animate(0, CharacterAnimState.IdleCombat, 1, 0f, false, true, false);
            }
            else
            {
                bodyState = Animate(0, CharacterAnimState.Idle, 1, 0f, false, true, false);
            }
            SetLowerArmsRatio(0f);
        }

        /// <summary>
        /// Attaches a weapon prefab to the avatar's hands for units without an AnimationManager.
        /// The weapon type decides which hands get an instance: bows only the left, dual types and
        /// sword-and-shield both, all other types the right. Two-handed types are flagged for the
        /// animator.
        /// </summary>
        private void SpawnWeapon(CharacterSetup3.FpsStuff fpsStuff, GameObject weaponPrefab, GameObject avatar)
        {
            bool right = false;
            bool left = false;
            bool twoHanded = false;
            switch (weaponPrefab.GetComponent<WeaponHandler>().weaponType)
            {
                case WeaponType.Melee_One_Handed:
                    right = true;
                    break;
                case WeaponType.Melee_Two_Handed:
                    right = true;
                    twoHanded = true;
                    break;
                case WeaponType.Melee_Pole:
                    right = true;
                    twoHanded = true;
                    break;
                case WeaponType.Melee_Dual_Wield:
                    right = true;
                    left = true;
                    break;
                case WeaponType.Sword_and_Shield:
                    right = true;
                    left = true;
                    break;
                case WeaponType.Bow:
                    left = true;
                    break;
                case WeaponType.Crossbow:
                    right = true;
                    twoHanded = true;
                    break;
                case WeaponType.Gun_Handgun:
                    Debug.Log(Time.frameCount + ": spawning handgun, right = true, twoHanded = true");
                    right = true;
                    twoHanded = true;
                    break;
                case WeaponType.Gun_Rifle:
                    right = true;
                    twoHanded = true;
                    break;
                case WeaponType.Gun_Dual_Wield:
                    right = true;
                    left = true;
                    break;
                case WeaponType.Throwing:
                    right = true;
                    break;
            }
            Transform rWeapon = null;
            Transform lWeapon = null;
            Transform weapon = null;
            // Placeholder transforms are found by name among the avatar's children, and the first
            // match wins. The generic WeaponObject is only searched when neither hand placeholder
            // is found.
            Transform[] trans = avatar.transform.GetComponentsInChildren<Transform>();
            if (fpsStuff.RightWeaponObject != null)
            {
                for (int i = 0; i < trans.Length; i++)
                {
                    if (trans[i].name == fpsStuff.RightWeaponObject.name)
                    {
                        rWeapon = trans[i];
                        break;
                    }
                }
            }
            if (fpsStuff.LeftWeaponObject != null)
            {
                for (int i = 0; i < trans.Length; i++)
                {
                    if (trans[i].name == fpsStuff.LeftWeaponObject.name)
                    {
                        lWeapon = trans[i];
                        break;
                    }
                }
            }
            if (rWeapon == null && lWeapon == null && fpsStuff.WeaponObject != null)
            {
                for (int i = 0; i < trans.Length; i++)
                {
                    if (trans[i].name == fpsStuff.WeaponObject.name)
                    {
                        weapon = trans[i];
                        break;
                    }
                }
            }

            // Old arm IK targets are cleared before the new attachments register theirs.
            myAnimator.ClearArmIK();
            
            if (right)
            {
                // With an animator attach point, the animator positions the weapon. Otherwise the
                // instance is aligned onto a placeholder that must exist and have a parent. A
                // missing placeholder returns early, before flashes are gathered and placeholders
                // hidden.
                if (myAnimator.HasRightHandAttach())
                {
                    weapObjectRight = Instantiate(weaponPrefab).GetComponent<WeaponHandler>();
                    myAnimator.PositionWeaponRight(weapObjectRight, twoHanded);
                }else
                {
                    if (rWeapon == null)
                    {
                        return;
                    }
                    if (rWeapon.parent == null)
                    {
                        return;
                    }
                    weapObjectRight = Instantiate(weaponPrefab).GetComponent<WeaponHandler>();
                    weapObjectRight.transform.SetParent( rWeapon.parent);
                    if (weapObjectRight.rightWeapon == null)
                    {
                        if (weapObjectRight.weaponObject == null)
                        {
                            Debug.Log("Weapon incorrectly setup, none of the weapon transforms are set (specifically rightWeapon or weaponObject)");
                        }
                        else
                        {
                            // Alignment keeps the instance's internal offset. Rotating the root by
                            // target * inverse(marker) makes the marker child match the
                            // placeholder's rotation, and translating by the marker-to-placeholder
                            // offset puts it in place. rightWeapon is the preferred marker,
                            // weaponObject the fallback.
                            weapObjectRight.transform.rotation = rWeapon.rotation * Quaternion.Inverse(weapObjectRight.weaponObject.rotation) * weapObjectRight.transform.rotation;
                            weapObjectRight.transform.position += rWeapon.position - weapObjectRight.weaponObject.position;
                        }
                    }else
                    {
                        weapObjectRight.transform.rotation = rWeapon.rotation * Quaternion.Inverse(weapObjectRight.rightWeapon.rotation) * weapObjectRight.transform.rotation;
                        weapObjectRight.transform.position += rWeapon.position - weapObjectRight.rightWeapon.position;
                    }
                    myAnimator.StartWeaponRight(weapObjectRight, twoHanded);
                }
                // The right-hand instance hides its left-hand part; the left-hand instance does
                // the reverse further down.
                if (weapObjectRight.leftWeapon != null)
                {
                    weapObjectRight.leftWeapon.gameObject.SetActive(false);
                }

                // The right weapon's scope camera position becomes the IK scope target.
                myIK.SetScopeTarget(weapObjectRight.scopeCamPos);
            }
            if (left)
            {
                if (myAnimator.HasLeftHandAttach())
                {
                    weapObjectLeft = Instantiate(weaponPrefab).GetComponent<WeaponHandler>();
                    myAnimator.PositionWeaponLeft(weapObjectLeft, twoHanded);
                }else
                {
                    if (lWeapon == null)
                    {
                        return;
                    }
                    if (lWeapon.parent == null)
                    {
                        return;
                    }
                    weapObjectLeft = Instantiate(weaponPrefab).GetComponent<WeaponHandler>();
                    weapObjectLeft.transform.SetParent( lWeapon.parent);
                    if (weapObjectLeft.leftWeapon == null)
                    {
                        if (weapObjectLeft.weaponObject == null)
                        {
                            Debug.Log("Weapon incorrectly setup, none of the weapon transforms are set (specifically leftWeapon or weaponObject)");
                        }
                        else
                        {
                            weapObjectLeft.transform.rotation = lWeapon.rotation * Quaternion.Inverse(weapObjectLeft.weaponObject.rotation) * weapObjectLeft.transform.rotation;
                            weapObjectLeft.transform.position += lWeapon.position - weapObjectLeft.weaponObject.position;
                        }
                    }
                    else 
                    {
                        weapObjectLeft.transform.rotation = lWeapon.rotation * Quaternion.Inverse(weapObjectLeft.leftWeapon.rotation) * weapObjectLeft.transform.rotation;
                        weapObjectLeft.transform.position += lWeapon.position - weapObjectLeft.leftWeapon.position;
                    }
                    myAnimator.StartWeaponLeft(weapObjectLeft, twoHanded);
                }
                if (weapObjectLeft.rightWeapon != null)
                {
                    weapObjectLeft.rightWeapon.gameObject.SetActive(false);
                }

                // The left weapon only becomes the scope target when the right instance is missing
                // or has no scopeCamPos.
                if (!weapObjectRight || !weapObjectRight.scopeCamPos)
                {
                    myIK.SetScopeTarget(weapObjectLeft.scopeCamPos);
                }
            }

            if (right && left)
            {
                // Weapons held in both hands concatenate both flash arrays, right first.
                // Single-hand weapons share the handler's array directly.
                muzzleFlash = new Renderer[weapObjectRight.muzzleFlash.Length + weapObjectLeft.muzzleFlash.Length];
                for (int i = 0; i < weapObjectRight.muzzleFlash.Length; i++)
                {
                    muzzleFlash[i] = weapObjectRight.muzzleFlash[i];
                }

                for (int i = 0; i < weapObjectLeft.muzzleFlash.Length; i++)
                {
                    muzzleFlash[i + weapObjectRight.muzzleFlash.Length] = weapObjectLeft.muzzleFlash[i];
                }
            }else if (right)
            {
                muzzleFlash = weapObjectRight.muzzleFlash;
            }else if (left)
            {
                muzzleFlash = weapObjectLeft.muzzleFlash;
            }
            if (muzzleFlash == null)
            {
                hasMuzzleFlash = false;
            }else
            {
                hasMuzzleFlash = muzzleFlash.Length != 0;
            }

            // Flash renderers are activated but left disabled, ready for LateUpdate to switch
            // them.
            if (hasMuzzleFlash)
            {
                for (int i = 0; i < muzzleFlash.Length; i++)
                {
                    muzzleFlash[i].gameObject.SetActive(true);
                    muzzleFlash[i].enabled = false;
                }
            }
            // Placeholders are hidden once the instances replace them.
            if (rWeapon != null)
            {
                rWeapon.gameObject.SetActive(false);
            }
            if (lWeapon != null)
            {
                lWeapon.gameObject.SetActive(false);
            }
            if (weapon != null)
            {
                weapon.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Overload used by EquipWeapon, with explicit parents. A null placeholder puts the
        /// instance at zero local position and rotation under the given parent; otherwise it is
        /// aligned as in the other overload. The animator positions the weapon afterwards, and when
        /// both hands are used the left instance's scope target is set last.
        /// </summary>
        private void SpawnWeapon(GameObject weaponPrefab, Transform rightWeap, Transform rightWeapParent, Transform leftWeap, Transform leftWeapParent)
        {
            myAnimator.ClearArmIK();
            bool right = false;
            bool left = false;
            bool twoHanded = false;
            switch (weaponPrefab.GetComponent<WeaponHandler>().weaponType)
            {
                case WeaponType.Melee_One_Handed:
                    right = true;
                    break;
                case WeaponType.Melee_Two_Handed:
                    right = true;
                    twoHanded = true;
                    break;
                case WeaponType.Melee_Pole:
                    right = true;
                    twoHanded = true;
                    break;
                case WeaponType.Melee_Dual_Wield:
                    right = true;
                    left = true;
                    break;
                case WeaponType.Sword_and_Shield:
                    right = true;
                    left = true;
                    break;
                case WeaponType.Bow:
                    left = true;
                    break;
                case WeaponType.Crossbow:
                    right = true;
                    twoHanded = true;
                    break;
                case WeaponType.Gun_Handgun:
                    right = true;
                    twoHanded = true;
                    break;
                case WeaponType.Gun_Rifle:
                    right = true;
                    twoHanded = true;
                    break;
                case WeaponType.Gun_Dual_Wield:
                    right = true;
                    left = true;
                    break;
                case WeaponType.Throwing:
                    right = true;
                    break;
            }

            if (right)
            {
                weapObjectRight = Instantiate(weaponPrefab).GetComponent<WeaponHandler>();
                weapObjectRight.transform.SetParent(rightWeapParent);
                if (weapObjectRight.leftWeapon != null)
                {
                    weapObjectRight.leftWeapon.gameObject.SetActive(false);
                }
                if (rightWeap == null)
                {
                    weapObjectRight.transform.localPosition = Vector3.zero;
                    weapObjectRight.transform.localRotation = Quaternion.identity;
                }else if (weapObjectRight.rightWeapon == null)
                {
                    if (weapObjectRight.weaponObject == null)
                    {
                        Debug.Log("Weapon incorrectly setup, none of the weapon transforms are set (specifically rightWeapon or weaponObject)");
                    }
                    else
                    {
                        weapObjectRight.transform.rotation = rightWeap.rotation * Quaternion.Inverse(weapObjectRight.weaponObject.rotation) * weapObjectRight.transform.rotation;
                        weapObjectRight.transform.position += rightWeap.position - weapObjectRight.weaponObject.position;
                    }
                }else
                {
                    weapObjectRight.transform.rotation = rightWeap.rotation * Quaternion.Inverse(weapObjectRight.rightWeapon.rotation) * weapObjectRight.transform.rotation;
                    weapObjectRight.transform.position += rightWeap.position - weapObjectRight.rightWeapon.position;
                }
                
                myAnimator.PositionWeaponRight(weapObjectRight, twoHanded);
                myIK.SetScopeTarget(weapObjectRight.scopeCamPos);
                
            }
            if (left)
            {
                weapObjectLeft = Instantiate(weaponPrefab).GetComponent<WeaponHandler>();
                weapObjectLeft.transform.SetParent(leftWeapParent);
                if (weapObjectLeft.rightWeapon != null)
                {
                    weapObjectLeft.rightWeapon.gameObject.SetActive(false);
                }
                if (leftWeap == null)
                {
                    weapObjectLeft.transform.localPosition = Vector3.zero;
                    weapObjectLeft.transform.localRotation = Quaternion.identity;
                }else if (weapObjectLeft.leftWeapon == null)
                {
                    if (weapObjectLeft.weaponObject == null)
                    {
                        Debug.Log("Weapon incorrectly setup, none of the weapon transforms are set (specifically leftWeapon or weaponObject)");
                    }
                    else
                    {
                        weapObjectLeft.transform.rotation = leftWeap.rotation * Quaternion.Inverse(weapObjectLeft.weaponObject.rotation) * weapObjectLeft.transform.rotation;
                        weapObjectLeft.transform.position += leftWeap.position - weapObjectLeft.weaponObject.position;
                    }
                }else
                {
                    weapObjectLeft.transform.rotation = leftWeap.rotation * Quaternion.Inverse(weapObjectLeft.leftWeapon.rotation) * weapObjectLeft.transform.rotation;
                    weapObjectLeft.transform.position += leftWeap.position - weapObjectLeft.leftWeapon.position;
                }
                
                myAnimator.PositionWeaponLeft(weapObjectLeft, twoHanded);
                myIK.SetScopeTarget(weapObjectLeft.scopeCamPos);
            }

            if (right && left)
            {
                muzzleFlash = new Renderer[weapObjectRight.muzzleFlash.Length + weapObjectLeft.muzzleFlash.Length];
                for (int i = 0; i < weapObjectRight.muzzleFlash.Length; i++)
                {
                    muzzleFlash[i] = weapObjectRight.muzzleFlash[i];
                }

                for (int i = 0; i < weapObjectLeft.muzzleFlash.Length; i++)
                {
                    muzzleFlash[i + weapObjectRight.muzzleFlash.Length] = weapObjectLeft.muzzleFlash[i];
                }
            }else if (right)
            {
                muzzleFlash = weapObjectRight.muzzleFlash;
            }else if (left)
            {
                muzzleFlash = weapObjectLeft.muzzleFlash;
            }
            if (muzzleFlash == null)
            {
                hasMuzzleFlash = false;
            }else
            {
                hasMuzzleFlash = muzzleFlash.Length != 0;
            }

            if (hasMuzzleFlash)
            {
                for (int i = 0; i < muzzleFlash.Length; i++)
                {
                    muzzleFlash[i].gameObject.SetActive(true);
                    muzzleFlash[i].enabled = false;
                }
            }
            if (rightWeap != null)
            {
                rightWeap.gameObject.SetActive(false);
            }
            if (leftWeap != null)
            {
                leftWeap.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Stores the turret's rotation relative to the avatar, so UpdateRotation can reapply it
        /// after aiming.
        /// </summary>
        private void SetupTurret(Transform avatar)
        {
            turretRotation = Quaternion.Inverse(avatar.rotation) * turret.rotation;
        }

        /// <summary>
        /// Finds flash renderers for units without weapon objects. For each skinned mesh of the LOD
        /// at army.muzzleFlashIndexLod, it takes the first avatar renderer with the same name and
        /// shared mesh. An index of 0 adds no mesh flashes, and an unmatched mesh is skipped.
        /// </summary>
        private void SetupMuzzleFlash(Army army, CharacterSetup3 charSetup, GameObject avatar)
        {
            if (army.muzzleFlashIndexLod != 0)
            {
                if (charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes.Length != 0)
                {
                    List<SkinnedMeshRenderer> tempList = new List<SkinnedMeshRenderer>();
                    SkinnedMeshRenderer[] skinnedMeshes = avatar.GetComponentsInChildren<SkinnedMeshRenderer>();
                    for (int i = 0; i < charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes.Length; i++)
                    {
                        for (int n = 0; n < skinnedMeshes.Length; n++)
                        {
                            if (charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes[i].name ==
                                skinnedMeshes[n].name &&
                                charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes[i].sharedMesh ==
                                skinnedMeshes[n].sharedMesh)
                            {
                                tempList.Add(skinnedMeshes[n]);
                                break;
                            }
                        
                        }
                    }
                    muzzleFlash = tempList.ToArray();
                }
            }
            if (muzzleFlash == null)
            {
                hasMuzzleFlash = false;
            }else
            {
                hasMuzzleFlash = muzzleFlash.Length != 0;
            }

            if (hasMuzzleFlash)
            {
                for (int i = 0; i < muzzleFlash.Length; i++)
                {
                    muzzleFlash[i].gameObject.SetActive(true);
                    muzzleFlash[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Picks the body animation from state and velocity. Animate is only called when the wanted
        /// clip differs from bodyAnim; otherwise only the current clip's playback speed is updated,
        /// so clips are not restarted every frame.
        /// </summary>
        private void HandleMovementAnimation(float deltaTime)
        {
            if (CurrentCharacterState == CharacterState.Ragdoll)
            {
                if (gettingUp)
                {
                    if (bodyAnim != CharacterAnimState.GetUp)
                    {
                        bodyState = Animate(0, CharacterAnimState.GetUp, 1.5f, defaultCrossfadeTime, false, true, true);
                    }
                }else
                {
                    float horizontalMagnitude = new Vector2(Motor.Velocity.x, Motor.Velocity.z).magnitude;
                    // Tumbling plays when moving fast or touching ground, at horizontal speed /
                    // tumbleSpeed clamped to 0.5 to 1.5. A speed of 12 over 8 gives 1.5; 2 over 8
                    // gives 0.5.
                    if (horizontalMagnitude > tumbleSpeed || Motor.GroundingStatus.FoundAnyGround)
                    {
                        if (bodyAnim != CharacterAnimState.Tumbling)
                        {
                            bodyState = Animate(0, CharacterAnimState.Tumbling, Mathf.Clamp(horizontalMagnitude / tumbleSpeed, 0.5f, maxTumbleAnimSpeed), defaultCrossfadeTime, false, true, true);
                        }else
                        {
                            bodyState.Speed = Mathf.Clamp(horizontalMagnitude / tumbleSpeed, 0.5f, maxTumbleAnimSpeed);
                        }
                    }else if (bodyAnim != CharacterAnimState.Falling)
                    {
                        bodyState = Animate(0, CharacterAnimState.Falling, 1f, defaultCrossfadeTime, false, true, true);
                    }
                }
            }else if (canStrafeAttack || CurrentCharacterState == CharacterState.Default)
            {
                // Non-strafe attack states keep their attack clip. Default, and strafe-attack
                // units in any non-ragdoll state, get locomotion here, except when Dead or getting
                // up.
                if (!gettingUp)
                {
                    if (CurrentCharacterState != CharacterState.Dead)
                    {
                        inCombatTimer += deltaTime;

                        if (Motor.GroundingStatus.IsStableOnGround)
                        {
                            if (Motor.Velocity.magnitude > 0.05f)
                            {
                                // Velocity with its world-vertical part removed. Its dot with
                                // forward sorts motion into forward, backward and sideways
                                // sectors, split at plus and minus 0.707.
                                Vector3 targetMoveDirection = Motor.Velocity - Vector3.up * Vector3.Dot(Motor.Velocity, Vector3.up);
                                float dot = Vector3.Dot(targetMoveDirection.normalized, Motor.CharacterForward);
                                // Above jog speed plus tolerance the run clip plays in any
                                // direction, at a playback speed equal to the velocity magnitude.
                                if (Motor.Velocity.magnitude > jogSpeed + speedTolerance)
                                {
                                    if (bodyAnim != CharacterAnimState.Run)
                                    {
                                        bodyState = Animate(0, CharacterAnimState.Run,
                                            Motor.Velocity.magnitude, defaultCrossfadeTime, false, true, false);
                                    }
                                    else
                                    {
                                        bodyState.Speed = Motor.Velocity.magnitude;
                                    }
                                }else if (dot > 0.707f)
                                {
                                    if (Motor.Velocity.magnitude > walkSpeed + speedTolerance)
                                    {
                                        if (bodyAnim != CharacterAnimState.Jog)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.Jog,
                                                Motor.Velocity.magnitude, defaultCrossfadeTime, false, true, false);
                                        }
                                        else
                                        {
                                            bodyState.Speed = Motor.Velocity.magnitude;
                                        }
                                    }
                                    else
                                    {
                                        if (bodyAnim != CharacterAnimState.Walk)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.Walk, Motor.Velocity.magnitude,
                                                defaultCrossfadeTime, false, true, false);
                                        }
                                        else
                                        {
                                            bodyState.Speed = Motor.Velocity.magnitude;
                                        }
                                    }
                                }else if (dot < -0.707f)
                                {
                                    // Backward motion plays StrafeBack at velocity / jogSpeed when
                                    // a backstep animation exists, and Jog otherwise.
                                    if (canBackstep)
                                    {
                                        if (bodyAnim != CharacterAnimState.StrafeBack)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.StrafeBack, Motor.Velocity.magnitude / jogSpeed,
                                                defaultCrossfadeTime, false, true, false);
                                        }
                                        else
                                        {
                                            bodyState.Speed = Motor.Velocity.magnitude / jogSpeed;
                                        }
                                    }
                                    else
                                    {
                                        if (bodyAnim != CharacterAnimState.Jog)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.Jog, Motor.Velocity.magnitude,
                                                defaultCrossfadeTime, false, true, false);
                                        }
                                        else
                                        {
                                            bodyState.Speed = Motor.Velocity.magnitude;
                                        }
                                    }
                                }else if (Vector3.Dot(Vector3.Cross(Vector3.up, Motor.CharacterForward), targetMoveDirection) > 0) {
                                    // Cross(up, forward) is the character's right, so a positive
                                    // dot means sideways motion to the right. Strafe clips play at
                                    // velocity / jogSpeed, or Jog when strafe animations are
                                    // missing.
                                    if (canStrafe)
                                    {
                                        if (bodyAnim != CharacterAnimState.StrafeRight)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.StrafeRight, Motor.Velocity.magnitude / jogSpeed,
                                                defaultCrossfadeTime, false, true, false);
                                        }
                                        else
                                        {
                                            bodyState.Speed = Motor.Velocity.magnitude / jogSpeed;
                                        }
                                    }
                                    else
                                    {
                                        if (bodyAnim != CharacterAnimState.Jog)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.Jog, Motor.Velocity.magnitude,
                                                defaultCrossfadeTime, false, true, false);
                                        }
                                        else
                                        {
                                            bodyState.Speed = Motor.Velocity.magnitude;
                                        }
                                    }
                                }else
                                {
                                    if (canStrafe)
                                    {
                                        if (bodyAnim != CharacterAnimState.StrafeLeft)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.StrafeLeft, Motor.Velocity.magnitude / jogSpeed,
                                                defaultCrossfadeTime, false, true, false);
                                        }
                                        else
                                        {
                                            bodyState.Speed = Motor.Velocity.magnitude / jogSpeed;
                                        }
                                    }
                                    else
                                    {
                                        if (bodyAnim != CharacterAnimState.Jog)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.Jog, Motor.Velocity.magnitude,
                                                defaultCrossfadeTime, false, true, false);
                                        }
                                        else
                                        {
                                            bodyState.Speed = Motor.Velocity.magnitude;
                                        }
                                    }
                                }
                            }else
                            {
                                // Standing still, strafe-attack units wait for the timed action to
                                // finish, then clear torsoAnim before idling. Plain Idle plays
                                // when sameIdle holds and there is no aim animation or
                                // camDistRatio is zero; otherwise IdleCombat plays. The combat
                                // branch applies while aiming, recently fighting or near an enemy.
                                if (canStrafeAttack)
                                {
                                    if (stateTimer >= stateDuration)
                                    {
                                        torsoAnim = CharacterAnimState.Null;
                                        if (camDistRatio > 0f || inCombatTimer < inCombatDuration || ThirdPersoncam.ControledAi.EnemyDistance < awareRange)
                                        {
                                            if (bodyAnim != (sameIdle && (!hasAimAnim || camDistRatio == 0f) ? CharacterAnimState.Idle : CharacterAnimState.IdleCombat))
                                            {
                                                bodyState = Animate(0, (sameIdle && (!hasAimAnim || camDistRatio == 0f) ? CharacterAnimState.Idle : CharacterAnimState.IdleCombat), 1f, defaultCrossfadeTime, false, true, false);
                                            }
                                        }
                                        else
                                        {
                                            if (bodyAnim != CharacterAnimState.Idle)
                                            {
                                                bodyState = Animate(0, CharacterAnimState.Idle, 1f, defaultCrossfadeTime, false, true, false);
                                            }
                                        }
                                    }
                                }else if (camDistRatio > 0f || inCombatTimer < inCombatDuration || ThirdPersoncam.ControledAi.EnemyDistance < awareRange)
                                {
                                    if (bodyAnim != (sameIdle && (!hasAimAnim || camDistRatio == 0f) ? CharacterAnimState.Idle : CharacterAnimState.IdleCombat))
                                    {
                                        bodyState = Animate(0, (sameIdle && (!hasAimAnim || camDistRatio == 0f) ? CharacterAnimState.Idle : CharacterAnimState.IdleCombat), 1f, defaultCrossfadeTime, false, true, false);
                                    }
                                }
                                else
                                {
                                    if (bodyAnim != CharacterAnimState.Idle)
                                    {
                                        bodyState = Animate(0, CharacterAnimState.Idle, 1f, defaultCrossfadeTime, false, true, false);
                                    }
                                }
                            }
                        }else
                        {
                            // Airborne in these states: tumbling above tumbleSpeed with speed
                            // capped at maxTumbleAnimSpeed, falling otherwise.
                            float horizontalMagnitude = new Vector2(Motor.Velocity.x, Motor.Velocity.z).magnitude;
                            if (horizontalMagnitude > tumbleSpeed)
                            {
                                if (bodyAnim != CharacterAnimState.Tumbling)
                                {
                                    bodyState = Animate(0, CharacterAnimState.Tumbling, Mathf.Min(horizontalMagnitude / tumbleSpeed, maxTumbleAnimSpeed), defaultCrossfadeTime, false, true, true);
                                }else
                                {
                                    bodyState.Speed = Mathf.Min(horizontalMagnitude / tumbleSpeed, maxTumbleAnimSpeed);
                                }
                            }else if (bodyAnim != CharacterAnimState.Falling)
                            {
                                bodyState = Animate(0, CharacterAnimState.Falling, 1f, defaultCrossfadeTime, false, true, true);
                            }
                        }
                    }
                }  
            }
            if (bodyState == null)
            {
                Debug.Log(Time.frameCount + ": bodyState is null @@@@@@@@@@@@@@@@@@@@@@@@@@");
            }
        }

        /// <summary>
        /// Throws the character into ragdoll and cancels any get-up. The motor is ungrounded and
        /// stops snapping to ground until UpdateVelocity or the Dead state allows it again. A
        /// tumble or fall clip is chosen from the horizontal force, and entering Ragdoll locks the
        /// camera.
        /// </summary>
        private void LaunchDude(float speed)
        {
            gettingUp = false;
            Motor.ForceUnground();
            Motor.allowGrounding = false;

            if (speed > tumbleSpeed)
            {
                bodyState = Animate(0, CharacterAnimState.Tumbling, Mathf.Min(speed / tumbleSpeed, maxTumbleAnimSpeed), defaultCrossfadeTime, false, true, true);
            }else
            {
                bodyState = Animate(0, CharacterAnimState.Falling, 1, defaultCrossfadeTime, false, true, true);
            }
            TransitionToState(CharacterState.Ragdoll);
        }

        /// <summary>
        /// Caches the camera data used by attacks and facing, and passes it on to IK, combat
        /// controller and animator. The cached values only change when this is called.
        /// </summary>
        public void CombatCameraUpdate(Vector3 camPos, Vector3 camForward, float camDistRatio)
        {
            camPosition = camPos;
            this.camForward = camForward;
            this.camDistRatio = camDistRatio;
            myIK.CameraUpdate(camDistRatio, camForward, Motor.CharacterForward);
            myCombatController.CombatCameraUpdate(camPos, camForward);
            myAnimator.CameraUpdate(camDistRatio);
        }

        public void Attack(bool click)
        {
            // Every call counts as combat activity for the idle choice, even when no attack
            // starts.
            inCombatTimer = 0;

            if (currentWeapon == null)
            {
                // A held button only repeats attacks for full-auto units, those with AttackSpeed
                // of 0.2 or less; otherwise a fresh click is needed.
                if (fullAuto || click)
                {
                    switch (CurrentCharacterState)
                    {
                        case CharacterState.Default:
                            {
                                if (!gettingUp)
                                {
                                    if (canStrafeAttack)
                                    {
                                        // Strafe attackers stay in Default and need attackTimer
                                        // past attackDuration plus attackCooldown; 0.5 + 0.25
                                        // gives 0.75 s between attacks.
                                        if (attackTimer >= attackDuration + attackCooldown)
                                        {
                                            myCombatController.StartAttack();
                                            attackTimer = 0f;
                                            playSound = true;
                                            if (canStrafeAttack)
                                            {
                                                // With animation layers the attack plays on layer 1
                                                // over the body animation, leaving locomotion
                                                // running. Without layers, a full-body attack only
                                                // starts while there is no move input, and
                                                // stateTimer and stateDuration then time it.
                                                if (myAnimator.hasLayers)
                                                {
                                                    torsoState = Animate(1, CharacterAnimState.Attack, attackDuration, crossfadeTime, true, false, true);
                                                }else if (_moveInputVector == Vector3.zero && torsoAnim != CharacterAnimState.Attack)
                                                {
                                                    bodyState = Animate(0, CharacterAnimState.Attack, attackDuration, crossfadeTime,
                                true, true, true);
                                                    stateTimer = 0f;
                                                    stateDuration = attackDuration;
                                                }
                                            }else if (canChargeAttack && moveAxisForward > 0f && MaxStableMoveSpeed == runSpeed)
                                            {
                                                // A charge needs a charge-capable unit sprinting
                                                // forward. It enters ChargeAttack and plays for
                                                // chargeAttackDuration.
                                                TransitionToState(CharacterState.ChargeAttack);
                                                if (torsoAnim != CharacterAnimState.ChargeAttack)
                                                {
                                                    bodyState = Animate(0, CharacterAnimState.ChargeAttack, chargeAttackDuration, crossfadeTime,
                                        true, true, true);
                                                    stateTimer = 0f;
                                                    stateDuration = chargeAttackDuration;
                                                }
                                            }
                                            else
                                            {
                                                TransitionToState(CharacterState.Attack);
                                                if (torsoAnim != CharacterAnimState.Attack)
                                                {
                                                    bodyState = Animate(0, CharacterAnimState.Attack, attackDuration, crossfadeTime,
                                        true, true, true);
                                                    stateTimer = 0f;
                                                    stateDuration = attackDuration;
                                                }
                                            }
                                        }
                                    }
                                    else if (stateTimer >= attackCooldown + crossfadeTime)
                                    {
                                        // Non-strafe attackers in Default wait until stateTimer
                                        // passes attackCooldown plus crossfadeTime. Because the
                                        // timed state's end carried its overrun plus the crossfade
                                        // forward, this amounts to attackCooldown seconds after
                                        // the previous attack state ended.
                                        attackTimer = 0f;
                                        playSound = true;
                                        if (canStrafeAttack)
                                        {
                                            if (myAnimator.hasLayers)
                                            {
                                                torsoState = Animate(1, CharacterAnimState.Attack, attackDuration, crossfadeTime, true, false, true);
                                            }else
                                            {
                                                if (_moveInputVector == Vector3.zero && torsoAnim != CharacterAnimState.Attack)
                                                {
                                                    bodyState = Animate(0, CharacterAnimState.Attack, attackDuration, crossfadeTime,
                                        true, true, true);
                                                    stateTimer = 0f;
                                                    stateDuration = attackDuration;
                                                }
                                            }
                                        }else if (canChargeAttack && moveAxisForward > 0f && MaxStableMoveSpeed == runSpeed)
                                        {
                                            TransitionToState(CharacterState.ChargeAttack);
                                            if (torsoAnim != CharacterAnimState.ChargeAttack)
                                            {
                                                bodyState = Animate(0, CharacterAnimState.ChargeAttack, chargeAttackDuration, crossfadeTime,
                                        true, true, true);
                                            stateTimer = 0f;
                                             stateDuration = chargeAttackDuration;
                                            }
                                        }
                                        else
                                        {
                                            TransitionToState(CharacterState.Attack);
                                            if (torsoAnim != CharacterAnimState.Attack)
                                            {
                                                bodyState = Animate(0, CharacterAnimState.Attack, attackDuration, crossfadeTime,
                                        true, true, true);
                                            stateTimer = 0f;
                                             stateDuration = attackDuration;
                                            }
                                        }
                                    }
                                }

                                break;
                            }
                        case CharacterState.Attack:
                            {
                                // In Attack, a new attack chains only when the unit has no
                                // cooldown and the current attack has run its full length.
                                // Re-entering Attack runs OnStateExit, which clears torsoAnim, so
                                // the new clip always starts.
                                if (attackCooldown == 0f && stateTimer > attackDuration)
                                {
                                    attackTimer = 0f;
                                    playSound = true;
                                    if (canChargeAttack && moveAxisForward > 0f && MaxStableMoveSpeed == runSpeed)
                                    {
                                        TransitionToState(CharacterState.ChargeAttack);
                                        if (torsoAnim != CharacterAnimState.ChargeAttack)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.ChargeAttack, chargeAttackDuration, crossfadeTime,
                                        true, true, true);
                                                    stateTimer = 0f;
                                        stateDuration = chargeAttackDuration;
                                        }
                                    }
                                    else
                                    {
                                        TransitionToState(CharacterState.Attack);
                                        if (torsoAnim != CharacterAnimState.Attack)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.Attack, attackDuration, crossfadeTime,
                                        true, true, true);
                                            stateTimer = 0f;
                                        stateDuration = attackDuration;
                                        }
                                    }
                                }

                                break;
                            }
                    }
                }
            }
            else if (!lowerArms && lowerArmsTimer <= 0f && currentWeapon.Ready())
            {
                // With a weapon, attacks wait for fully raised arms and the weapon's own Ready
                // check, and the weapon's fullAuto flag replaces the army's.
                if (currentWeapon.fullAuto || click)
                {
                    switch (CurrentCharacterState)
                    {
                        case CharacterState.Default:
                            {
                                if (!gettingUp)
                                {
                                    if (canStrafeAttack)
                                    {
                                        // currentWeapon.Attack decides whether the combat
                                        // controller starts an attack; animation, attackTimer and
                                        // playSound are reset either way.
                                        if (currentWeapon.Attack())
                                        {
                                            myCombatController.StartAttack();
                                        }
                                        attackTimer = 0f;
                                        playSound = true;
                                        if (myAnimator.hasLayers)
                                        {
                                            torsoState = Animate(1, CharacterAnimState.Attack, currentWeapon.attackDuration, crossfadeTime, true, false, true);
                                        }else if (_moveInputVector == Vector3.zero && torsoAnim != CharacterAnimState.Attack)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.Attack, currentWeapon.attackDuration, crossfadeTime,
                                        true, true, true);
                                            stateTimer = 0f;
                                            stateDuration = currentWeapon.attackDuration;
                                        }
                                    }
                                    else if (stateTimer >= currentWeapon.attackCooldown + crossfadeTime)
                                    {
                                        attackTimer = 0f;
                                        playSound = true;
                                        if (canStrafeAttack)
                                        {
                                            if (myAnimator.hasLayers)
                                            {
                                                torsoState = Animate(1, CharacterAnimState.Attack, currentWeapon.attackDuration, crossfadeTime, true, false, true);
                                            }else if (_moveInputVector == Vector3.zero && torsoAnim != CharacterAnimState.Attack)
                                            {
                                                bodyState = Animate(0, CharacterAnimState.Attack, currentWeapon.attackDuration, crossfadeTime,
                                        true, true, true);
                                                stateTimer = 0f;
                                                stateDuration = currentWeapon.attackDuration;
                                            }
                                        }else if (currentWeapon.canChargeAttack && moveAxisForward > 0f && MaxStableMoveSpeed == runSpeed)
                                        {
                                            TransitionToState(CharacterState.ChargeAttack);
                                            if (torsoAnim != CharacterAnimState.ChargeAttack)
                                            {
                                                bodyState = Animate(0, CharacterAnimState.ChargeAttack, currentWeapon.chargeAttackDuration, crossfadeTime,
                                        true, true, true);
                                                stateTimer = 0f;
                                                stateDuration = currentWeapon.chargeAttackDuration;
                                            }
                                        }
                                        else
                                        {
                                            TransitionToState(CharacterState.Attack);
                                            if (torsoAnim != CharacterAnimState.Attack)
                                            {
                                                bodyState = Animate(0, CharacterAnimState.Attack, currentWeapon.attackDuration, crossfadeTime,
                                        true, true, true);
                                                stateTimer = 0f;
                                                stateDuration = currentWeapon.attackDuration;
                                            }
                                        }
                                    }
                                }

                                break;
                            }
                        case CharacterState.Attack:
                            {
                                if (currentWeapon.attackCooldown == 0f && stateTimer > currentWeapon.attackDuration)
                                {
                                    attackTimer = 0f;
                                    playSound = true;
                                    if (currentWeapon.canChargeAttack && moveAxisForward > 0f && MaxStableMoveSpeed == runSpeed)
                                    {
                                        TransitionToState(CharacterState.ChargeAttack);
                                        if (torsoAnim != CharacterAnimState.ChargeAttack)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.ChargeAttack, currentWeapon.chargeAttackDuration, crossfadeTime,
                                        true, true, true);
                                                    stateTimer = 0f;
                                        stateDuration = currentWeapon.chargeAttackDuration;
                                        }
                                    }
                                    else
                                    {
                                        TransitionToState(CharacterState.Attack);
                                        if (torsoAnim != CharacterAnimState.Attack)
                                        {
                                            bodyState = Animate(0, CharacterAnimState.Attack, currentWeapon.attackDuration, crossfadeTime,
                                        true, true, true);
                                            stateTimer = 0f;
                                        stateDuration = currentWeapon.attackDuration;
                                        }
                                    }
                                }

                                break;
                            }
                    }
                }
            }
            else if (currentWeapon.currentMagazine <= 0 && attackTimer >= currentWeapon.attackDuration)
            {
                // When the weapon is not ready, its magazine is empty and the previous attack is
                // over, a reload starts if SetReloading allows it. Otherwise, outside a reload,
                // ammoClick plays if it is set and the attack source is silent.
                if (currentWeapon.SetReloading())
                {
                    StartReloading();
                }else if (!reloading && ammoClick != null && !attackSource.isPlaying)
                {
                    attackSource.PlayOneShot(ammoClick);
                }
            }
        }

        /// <summary>
        /// Public reload request. It is accepted only with the arms fully up and after the current
        /// attack's duration, and only if the weapon agrees through SetReloading.
        /// </summary>
        public void Reload()
        {
            if (currentWeapon != null)
            {
                if (!lowerArms && lowerArmsTimer <= 0f && attackTimer >= currentWeapon.attackDuration)
                {
                    if (currentWeapon.SetReloading())
                    {
                        StartReloading();
                    }
                }
            }
        }
        
        /// <summary>
        /// Restarts the weapon's reload timer and lowers the arms over the smaller of
        /// defaultLowerArmsDuration and 40% of the reload: with the default of 0.3, a 0.5 s reload
        /// lowers in 0.2 s and a 2 s reload in 0.3 s. StandardUpdate then advances the timer while
        /// in Default.
        /// </summary>
        private void StartReloading()
        {
            reloading = true;
            currentWeapon.reloadTimer = 0f;
            SetLowerArms(true, Mathf.Min(defaultLowerArmsDuration, (currentWeapon.reloadDuration * 0.4f)));
        }
        
        /// <summary>
        /// Changes the direction and duration of the arm motion without a visible jump, by
        /// rescaling the timer to keep the same ratio: 0.15 of 0.3, half way, becomes 0.3 of a new
        /// 0.6. A call with the current direction changes nothing, not even the duration.
        /// </summary>
        private void SetLowerArms(bool state, float duration)
        {
            if (lowerArms != state)
            {
                lowerArmsTimer = duration * (lowerArmsTimer / lowerArmsDuration);
                
                lowerArms = state;
                lowerArmsDuration = duration;
            }
        }
        
        /// <summary>
        /// Cycles by add with wrap-around, skipping locked weapons one step at a time in add's
        /// direction; if the search returns to the current weapon, nothing happens. With four
        /// weapons, current index 3, add 1 and weapon 0 locked, it picks 1. The swap itself waits
        /// for the arms to lower over the current weapon's equipTime.
        /// </summary>
        public void NextWeapon(int add)
        {
            if (inventory != null)
            {
                int tempID = weaponID + add;
                if (tempID >= inventory.weapons.Length)
                {
                    tempID = 0;
                }else if (tempID < 0)
                {
                    tempID = inventory.weapons.Length - 1;
                }

                while (tempID != weaponID)
                {
                    if (inventory.weapons[tempID].unlocked)
                    {
                        changeWeapon = true;
                        nextWeaponID = tempID;
                        SetLowerArms(true, currentWeapon.equipTime);
                        break;
                    }
                    else
                    {
                        if (add > 0)
                        {
                            tempID++;
                            if (tempID >= inventory.weapons.Length)
                            {
                                tempID = 0;
                            }
                        }else
                        {
                            tempID--;
                            if (tempID < 0)
                            {
                                tempID = inventory.weapons.Length - 1;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Direct selection. It is ignored for the current weapon, a locked weapon, or an index at
        /// or beyond the weapon count.
        /// </summary>
        public void SwitchToWeapon(int i)
        {
            if (inventory != null)
            {
                if (i < inventory.weapons.Length && i != weaponID && inventory.weapons[i].unlocked)
                {
                    changeWeapon = true;
                    nextWeaponID = i;
                    SetLowerArms(true, currentWeapon.equipTime);
                }
            }
        }
        
        /// <summary>
        /// Called from StandardUpdate once the arms are fully lowered. It destroys both hand
        /// instances, spawns the new handler prefab under animManager.weaponAttach and adopts the
        /// weapon's burst rate. Each SimpleWeapon keeps its own reload state, so switching back
        /// mid-reload resumes it.
        /// </summary>
        private void EquipWeapon(int id)
        {
            if (inventory.weapons[id].unlocked)
            {
                if (weapObjectRight != null)
                {
                    Destroy(weapObjectRight.gameObject);
                }
                if (weapObjectLeft != null)
                {
                    Destroy(weapObjectLeft.gameObject);
                }

                weaponID = id;
                currentWeapon = inventory.weapons[id];
                SpawnWeapon(currentWeapon.handlerPrefab.gameObject, null, animManager.weaponAttach, null, null);
                burstDelay = currentWeapon.burstRate;


                if (currentWeapon.useAmmo)
                {
                    // The magazine never holds more than the remaining ammo: a magazine of 30 with
                    // 12 rounds left becomes 12.
                    currentWeapon.currentMagazine = Mathf.Min(currentWeapon.currentMagazine, currentWeapon.ammo.quantity);
                }

                reloading = currentWeapon.reloading;
                if (reloading)
                {
                    // If the rest of the reload fits within equipTime, the arms rise over
                    // equipTime. Otherwise they stay fully lowered at the usual reload lowering
                    // duration. Unless the rest is shorter than that duration, the pending switch
                    // is cleared so StandardUpdate's reload branch raises the arms near the end.
                    if (currentWeapon.reloadDuration - currentWeapon.reloadTimer <= currentWeapon.equipTime)
                    {
                        SetLowerArms(false, currentWeapon.equipTime);
                    }else
                    {
                        lowerArmsDuration = Mathf.Min(defaultLowerArmsDuration, (currentWeapon.reloadDuration * 0.4f));
                        lowerArmsTimer = lowerArmsDuration;
                        if (currentWeapon.reloadDuration - currentWeapon.reloadTimer < lowerArmsDuration)
                        {
                            SetLowerArms(false, currentWeapon.reloadDuration - currentWeapon.reloadTimer);
                        }else
                        {
                            changeWeapon = false;
                        }
                    }
                }else
                {
                    // A weapon that is not reloading rises over equipTime, and changeWeapon clears
                    // when the rise completes.
                    SetLowerArms(false, currentWeapon.equipTime);
                }
                myCombatController.Initialize(currentWeapon);
                currentWeapon.soundSource = attackSource;
                // Resetting bodyAnim forces HandleMovementAnimation to replay the body clip with
                // the new weapon's hand type.
                bodyAnim = CharacterAnimState.Null;
            }
        }
        
        /// <summary>
        /// Unlocking a locked weapon also switches to it; an already unlocked id is ignored.
        /// </summary>
        public void UnlockWeapon(int id)
        {
            if (inventory != null)
            {
                if (id < inventory.weapons.Length && !inventory.weapons[id].unlocked)
                {
                    inventory.weapons[id].unlocked = true;

                    changeWeapon = true;
                    nextWeaponID = id;
                    SetLowerArms(true, currentWeapon.equipTime);
                }
            }
        }
        
        /// <summary>
        /// Points the current weapon's ammo at the first inventory entry of the same type.
        /// </summary>
        private void SetAmmo()
        {
            for (int i = 0; i < inventory.ammo.Length; i++)
            {
                if (currentWeapon.ammo.type == inventory.ammo[i].type)
                {
                    currentWeapon.ammo = inventory.ammo[i];
                    break;
                }
            }
        }
        
        /// <summary>
        /// Adds ammo to each unlocked weapon of the given ammo type, capped at maxAmmo: 15 + 10
        /// with a cap of 20 gives 20. Locked weapons get nothing.
        /// </summary>
        public void AddAmmo(AmmoType type, int quantity)
        {
            if (inventory != null)
            {
                for (int i = 0; i < inventory.weapons.Length; i++)
                {
                    if (inventory.weapons[i].unlocked && inventory.weapons[i].ammo.type == type)
                    {
                        inventory.weapons[i].ammo.quantity = Mathf.Min(inventory.weapons[i].ammo.quantity + quantity, inventory.weapons[i].ammo.maxAmmo);
                    }
                }
            }
        }
        
        /// <summary>
        /// IK and animator always receive the same lowering ratio.
        /// </summary>
        private void SetLowerArmsRatio(float ratio)
        {
            myIK.SetLowerArmsRatio(ratio);
            myAnimator.SetLowerArmsRatio(ratio);
        }
        
        /// <summary>
        /// Public counterpart of ScopeBlock; like it, the flag lasts until the next StandardUpdate
        /// clears it.
        /// </summary>
        public void Block()
        {
            scopeBlock = true;
        }
        
        /// <summary>
        /// StandardUpdate calls this on each frame past the damage point. playSound is set when an
        /// attack starts and cleared at the end here, so the flash burst and the sound happen once
        /// per attack.
        /// </summary>
        private void PlayAttackStuff()
        {
            if (playSound && hasMuzzleFlash)
            {
                doMuzzleFlash = true;
                muzzFlashCounter = 0;
                muzzFlashTimer = burstDelay;
            }
            if (currentWeapon == null)
            {
                if (playSound && soundLibrary < ExamplePlayer.threadManager.AllSoundLibraries.Length)
                {
                    // Melee units (useDefaultAttackSound is !ranged) play the shared swing clip at
                    // swingVolume. Other units play a random SwingFire clip from their sound
                    // library at full volume.
                    if (useDefaultAttackSound)
                    {
                        attackSource.volume = swingVolume;
                        // Pitch is 0.9 plus up to 0.2 scaled by timeScale: 0.9 to 1.1 at normal
                        // speed, 0.9 to 1.0 at half speed.
                        attackSource.pitch = 0.9f + Random.value * 0.2f * Time.timeScale;
                        attackSource.PlayOneShot(defaultAttackSound);
                    }else if (ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].SwingFire.Length != 0)
                    {
                        attackSource.volume = 1f;
                        attackSource.pitch = 0.9f + Random.value * 0.2f * Time.timeScale;
                        attackSource.PlayOneShot(ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].SwingFire[rnd.Next(
                                ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].SwingFire.Length)]);
                    }
                }
            }else if (playSound && currentWeapon.soundLibrary < ExamplePlayer.threadManager.AllSoundLibraries.Length)
            {
                if (useDefaultAttackSound)
                {
                    attackSource.volume = swingVolume;
                    attackSource.pitch = 0.9f + Random.value * 0.2f * Time.timeScale;
                    attackSource.PlayOneShot(defaultAttackSound);
                }else if (ExamplePlayer.threadManager.AllSoundLibraries[currentWeapon.soundLibrary].SwingFire.Length != 0)
                {
                    attackSource.volume = 1f;
                    attackSource.pitch = 0.9f + Random.value * 0.2f * Time.timeScale;
                    attackSource.PlayOneShot(ExamplePlayer.threadManager.AllSoundLibraries[currentWeapon.soundLibrary].SwingFire[rnd.Next(
                            ExamplePlayer.threadManager.AllSoundLibraries[currentWeapon.soundLibrary].SwingFire.Length)]);
                }
            }
            playSound = false;
        }
        
        /// <summary>
        /// Plays a random IdleDialog clip from the unit's sound library, pitched at timeScale plus
        /// the library's PitchAdd. It stays silent when the library index is out of range or the
        /// library has no dialog.
        /// </summary>
        private void PlayCheerSound()
        {

            if (soundLibrary < ExamplePlayer.threadManager.AllSoundLibraries.Length)
            {
                if (ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].IdleDialog.Length != 0)
                {
                    cheerSource.clip = ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].IdleDialog[rnd.Next(ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].IdleDialog.Length)];
                    cheerSource.pitch = Time.timeScale + cheerPitchAdd;
                    cheerSource.Play();
                }
            }
        }

        /// <summary>
        /// Only the first call starts deadTimer, so repeated health checks do not restart the
        /// countdown.
        /// </summary>
        public void CharacterDeath()
        {
            if (!dead)
            {
                dead = true;
                deadTimer = 0;
            }
        }

        /// <summary>
        /// Converts army stats. Speeds are multiplied by 1.2 (JogSpeed 5 gives 6); units are
        /// full-auto at AttackSpeed 0.2 or less; cooldown is half of AttackBreakTime; awareRange
        /// reaches 50 beyond AttackRange; charge attacks exist when ChargeAttackRange exceeds
        /// AttackRange.
        /// </summary>
        private void ApplyUnitStats(Army army)
        {
            ranged = army.Projectile != null;
            useDefaultAttackSound = !ranged;
            awareRange = 50f + army.AttackRange;
            canChargeAttack = army.ChargeAttackRange > army.AttackRange;
            canStrafeAttack = army.FireStrafe;
            jogSpeed = army.JogSpeed * 1.2f;
            runSpeed = army.RunSpeed * 1.2f;
            walkSpeed = army.WalkSpeed * 1.2f;
            fullAuto = army.AttackSpeed <= 0.2f;
            if (canStrafeAttack)
            {
                attackDuration = army.AttackSpeed;
            }else
            {
                attackDuration = army.AttackSpeed;
            }
            attackRange = army.AttackRange;
            attackCooldown = army.AttackBreakTime * 0.5f;
            // attackTimer and stateTimer are preset exactly to the values the attack gates
            // require, so the first attack is allowed at once.
            attackTimer = attackDuration + attackCooldown;
            stateTimer = attackCooldown + crossfadeTime;
            chargeAttackDuration = army.ChargeAttackSpeed;
            fireAmount = army.BurstCount;
            burstDelay = army.BurstDelay;
            soundLibrary = army.SoundLibrary;
            if (soundLibrary < ExamplePlayer.threadManager.AllSoundLibraries.Length)
            {
                cheerPitchAdd = ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].PitchAdd;
            }
            // Vehicle orientation starts upright, and the turret starts along the character's
            // current forward.
            vehicleUp = Vector3.up;
            turretForward = transform.forward;
            MaxStableMoveSpeed = jogSpeed;
            damageTimeNormalized = army.DamageTimeNormalize;
        }

        /// <summary>
        /// Within attackDuration plus crossfade after an attack, sprinting only jogs. With
        /// camDistRatio at zero, any forward or backward input runs; otherwise only forward input
        /// does. Sideways-only input jogs.
        /// </summary>
        private void Sprint()
        {
            if (attackTimer < attackDuration + defaultCrossfadeTime)
            {
                MaxStableMoveSpeed = jogSpeed;
            }else if (Mathf.Abs(moveAxisForward)> 0f && camDistRatio == 0f)
            {
                MaxStableMoveSpeed = runSpeed;
            }else if (moveAxisForward > 0f)
            {
                MaxStableMoveSpeed = runSpeed;
            }else
            {
                MaxStableMoveSpeed = jogSpeed;
            }
        }

        private void Walk()
        {
            MaxStableMoveSpeed = walkSpeed;
        }

        private void Jog()
        {
            MaxStableMoveSpeed = jogSpeed;
        }
        
        private void ScopeBlock()
        {
            scopeBlock = true;
        }
        
        /// <summary>
        /// Records the requested state for the body and/or the torso, then asks the animator. The
        /// current weapon's hand type is passed when a weapon is equipped, and canStrafeAttack is
        /// passed in both cases.
        /// </summary>
        public BGAnimationState Animate(int layer, CharacterAnimState state, float playSpeed, float fadeTime, bool speedIsDuration, bool setBody, bool setTorso)
        {
            if (setBody) bodyAnim = state;
            if (setTorso) torsoAnim = state;
            if (currentWeapon == null)
            {
                return myAnimator.Animate(layer, state, playSpeed, fadeTime, speedIsDuration, canStrafeAttack);
            }
            else
            {
                return myAnimator.Animate(layer, currentWeapon.handlerPrefab.handType, state, playSpeed, fadeTime, speedIsDuration, canStrafeAttack);
            }
        }
        
        /// <summary>
        /// Lets the animator hand back an updated handle, matched by stateID against the body
        /// handle first and then the torso handle; a state matching neither is ignored.
        /// </summary>
        public void ReturnAnimationState(BGAnimationState state)
        {
            if (bodyState.stateID == state.stateID)
            {
                bodyState = state;
            }else if (torsoState.stateID == state.stateID)
            {
                torsoState = state;
            }
        }
    }
}
