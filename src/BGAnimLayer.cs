/*
 * BGAvatarMask turns a few chosen limb roots into a weight per skeleton bone, and BGAnimLayer uses
 * those weights to decide which bones its animation states write. Each frame the layer advances
 * its states in list order, removes finished ones, and sums their weights into the layer weight
 * and the grip, aim and spine IK ratios. The states write the sampled bone transforms into the
 * layer's savedBoneRotations and savedBonePositions. Initialize must run before Update, because it
 * sizes those arrays and builds the mask weights that the states index. Play replaces every state,
 * Crossfade fades out the current states and appends a new one, and LerpLoopAnimation appends a
 * linked copy for lerp looping. BoneOffsetHandler ramps Euler offsets on limbs in and out over a
 * set duration.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * This script builds a single full-bodied animation
 * from a list of planned animations and does any overriding
 */

[System.Serializable]
public class BGAvatarMask
{

    public bool reInitialize; //preparation for animation layers to have different bone masks
    [Tooltip("This will gather all children of any bones in here, \nso only add highest level bones of relevant limbs")]
    public Transform[] maskBones;
    [Tooltip("These bones should be children of mask bones \nthat you don't want included in the mask")]
    public Transform[] omitBones;

    /// <summary>
    /// Parallel to the allBones array given to Initialize. A value of 0 leaves the bone out, 0.25
    /// marks the parent of a non-root mask bone, 0.75 marks that mask bone, and 1 marks its
    /// descendants. It is not serialized, so it is null after loading and gets rebuilt.
    /// </summary>
    [System.NonSerialized]
    public float[] boneWeights;


    /// <summary>
    /// Builds boneWeights only while it is null, so later calls do nothing even if maskBones or
    /// omitBones have changed.
    /// </summary>
    public void Initialize(Transform[] allBones, Transform rootBone)
    {
        if(boneWeights == null)
        {
            // Every entry starts at 0, which means the layer does not drive that bone.
            boneWeights = new float[allBones.Length];
            List<Transform> maskedBones;
            List<float> weights;
            Transform[] tempBones;

            var myBone = rootBone;
            var first = false;

            if (maskBones != null)
            {
                if (maskBones.Length > 0)
                {
                    for (int i = 0; i < maskBones.Length; i++)
                    {
                        if (maskBones[i] != null)
                        {
                            // A mask at the root gives the whole subtree weight 1 and no parent
                            // entry. Any other mask bone gives its parent 0.25 and itself 0.75, so
                            // the layer's influence fades in across that joint.
                            if (maskBones[i] == rootBone)
                            {
                                first = false;
                            }
                            else
                            {
                                first = true;
                                myBone = maskBones[i].parent;
                            }

                            maskedBones = new List<Transform>();
                            weights = new List<float>();

                            if (first)
                            {
                                weights.Add(.25f);
                                maskedBones.Add(myBone);
                            }

                            // GetComponentsInChildren also returns maskBones[i] itself, which is
                            // why the loop below can find it and give it 0.75.
                            tempBones = maskBones[i].GetComponentsInChildren<Transform>();
                            for (int k = 0; k < tempBones.Length; k++)
                            {
                                maskedBones.Add(tempBones[k]);
                                if (first && tempBones[k] == maskBones[i])
                                {
                                    weights.Add(.75f);
                                }
                                else
                                {
                                    weights.Add(1f);
                                }
                            }

                            // A bone that already holds a weight is skipped, so the first mask
                            // bone to claim a bone wins. For example, if a later mask's parent
                            // entry (0.25) lands on a bone that an earlier mask set to 1, the bone
                            // stays at 1.
                            for (int j = 0; j < allBones.Length; j++)
                            {
                                if (boneWeights[j] < 0.00001f)
                                {
                                    for (int k = 0; k < maskedBones.Count; k++)
                                    {
                                        if (maskedBones[k] == allBones[j])
                                        {
                                            boneWeights[j] = weights[k];
                                            // Both lists are trimmed at the same index, so
                                            // weights[k] stays paired with maskedBones[k]. The
                                            // list shrinks as bones are matched, which lets the
                                            // outer loop stop early.
                                            maskedBones.RemoveAt(k);
                                            weights.RemoveAt(k);
                                            break;
                                        }
                                    }
                                }

                                if(maskedBones.Count == 0)
                                {
                                    break;
                                }
                            }
                        }
                        else if(Application.isEditor)
                            Debug.Log(Time.frameCount + ": maskBones[" + i + "] is null");
                    }


                    // Runs after all masks are applied and zeroes only the exact bones listed, not
                    // their children. It is reached only when maskBones has at least one entry.
                    if (omitBones != null)
                    {
                        for (int j = 0; j < omitBones.Length; j++)
                        {
                            if (omitBones[j] != null)
                            {
                                for (int i = 0; i < allBones.Length; i++)
                                {
                                    if (omitBones[j] == allBones[i])
                                    {
                                        boneWeights[i] = 0;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (Application.isEditor)
                    Debug.Log("No mask bones provided");
            }
            else if (Application.isEditor)
                Debug.Log("maskBones is null");
        }


    }

}


[System.Serializable]
public class BGAnimLayer
{


    public string name;
    [System.NonSerialized]
    public BGAnimator animator;
    public BGAvatarMask mask;

    /// <summary>
    /// List order matters: the state at index 0 is passed first = true and overwrites the saved
    /// pose, while later states blend into it.
    /// </summary>
    List<BGAnimationState> animationStates;

    //Bone History stuff
    [System.NonSerialized]
    public Quaternion[] savedBoneRotations;
    [System.NonSerialized]
    public Vector3[] savedBonePositions;

    public float layerWeight = 1; //governed by bone transition weight
    [System.NonSerialized]
    public float weight = 1; //governed by animation clip weights

    public bool overrideAnimation; //override with animlayer or combine with it

    /// <summary>
    /// Neither constructor sizes the saved arrays or the mask; Initialize still has to be called.
    /// </summary>
    public BGAnimLayer(string name, BGAnimator anim)
    {
        animator = anim;
        this.name = name;
    }

    public BGAnimLayer(string name, BGAnimator anim, BGAvatarMask mask)
    {
        animator = anim;
        this.name = name;
        this.mask = mask;
    }

    /// <summary>
    /// Calling this again reallocates the saved arrays and so discards the saved pose. The mask
    /// keeps its first weights, because BGAvatarMask.Initialize skips a non-null boneWeights.
    /// </summary>
    public void Initialize(BGAnimator anim)
    {
        animator = anim;
        if(mask != null)
            mask.Initialize(animator.allBones, animator.SkeletonRoot);
        if(animationStates == null)
        {
            animationStates = new List<BGAnimationState>();
        }
        savedBoneRotations = new Quaternion[animator.allBones.Length];
        savedBonePositions = new Vector3[animator.allBones.Length];
    }

    /// <summary>
    /// Returns false when layerWeight is near zero or no states remain, and true otherwise. The IK
    /// ratios come out scaled by layerWeight and divided by the summed state weight that the states
    /// add into normalizer.
    /// </summary>
    public bool Update(float deltaTime, float speed, bool doIKStuff, out float gripIKRatio, out float aimIKRatio, out float spineIKRatio)
    {
        gripIKRatio = aimIKRatio = spineIKRatio = 0;

        if (layerWeight < 0.00001f)
            return false;

        float normalizer;

        if(animationStates == null)
        {
            animationStates = new List<BGAnimationState>();
        }

        weight = 0;

        if (animationStates.Count > 0)
        {

            normalizer = 0;

            for (var i = 0; i < animationStates.Count; i++)
            {
                if (Application.isEditor && !Application.isPlaying)
                    animationStates[i].Speed = speed;
                // A state that reports it is finished is removed, and i-- keeps the shifted next
                // state from being skipped. If index 0 is removed, i goes to -1 and then back to
                // 0, so the next state also gets first = true.
                if (animationStates[i].Update(deltaTime, i == 0, ref normalizer))
                {
                    animationStates.RemoveAt(i);
                    i--;
                }
                else
                {
                    // For example, with layerWeight 0.5 and states weighted 0.3 and 0.9, the
                    // result is 0.45.
                    weight = Mathf.Max(weight, layerWeight * animationStates[i].Weight); //the layer weight should be the highest weighted anim's weight * the layer mixer

                    if(doIKStuff)
                    {
                        if(animationStates[i].gripIK)
                        {
                            gripIKRatio += animationStates[i].Weight;
                        }

                        if (animationStates[i].aimIK)
                        {
                            aimIKRatio += animationStates[i].Weight;
                        }
                    }

                    // Spine IK is summed even when doIKStuff is false, but grip and aim IK are
                    // only summed when it is true.
                    if(animationStates[i].spineIK)
                    {
                        spineIKRatio += animationStates[i].Weight;
                    }
                }
            }
        }
        else
            return false;

        // For example, a grip state weighted 0.6 plus another state weighted 0.4, with layerWeight
        // 1, gives normalizer 1 and gripIKRatio 0.6.
        if(normalizer > 0)
        {
            if (doIKStuff)
            {
                //Guaranteed to be <= 1
                gripIKRatio = gripIKRatio * layerWeight / normalizer;
                aimIKRatio = aimIKRatio * layerWeight / normalizer;
            }
            spineIKRatio = spineIKRatio * layerWeight / normalizer;
        }


        return true;


    }

    /// <summary>
    /// Clears every existing state with no fade, so the new state is alone at index 0. The new
    /// state is returned so the caller can keep adjusting it.
    /// </summary>
    public BGAnimationState Play(GameObject myDude, int stateID, AnimationClip clip, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        if(animationStates == null)
        {
            animationStates = new List<BGAnimationState>();
        }
        else
        {
            animationStates.Clear();
        }

        animationStates.Add(new BGAnimationClipState(myDude, stateID, this, clip, speed, speedMult, loop, gripIK, aimIK, spineIK));

        return animationStates[animationStates.Count - 1];
    }

    /// <summary>
    /// Unlike Play, this assumes animationStates already exists, as created by Initialize, Update
    /// or Play. Each existing state fades out over the same duration that the new state uses to
    /// fade in.
    /// </summary>
    public BGAnimationState Crossfade(GameObject myDude, int stateID, AnimationClip clip, float speed, float speedMult, float fade, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {

        if(animationStates.Count > 0)
            for (int i = 0; i < animationStates.Count; i++)
            {
                animationStates[i].FadeOut(fade);
            }

        // The new state is appended, so it only becomes index 0 once the older states have faded
        // out and been removed.
        animationStates.Add(new BGAnimationClipState(myDude, stateID, this, clip, speed, speedMult, fade, loop, gripIK, aimIK, spineIK));

        return animationStates[animationStates.Count - 1];
    }

    /// <summary>
    /// Works the same as the clip overload of Play, but the new state samples the data's clip
    /// through BGAnimationDataState.
    /// </summary>
    public BGAnimationState Play(GameObject myDude, int stateID, AnimationManager.AnimationData data, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        if(animationStates == null)
        {
            animationStates = new List<BGAnimationState>();
        }
        else
            animationStates.Clear();

        animationStates.Add(new BGAnimationDataState(myDude, stateID, this, data, speed, speedMult, loop, gripIK, aimIK, spineIK));

        return animationStates[animationStates.Count - 1];
    }

    public BGAnimationState Crossfade(GameObject myDude, int stateID, AnimationManager.AnimationData data, float speed, float speedMult, float fade, LoopType loop, bool gripIK, bool aimIK, bool spineIK)
    {
        if(animationStates.Count > 0)
            for (int i = 0; i < animationStates.Count; i++)
            {
                animationStates[i].FadeOut(fade);
            }

        animationStates.Add(new BGAnimationDataState(myDude, stateID, this, data, speed, speedMult, fade, loop, gripIK, aimIK, spineIK));

        return animationStates[animationStates.Count - 1];
    }

    /// <summary>
    /// Called from a lerp-looping state's time setter once its time passes loopEndRatio, with fade
    /// set to how far past the end it went, in seconds.
    /// </summary>
    public void LerpLoopAnimation(BGAnimationState reference, float fade)
    {

        animationStates.Add(reference.Copy());

        // Links the original to the copy so that Speed, SetTime and SetNormalizedTime on the
        // original reach the copy. The link also stops the original from triggering a second lerp
        // loop.
        reference.LinkAnimationState(animationStates[animationStates.Count - 1]);
        // The copy starts at loopStartRatio with its speed set to 0 and is linked back to the
        // original, so its time is driven during its fade-in rather than advanced by speed.
        animationStates[animationStates.Count - 1].LerpLoopIn(reference, fade);

        animator.ReturnAnimationState(animationStates[animationStates.Count - 1]);

    }

    #region Oscillate Stuff

    /// <summary>
    /// Applies a set of Euler offsets to limbs, scaled from zero up to full over duration. After a
    /// FadeOut with a matching animID, it scales them back down over the remaining timer and
    /// returns true when they are gone. With fullSet, the whole current offset is added. Without
    /// fullSet, only the change since the last call is added. For example, with duration 0.5 and
    /// deltaTime 0.1, the first call applies 20% of each offset.
    /// </summary>
    private class BoneOffsetHandler
    {
        CharacterSetup3.OffSets[] offsets;
        Vector3[] prevOffsets;
        int animID;

        float timer;
        float duration;

        bool active = true;

        public BoneOffsetHandler(CharacterSetup3.OffSets[] offsets, int animID, float duration)
        {
            //Copy the offset values to avoid the user messing
            //with the imaginary marriage that is this relationship
            this.animID = animID;
            this.duration = duration;
            // The array and its entries are new, so later edits to the caller's array do not reach
            // this handler. The Limb values are the same ones the caller passed.
            this.offsets = new CharacterSetup3.OffSets[offsets.Length];
            prevOffsets = new Vector3[offsets.Length];

            for (int i = 0; i < offsets.Length; i++)
            {
                this.offsets[i] = new CharacterSetup3.OffSets
                {
                    Limb = offsets[i].Limb,
                    OffsetRotation = offsets[i].OffsetRotation
                };
            }
        }

        public bool Update(float deltaTime, bool fullSet)
        {
            if (active)
            {
                // After the ramp completes, fullSet adds the whole offset again. The other path
                // adds OffsetRotation minus what was last applied.
                if (timer >= duration)
                {
                    for (int i = 0; i < offsets.Length; i++)
                    {
                        //Apply difference in rotation between current and previous frames
                        if (fullSet)
                        {
                            //Increment rotation
                            offsets[i].Limb.eulerAngles += offsets[i].OffsetRotation;

                            //Update new offset copy
                            prevOffsets[i] = offsets[i].OffsetRotation;
                        }
                        else
                        {
                            //Increment rotation
                            offsets[i].Limb.eulerAngles += offsets[i].OffsetRotation - prevOffsets[i];

                            //Update new offset copy
                            prevOffsets[i] = offsets[i].OffsetRotation;
                        }
                    }
                }
                else
                {
                    // Clamped so that existence never goes past 1.
                    timer = Mathf.Min(timer + deltaTime, duration);
                    var existence = timer / duration;

                    for (int i = 0; i < offsets.Length; i++)
                    {
                        if (fullSet)
                        {
                            //Lerp previous copy to new offset
                            prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, existence);
                            offsets[i].Limb.eulerAngles += prevOffsets[i];
                        }
                        else
                        {
                            offsets[i].Limb.eulerAngles += Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, existence) - prevOffsets[i];
                            prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, existence);
                        }
                    }
                }

                return false;
            }
            else
            {
                // Counts down from wherever the ramp reached, so fading out takes as long as the
                // ramp had run, capped at duration.
                timer -= deltaTime;

                //Check endpoint
                if (timer <= 0)
                {
                    // Without fullSet, the offset applied last is subtracted so the limb returns
                    // to its unoffset rotation. With fullSet, nothing is subtracted.
                    if (!fullSet)
                    {
                        for (int i = 0; i < offsets.Length; i++)
                        {
                            offsets[i].Limb.eulerAngles -= prevOffsets[i];
                        }
                    }

                    return true;
                }

                var existence = timer / duration;

                for (int i = 0; i < offsets.Length; i++)
                {
                    if (fullSet)
                    {
                        //Lerp previous copy to new offset
                        prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, existence);
                        offsets[i].Limb.eulerAngles += prevOffsets[i];
                    }
                    else
                    {
                        offsets[i].Limb.eulerAngles += Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, existence) - prevOffsets[i];
                        prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, existence);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Only a handler created with the same animID stops ramping in; the others ignore the
        /// call.
        /// </summary>
        public void FadeOut(int id)
        {
            if (animID == id)
                active = false;
        }

    }

    private struct BoneOffsets
    {
        public CharacterSetup3.OffSets[] offsets;
    }
    #endregion
}
