/*
 * Drives the camera's dynamic offset from curves sampled over time. Each CameraOffset tracks a
 * playback position, read either from an AnimationState or from its own timer, plus a fade weight.
 * Offsets live in two lists: a movement list, where adding one fades the others out, and an
 * additive list, where entries stack and drop off when finished. After ForceStart has set the
 * camera and created the lists, ExternalLateUpdate is called each frame; it zeroes the totals,
 * advances and sums both lists, and writes the result to orbitCam.DynamicOffset. Entries flagged
 * applyFinalOffset push their end value into the camera through ApplyOffset before they are
 * removed.
 */
using System.Collections.Generic;
using UnityEngine;
using KinematicCharacterController;
using KinematicCharacterController.Examples;

/// <summary>
/// Serialized container of curves: the Curve3D fields hold three-axis offsets and the
/// AnimationCurve fields a single value each.
/// </summary>
[System.Serializable]
public class CameraCurves
{
    //Movement Curves
    public Curve3D runShake;
    //Other Curves
    public Curve3D rebound;
    public Curve3D getHit;
    public Curve3D blockHit;
    public Curve3D blockBash;
    public Curve3D jump;
    public Curve3D landing;
    public Curve3D knockBack;
    //One Off Curves
    public AnimationCurve getUpCurve;
    public AnimationCurve recoil;

    [Header("Climbing Curves")]
    public Curve3D catchLedgeCurve;
    public Curve3D climbUpRightCurve;
    public Curve3D climbUpLeftCurve;
    public Curve3D climbOverCurve;
}

/// <summary>
/// Three independent axis curves sampled at the same ratio; an axis left null reads as 0 when
/// evaluated.
/// </summary>
[System.Serializable]
public class Curve3D
{
    public AnimationCurve curveX;
    public AnimationCurve curveY;
    public AnimationCurve curveZ;
}

/// <summary>
/// Not a MonoBehaviour, so nothing here runs on its own, and both offset lists stay null until
/// ForceStart.
/// </summary>
[System.Serializable]
public class CameraOffsetManager
{

    /// <summary>
    /// One playing offset: animationTimeRatio (0 to 1) is where the curve is sampled, lerpRatio is
    /// its fade weight and offsetMultiplier a fixed scale. Instances are compared by reference in
    /// the Add and Stop methods, so passing the same object again finds the entry already in a
    /// list.
    /// </summary>
    [System.Serializable]
    public class CameraOffset
    {
        public AnimationState myState;
        public Curve3D myCurve;
        public bool animLinked;
        /// <summary>
        /// Whether the linked state was enabled last frame, used to spot the first frame after it
        /// stopped.
        /// </summary>
        public bool wasActive;
        public bool loopAnim;
        public bool useCurveMult;
        public bool inTransition;
        public bool fadeIn;
        public bool stopped;
        public bool applyFinalOffset;
        /// <summary>
        /// Linked state's normalizedTime as seen at the end of the last update; also the start
        /// point when an entry is moved onto its own timer.
        /// </summary>
        public float prevNormalizedTime;
        public float animationTimeRatio;
        public float playTimer;
        public float playDuration;
        /// <summary>
        /// Shifts the sampled point back along the curve; the result is wrapped into 0..1
        /// afterwards.
        /// </summary>
        public float timeOffset;
        public float lerpRatio;
        public float fadeTimer;
        public float fadeTimerMax;
        /// <summary>
        /// Fade length used by Fade(bool) when no explicit length is given.
        /// </summary>
        public float defaultFadeTimerMax;
        public float offsetMultiplier;
        public Vector3 curveMultVector;

        /// <summary>
        /// Advances the sample position for this frame. Linked entries take the fractional part of
        /// the state's normalizedTime minus timeOffset, so normalizedTime 2.3 with timeOffset 0.5
        /// gives 0.3 - 0.5 = -0.2, wrapped to 0.8. Unlinked entries add deltaTime to playTimer and
        /// divide it by playDuration.
        /// </summary>
        public void CalculateTimeRatio()
        {
            if (animLinked)
            {
                if (myState.enabled)
                {
                    animationTimeRatio = myState.normalizedTime - ((int)myState.normalizedTime) - timeOffset;
                }
                else
                {
                    // A disabled AnimationState is not advanced by the Animation component, so
                    // time is stepped here instead and the curve keeps moving after the clip
                    // stops. On the first disabled frame the value recorded last frame is restored
                    // before stepping. With length 2, speed 1 and deltaTime 0.02, this adds 0.01
                    // per frame.
                    if (wasActive)
                    {
                        myState.normalizedTime = prevNormalizedTime;
                    }

                    myState.normalizedTime += Time.deltaTime * myState.speed / myState.length;
                    animationTimeRatio = myState.normalizedTime - ((int)myState.normalizedTime) - timeOffset;
                }

                // Subtracting timeOffset can push the ratio below 0. A single wrap suffices while
                // timeOffset stays below 1, because the fractional part is already below 1.
                if (animationTimeRatio < 0)
                {
                    animationTimeRatio++;
                }

                // Recorded for the next frame's disabled branch, which restores prevNormalizedTime
                // once the state stops.
                wasActive = myState.enabled;
                prevNormalizedTime = myState.normalizedTime;
            }
            else
            {
                playTimer += Time.deltaTime;

                // A non-looping timer keeps counting past playDuration, so the ratio exceeds 1,
                // and CalculateAddCamOffset uses that as its end signal. Looping subtracts one
                // duration: with duration 0.5, a timer of 0.52 becomes 0.02.
                if (loopAnim)
                {
                    if (playTimer > playDuration)
                    {
                        playTimer -= playDuration;
                    }
                }
                animationTimeRatio = playTimer / playDuration;
            }
        }

        /// <summary>
        /// Starts a fade only when the direction changes, so calling this every frame does not
        /// restart a running fade; the fade length is defaultFadeTimerMax. Fading in also clears
        /// stopped.
        /// </summary>
        public void Fade(bool state)
        {
            if (fadeIn != state)
            {
                fadeIn = state;
                CheckTransition(defaultFadeTimerMax);
            }
            if (fadeIn)
            {
                stopped = false;
            }
        }

        /// <summary>
        /// Same as Fade(bool), but a started or reversed fade lasts newMax seconds.
        /// </summary>
        public void Fade(bool state, float newMax)
        {
            if (fadeIn != state)
            {
                fadeIn = state;
                CheckTransition(newMax);
            }
            if (fadeIn)
            {
                stopped = false;
            }
        }

        /// <summary>
        /// Full weight at once with no fade. The timer of an unlinked entry restarts from 0, while
        /// a linked entry keeps following its state's current time.
        /// </summary>
        public void Play()
        {
            fadeIn = true;
            inTransition = false;
            stopped = false;
            lerpRatio = 1;

            if (!animLinked)
            {
                playTimer = 0;
            }
        }

        /// <summary>
        /// Restarts the weight from 0 and fades it in over fadeTime seconds.
        /// </summary>
        public void Play(float fadeTime)
        {
            fadeIn = true;
            inTransition = true;
            stopped = false;
            fadeTimer = 0;
            fadeTimerMax = fadeTime;
            lerpRatio = 0;

            if (!animLinked)
            {
                playTimer = 0;
            }
        }

        /// <summary>
        /// Reversing a fade midway keeps the current weight by rescaling what remained of the old
        /// fade to the new length. With fadeTimerMax 0.3, fadeTimer 0.1 (weight 1/3 fading in) and
        /// newMax 0.6, the new timer is (0.2 * 0.6) / 0.3 = 0.4, and fading out gives 1 - 0.4/0.6 =
        /// 1/3, so the weight is continuous. Outside a fade, a new one starts from 0, which matches
        /// a weight already at 1 or 0.
        /// </summary>
        private void CheckTransition(float newMax)
        {
            if (inTransition)
            {
                fadeTimer = ((fadeTimerMax - fadeTimer) * newMax) / fadeTimerMax;
            }
            else
            {
                inTransition = true;
                fadeTimer = 0;
            }
            fadeTimerMax = newMax;
        }
    }

    private bool offsetsEnabled = true;
    [System.NonSerialized]
    public CameraOffsetList allCamOffsets;

    /// <summary>
    /// Adding one movement entry fades out all the others; entries leave the list only once their
    /// weight has reached 0.
    /// </summary>
    private List<CameraOffset> movementCamOffsets;
    /// <summary>
    /// Additive entries that stack. This list can hold several entries sharing one curve or one
    /// AnimationState after forced adds.
    /// </summary>
    private List<CameraOffset> addCamOffsets;
    private bool movementCamOffsetsEnabled = true;
    /// <summary>
    /// Default length in seconds of the whole-list fade started by EnableMovementOffsets(bool).
    /// </summary>
    private float movementCrossFadeTime = 0.3f;
    /// <summary>
    /// Per-frame sums, reset at the start of ExternalLateUpdate. currentCamOffset receives the
    /// scaled movement sum and then each additive entry.
    /// </summary>
    private Vector3 currentMovementOffset = Vector3.zero;
    private Vector3 currentCamOffset = Vector3.zero;
    private AnimationClip oneHandWalk;
    private AnimationClip oneHandSprint;
    /// <summary>
    /// Whole-list fade applied to the movement sum, separate from each entry's own fade; the timer
    /// runs from 0 up to moveCamOffsetEnableTimerMax.
    /// </summary>
    private bool movementOffsetTransition;
    private float moveCamOffsetEnableTimer;
    private float moveCamOffsetEnableTimerMax;

    public Animation handAnim;
    public ExampleCharacterCamera orbitCam;
    public CameraCurves curves;

    /// <summary>
    /// Must run before ExternalLateUpdate or any Add or Stop call, since it creates both lists.
    /// Calling it again discards every playing offset.
    /// </summary>
    public void ForceStart(ExampleCharacterCamera camera)
    {
        orbitCam = camera;
        SetupCamOffsets();
    }

    /// <summary>
    /// Movement is summed first because CalculateMovementCamOffset adds its scaled total into
    /// currentCamOffset. Additive entries go on top, and the result overwrites DynamicOffset every
    /// frame.
    /// </summary>
    public void ExternalLateUpdate()
    {
        currentMovementOffset = Vector3.zero;
        currentCamOffset = Vector3.zero;
        CalculateMovementCamOffset();
        CalculateAddCamOffset();
        orbitCam.DynamicOffset = currentCamOffset;
    }

    private void SetupCamOffsets()
    {
        movementCamOffsets = new List<CameraOffset>();
        addCamOffsets = new List<CameraOffset>();
    }

    /// <summary>
    /// Field-by-field copy: myState and myCurve still refer to the source's objects, so the copy
    /// follows the same AnimationState and curves but keeps its own timers and flags.
    /// </summary>
    private CameraOffset CopyCameraOffset(CameraOffset camOffset)
    {
        CameraOffset tempOffset = new CameraOffset();

        tempOffset.myState = camOffset.myState;
        tempOffset.myCurve = camOffset.myCurve;
        tempOffset.animLinked = camOffset.animLinked;
        tempOffset.wasActive = camOffset.wasActive;
        tempOffset.loopAnim = camOffset.loopAnim;
        tempOffset.useCurveMult = camOffset.useCurveMult;
        tempOffset.inTransition = camOffset.inTransition;
        tempOffset.fadeIn = camOffset.fadeIn;
        tempOffset.stopped = camOffset.stopped;
        tempOffset.applyFinalOffset = camOffset.applyFinalOffset;
        tempOffset.prevNormalizedTime = camOffset.prevNormalizedTime;
        tempOffset.animationTimeRatio = camOffset.animationTimeRatio;
        tempOffset.playTimer = camOffset.playTimer;
        tempOffset.playDuration = camOffset.playDuration;
        tempOffset.timeOffset = camOffset.timeOffset;
        tempOffset.lerpRatio = camOffset.lerpRatio;
        tempOffset.fadeTimer = camOffset.fadeTimer;
        tempOffset.fadeTimerMax = camOffset.fadeTimerMax;
        tempOffset.defaultFadeTimerMax = camOffset.defaultFadeTimerMax;
        tempOffset.offsetMultiplier = camOffset.offsetMultiplier;
        tempOffset.curveMultVector = camOffset.curveMultVector;

        return tempOffset;
    }

    /// <summary>
    /// Timer-driven offset that samples the curve over playDuration seconds at full weight with no
    /// fade. It does nothing until it is passed to an Add method.
    /// </summary>
    public CameraOffset NewCameraOffset(Curve3D camCurve, bool loop, bool applyFinal, float playDuration)
    {
        CameraOffset tempOffset = new CameraOffset();

        tempOffset.myCurve = camCurve;
        tempOffset.animLinked = false;
        tempOffset.wasActive = false;
        tempOffset.loopAnim = loop;
        tempOffset.useCurveMult = false;
        tempOffset.inTransition = false;
        tempOffset.fadeIn = true;
        tempOffset.stopped = false;
        tempOffset.applyFinalOffset = applyFinal;
        tempOffset.prevNormalizedTime = 0;
        tempOffset.animationTimeRatio = 0;
        tempOffset.playTimer = 0;
        tempOffset.playDuration = playDuration;
        tempOffset.timeOffset = 0;
        tempOffset.lerpRatio = 1;
        tempOffset.offsetMultiplier = 1;

        return tempOffset;
    }

    /// <summary>
    /// As above, but each axis of the curve is scaled by curveMult, because useCurveMult is set.
    /// </summary>
    public CameraOffset NewCameraOffset(Curve3D camCurve, bool loop, bool applyFinal, float playDuration, Vector3 curveMult)
    {
        CameraOffset tempOffset = new CameraOffset();

        tempOffset.myCurve = camCurve;
        tempOffset.animLinked = false;
        tempOffset.wasActive = false;
        tempOffset.loopAnim = loop;
        tempOffset.useCurveMult = true;
        tempOffset.inTransition = false;
        tempOffset.fadeIn = true;
        tempOffset.stopped = false;
        tempOffset.applyFinalOffset = applyFinal;
        tempOffset.prevNormalizedTime = 0;
        tempOffset.animationTimeRatio = 0;
        tempOffset.playTimer = 0;
        tempOffset.playDuration = playDuration;
        tempOffset.timeOffset = 0;
        tempOffset.lerpRatio = 1;
        tempOffset.offsetMultiplier = 1;
        tempOffset.curveMultVector = curveMult;

        return tempOffset;
    }

    /// <summary>
    /// Animation-linked offset whose position follows animState. wasActive and prevNormalizedTime
    /// are seeded from the state, so the first update does not restore a stale time.
    /// </summary>
    public CameraOffset NewCameraOffset(AnimationState animState, Curve3D camCurve, bool loop, bool applyFinal)
    {
        CameraOffset tempOffset = new CameraOffset();

        tempOffset.myState = animState;
        tempOffset.myCurve = camCurve;
        tempOffset.animLinked = true;
        tempOffset.wasActive = animState.enabled;
        tempOffset.loopAnim = loop;
        tempOffset.useCurveMult = false;
        tempOffset.inTransition = false;
        tempOffset.fadeIn = true;
        tempOffset.stopped = false;
        tempOffset.applyFinalOffset = applyFinal;
        tempOffset.prevNormalizedTime = animState.normalizedTime;
        tempOffset.animationTimeRatio = 0;
        tempOffset.timeOffset = 0;
        tempOffset.lerpRatio = 1;
        tempOffset.offsetMultiplier = 1;

        return tempOffset;
    }

    /// <summary>
    /// Linked offset that starts at weight 0 and fades in over fadeTime as it is updated.
    /// </summary>
    public CameraOffset NewCameraOffset(AnimationState animState, Curve3D camCurve, bool loop, bool applyFinal, float fadeTime)
    {
        CameraOffset tempOffset = new CameraOffset();

        tempOffset.myState = animState;
        tempOffset.myCurve = camCurve;
        tempOffset.animLinked = true;
        tempOffset.wasActive = animState.enabled;
        tempOffset.loopAnim = loop;
        tempOffset.useCurveMult = false;
        tempOffset.inTransition = true;
        tempOffset.fadeIn = true;
        tempOffset.stopped = false;
        tempOffset.applyFinalOffset = applyFinal;
        tempOffset.prevNormalizedTime = animState.normalizedTime;
        tempOffset.animationTimeRatio = 0;
        tempOffset.timeOffset = 0;
        tempOffset.lerpRatio = 0;
        tempOffset.fadeTimer = 0;
        tempOffset.fadeTimerMax = fadeTime;
        tempOffset.offsetMultiplier = 1;

        return tempOffset;
    }

    /// <summary>
    /// Public counterpart of CopyCameraOffset, for making a separate instance from a stored
    /// template.
    /// </summary>
    public CameraOffset NewCameraOffset(CameraOffset camOffset)
    {
        CameraOffset tempOffset = new CameraOffset();

        tempOffset.myState = camOffset.myState;
        tempOffset.myCurve = camOffset.myCurve;
        tempOffset.animLinked = camOffset.animLinked;
        tempOffset.wasActive = camOffset.wasActive;
        tempOffset.loopAnim = camOffset.loopAnim;
        tempOffset.useCurveMult = camOffset.useCurveMult;
        tempOffset.inTransition = camOffset.inTransition;
        tempOffset.fadeIn = camOffset.fadeIn;
        tempOffset.stopped = camOffset.stopped;
        tempOffset.applyFinalOffset = camOffset.applyFinalOffset;
        tempOffset.prevNormalizedTime = camOffset.prevNormalizedTime;
        tempOffset.animationTimeRatio = camOffset.animationTimeRatio;
        tempOffset.playTimer = camOffset.playTimer;
        tempOffset.playDuration = camOffset.playDuration;
        tempOffset.timeOffset = camOffset.timeOffset;
        tempOffset.lerpRatio = camOffset.lerpRatio;
        tempOffset.fadeTimer = camOffset.fadeTimer;
        tempOffset.fadeTimerMax = camOffset.fadeTimerMax;
        tempOffset.defaultFadeTimerMax = camOffset.defaultFadeTimerMax;
        tempOffset.offsetMultiplier = camOffset.offsetMultiplier;
        tempOffset.curveMultVector = camOffset.curveMultVector;

        return tempOffset;
    }

    /// <summary>
    /// Copy with a different playDuration. Linked entries ignore playDuration in
    /// CalculateTimeRatio, so this matters only for timer-driven ones.
    /// </summary>
    public CameraOffset NewCameraOffset(CameraOffset camOffset, float playDuration)
    {
        CameraOffset tempOffset = new CameraOffset();

        tempOffset.myState = camOffset.myState;
        tempOffset.myCurve = camOffset.myCurve;
        tempOffset.animLinked = camOffset.animLinked;
        tempOffset.wasActive = camOffset.wasActive;
        tempOffset.loopAnim = camOffset.loopAnim;
        tempOffset.useCurveMult = camOffset.useCurveMult;
        tempOffset.inTransition = camOffset.inTransition;
        tempOffset.fadeIn = camOffset.fadeIn;
        tempOffset.stopped = camOffset.stopped;
        tempOffset.applyFinalOffset = camOffset.applyFinalOffset;
        tempOffset.prevNormalizedTime = camOffset.prevNormalizedTime;
        tempOffset.animationTimeRatio = camOffset.animationTimeRatio;
        tempOffset.playTimer = camOffset.playTimer;
        tempOffset.playDuration = playDuration;
        tempOffset.timeOffset = camOffset.timeOffset;
        tempOffset.lerpRatio = camOffset.lerpRatio;
        tempOffset.fadeTimer = camOffset.fadeTimer;
        tempOffset.fadeTimerMax = camOffset.fadeTimerMax;
        tempOffset.defaultFadeTimerMax = camOffset.defaultFadeTimerMax;
        tempOffset.offsetMultiplier = camOffset.offsetMultiplier;
        tempOffset.curveMultVector = camOffset.curveMultVector;

        return tempOffset;
    }

    /// <summary>
    /// Cross-fades to camOffset: every other entry fades out at its default length and the target
    /// fades in. Fade acts only on a change of direction, so re-adding the current offset leaves
    /// its fade running. An entry built by NewCameraOffset already has fadeIn true, so its
    /// Fade(true) here starts no fade and it appears at the weight it was built with.
    /// </summary>
    public void AddMovementCamOffset(CameraOffset camOffset)
    {
        bool isAlreadyAdded = false;

        foreach (CameraOffset tempOffset in movementCamOffsets)
        {
            if (tempOffset == camOffset)
            {
                isAlreadyAdded = true;
                tempOffset.Fade(true);
            }
            else
            {
                tempOffset.Fade(false);
            }
        }

        if (!isAlreadyAdded)
        {
            movementCamOffsets.Add(camOffset);
            camOffset.Fade(true);
        }
    }

    /// <summary>
    /// Matches an existing entry by identity, or by shared curve when checkCamCurve is set; if
    /// several match, the last one found sets editingIndex. With no match, the given object itself
    /// is stored and played. With a match, nothing happens unless forceAdd is set, which appends a
    /// copy so the same effect can overlap itself.
    /// </summary>
    public void AddAddCamOffset(CameraOffset camOffset, bool forceAdd, bool checkCamCurve)
    {
        bool isAlreadyAdded = false;
        int editingIndex = 0;
        for (int i = 0; i < addCamOffsets.Count; i++)
        {
            if (addCamOffsets[i] == camOffset || (checkCamCurve && addCamOffsets[i].myCurve == camOffset.myCurve))
            {
                isAlreadyAdded = true;
                editingIndex = i;
            }
        }

        if (!isAlreadyAdded)
        {
            addCamOffsets.Add(camOffset);
            camOffset.Play();
        }
        else
        {
            if (forceAdd)
            {
                // Before a copy that shares the same state is stacked, the existing entry is moved
                // onto its own timer at the same point. Otherwise both would follow one clip, and
                // the old one would be removed when the state stops. Example: length 2, speed 0.5,
                // normalized time 0.4 gives a duration of 4 and a timer of 1.6.
                if (addCamOffsets[editingIndex].animLinked)
                {
                    addCamOffsets[editingIndex].animLinked = false;
                    addCamOffsets[editingIndex].playDuration = addCamOffsets[editingIndex].myState.length / addCamOffsets[editingIndex].myState.speed;
                    addCamOffsets[editingIndex].playTimer = addCamOffsets[editingIndex].prevNormalizedTime * addCamOffsets[editingIndex].playDuration;
                }

                // The copy, not camOffset, is stored and restarted, so when the match was by
                // identity the caller's object stays the earlier entry.
                addCamOffsets.Add(CopyCameraOffset(camOffset));
                addCamOffsets[addCamOffsets.Count - 1].Play();
            }
        }
    }

    /// <summary>
    /// Same flow as the previous overload, but new and copied entries fade in over fadeTime.
    /// </summary>
    public void AddAddCamOffset(CameraOffset camOffset, bool forceAdd, bool checkCamCurve, float fadeTime)
    {
        bool isAlreadyAdded = false;
        int editingIndex = 0;
        for (int i = 0; i < addCamOffsets.Count; i++)
        {
            if (addCamOffsets[i] == camOffset || (checkCamCurve && addCamOffsets[i].myCurve == camOffset.myCurve))
            {
                isAlreadyAdded = true;
                editingIndex = i;
            }
        }

        if (!isAlreadyAdded)
        {
            addCamOffsets.Add(camOffset);
            camOffset.Play(fadeTime);
        }
        else
        {
            if (forceAdd)
            {
                // Same conversion of a linked entry onto its own timer as above.
                if (addCamOffsets[editingIndex].animLinked)
                {
                    addCamOffsets[editingIndex].animLinked = false;
                    addCamOffsets[editingIndex].playDuration = addCamOffsets[editingIndex].myState.length / addCamOffsets[editingIndex].myState.speed;
                    addCamOffsets[editingIndex].playTimer = addCamOffsets[editingIndex].prevNormalizedTime * addCamOffsets[editingIndex].playDuration;
                }

                addCamOffsets.Add(CopyCameraOffset(camOffset));
                addCamOffsets[addCamOffsets.Count - 1].Play(fadeTime);
            }
        }
    }

    /// <summary>
    /// Same flow, with curveMult written onto the entry being played. It only takes effect if
    /// useCurveMult is already set on that entry, because CalculateCamOffset checks that flag.
    /// </summary>
    public void AddAddCamOffset(CameraOffset camOffset, bool forceAdd, bool checkCamCurve, Vector3 curveMult)
    {
        bool isAlreadyAdded = false;
        int editingIndex = 0;
        for (int i = 0; i < addCamOffsets.Count; i++)
        {
            if (addCamOffsets[i] == camOffset || (checkCamCurve && addCamOffsets[i].myCurve == camOffset.myCurve))
            {
                isAlreadyAdded = true;
                editingIndex = i;
            }
        }

        if (!isAlreadyAdded)
        {
            addCamOffsets.Add(camOffset);
            camOffset.curveMultVector = curveMult;
            camOffset.Play();
        }
        else
        {
            if (forceAdd)
            {
                if (addCamOffsets[editingIndex].animLinked)
                {
                    addCamOffsets[editingIndex].animLinked = false;
                    addCamOffsets[editingIndex].playDuration = addCamOffsets[editingIndex].myState.length / addCamOffsets[editingIndex].myState.speed;
                    addCamOffsets[editingIndex].playTimer = addCamOffsets[editingIndex].prevNormalizedTime * addCamOffsets[editingIndex].playDuration;
                }

                addCamOffsets.Add(CopyCameraOffset(camOffset));
                addCamOffsets[addCamOffsets.Count - 1].curveMultVector = curveMult;
                addCamOffsets[addCamOffsets.Count - 1].Play();
            }
        }
    }

    /// <summary>
    /// Fades every movement entry out at its default length; CalculateMovementCamOffset removes
    /// each one once its weight reaches 0.
    /// </summary>
    public void StopMovementCamOffsets()
    {
        for (int i = 0; i < movementCamOffsets.Count; i++)
        {
            movementCamOffsets[i].Fade(false);
        }
    }

    /// <summary>
    /// Entries flagged applyFinalOffset are settled at once: their offset at the current ratio and
    /// weight, not the curve's end, goes to orbitCam.ApplyOffset and they are removed. The others
    /// fade out. Iterating backwards keeps indices valid across RemoveAt.
    /// </summary>
    public void StopAddCamOffsets()
    {
        for (int i = addCamOffsets.Count - 1; i >= 0; i--)
        {
            if (addCamOffsets[i].applyFinalOffset)
            {
                orbitCam.ApplyOffset(CalculateCamOffset(addCamOffsets[i]));
                addCamOffsets.RemoveAt(i);
            }
            else
            {
                addCamOffsets[i].Fade(false);
            }
        }
    }

    /// <summary>
    /// Same as StopMovementCamOffsets() but with the given fade length in seconds.
    /// </summary>
    public void StopMovementCamOffsets(float fadeTime)
    {
        foreach (CameraOffset tempOffset in movementCamOffsets)
        {
            tempOffset.Fade(false, fadeTime);
        }
    }

    /// <summary>
    /// Acts on every entry holding animState, including forced copies and entries moved onto their
    /// own timer, since those keep myState.
    /// </summary>
    public void StopAddCamOffset(AnimationState animState, float fadeTime)
    {
        for (int i = addCamOffsets.Count - 1; i >= 0; i--)
        {
            if (addCamOffsets[i].myState == animState)
            {
                if (addCamOffsets[i].applyFinalOffset)
                {
                    orbitCam.ApplyOffset(CalculateCamOffset(addCamOffsets[i]));
                    addCamOffsets.RemoveAt(i);
                }
                else
                {
                    addCamOffsets[i].Fade(false, fadeTime);
                }
            }
        }
    }

    /// <summary>
    /// Same as the overload above, matching entries by curve instead of by state.
    /// </summary>
    public void StopAddCamOffset(Curve3D camCurve, float fadeTime)
    {
        for (int i = addCamOffsets.Count - 1; i >= 0; i--)
        {
            if (addCamOffsets[i].myCurve == camCurve)
            {
                if (addCamOffsets[i].applyFinalOffset)
                {
                    orbitCam.ApplyOffset(CalculateCamOffset(addCamOffsets[i]));
                    addCamOffsets.RemoveAt(i);
                }
                else
                {
                    addCamOffsets[i].Fade(false, fadeTime);
                }
            }
        }
    }

    /// <summary>
    /// Lets matching entries finish instead of stopping them. With loopAnim cleared,
    /// CalculateAddCamOffset removes them once their state is disabled or their timer ratio reaches
    /// 1.
    /// </summary>
    public void StopAddCamOffsetLoop(AnimationState animState)
    {
        for (int i = addCamOffsets.Count - 1; i >= 0; i--)
        {
            if (addCamOffsets[i].myState == animState)
            {
                addCamOffsets[i].loopAnim = false;
            }
        }
    }

    public void StopAddCamOffsetLoop(Curve3D camCurve)
    {
        for (int i = addCamOffsets.Count - 1; i >= 0; i--)
        {
            if (addCamOffsets[i].myCurve == camCurve)
            {
                addCamOffsets[i].loopAnim = false;
            }
        }
    }

    /// <summary>
    /// Fades the whole movement sum in or out over movementCrossFadeTime without touching the
    /// entries. Reversing mid-fade maps the remaining fraction onto the new length: with max 0.3
    /// and timer 0.1 (factor 1/3 while enabling), the new timer is (0.2/0.3) * 0.3 = 0.2, and
    /// disabling gives 1 - 0.2/0.3 = 1/3.
    /// </summary>
    public void EnableMovementOffsets(bool state)
    {
        if (movementCamOffsetsEnabled != state)
        {
            if (movementOffsetTransition)
            {
                movementCamOffsetsEnabled = state;
                moveCamOffsetEnableTimer = ((moveCamOffsetEnableTimerMax - moveCamOffsetEnableTimer) / moveCamOffsetEnableTimerMax) * movementCrossFadeTime;
                moveCamOffsetEnableTimerMax = movementCrossFadeTime;
            }
            else
            {
                movementOffsetTransition = true;
                movementCamOffsetsEnabled = state;
                moveCamOffsetEnableTimer = 0;
                moveCamOffsetEnableTimerMax = movementCrossFadeTime;
            }
        }
    }

    /// <summary>
    /// Same as the overload above, with the fade length given in seconds.
    /// </summary>
    public void EnableMovementOffsets(bool state, float time)
    {
        if (movementCamOffsetsEnabled != state)
        {
            if (movementOffsetTransition)
            {
                movementCamOffsetsEnabled = state;
                moveCamOffsetEnableTimer = ((moveCamOffsetEnableTimerMax - moveCamOffsetEnableTimer) / moveCamOffsetEnableTimerMax) * time;
                moveCamOffsetEnableTimerMax = time;
            }
            else
            {
                movementOffsetTransition = true;
                movementCamOffsetsEnabled = state;
                moveCamOffsetEnableTimer = 0;
                moveCamOffsetEnableTimerMax = time;
            }
        }
    }

    /// <summary>
    /// Sums the weighted movement entries into currentMovementOffset, scales the sum by the
    /// whole-list fade, then adds it to currentCamOffset.
    /// </summary>
    private void CalculateMovementCamOffset()
    {
        // Reverse loop so RemoveAt skips no entries. The weight is fadeTimer/fadeTimerMax when
        // fading in and one minus that when fading out, snapping to 1 or 0 when the timer ends.
        // With fadeTimerMax 0.3 and fadeTimer 0.15, the weight is 0.5 either way.
        for (int i = movementCamOffsets.Count - 1; i >= 0; i--)
        {
            movementCamOffsets[i].CalculateTimeRatio();

            if (movementCamOffsets[i].inTransition)
            {
                movementCamOffsets[i].fadeTimer += Time.deltaTime;
                if (movementCamOffsets[i].fadeTimer >= movementCamOffsets[i].fadeTimerMax)
                {
                    movementCamOffsets[i].inTransition = false;
                    if (movementCamOffsets[i].fadeIn)
                    {
                        movementCamOffsets[i].lerpRatio = 1;
                    }
                    else
                    {
                        movementCamOffsets[i].lerpRatio = 0;
                    }
                }
                else
                {
                    if (movementCamOffsets[i].fadeIn)
                    {
                        movementCamOffsets[i].lerpRatio = movementCamOffsets[i].fadeTimer / movementCamOffsets[i].fadeTimerMax;

                    }
                    else
                    {
                        movementCamOffsets[i].lerpRatio = 1 - (movementCamOffsets[i].fadeTimer / movementCamOffsets[i].fadeTimerMax);
                    }
                }
            }

            // An entry whose weight has reached 0 is dropped here, so it stays in the list until
            // it has fully faded out.
            if (movementCamOffsets[i].lerpRatio > 0)
            {
                currentMovementOffset += CalculateCamOffset(movementCamOffsets[i]);
            }
            else
            {
                movementCamOffsets.RemoveAt(i);
            }
        }

        // The timer is clamped to its max on the last frame, so the factor lands exactly on 1 or 0
        // before the fade ends.
        if (movementOffsetTransition)
        {
            moveCamOffsetEnableTimer += Time.deltaTime;
            if (moveCamOffsetEnableTimer >= moveCamOffsetEnableTimerMax)
            {
                moveCamOffsetEnableTimer = moveCamOffsetEnableTimerMax;
                movementOffsetTransition = false;
            }

            if (movementCamOffsetsEnabled)
            {
                currentMovementOffset *= (moveCamOffsetEnableTimer / moveCamOffsetEnableTimerMax);
            }
            else
            {
                currentMovementOffset *= (1 - moveCamOffsetEnableTimer / moveCamOffsetEnableTimerMax);
            }
        }
        else
        {
            // Disabled with no fade running: the sum is discarded each frame, though the entries
            // keep advancing and keep their weights.
            if (!movementCamOffsetsEnabled)
            {
                currentMovementOffset = Vector3.zero;
            }
        }

        currentCamOffset += currentMovementOffset;
    }

    /// <summary>
    /// Additive entries first end on their own condition, then update their fade the same way as
    /// movement entries. Surviving entries with weight above 0 add their offset to
    /// currentCamOffset.
    /// </summary>
    private void CalculateAddCamOffset()
    {
        for (int i = addCamOffsets.Count - 1; i >= 0; i--)
        {
            bool removeIndex = false;

            addCamOffsets[i].CalculateTimeRatio();
            // Non-looping entries end when their linked state is disabled or their timer ratio
            // reaches 1. With applyFinalOffset, the curve's end value (ratio forced to 1, times
            // the current weight) goes to orbitCam.ApplyOffset, so the offset stays in the camera
            // instead of snapping back.
            if (!addCamOffsets[i].loopAnim)
            {
                if (addCamOffsets[i].animLinked)
                {
                    if (!addCamOffsets[i].myState.enabled)
                    {
                        if (addCamOffsets[i].applyFinalOffset)
                        {
                            addCamOffsets[i].animationTimeRatio = 1;
                            orbitCam.ApplyOffset(CalculateCamOffset(addCamOffsets[i]));
                        }
                        removeIndex = true;
                    }
                }
                else if (addCamOffsets[i].animationTimeRatio >= 1)
                {
                    if (addCamOffsets[i].applyFinalOffset)
                    {
                        addCamOffsets[i].animationTimeRatio = 1;
                        orbitCam.ApplyOffset(CalculateCamOffset(addCamOffsets[i]));
                    }
                    removeIndex = true;
                }
            }

            if (!removeIndex)
            {
                if (addCamOffsets[i].inTransition)
                {
                    addCamOffsets[i].fadeTimer += Time.deltaTime;
                    if (addCamOffsets[i].fadeTimer >= addCamOffsets[i].fadeTimerMax)
                    {
                        addCamOffsets[i].inTransition = false;
                        if (addCamOffsets[i].fadeIn)
                        {
                            addCamOffsets[i].lerpRatio = 1;
                        }
                        else
                        {
                            addCamOffsets[i].lerpRatio = 0;
                        }
                    }
                    else
                    {
                        if (addCamOffsets[i].fadeIn)
                        {
                            addCamOffsets[i].lerpRatio = addCamOffsets[i].fadeTimer / addCamOffsets[i].fadeTimerMax;

                        }
                        else
                        {
                            addCamOffsets[i].lerpRatio = 1 - (addCamOffsets[i].fadeTimer / addCamOffsets[i].fadeTimerMax);
                        }
                    }
                }

                if (addCamOffsets[i].lerpRatio > 0)
                {
                    // Linked entries are also scaled by their state's blend weight, so the offset
                    // follows how much the clip contributes.
                    if (addCamOffsets[i].animLinked)
                    {
                        currentCamOffset += (CalculateCamOffset(addCamOffsets[i]) * addCamOffsets[i].myState.weight);
                    }
                    else
                    {
                        currentCamOffset += CalculateCamOffset(addCamOffsets[i]);
                    }
                }
                else
                {
                    // Fully faded entries are removed through the same single RemoveAt as finished
                    // ones.
                    removeIndex = true;
                }
            }

            if (removeIndex)
            {
                addCamOffsets.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Curve value at animationTimeRatio, times offsetMultiplier and the fade weight. A curve value
    /// of (0, 0.2, 0) with multiplier 1 and weight 0.5 gives (0, 0.1, 0).
    /// </summary>
    private Vector3 CalculateCamOffset(CameraOffset camOffset)
    {
        Vector3 tempVector = Vector3.zero;

        if (camOffset.useCurveMult)
        {
            tempVector = Evaluate3DCurve(camOffset.myCurve, camOffset.curveMultVector.x, camOffset.curveMultVector.y, camOffset.curveMultVector.z, camOffset.animationTimeRatio) * camOffset.offsetMultiplier * camOffset.lerpRatio;
        }
        else
        {
            tempVector = Evaluate3DCurve(camOffset.myCurve, camOffset.animationTimeRatio) * camOffset.offsetMultiplier * camOffset.lerpRatio;
        }

        return tempVector;
    }

    /// <summary>
    /// Missing axes read as 0, so a Curve3D may define only one or two axes. Outside its keys,
    /// AnimationCurve.Evaluate follows the curve's own wrap modes.
    /// </summary>
    private Vector3 Evaluate3DCurve(Curve3D curve, float ratio)
    {
        Vector3 tempVector = Vector3.zero;

        tempVector.x = (curve.curveX == null ? 0 : curve.curveX.Evaluate(ratio));
        tempVector.y = (curve.curveY == null ? 0 : curve.curveY.Evaluate(ratio));
        tempVector.z = (curve.curveZ == null ? 0 : curve.curveZ.Evaluate(ratio));

        return tempVector;
    }

    /// <summary>
    /// Multipliers apply after evaluation, and a null axis stays 0 whatever its multiplier.
    /// </summary>
    private Vector3 Evaluate3DCurve(Curve3D curve, float xMult, float yMult, float zMult, float ratio)
    {
        Vector3 tempVector = Vector3.zero;

        tempVector.x = curve.curveX == null ? 0 : curve.curveX.Evaluate(ratio) * xMult;
        tempVector.y = curve.curveY == null ? 0 : curve.curveY.Evaluate(ratio) * yMult;
        tempVector.z = curve.curveZ == null ? 0 : curve.curveZ.Evaluate(ratio) * zMult;

        return tempVector;
    }

    /// <summary>
    /// Named slots for reusable offsets, held in allCamOffsets. Storing one here does not play it;
    /// it still has to be passed to an Add method.
    /// </summary>
    [System.Serializable]
    public class CameraOffsetList
    {
        public CameraOffset walkCamOffset;
        public CameraOffset runCamOffset;
        public CameraOffset reboundCamOffset;
        public CameraOffset getHitCamOffset;
        public CameraOffset blockHitCamOffset;
        public CameraOffset jumpCamOffset;
        public CameraOffset landingCamOffset;
        public CameraOffset knockbackCamOffset;
    }
}
