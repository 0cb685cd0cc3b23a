/*
 * Plays an AnimationData's clip as one state on a layer. Each Update advances time and weight
 * through the base class, samples the clip at the state's normalized time through
 * animator.mechanim, and adds the data's limb offsets. It then copies or blends the resulting
 * local bone transforms into the layer's saved arrays, for bones whose mask weight is above zero.
 * UpdateWeight also moves the time through the fade-in window for a copy created by a lerp loop.
 */
using UnityEngine;

public class BGAnimationDataState : BGAnimationState
{
    public AnimationManager.AnimationData animData;

    public BGAnimationDataState()
    {

    }

    /// <summary>
    /// The base constructors leave inverseDuration at zero, so it is set here from the clip length.
    /// The base time setters need it to derive normalized time.
    /// </summary>
    public BGAnimationDataState(GameObject dude, int stateID, BGAnimLayer layer, AnimationManager.AnimationData aData, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK) : base(dude, stateID, layer, aData.clip.length, speed, speedMult, loop, gripIK, aimIK, spineIK)
    {

        animData = aData;
        inverseDuration = 1f / animData.clip.length;
    }

    public BGAnimationDataState(GameObject dude, int stateID, BGAnimLayer layer, AnimationManager.AnimationData aData, float speed, float speedMult, float fade, LoopType loop, bool gripIK, bool aimIK, bool spineIK) : base(dude, stateID, layer, aData.clip.length, speed, speedMult, fade, loop, gripIK, aimIK, spineIK)
    {

        animData = aData;
        inverseDuration = 1f / animData.clip.length;
    }

    public BGAnimationDataState(GameObject dude, int stateID, BGAnimLayer layer, AnimationManager.AnimationData aData, float speed, float speedMult, float fade, float weight, LoopType loop, bool gripIK, bool aimIK, bool spineIK) : base(dude, stateID, layer, aData.clip.length, speed, speedMult, fade, weight, loop, gripIK, aimIK, spineIK)
    {

        animData = aData;

        inverseDuration = 1f / animData.clip.length;
    }

    /// <summary>
    /// The base copy constructor already copies inverseDuration and the timing fields. animData
    /// refers to the same object as the original's.
    /// </summary>
    public BGAnimationDataState(BGAnimationDataState reference) : base(reference)
    {
        animData = reference.animData;
    }

    /// <summary>
    /// Returns true once the state is fading out and its weight has reached about zero; the layer
    /// then removes it.
    /// </summary>
    public override bool Update(float deltaTime, bool first, ref float totalAnimWeight)
    {
        HandleTimers(deltaTime);
        if (_weight > 0)
        {
            // totalAnimWeight is a running sum, so each state's blend factor below is its weight
            // over the weight gathered so far.
            totalAnimWeight += _weight;

            //setTime() -- when playing with Animator and no weight it only does state 1 :/
            animator.mechanim.Play(animData.clip.name, 0, _normalizedTime); //setTime() touches the state manager system, which sucks
            // Speed 0 and Update(0) pose the bones at exactly _normalizedTime without advancing
            // playback.
            animator.mechanim.speed = 0;
            animator.mechanim.Update(0);

            for (int i = 0; i < animData.offsets.Length; i++)
            {
                // The offsets are added after sampling, so they sit on top of the freshly sampled
                // pose each frame.
                animData.offsets[i].Limb.eulerAngles += animData.offsets[i].OffsetRotation;
            }

            for (int i = 0; i < animator.allBones.Length; i++)
            {
                // The mask weight only decides whether a bone is written here; its fractional
                // value does not scale the blend.
                if (myLayer.mask.boneWeights[i] > 0)
                {
                    if (first)
                    {
                        myLayer.savedBoneRotations[i] = animator.allBones[i].localRotation;
                        myLayer.savedBonePositions[i] = animator.allBones[i].localPosition;
                    }
                    else
                    {
                        BGAnimator.GetSmoothLerp();
                        // For example, if the first state has weight 0.6 and this one 0.4, the
                        // factor is smoothLerp at 0.4/1.0. If that curve returns its input, the
                        // saved pose ends up 60/40.
                        var w = BGAnimator.smoothLerp.Evaluate(_weight / totalAnimWeight);
                        myLayer.savedBoneRotations[i] = Quaternion.Lerp(myLayer.savedBoneRotations[i], animator.allBones[i].localRotation, w);
                        myLayer.savedBonePositions[i] = Vector3.Lerp(myLayer.savedBonePositions[i], animator.allBones[i].localPosition, w);
                    }
                }
            }
        }

        return (fadeOut && _weight < 0.00001f);
    }

    protected override void UpdateWeight(float deltaTime)
    {
        //weights -- handles fade ins and fade outs
        if (fadeIn)
        {
            if (fadeInTimer < fadeInDuration)
            {
                if (linkedState != null)
                {
                    // For a linked copy, time runs toward loopStartRatio * clipLength as
                    // fadeInTimer reaches fadeInDuration, clamped at 0. For example, with a 2 s
                    // clip, loopStartRatio 0.1 and a 0.3 s fade, it ends at 0.2 s. The link is
                    // then cleared so normal advancing resumes.
                    AnimationTime = Mathf.Max(0, loopStartRatio * animData.clip.length - fadeInDuration + fadeInTimer + deltaTime);
                    if (fadeInTimer + deltaTime > fadeInDuration)
                        linkedState = null;
                }

                fadeInTimer = Mathf.Min(fadeInTimer + deltaTime, fadeInDuration);

            }
            else
            {
                fadeInTimer = fadeInDuration;
                fadeIn = false;
            }
        }
        if (fadeOut)
            fadeOutTimer = Mathf.Max(0, fadeOutTimer - deltaTime);


        if (fadeOut)
        {
            // For example, targetWeight 1, a completed fade-in and a fade-out timer of 0.1 out of
            // 0.4 give a weight of 0.25.
            Weight = targetWeight * (fadeInTimer / fadeInDuration) * (fadeOutTimer / fadeOutDuration);
        }
        else
        {
            Weight = targetWeight * fadeInTimer / fadeInDuration;
        }
    }

    public override BGAnimationState Copy()
    {
        return new BGAnimationDataState(this);
    }
}
