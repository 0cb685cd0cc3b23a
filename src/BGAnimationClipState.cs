/*
 * Poses a character from one animation clip and blends that pose into its layer's saved bone pose.
 * Each Update advances the base timers, then samples the clip by playing it on the mechanim
 * animator frozen at the current normalized time. It then copies or lerps the masked bones into
 * the layer's saved rotations and positions, weighted by this state's share of the running total
 * weight. UpdateWeight derives that weight from the fade-in and fade-out timers.
 */
using UnityEngine;

// Contains info and logic about a uniqe-per-layer animation clip used by characters
public class BGAnimationClipState : BGAnimationState {

	public AnimationClip clip;

	public BGAnimationClipState() {

	}

	public BGAnimationClipState(GameObject dude, int stateID, BGAnimLayer layer, AnimationClip clip, float speed, float speedMult, LoopType loop, bool gripIK, bool aimIK, bool spineIK) : base(dude, stateID, layer, clip.length, speed, speedMult, loop, gripIK, aimIK, spineIK) {
		this.clip = clip;
		this.inverseDuration = 1.0f / clip.length;
	}

	public BGAnimationClipState(GameObject dude, int stateID, BGAnimLayer layer, AnimationClip clip, float speed, float speedMult, float fade, LoopType loop, bool gripIK, bool aimIK, bool spineIK) : base(dude, stateID, layer, clip.length, speed, speedMult, fade, loop, gripIK, aimIK, spineIK) {
		this.clip = clip;
		this.inverseDuration = 1.0f / clip.length;
	}

	public BGAnimationClipState(GameObject dude, int stateID, BGAnimLayer layer, AnimationClip clip, float speed, float speedMult, float fade, float weight, LoopType loop, bool gripIK, bool aimIK, bool spineIK) : base(dude, stateID, layer, clip.length, speed, speedMult, fade, weight, loop, gripIK, aimIK, spineIK) {
		this.clip = clip;
		this.inverseDuration = 1.0f / clip.length;
	}

	// Copy constructor
	public BGAnimationClipState(BGAnimationClipState reference) : base(reference) {
		this.clip = reference.clip;
	}

	public override bool Update(float deltaTime, bool first, ref float totalAnimWeight) {
		HandleTimers(deltaTime);

		if (_weight > 0.0f) {
			totalAnimWeight += _weight;
			
			// Speed 0 plus Update(0) applies the pose at exactly _normalizedTime without advancing
			// it, so the bone transforms can be read right after.
			animator.mechanim.Play(clip.name, 0, _normalizedTime);
			animator.mechanim.speed = 0.0f;
			animator.mechanim.Update(0.0f);

			Transform thisBone;
			Quaternion thisBoneRot;
			for (int i = 0; i < animator.allBones.Length; i++) {
				if (myLayer.mask.boneWeights[i] > 0.0f) {
					thisBone = animator.allBones[i];
					thisBoneRot = thisBone.localRotation;
					// The first contributing state overwrites the saved pose and later ones blend
					// in by their share. For example, weights 0.6 then 0.4 give totals 0.6 then
					// 1.0, so the second state lerps by the curve evaluated at 0.4.
					if (first) {
						myLayer.savedBoneRotations[i] = thisBone.localRotation;
						myLayer.savedBonePositions[i] = thisBone.localPosition;
					}
					else {
						BGAnimator.GetSmoothLerp();
						float newWeightRatio = BGAnimator.smoothLerp.Evaluate(_weight / totalAnimWeight);
						myLayer.savedBoneRotations[i] = Quaternion.Lerp(myLayer.savedBoneRotations[i], thisBoneRot, newWeightRatio);
						myLayer.savedBonePositions[i] = Vector3.Lerp(myLayer.savedBonePositions[i], thisBone.localPosition, newWeightRatio);
					}
				}
			}
		}

		// True once a fading-out state's weight has dropped below 0.00001.
		return (this.fadeOut && _weight < 0.00001f);
	}
	
	// Ticks down the fading means the animation totalDuration and calculates the weight of this animation
	protected override void UpdateWeight(float deltaTime) {
		if (fadeIn) {
			if (fadeInTimer < fadeInDuration) {
				if (linkedState != null) {
					// Starts the clip early so its time reaches loopStartRatio of the length just
					// as the fade-in ends. For example, length 2, ratio 0.5, fade 0.3, timer 0.1
					// and delta 0.1 give 1 - 0.3 + 0.2 = 0.9 seconds.
					this.AnimationTime = Mathf.Max(0.0f, loopStartRatio * clip.length - fadeInDuration + fadeInTimer + deltaTime);
					
					if (fadeInTimer + deltaTime > fadeInDuration) {
						linkedState = null;
					}
				}
				
				
				fadeInTimer = Mathf.Min(fadeInTimer + deltaTime, fadeInDuration);
			}
			else {
				fadeInTimer = fadeInDuration;
				fadeIn = false;
			}
		}

		if (fadeOut) {
			fadeOutTimer = Mathf.Max(0.0f, fadeOutTimer - deltaTime);
		}

		if (fadeOut) {
			// The two fade fractions multiply. For example, target 1, a finished fade-in and 0.1
			// of 0.2 seconds of fade-out left give 0.5.
			Weight = targetWeight * (fadeInTimer / fadeInDuration) * (fadeOutTimer / fadeOutDuration);
		}
		else {
			Weight = targetWeight * fadeInTimer/fadeInDuration;
		}
	}

	public override BGAnimationState Copy() {
		return new BGAnimationClipState(this);
	}
}
