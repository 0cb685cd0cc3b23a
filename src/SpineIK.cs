using System;
using System.Collections.Generic;

using UnityEngine;

public class SpineIK {
	/// <summary>
	/// angleLimit is a per-bone limit in degrees. activeDuration is the time in seconds to ease the
	/// twist in or out.
	/// </summary>
	private float angleLimit = 20.0f;
	private float rotationSharpness = 18.0f;
	private BoneData[] bones;

	// Booleans to ensure full turns of the spine aren't instantaneous
	private bool active = false;
	private float activeWeight = 0.0f;
	private float activeTimer = 0.0f;
	private float activeDuration = 0.3f;

	// Gets the bone array
	public bool Start(Animator animator) {
		Transform hips = animator.GetBoneTransform(HumanBodyBones.Hips);
		if (hips == null) {
			Debug.Log(Time.frameCount + ": hips are null");
			return false;
		}

		Transform rightArm = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
		Transform leftArm = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
		if (rightArm == null || leftArm == null) {
			Debug.Log(Time.frameCount + ": one of the arms are null");
			return false;
		}

		// Get the arm's common ancestor with hand (should be the neck)
		// We can know this because they define the end of the spine.
		// Any non-common ancestor should be in the spine and is added.
		List<BoneData> foundBones = new List<BoneData>();
		// Walks both upper arms' parents up together until they meet. This assumes both arms sit
		// at the same depth; otherwise they never meet and the walk ends when one parent becomes
		// null.
		do {
			rightArm = rightArm.parent;
			leftArm = leftArm.parent;

			if (rightArm == null || leftArm == null) {
				Debug.Log(Time.frameCount + ": arm parental loop went null?");
				return false;
			}
		} while (rightArm != leftArm);
		// The common ancestor comes first, then each parent up to (but not including) the hips.
		// The hips are never twisted.
		foundBones.Add(new BoneData(leftArm));

		Transform parent = leftArm.parent;
		while (true) {
			if (parent == null) {
				Debug.Log(Time.frameCount + ": spine parental loop went null before finding the hips?");
				return false;
			}

			if (parent == hips) {
				break;
			}
			else {
				foundBones.Add(new BoneData(parent));
				parent = parent.parent;
			}
		}

		if (foundBones.Count == 0) {
			return false;
		}

		bones = foundBones.ToArray();

		return true;
	}

	// Swivel each spine bone to face the target
	public void SolveIK(Vector3 startDirection, Vector3 targetDirection, float weightRatio, float spineIKRatio) {
		if (startDirection == Vector3.zero || weightRatio == 0.0f || spineIKRatio == 0.0f) {
			return;
		}

		// When the target is more than about 95° behind startDirection, the twist eases out over
		// activeTimer and then stops, instead of snapping around.
		if (Vector3.Dot(targetDirection, startDirection) < -0.1f) {
			active = false;
			if (activeTimer > 0.0f) {
				activeTimer -= Time.deltaTime;
				if (activeTimer <= 0.0f) {
					activeTimer = 0.0f;
					return;
				}
			}
			else {
				return;
			}
		}
		else {
			active = true;
			if (activeTimer < activeDuration) {
				activeTimer = Mathf.Min(activeTimer + Time.deltaTime, activeDuration);
			}
		}

		// Project the target direction onto the horizontal plane
		Vector3 projectedForward = Vector3.Normalize(targetDirection - Vector3.up * Vector3.Dot(targetDirection, Vector3.up));

		// Find the horizontal angle between start and targetto project onto our world up
		float upAngle = Vector3.SignedAngle(startDirection, projectedForward, Vector3.up);
		float sideAngle;
		Vector3 sideVector;
		Quaternion.FromToRotation(projectedForward, targetDirection).ToAngleAxis(out sideAngle, out sideVector);

		Quaternion upRotation, sideRotation;
		if (activeTimer < activeDuration) {
			BGAnimator.GetSmoothLerp();
			float time = BGAnimator.smoothLerp.Evaluate(activeTimer / activeDuration);
			// The total angle is split evenly across the spine bones before each bone's share is
			// clamped. For example, 90° over 3 bones gives 30° per bone, clamped to 20°, so the
			// spine turns 60° in total.
			upAngle = Mathf.Clamp(upAngle / bones.Length, -angleLimit, angleLimit) * Mathf.Min(weightRatio, spineIKRatio) * time;
			sideAngle = Mathf.Clamp(sideAngle / bones.Length, -angleLimit, angleLimit) * Mathf.Min(weightRatio, spineIKRatio) * time;
		}
		else {
			upAngle = Mathf.Clamp(upAngle / bones.Length, -angleLimit, angleLimit) * Mathf.Min(weightRatio, spineIKRatio);
			sideAngle = Mathf.Clamp(sideAngle / bones.Length, -angleLimit, angleLimit) * Mathf.Min(weightRatio, spineIKRatio);
		}

		upRotation = Quaternion.Euler(0.0f, upAngle, 0.0f);
		sideRotation = Quaternion.AngleAxis(sideAngle, sideVector);

		for (int i = 0; i < bones.Length; i++) {
			// Each rotation is applied in world space on top of the animated pose, so parent and
			// child rotations add up along the chain.
			bones[i].bone.rotation = sideRotation * (upRotation * bones[i].bone.rotation);
		}
	}

	// Class to hold bone data for each bone in the spine for the player
	public class BoneData {
		public Transform bone;
		public Vector3 initialRotation;
		public Vector3 currentRotationOffset;
		
		public BoneData(Transform bone) {
			this.bone = bone;
			this.initialRotation = bone.localRotation.eulerAngles;
		}

		public void CheckLimits() {
			Vector3 localEulerAngles = this.bone.localRotation.eulerAngles;
			for (int i = 0; i < 3; i++) {
				// Stores each axis's wrapped offset from the bind pose in the range -180 to 180.
				this.currentRotationOffset[i] = Mathf.DeltaAngle(this.initialRotation[i], localEulerAngles[i]);
			}
		}
	}
}
