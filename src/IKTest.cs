/*
 * Adjusts an animated character model so a camera can sit in its head. It moves the body so the
 * head reaches a target point, bends the hip toward the camera pitch, shifts arms and legs,
 * shrinks the head and pulls a weapon scope toward the camera. Initialize finds bones and records
 * rest values. CameraUpdate, Scope, SetArms and SetLowerArmsRatio only store per-frame inputs, and
 * ExternalLateUpdate applies them. fpCamRatio picks the path: at 0 the model returns to its rest
 * placement, at 1 full first-person offsets apply, and in between each offset is scaled by that
 * ratio.
 */
using UnityEngine;
using KinematicCharacterController;
using KinematicCharacterController.Examples;

public class IKTest : MonoBehaviour
{
    /// <summary>
    /// Neck scale captured in Initialize; every path that shrinks the head restores from this
    /// value, not from the current scale.
    /// </summary>
    private Vector3 originalHeadScale = Vector3.one;
    /// <summary>
    /// Rest local position of the scope's parent, recorded only for models without arms, where that
    /// parent is moved directly.
    /// </summary>
    private Vector3 defaultScopePos = Vector3.zero;
    private float headClearance = 0.1f;
    /// <summary>
    /// Distance in world units the head is kept behind the head target along the camera's look
    /// direction.
    /// </summary>
    private float headOffset = 0.04f;
    /// <summary>
    /// How far, in world units, both upper arms are pushed along the look direction in first
    /// person.
    /// </summary>
    private float armForwardOffset = 0.12f;

    /// <summary>
    /// Leg shift per unit of downward look: looking 30° below horizontal gives a dot of 0.5, so
    /// legs move 0.1 forward and 0.1 down; Initialize scales both for ranged weapons.
    /// </summary>
    private float legForwardOffset = 0.2f;
    private float legDownOffset = 0.2f;

    //how much of our hip rotation is based on the cameras look dir?
    private float maxHipAngle = 90;
    /// <summary>
    /// Looking up clamps the hip pitch to maxHipAngle and looking down to minHipAngle; ranged
    /// weapons raise the downward limit to match the upward one.
    /// </summary>
    private float minHipAngle = 35;

    /// <summary>
    /// Seconds sprintTimer takes to run between 0 and full; hip bending and leg shifts scale by
    /// sprintTimer / sprintDuration.
    /// </summary>
    private float sprintDuration = 0.3f;

    private ExampleCharacterCamera camera;
    protected Animator animator;

    public bool ikActive = false;
    private Transform headTransform;
    private Transform headTarget;
    private Transform neckBone;

    private Transform rightArmBone = null;
    private Transform leftArmBone = null;
    private Transform hipBone = null;
    private Transform leftLegBone = null;
    private Transform rightLegBone = null;

    private Transform scopeTarget = null;

    private Renderer[] allRenders;
    

    private Vector3 camForward;
    private Vector3 characterForward;
    private Vector3 defaultHeadPosition;
    private Vector3 fpHeadPosition;
    private Vector3 leftArmOffset;
    private Vector3 rightArmOffset;
    /// <summary>
    /// 0 means third person and 1 full first person; values in between blend every first-person
    /// offset.
    /// </summary>
    private float fpCamRatio = 0f;
    private float fpCamHeightBoost = 0f;
    /// <summary>
    /// Counts down while sprinting and up otherwise, clamped to [0, sprintDuration]; because it
    /// starts at 0, the hip only begins following the camera as it fills.
    /// </summary>
    private float sprintTimer;
    private float lowerArmsRatio;
    private float scopeRatio;
    private bool ranged;
    private bool vehicle;
    private bool dead;
    private bool hasHead = false;
    /// <summary>
    /// When set, the head's parent is the bone that gets shrunk instead of the head transform
    /// itself.
    /// </summary>
    private bool fpShrinkNeck = false;
    private bool hasArms = false;
    private bool hasHip = false;
    private bool hasLegs = false;
    private bool hasNeck = false;
    /// <summary>
    /// True unless the camera setup asks for no head culling; hasNeck requires it.
    /// </summary>
    private bool scaleHead = false;
    private bool sprinting = false;
    /// <summary>
    /// Chosen by the camera setup: bend at the Hips bone instead of Spine and counter-rotate the
    /// upper legs.
    /// </summary>
    private bool oddSkeleton = false;
    private bool fpStaticBody = false;
    /// <summary>
    /// Whichever upper leg bones exist on an odd skeleton; every hip rotation is undone on them so
    /// the legs keep their world orientation.
    /// </summary>
    private Transform[] oddFPLegBones;

    /// <summary>
    /// Must run before ExternalLateUpdate: it finds the bones and reads head and target heights
    /// once from the current pose, so whatever pose the model holds here is baked into both head
    /// positions.
    /// </summary>
    public void Initialize(Transform headTarget, Transform head, CharacterSetup3.FpsStuff camStuff, ExampleCharacterCamera camera, bool vehicle, bool ranged)
    {
        this.camera = camera;
        this.vehicle = vehicle;
        this.ranged = ranged;
        dead = false;
        ikActive = true;
        // The Animator is taken from this GameObject; ExternalLateUpdate does nothing without one.
        animator = GetComponent<Animator>();
        this.headTarget = headTarget;
        headTransform = head;
        scaleHead = !camStuff.FpsNoHeadCull;
        fpCamHeightBoost = camStuff.FpsCamHeightBoost;

        // Ranged weapons move the legs further (0.2 becomes 0.3 forward and 0.35 down) and let the
        // hip pitch down as far as up, 90°.
        if (ranged)
        {
            legForwardOffset *= 1.5f;
            legDownOffset *= 1.75f;
            minHipAngle = maxHipAngle;
        }
        if (headTransform == null)
        {
            //raw model without a head, just use internal stuff
            hasHead = false;
            // Without a head, the target keeps its own local position plus the third-person boost,
            // and the first-person point sits straight above the model's origin.
            defaultHeadPosition = new Vector3(headTarget.localPosition.x, headTarget.localPosition.y + camStuff.ThirdPersonCamHeightBoost, headTarget.localPosition.z);
            fpHeadPosition = new Vector3(0, headTarget.localPosition.y + fpCamHeightBoost, 0);
        }
        else
        {
            hasHead = true;
            // Third-person height is 90% of the head's height above this model plus the boost: a
            // head 1.8 above with a boost of 0.2 gives y = 1.82. First-person height is the full
            // head height plus the first-person boost, with x and z zeroed.
            defaultHeadPosition = new Vector3(headTarget.localPosition.x, (headTransform.position.y - transform.position.y) * 0.9f + camStuff.ThirdPersonCamHeightBoost, headTarget.localPosition.z);
            fpHeadPosition = new Vector3(0, headTransform.position.y - transform.position.y + fpCamHeightBoost, 0);
        }

      
        // Only humanoid rigs get hip, leg and arm bones; other models can at most shrink the head.
        if (animator.isHuman)
        {
           
            neckBone = animator.GetBoneTransform(HumanBodyBones.Neck);
            // Rigs without a mapped neck fall back to the head transform, or to its parent when
            // fpShrinkNeck is set.
            if (neckBone == null && hasHead)
            {
                if (fpShrinkNeck)
                    neckBone = headTransform.parent;
                else
                    neckBone = headTransform;
            }
            oddSkeleton = camStuff.OddSkeleton;
            fpStaticBody = camStuff.FPStaticBody;
            if (oddSkeleton)
                hipBone = animator.GetBoneTransform(HumanBodyBones.Hips);
            else
                hipBone = animator.GetBoneTransform(HumanBodyBones.Spine);
            leftLegBone = animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
            rightLegBone = animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
            rightArmBone = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
            leftArmBone = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
            // On odd skeletons the leg array always exists and is empty if neither leg is mapped,
            // so the counter-rotation loops can run without a null check.
            if (oddSkeleton)
            {
                if (leftLegBone != null && rightLegBone != null)
                    oddFPLegBones = new Transform[2] { leftLegBone, rightLegBone };
                else if (leftLegBone != null)
                    oddFPLegBones = new Transform[1] { leftLegBone };
                else if (rightLegBone != null)
                    oddFPLegBones = new Transform[1] { rightLegBone };
                else
                    oddFPLegBones = new Transform[0];
            }
            leftArmOffset = leftArmBone.localPosition;
            rightArmOffset = rightArmBone.localPosition;
        }
        else if (hasHead)
        {
            if (fpShrinkNeck)
                neckBone = headTransform.parent;
            else
                neckBone = headTransform;
        }
        // hasNeck means the head may be shrunk: head culling must be allowed and there must be a
        // bone to scale.
        if (scaleHead && neckBone != null)
        {
            hasNeck = true;
            originalHeadScale = neckBone.localScale;
        }
        if (hipBone != null)
            hasHip = true;
        // Legs and arms are only adjusted when both sides were found.
        if (leftLegBone != null && rightLegBone != null)
            hasLegs = true;
        if (leftArmBone != null && rightArmBone != null)
            hasArms = true;


    }

    /// <summary>
    /// For models without arms, the scope's parent is moved directly each frame, so its local
    /// position is saved now and restored before each move; otherwise the offsets would build up
    /// frame after frame.
    /// </summary>
    public void SetScopeTarget(Transform scope)
    {
        scopeTarget = scope;
        if(scopeTarget != null && !hasArms)
            defaultScopePos = scopeTarget.parent.localPosition;
    }
    public bool HasScopeTarget()
    {
        // Uses Unity's object test, so a destroyed scope counts as no scope.
        if (scopeTarget)
            return true;
        return false;
    }

    /// <summary>
    /// Only records the sprint flag; ExternalLateUpdate turns it into a 0.3-second fade of the hip
    /// bend and leg shift.
    /// </summary>
    public void SetArms(bool sprint)
    {
        sprinting = sprint;
    }
    /// <summary>
    /// Applies the stored inputs to bones that already hold this frame's pose. Rotations are
    /// pre-multiplied and positions are offset from their current values, so each call makes one
    /// adjustment on top of whatever pose is there. Needs Initialize first, since it reads
    /// headTarget and the cached bones.
    /// </summary>
    public void ExternalLateUpdate()
    {
        if (animator)
        {
            if (dead)
            {
                // Dead characters go back to their rest placement every frame, and the head is
                // restored to full size.
                transform.localPosition = Vector3.zero;
                headTarget.localPosition = defaultHeadPosition;
                if (scaleHead && hasNeck)
                    neckBone.localScale = originalHeadScale;
            }
            else
            {
                if (ikActive)
                {
                    // A ratio of 0 or below takes the reset branch at the end instead.
                    if (fpCamRatio > 0f)
                    {

                        if (headTarget != null)
                        {
                            if(sprinting)
                                sprintTimer = Mathf.Max(sprintTimer - Time.deltaTime, 0);
                            else
                                sprintTimer = Mathf.Min(sprintTimer + Time.deltaTime, sprintDuration);
                            // Example: after 0.15 s of sprinting from full, sprintTimer is 0.15
                            // and sprintMult is 0.5, halving the hip bend and leg shift.
                            float sprintMult = sprintTimer / sprintDuration;
                            // The head is set back to its original scale first, so that
                            // headTransform.position is measured from an unshrunk head.
                            if (scaleHead && hasNeck)
                                neckBone.localScale = originalHeadScale;
                            // Exactly 1 takes the full first-person path. Any other positive ratio
                            // takes the blended path below, which lerps the head target between
                            // defaultHeadPosition and fpHeadPosition (ratio 0.25 turns heights of
                            // 1.82 and 1.9 into 1.84) and scales each later step by fpCamRatio.
                            if (fpCamRatio == 1f)
                            {
                                //hide the body and cancel other stuff
                                //head target get our new y position move to camera height
                                headTarget.localPosition = fpHeadPosition;
                                if (hasHip)
                                {
                                    if(sprintMult > 0.0f)
                                    {
                                        //looking up or down
                                        //spine bones rotating to camera pitch
                                        //change spine bone to look dir
                                        Quaternion rot;
                                        if(fpStaticBody && headTransform)
                                        {
                                            // The rotation that carries the head's current world
                                            // rotation onto the camera's look rotation; applied at
                                            // the hip, it turns the upper body so the head faces
                                            // along camForward, and sprinting does not fade it.
                                            rot = Quaternion.LookRotation(camForward) * Quaternion.Inverse(headTransform.rotation);
                                        }
                                        else
                                        {
                                            // Pure pitch: from the horizontal part of camForward,
                                            // up or down to camForward itself.
                                            rot = Quaternion.FromToRotation(Vector3.ProjectOnPlane(camForward, Vector3.up).normalized, camForward);
                                            float rotationAngle;   // The angle of rotation in degrees.
                                            Vector3 rotationAxis;  // The axis around which rotation occurs.

                                            // Convert the quaternion to an angle-axis representation.
                                            rot.ToAngleAxis(out rotationAngle, out rotationAxis);

                                            // If the angle is too much, clamp it and reconstruct the quaternion with the clamped angle.
                                            if (Vector3.Dot(camForward, Vector3.up) > 0f)
                                            {
                                                // Clamp the angle.
                                                rotationAngle = Mathf.Clamp(rotationAngle, -maxHipAngle, maxHipAngle);
                                            }
                                            else
                                            {
                                                // Looking down is limited to minHipAngle: a 50°
                                                // downward look becomes 35° for melee weapons (90°
                                                // for ranged), and is then scaled by sprintMult.
                                                rotationAngle = Mathf.Clamp(rotationAngle, -minHipAngle, minHipAngle);
                                            }
                                            // Reconstruct the quaternion with the clamped angle.
                                            rot = Quaternion.AngleAxis(rotationAngle * (sprintMult), rotationAxis);
                                        }


                                        // Pre-multiplying applies rot in world space on top of the
                                        // animated hip rotation.
                                        hipBone.rotation = rot * hipBone.rotation;
                                        if (oddSkeleton)
                                        {
                                            for (int i = 0; i < oddFPLegBones.Length; i++)
                                            {
                                                // Applying the inverse world rotation afterwards
                                                // leaves each leg with the world rotation it had
                                                // before the hip turn.
                                                oddFPLegBones[i].rotation = Quaternion.Inverse(rot) * oddFPLegBones[i].rotation;
                                            }
                                        }
                                        if (hasLegs)
                                        {
                                            // The offset grows with downward look: the dot with
                                            // down is 0.5 at 30° below horizontal, 0 when level,
                                            // and negative when looking up, which moves the legs
                                            // back and up.
                                            leftLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * (sprintMult);
                                            rightLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * (sprintMult);
                                        }
                                    }
                                    else if(fpStaticBody && headTransform)
                                    {
                                        Quaternion rot = Quaternion.LookRotation(camForward) * Quaternion.Inverse(headTransform.rotation);
                                        hipBone.rotation = rot * hipBone.rotation;
                                        if (oddSkeleton)
                                        {
                                            for (int i = 0; i < oddFPLegBones.Length; i++)
                                            {
                                                oddFPLegBones[i].rotation = Quaternion.Inverse(rot) * oddFPLegBones[i].rotation;
                                            }
                                        }
                                        if (hasLegs)
                                        {
                                            leftLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * (sprintMult);
                                            rightLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * (sprintMult);
                                        }
                                    }
                                    
                                }
                                // Scope alignment runs after the hip bend, so it corrects whatever
                                // orientation the hip turn left the scope in.
                                if (scopeTarget != null && scopeRatio > 0f)
                                {
                                    //rotate us to align to the scope
                                    Quaternion rot = (camera.Camera.transform.rotation) * Quaternion.Inverse(scopeTarget.rotation);
                                    rot = Quaternion.Lerp(Quaternion.identity, rot, scopeRatio);
                                    if (hasHip)
                                    {
                                        hipBone.rotation = rot * hipBone.rotation;
                                    }
                                    else
                                    {
                                        // Without a hip bone the whole model turns instead.
                                        transform.rotation = rot * transform.rotation;

                                    }
                                    if (oddSkeleton)
                                    {
                                        for (int i = 0; i < oddFPLegBones.Length; i++)
                                        {
                                            oddFPLegBones[i].rotation = Quaternion.Inverse(rot) * oddFPLegBones[i].rotation;
                                        }
                                    }
                                }
                                // In vehicles the body stays put and the camera moves to the head
                                // instead.
                                if (vehicle)
                                {
                                    if (hasHead)
                                    {
                                        //head height to camera height, no forward offset needed
                                        camera.transform.position = headTransform.position;
                                    }
                                }
                                else
                                {
                                    if (hasHead)
                                    {
                                        // Moves the model by the remaining gap, so the head ends
                                        // at the target, 0.04 back along the look direction and
                                        // fpCamHeightBoost lower. The gap is measured from the
                                        // current head position on each call, so the move is a
                                        // correction, not a running offset.
                                        transform.position += (headTarget.position - headTransform.position - camForward * headOffset - Vector3.up * fpCamHeightBoost);
                                    }
                                }
                                // The head is shrunk to a thousandth of its size only after the
                                // body has been placed, since placement used the unshrunk head
                                // position.
                                if (scaleHead && hasNeck)
                                    neckBone.localScale = 0.001f * originalHeadScale;

                                //player wont see 
                                if (hasArms)
                                {
                                    //new modeL has arms far enough away from head, we can directly change the position
                                    Vector3 offsetDir = camForward;
                                    // Both upper arms move along the camera direction by
                                    // armForwardOffset world units.
                                    rightArmBone.position += offsetDir * armForwardOffset;
                                    leftArmBone.position += offsetDir * armForwardOffset;
                                    // Shifting both arms by scopeRatio times the gap from scope to
                                    // camera pulls a held scope toward the camera; a scopeRatio of
                                    // 0.5 covers about half that gap.
                                    if (scopeTarget != null && scopeRatio > 0f)
                                    {
                            
                                        //adjust for the height of the scope
                                        leftArmBone.position += (camera.transform.position - scopeTarget.position) * scopeRatio;
                                        rightArmBone.position += (camera.transform.position - scopeTarget.position) * scopeRatio;
                                    }
                                    if (lowerArmsRatio > 0f)
                                    {
                                        // Rotates the upper arms about the model's right axis by
                                        // up to 60°: a ratio of 0.5 gives 30°.
                                        Vector3 rotAxis = transform.right;
                                        float rotDeg = 60f * lowerArmsRatio;
                                        rightArmBone.rotation = Quaternion.AngleAxis(rotDeg, rotAxis) * rightArmBone.rotation;
                                        leftArmBone.rotation = Quaternion.AngleAxis(rotDeg, rotAxis) * leftArmBone.rotation;
                                    }
                                }
                                else if (scopeTarget != null)
                                {
                                    // Restoring the rest position first keeps the move below from
                                    // adding to last frame's.
                                    scopeTarget.parent.localPosition = defaultScopePos;
                                    //the scope is attached to a part of the body and is not part of an arm, we just need to move it directly, we dont need to worry about our arms at this point
                                    scopeTarget.parent.position += (camera.transform.position - scopeTarget.position) * scopeRatio;
                                }
                            }
                            else
                            {
                                //head target get our new y position
                                headTarget.localPosition = Vector3.Lerp(defaultHeadPosition, fpHeadPosition, fpCamRatio);
                                

                                if (hasHip)
                                {
                                    //looking up or down
                                    //spine bones rotating to camera pitch
                                    //change spine bone to look dir
                                    if (sprintMult > 0.0f)
                                    {
                                        Quaternion rot;
                                        if (fpStaticBody && headTransform)
                                        {
                                            rot = Quaternion.LookRotation(camForward) * Quaternion.Inverse(headTransform.rotation);
                                            // The static-body turn is blended from no rotation
                                            // toward the full turn by fpCamRatio.
                                            rot = Quaternion.Lerp(Quaternion.identity, rot, fpCamRatio);
                                        }
                                        else
                                        {
                                            Vector3 lastDir = Vector3.ProjectOnPlane(camForward, Vector3.up).normalized;
                                            // In the blend the hip turns only part of the way: the
                                            // target direction is lerped from horizontal toward
                                            // camForward by fpCamRatio, then gets the same clamp
                                            // and sprint scaling.
                                            rot = Quaternion.FromToRotation(lastDir, Vector3.Lerp(lastDir, camForward, fpCamRatio));
                                            float rotationAngle;   // The angle of rotation in degrees.
                                            Vector3 rotationAxis;  // The axis around which rotation occurs.

                                            // Convert the quaternion to an angle-axis representation.
                                            rot.ToAngleAxis(out rotationAngle, out rotationAxis);

                                            // If the angle is too much, clamp it and reconstruct the quaternion with the clamped angle.
                                            if (Vector3.Dot(camForward, Vector3.up) > 0)
                                            {
                                                // Clamp the angle.
                                                rotationAngle = Mathf.Clamp(rotationAngle, -maxHipAngle, maxHipAngle);
                                            }
                                            else
                                            {
                                                rotationAngle = Mathf.Clamp(rotationAngle, -minHipAngle, minHipAngle);
                                            }
                                            // Reconstruct the quaternion with the clamped angle.
                                            rot = Quaternion.AngleAxis(rotationAngle * (sprintMult), rotationAxis);
                                        }
                                        hipBone.rotation = rot * hipBone.rotation;
                                        if (oddSkeleton)
                                        {
                                            for (int i = 0; i < oddFPLegBones.Length; i++)
                                            {
                                                oddFPLegBones[i].rotation = Quaternion.Inverse(rot) * oddFPLegBones[i].rotation;
                                            }
                                        }
                                        if (hasLegs)
                                        {
                                            // Here the leg shift is also scaled by fpCamRatio.
                                            leftLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * fpCamRatio * (sprintMult);
                                            rightLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * fpCamRatio * (sprintMult);
                                        }
                                            
                                    }
                                    else if (fpStaticBody && headTransform)
                                    {
                                        Quaternion rot = Quaternion.LookRotation(camForward) * Quaternion.Inverse(headTransform.rotation);
                                        rot = Quaternion.Lerp(Quaternion.identity, rot, fpCamRatio);
                                        hipBone.rotation = rot * hipBone.rotation;
                                        if (oddSkeleton)
                                        {
                                            for (int i = 0; i < oddFPLegBones.Length; i++)
                                            {
                                                oddFPLegBones[i].rotation = Quaternion.Inverse(rot) * oddFPLegBones[i].rotation;
                                            }
                                        }
                                        if (hasLegs)
                                        {
                                            leftLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * fpCamRatio * (sprintMult);
                                            rightLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * fpCamRatio * (sprintMult);
                                        }
                                    }
                                }
                                if (scopeTarget != null && scopeRatio > 0f)
                                {
                                    //rotate us to align to the scope
                                    //scope target rotation offset to our rotation
                                    Quaternion rot = (camera.Camera.transform.rotation) * Quaternion.Inverse(scopeTarget.rotation);
                                    // Scope alignment fades in with both ratios: a scopeRatio of
                                    // 0.5 and an fpCamRatio of 0.5 lerp from identity at 0.25.
                                    rot = Quaternion.Lerp(Quaternion.identity, rot, scopeRatio * fpCamRatio);
                                    if (hasHip)
                                    {
                                        hipBone.rotation = rot * hipBone.rotation;
                                    }
                                    else
                                    {
                                        transform.rotation = rot * transform.rotation;

                                    }
                                    if (oddSkeleton)
                                    {
                                        for (int i = 0; i < oddFPLegBones.Length; i++)
                                        {
                                            oddFPLegBones[i].rotation = Quaternion.Inverse(rot) * oddFPLegBones[i].rotation;
                                        }
                                    }
                                }


                                //we need to pos our main body so that our actual head is in the camera
                                if (vehicle)
                                {
                                    if (hasHead)
                                    {

                                        // Lerps from wherever the camera is now, so each frame
                                        // closes fpCamRatio of the remaining gap to the head.
                                        camera.transform.position = Vector3.Lerp(camera.transform.position, headTransform.position, fpCamRatio);
                                    }
                                }
                                else
                                {
                                    if (hasHead)
                                    {

                                        // Weights the head correction by fpCamRatio, and a pull
                                        // back toward the parent's origin by the rest: at 0.5,
                                        // half the head gap is closed and the model moves halfway
                                        // from its current position toward the parent.
                                        transform.position += (headTarget.position - headTransform.position - camForward * headOffset - Vector3.up * fpCamHeightBoost) * fpCamRatio + (1 - fpCamRatio) * (transform.parent.position - transform.position);
                                    }
                                }
                                // The head is hidden only past the halfway point; below that it
                                // stays at the scale restored at the top of this frame.
                                if (fpCamRatio > 0.5f)
                                {
                                    if (scaleHead && hasNeck)
                                    {
                                        neckBone.localScale = 0.001f * originalHeadScale;
                                    }
                                }

                                //player wont see
                                if (hasArms)
                                {
                                    //new modeL has arms far enough away from head, we can directly change the position
                                    Vector3 offsetDir = camForward;
                                    rightArmBone.position += offsetDir * armForwardOffset * fpCamRatio;
                                    leftArmBone.position += offsetDir * armForwardOffset * fpCamRatio;
                                    if (scopeTarget != null && scopeRatio > 0f)
                                    {
                           
                                        //adjust for the height of the scope
                                        leftArmBone.position += (camera.transform.position - scopeTarget.position) * scopeRatio * fpCamRatio;
                                        rightArmBone.position += (camera.transform.position - scopeTarget.position) * scopeRatio * fpCamRatio;
                                    }
                                    if (lowerArmsRatio > 0f)
                                    {
                                        Vector3 rotAxis = transform.right;
                                        // The lowering angle is 60° × lowerArmsRatio × fpCamRatio,
                                        // so values of 1 and 0.5 give 30°.
                                        float rotDeg = 60f * lowerArmsRatio * fpCamRatio;
                                        rightArmBone.rotation = Quaternion.AngleAxis(rotDeg, rotAxis) * rightArmBone.rotation;
                                        leftArmBone.rotation = Quaternion.AngleAxis(rotDeg, rotAxis) * leftArmBone.rotation;
                                    }
                                }
                                else if (scopeTarget != null)
                                {
                                    scopeTarget.parent.localPosition = defaultScopePos;
                                    //the scope is attached to a part of the body and is not part of an arm, we just need to move it directly, we dont need to worry about our arms at this point
                                    scopeTarget.parent.position += (camera.transform.position - scopeTarget.position) * scopeRatio * fpCamRatio;
                                }

                            }
                        }
                    }
                    else
                    {
                        //spawn our model back into the center
                        transform.localPosition = Vector3.zero;
                        // Outside first person every adjustment is undone: the model sits at its
                        // parent's origin, the head target at third-person height, the head at
                        // full size, and an armless model's scope at its rest spot.
                        headTarget.localPosition = defaultHeadPosition; 
                        if (scaleHead && hasNeck)
                            neckBone.localScale = originalHeadScale;
                        if(scopeTarget != null && !hasArms)
                            scopeTarget.parent.localPosition = defaultScopePos;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 0 leaves the arms as posed; 1 rotates them 60° about the model's right axis in first person.
    /// </summary>
    public void SetLowerArmsRatio(float ratio)
    {
        lowerArmsRatio = ratio;
    }

    /// <summary>
    /// Only stores the inputs, and ExternalLateUpdate uses them, so call this first each frame.
    /// Until it is called, fpCamRatio is 0 and the model stays at its rest placement.
    /// </summary>
    public void CameraUpdate(float camRatio, Vector3 camForward, Vector3 characterForward)
    {
        fpCamRatio = camRatio;
        this.camForward = camForward;
        this.characterForward = characterForward;
    }

    /// <summary>
    /// Only Initialize clears this flag again.
    /// </summary>
    public void Death()
    {
        dead = true;
    }
    /// <summary>
    /// 0 turns scope alignment off; 1 aligns the scope fully with the camera.
    /// </summary>
    public void Scope(float scopeRatio)
    {
        this.scopeRatio = scopeRatio;
    }
}
