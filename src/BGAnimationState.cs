/*
 * Holds one playing clip on a BGAnimLayer: its time and normalized time, speed, weight, and the
 * fade-in and fade-out timers that subclasses turn into Weight in UpdateWeight. HandleTimers
 * advances AnimationTime by deltaTime * _speed, and both time setters apply the loop type. None
 * clamps and starts a fade-out. Loop wraps. Random clamps and calls animator.RequestAnimation.
 * Lerp, once past loopEndRatio, fades itself out and has the layer add a linked copy that fades in
 * from loopStartRatio. Speed, SetTime and SetNormalizedTime also pass their values to a linked
 * state.
 */
using UnityEngine;

public abstract class BGAnimationState
{
    public int stateID;

    public float Weight
    {
        get { return _weight; }
        protected set
        {
            // Negative weights are clamped to 0.
            _weight = Mathf.Max(0, value);
        }
    }

    public float Speed
    {
        get { return _speed / speedMultiplier; }
        set
        {
            // The linked state gets the same base speed scaled by its own multiplier, not by this
            // state's multiplier.
            _speed = value * speedMultiplier;
            if(linkedState != null)
            {
                linkedState._speed = value * linkedState.speedMultiplier;
            }
        }
    }
    protected float speedMultiplier; //this is the multplier for speed -- it can be applied retroactively -- ie, the multiplier is 1.5, your value is 10, the actual time will be 15.

    protected BGAnimator animator;
    protected GameObject myGuy;
    protected BGAnimLayer myLayer;

    protected BGAnimationState linkedState;

    public LoopType loopType;

    public float AnimationTime
    {
        get { return _time; }
        protected set
        {
            // Each branch below keeps _time and _normalizedTime consistent. The 1.0001 threshold
            // keeps float error at the exact end from counting as an overshoot.
            _normalizedTime = value * inverseDuration;
            switch (loopType)
            {
                default:
                    break;

                case LoopType.None:

                    if (_normalizedTime > 1.0001f)
                    {
                        if (!fadeOut)
                        {
                            // On the first overshoot, a fade-out starts with its timer at the
                            // default fade time; a fade-out duration that was already set is kept.
                            // The clip holds its last frame while it fades.
                            fadeOut = true;

                            if (fadeOutDuration == 0)
                                fadeOutDuration = BGAnimator.defaultFadeTime;

                            fadeOutTimer = BGAnimator.defaultFadeTime;
                        }
                        _normalizedTime = 1;
                        _time = clipLength;
                    }
                    else if (_normalizedTime < 0)
                    {
                        _normalizedTime = 0;
                        _time = 0;
                    }
                    else
                        _time = value;
                    break;

                case LoopType.Loop:
                    if (_normalizedTime > 1.0001f)
                    {
                        // Wraps into range. For example, 2.3 becomes 0.3, and for a negative
                        // value, -1.3 becomes -1.3 + 1 + 1 = 0.7.
                        _normalizedTime -= (int)_normalizedTime;
                        _time = _normalizedTime * clipLength;
                    }

                    else if (_normalizedTime < 0)
                    {
                        _normalizedTime = _normalizedTime - (int)_normalizedTime + 1;
                        _time = _normalizedTime * clipLength;
                    }
                    else
                        _time = value;
                    break;
                case LoopType.Lerp:
                    if(linkedState == null)
                    {
                        // zeTarget is loopEndRatio plus the fade-in length in normalized units,
                        // the end of the crossfade window. A time past it is moved back by whole
                        // loop spans.
                        if(_normalizedTime > loopEndRatio + fadeInDuration * inverseDuration)
                        {
                            var zeTarget = loopEndRatio + fadeInDuration * inverseDuration;

                            if (_normalizedTime > zeTarget + (zeTarget - loopStartRatio) * 2)
                            {
                                // For example, with loopStartRatio 0.1, loopEndRatio 0.8, a 0.2 s
                                // fade and a 2 s clip, zeTarget is 0.9 and the span is 0.8. Then
                                // 3.5 gives n = 3 + 1 = 4, and 3.5 - 3.2 leaves 0.3.
                                var n = ((int)((_normalizedTime - zeTarget) / (zeTarget - loopStartRatio))) + 1;

                                _normalizedTime -= n * (zeTarget - loopStartRatio);
                            }
                            else
                            {
                                do
                                {
                                    // Used for smaller overshoots. For example, 1.2 minus a span
                                    // of 0.8 leaves 0.4.
                                    _normalizedTime -= (zeTarget - loopStartRatio);
                                } while (_normalizedTime > zeTarget);
                            }

                            if (_normalizedTime > loopEndRatio)
                            {
                                _time = _normalizedTime * clipLength;

                                //This trigger lies on
                                //the current animation
                                var x = (_normalizedTime - loopEndRatio) * clipLength;

                                // x is the overshoot past loopEndRatio in seconds. This state's
                                // fade-out is treated as x seconds along, and the new copy's
                                // fade-in starts x seconds along to match.
                                LerpLoopOut(x);
                                myLayer.LerpLoopAnimation(this, x);

                            }
                            else
                            {
                                _time = _normalizedTime * clipLength;
                            }
                        }
                        else if (_normalizedTime > loopEndRatio)
                        {
                            _time = value;

                            //This trigger lies on
                            //the current animation
                            var x = (_normalizedTime - loopEndRatio) * clipLength;

                            LerpLoopOut(x);
                            myLayer.LerpLoopAnimation(this, x);

                        }

                        else if (_normalizedTime < 0)
                        {
                            _normalizedTime = 0;
                            _time = 0;
                        }
                        else
                            _time = value;
                    }
                    else
                    {
                        // Once linked, the state only clamps to the clip. Because of this, passing
                        // loopEndRatio again does not start another copy.
                        if (_normalizedTime > 1.0001f)
                        {
                            _normalizedTime = 1;
                            _time = clipLength;
                        }
                        else if (_normalizedTime < 0)
                        {
                            _normalizedTime = 0;
                            _time = 0;
                        }
                        else
                            _time = value;
                    }

                    break;
                case LoopType.Random:
                    if (_normalizedTime > 1.0001f)
                    {
                        if (!fadeOut)
                        {
                            // While not fading out, every overshooting set calls RequestAnimation
                            // with this state. The time holds at the last frame.
                            animator.RequestAnimation(this);
                        }
                        _normalizedTime = 1;
                        _time = clipLength;
                    }
                    else if (_normalizedTime < 0)
                    {
                        _normalizedTime = 0;
                        _time = 0;
                    }
                    else
                        _time = value;
                    break;
            }
        }
    }

    public float NormalizedTime
    {
        get { return _normalizedTime; }
        protected set
        {
            // Follows the same rules as AnimationTime, but takes a normalized value and derives
            // _time from it by multiplying by clipLength.
            _normalizedTime = value;
            switch (loopType)
            {
                default:
                    break;

                case LoopType.None:

                    if (_normalizedTime > 1.0001f)
                    {
                        if (!fadeOut)
                        {
                            fadeOut = true;

                            if (fadeOutDuration == 0)
                                fadeOutDuration = BGAnimator.defaultFadeTime;

                            fadeOutTimer = BGAnimator.defaultFadeTime;
                        }
                        _normalizedTime = 1;
                        _time = clipLength;
                    }
                    else if (_normalizedTime < 0)
                    {
                        _normalizedTime = 0;
                        _time = 0;
                    }
                    else
                        _time = _normalizedTime * clipLength;
                    break;

                case LoopType.Loop:
                    if (_normalizedTime > 1.0001f)
                    {
                        // For example, 1.75 wraps to 0.75.
                        _normalizedTime -= (int)_normalizedTime;
                        _time = _normalizedTime * clipLength;
                    }

                    else if (_normalizedTime < 0)
                    {
                        _normalizedTime = _normalizedTime - (int)_normalizedTime + 1;
                        _time = _normalizedTime * clipLength;
                    }
                    else
                        _time = _normalizedTime * clipLength;
                    break;
                case LoopType.Lerp:
                    if (linkedState == null)
                    {
                        if (_normalizedTime > loopEndRatio + fadeInDuration * inverseDuration)
                        {
                            var zeTarget = loopEndRatio + fadeInDuration * inverseDuration;

                            if (_normalizedTime > zeTarget + (zeTarget - loopStartRatio) * 2)
                            {
                                var n = ((int)((_normalizedTime - zeTarget) / (zeTarget - loopStartRatio))) + 1;

                                _normalizedTime -= n * (zeTarget - loopStartRatio);
                            }
                            else
                            {
                                do
                                {
                                    _normalizedTime -= (zeTarget - loopStartRatio);
                                } while (_normalizedTime > zeTarget);
                            }

                            // The overshoot x is in seconds, just as in the AnimationTime setter.
                            if (_normalizedTime > loopEndRatio)
                            {
                                _time = _normalizedTime * clipLength;

                                //This trigger lies on
                                //the current animation
                                var x = (_normalizedTime - loopEndRatio) * clipLength;

                                LerpLoopOut(x);
                                myLayer.LerpLoopAnimation(this, x);
                            }
                            else
                            {
                                _time = _normalizedTime * clipLength;
                            }
                        }
                        else if (_normalizedTime > loopEndRatio)
                        {
                            _time = _normalizedTime * clipLength;

                            //This trigger lies on
                            //the current animation
                            var x = (_normalizedTime - loopEndRatio) * clipLength;

                            LerpLoopOut(x);
                            myLayer.LerpLoopAnimation(this, x);

                        }

                        else if (_normalizedTime < 0)
                        {
                            _normalizedTime = 0;
                            _time = 0;
                        }
                        else
                            _time = _normalizedTime * clipLength;
                    }
                    else
                    {
                        if(_normalizedTime > 1.0001f)
                        {
                            _normalizedTime = 1;
                            _time = clipLength;
                        }
                        else if (_normalizedTime < 0)
                        {
                            _normalizedTime = 0;
                            _time = 0;
                        }
                        else
                            _time = _normalizedTime * clipLength;
                    }

                    break;
                case LoopType.Random:
                    if (_normalizedTime > 1.0001f)
                    {
                        if (!fadeOut)
                        {
                            animator.RequestAnimation(this);
                        }
                        // Held at the last frame while the animator handles the request.
                        _normalizedTime = 1;
                        _time = clipLength;
                    }
                    else if (_normalizedTime < 0)
                    {
                        _normalizedTime = 0;
                        _time = 0;
                    }
                    else
                        _time = _normalizedTime * clipLength;
                    break;
            }
        }
    }

    /// <summary>
    /// The weight reached when neither fade is active. It is 1 unless a weighted constructor or
    /// SetWeight sets it.
    /// </summary>
    protected float targetWeight; //given weight on the layer

    /// <summary>
    /// For lerp loops, the copy starts at 10% of the clip and the original hands off to it at 80%.
    /// The copy constructor carries these values over.
    /// </summary>
    protected float loopStartRatio = 0.1f;
    protected float loopEndRatio = 0.8f;

    protected float _weight = 1; //the raw value given to the animation clip
    protected bool fadeIn = true;
    protected bool fadeOut;

    protected float fadeInTimer = 0;
    protected float fadeOutTimer;
    public float fadeInDuration = 0;
    public float fadeOutDuration;

    protected float _time; //the animation clip time : should always be set by setTime()
    protected float _normalizedTime;

    protected float _speed=1; //the rate of increase for the animation time : should always be set by Speed
    /// <summary>
    /// Equal to 1 / clipLength and set by subclass constructors. While it is 0, every time set
    /// gives a normalized time of 0.
    /// </summary>
    protected float inverseDuration;

    public readonly float clipLength;

    public bool gripIK;
    public bool aimIK;
    public bool spineIK;

    public BGAnimationState()
    {

    }

    /// <summary>
    /// With fadeInTimer already equal to fadeInDuration, the state starts at full weight with no
    /// fade-in.
    /// </summary>
    public BGAnimationState(GameObject dude, int stateID, BGAnimLayer layer, float length, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        this.stateID = stateID;
        animator = layer.animator;
        myGuy = dude;
        myLayer = layer;
        clipLength = length;
        loopType = loop;
        targetWeight = 1;
        Weight = 1;
        fadeIn = true;
        fadeInTimer = BGAnimator.defaultFadeTime;
        fadeInDuration = BGAnimator.defaultFadeTime;

        _speed = speed * speedMult;
        this.speedMultiplier = speedMult;

        this.gripIK = gripIK;
        this.aimIK = aimIK;
        this.spineIK = spineIK;
    }

    /// <summary>
    /// The weight starts at 0 and rises to targetWeight over fade seconds.
    /// </summary>
    public BGAnimationState(GameObject dude, int stateID, BGAnimLayer layer, float length, float speed, float speedMult, float fade, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        this.stateID = stateID;
        animator = layer.animator;
        myGuy = dude;
        myLayer = layer;
        clipLength = length;
        loopType = loop;
        targetWeight = 1;
        Weight = 0;

        fadeIn = true;
        fadeInTimer = 0;
        fadeInDuration = fade;

        _speed = speed * speedMult;
        this.speedMultiplier = speedMult;
        this.gripIK = gripIK;
        this.aimIK = aimIK;
        this.spineIK = spineIK;
    }

    /// <summary>
    /// The same as the fade constructor, except that the fade-in ends at the given weight instead
    /// of 1.
    /// </summary>
    public BGAnimationState(GameObject dude, int stateID, BGAnimLayer layer, float length, float speed, float speedMult, float fade, float weight, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        this.stateID = stateID;
        animator = layer.animator;
        myGuy = dude;
        myLayer = layer;
        clipLength = length;
        loopType = loop;
        targetWeight = weight;
        Weight = 0;

        fadeIn = true;
        fadeInTimer = 0;
        fadeInDuration = fade;

        _speed = speed * speedMult;
        this.speedMultiplier = speedMult;
        this.gripIK = gripIK;
        this.aimIK = aimIK;
        this.spineIK = spineIK;
    }

    /// <summary>
    /// linkedState is not copied; the caller links the copy and the original.
    /// </summary>
    protected BGAnimationState(BGAnimationState reference)
    {
        this.stateID = reference.stateID;
        this.animator = reference.animator;
        this.myGuy = reference.myGuy;
        this.clipLength = reference.clipLength;

        this.myLayer = reference.myLayer;
        loopType = reference.loopType;
        loopStartRatio = reference.loopStartRatio;
        loopEndRatio = reference.loopEndRatio;

        _weight = reference._weight;
        targetWeight = reference.targetWeight;

        fadeIn = reference.fadeIn;
        fadeOut = reference.fadeOut;
        fadeInTimer = reference.fadeInTimer;
        fadeInDuration = reference.fadeInDuration;
        fadeOutTimer = reference.fadeOutTimer;
        fadeOutDuration = reference.fadeOutDuration;
        _speed = reference._speed;

        speedMultiplier = reference.speedMultiplier;

        inverseDuration = reference.inverseDuration;
        _time = reference._time;
        _normalizedTime = reference._normalizedTime;

        gripIK = reference.gripIK;
        aimIK = reference.aimIK;
        this.spineIK = reference.spineIK;
    }

    /// <summary>
    /// A linked copy that is still fading in does not advance here, because its subclass sets its
    /// time in UpdateWeight. Time is updated before weight, so a None clip that overshoots starts
    /// fading in the same call.
    /// </summary>
    protected void HandleTimers(float deltaTime)
    {
        if(linkedState == null || !fadeIn)
            AnimationTime += deltaTime * _speed; //Increment the animation's overall time
        UpdateWeight(deltaTime);
    }

    public abstract bool Update(float deltaTime, bool first, ref float totalAnimWeight);
    protected abstract void UpdateWeight(float deltaTime);
    public abstract BGAnimationState Copy();



    /// <summary>
    /// The next UpdateWeight recomputes Weight from the timers, so the lasting effect is the new
    /// targetWeight.
    /// </summary>
    public void SetWeight(float weight)
    {
        targetWeight = weight;
        _weight = weight;
    }

    /// <summary>
    /// The linked state applies the same time under its own loop rules.
    /// </summary>
    public void SetTime(float time)
    {
        AnimationTime = time;
        if (linkedState != null)
        {
            linkedState.AnimationTime = time;
        }
    }

    public void SetNormalizedTime(float time)
    {
        NormalizedTime = time;
        if (linkedState != null)
        {
            linkedState.NormalizedTime = time;
        }
    }

    /// <summary>
    /// When the state is already fading, the same fraction of the fade stays left at the new
    /// duration. For example, 0.2 left of 0.4 with a new fade of 1.0 becomes 0.5.
    /// </summary>
    public void FadeOut(float fade)
    {
        if (fadeOut)
        {
            fadeOutTimer = fadeOutTimer / fadeOutDuration * fade;
            fadeOutDuration = fade;
        }
        else
        {
            fadeOut = true;
            fadeOutTimer = fade;
            fadeOutDuration = fade;
        }
    }

    public void LerpLoopIn(BGAnimationState reference, float fade)
    {
        _speed = 0;
        // This is set before linkedState is assigned, so the Lerp branch of the setter runs
        // unlinked. Since loopStartRatio is below loopEndRatio, it does not trigger a new loop.
        NormalizedTime = loopStartRatio;
        fadeIn = true;
        // Starts the fade-in fade seconds along, which matches how far the original's fade-out is
        // already along.
        fadeInTimer = fade;
        linkedState = reference;
    }


    public void LerpLoopOut(float fade)
    {
        fadeOut = true;
        if (fadeOutDuration == 0)
            fadeOutDuration = BGAnimator.defaultFadeTime;
        // For example, a 0.3 s fade-out entered with a 0.05 s overshoot leaves 0.25 s on the
        // timer.
        fadeOutTimer = fadeOutDuration - fade;
    }

    /// <summary>
    /// The link only goes one way; LerpLoopAnimation sets the link from the copy back to the
    /// original through LerpLoopIn.
    /// </summary>
    public void LinkAnimationState(BGAnimationState state)
    {
        linkedState = state;

    }

}
