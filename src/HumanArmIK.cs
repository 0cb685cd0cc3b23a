/*
 * Drives one arm (upper arm, forearm, hand) toward a target transform and aims the hand along a
 * look direction. Start caches the bones and their lengths and must run first, because with a zero
 * total length almost every target counts as unreachable. SetTargets or the PositionWeapon methods
 * set the target, the hand attach point and a hand-local shot direction. Update runs SolveIK,
 * which finds joint points with forward and backward passes, moves the shoulder, turns the upper
 * arm and forearm onto those points, then rotates the hand. SolveArmIK repeats the same solve from
 * passed-in values, and GetShotDirection turns the stored direction back into world space.
 */
using System;

using UnityEngine;

// IK for the arms when a weapon is equipped
public class HumanArmIK {

	/// <summary>
	/// Caps the solver passes per SolveIK call; an unreachable target stops earlier, after three
	/// passes.
	/// </summary>
	public int maxIterations = 10;
	/// <summary>
	/// A distance in world units; the loop compares squared distances, so the real threshold is
	/// 0.002 * 0.002 = 0.000004.
	/// </summary>
	public float tolerance = 0.002f;

	/// <summary>
	/// Serializable lets Unity store and show the limits inside this struct.
	/// </summary>
	[Serializable]
	public struct BoneLimits {
		/// <summary>
		/// Degree bounds on each Euler axis, measured as offsets from an initial rotation, as used
		/// by LimitRotation and RestrictRotation.
		/// </summary>
		public float xMin, xMax, yMin, yMax, zMin, zMax;
	}

	// Solving Transforms
	public Transform upperArm;
	public Transform forearm;
	public Transform hand;
	public Transform target;
	/// <summary>
	/// A point under the hand whose rotation is matched onto the target's rotation when no shot
	/// direction is set.
	/// </summary>
	private Transform handAttach;
	/// <summary>
	/// Held in the hand's local space; StartWeaponRight and StartWeaponLeft build it with the
	/// inverse hand rotation so it turns with the hand.
	/// </summary>
	public Vector3 targetDirection;

	// Lengths
	private float upperArmLength;
	/// <summary>
	/// Zero means not yet measured; Start fills each one only while it is zero, so later Start
	/// calls keep the first measurement.
	/// </summary>
	private float forearmLength;
	private float totalArmLength;

	// Initial start positions
	private Vector3 upperArmStartPosition;
	/// <summary>
	/// Captured once in Start, but only while still unset.
	/// </summary>
	private Quaternion upperArmStartLocal;
	private Quaternion forearmStartLocal;
	private Quaternion handStartLocal;
	private Vector3 upperArmForwards;
	private Vector3 forearmForwards;

	// Bone limits
	public BoneLimits upperArmLimits;
	public BoneLimits forearmLimits;
	public BoneLimits handLimits;

	public int stepDebug = 0; // Used for debugging for loops inside methods

	// Set up this arm
	public void Start(Animator animator, Transform character, bool right) {
		// The flag picks the right or left humanoid bones.
		if (right) {
			upperArm = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
			forearm = animator.GetBoneTransform(HumanBodyBones.RightLowerArm);
			hand = animator.GetBoneTransform(HumanBodyBones.RightHand);
		}
		else {
			upperArm = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
			forearm = animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
			hand = animator.GetBoneTransform(HumanBodyBones.LeftHand);
		}

		// An early return leaves the lengths at zero, and SolveIK then does nothing because a bone
		// is missing.
		if (!upperArm || !forearm || !hand) {
			Debug.LogWarning("Please assign all necessary Transforms (upperArm, forearm, hand, targets).");
			return;
		}
		
		// Joint-to-joint distance in world space. For example, a shoulder at (0, 1.4, 0) and an
		// elbow at (0.28, 1.4, 0) give 0.28.
		if (upperArmLength == 0.0f)
			upperArmLength = Vector3.Distance(upperArm.position, forearm.position);
		if (forearmLength == 0.0f)
			forearmLength = Vector3.Distance(forearm.position, hand.position);
		if (totalArmLength == 0.0f)
			totalArmLength = upperArmLength + forearmLength;

		if (upperArmStartPosition == Vector3.zero) {
			upperArmStartPosition = upperArm.position;
		}
		// Zero x, y and z mark the quaternion as unset, so a bone whose local rotation really is
		// identity is read again on each Start call.
		if (upperArmStartLocal.x == 0.0f && upperArmStartLocal.y == 0.0f && upperArmStartLocal.z == 0.0f) {
			upperArmStartLocal = upperArm.localRotation;
		}
		if (forearmStartLocal.x == 0.0f && forearmStartLocal.y == 0.0f && forearmStartLocal.z == 0.0f) {
			forearmStartLocal = forearm.localRotation;
		}
		if (handStartLocal.x == 0.0f && handStartLocal.y == 0.0f && handStartLocal.z == 0.0f) {
			handStartLocal = hand.localRotation;
		}

		if (upperArmForwards == Vector3.zero) {
			// The bone-to-child direction, moved into the bone's own frame by the inverse world
			// rotation.
			upperArmForwards = Quaternion.Inverse(upperArm.rotation) * Vector3.Normalize(forearm.position - upperArm.position);
		}
		if (forearmForwards == Vector3.zero) {
			forearmForwards = Quaternion.Inverse(forearm.rotation) * Vector3.Normalize(hand.position - forearm.position);
		}
	}

	/// <summary>
	/// Replaces all three values directly; targetDirection should already be in the hand's local
	/// space.
	/// </summary>
	public void SetTargets(Transform target, Transform handAttach, Vector3 targetDirection) {
		this.target = target;
		this.handAttach = handAttach;
		this.targetDirection = targetDirection;
	}

	// Solves IK for this arm
	public void Update(Vector3 lookDirection, float positionIKRatio, float directionIKRatio, float camDistRatio) {
		SolveIK(lookDirection, positionIKRatio, directionIKRatio, camDistRatio);
	}

	// Solves IK for this arm
	private void SolveIK(Vector3 lookDirection, float positionIKRatio, float directionIKRatio, float camDistRatio) {
		// Return if we don't have the necessary bones
		if (!upperArm || !forearm || !hand) {
			return;
		}
		Quaternion oldHandRotation = hand.rotation;
		
		// Position
		if (target && positionIKRatio > 0.0f) {

			// Check for an unreachable target
			bool unreachableTarget = false;
			// The target counts as unreachable beyond 95% of the full arm. For example, 0.28 +
			// 0.25 = 0.53 gives a threshold of 0.5035.
			float distanceToTarget = Vector3.Distance(upperArm.position, target.position);
			// These world-space limb lines are measured before any bone moves and later serve as
			// the lines being rotated; they hide the cached fields of the same names.
			Vector3 upperArmForwards = Vector3.Normalize(forearm.position - upperArm.position);
			Vector3 forearmForwards = Vector3.Normalize(hand.position - forearm.position);

			if (distanceToTarget > totalArmLength * 0.95f) {
				unreachableTarget = true;
			}

			// Loop until we are close enough or exceed max iterations
			int iterations = 0;
			float targetDeltaPosition = (hand.position - target.position).sqrMagnitude;

			// The current shoulder becomes the anchor that the backward pass pins the chain back
			// to.
			upperArmStartPosition = upperArm.position;
			Vector3 A = upperArm.position;
			Vector3 B = forearm.position;
			Vector3 C = hand.position;

			// Each pass puts the hand point C on the target and pulls B and A after it at their
			// bone lengths. The backward pass then re-pins A at the shoulder and pushes B and C
			// out again. For an unreachable target the backward pass only runs on passes 0 and 1,
			// so pass 2 leaves C exactly on the target with A dragged off the shoulder, and the
			// loop ends.
			while (targetDeltaPosition > tolerance * tolerance && iterations < maxIterations) {
				
				C = target.position;
				B = StretchArmTowards(C, B, forearmLength);
				A = StretchArmTowards(B, A, upperArmLength);

				// Pull the chain back to the shoulder
				if (!unreachableTarget || iterations <= 1) {
					A = upperArmStartPosition;
					B = StretchArmTowards(A, B, upperArmLength);
					C = StretchArmTowards(B, C, forearmLength);
				}

				targetDeltaPosition = (C - target.position).sqrMagnitude;
				iterations++;
			}

			if (positionIKRatio >= 1.0f) {
				// Moves the shoulder itself to A, which only differs from its start when the last
				// pass skipped the re-pin.
				upperArm.position = A;
			}
			else {
				upperArm.position = Vector3.Lerp(upperArm.position, A, positionIKRatio);
			}

			// Rotate the bones in the arm to lean in the IK direction
			if (positionIKRatio >= 1.0f) {
				// Turns the upper arm so its line from the elbow's old position now points at the
				// solved elbow point B.
				RotateTowardsTarget(upperArm, B, upperArmForwards);
			}
			else {
				RotateTowardsTarget(upperArm, B, upperArmForwards, positionIKRatio);
			}

			// Measured again because turning the upper arm has carried the forearm and hand with
			// it.
			forearmForwards = Vector3.Normalize(hand.position - forearm.position);
			if (positionIKRatio >= 1.0f) {
				RotateTowardsTarget(forearm, C, forearmForwards);
			}
			else {
				RotateTowardsTarget(forearm, C, forearmForwards, positionIKRatio);
			}
		}




		// Direction
		if (targetDirection != Vector3.zero && directionIKRatio > 0.0f && camDistRatio > 0.0f) {
			
			// Get the new hand direction
			if (directionIKRatio >= 1.0f && camDistRatio >= 1.0f) {
				// Both vectors should be unit length, since the turn angle comes from the Acos of
				// their dot product.
				RotateTowardsDirection(hand, lookDirection, hand.rotation * targetDirection);
			}
			else {
				// The smaller ratio wins. For example, 0.8 and 0.5 blend by 0.5.
				RotateTowardsDirection(hand, lookDirection, hand.rotation * targetDirection, Mathf.Min(directionIKRatio, camDistRatio));
			}
		}
		else if (target && positionIKRatio > 0.0f) {
			if (positionIKRatio >= 1.0f) {
				// target.rotation * Inverse(handAttach.rotation) is the world turn that carries
				// the attach point's orientation onto the target's. Applying it to the hand turns
				// the attach point with it.
				hand.rotation = target.rotation * Quaternion.Inverse(this.handAttach.rotation) * hand.rotation;
			}
			else {
				hand.rotation = Quaternion.Lerp(Quaternion.identity, target.rotation * Quaternion.Inverse(this.handAttach.rotation), positionIKRatio) * hand.rotation;
			}
		}

	}

	/// <summary>
	/// Note the parameter order: totalArmLength, then forearmLength, then upperArmLength.
	/// </summary>
	public static void SolveArmIK(Transform upperArm, Transform forearm, Transform hand, Transform target, Transform handAttach, float totalArmLength, float forearmLength, float upperArmLength, Vector3 lookDirection, Vector3 targetDirection, float positionIKRatio, float directionIKRatio, float camDistRatio) {
		// Return if we don't have the necessary bones
		if (!upperArm || !forearm || !hand) {
			return;
		}
		Quaternion oldHandRotation = hand.rotation;
		
		// Position
		if (target && positionIKRatio > 0.0f) {

			// Check for an unreachable target
			bool unreachableTarget = false;
			float distanceToTarget = Vector3.Distance(upperArm.position, target.position);
			Vector3 upperArmForwards = Vector3.Normalize(forearm.position - upperArm.position);
			Vector3 forearmForwards = Vector3.Normalize(hand.position - forearm.position);

			if (distanceToTarget > totalArmLength * 0.95f) {
				unreachableTarget = true;
			}

			// Loop until we are close enough or exceed max iterations
			int iterations = 0;
			float targetDeltaPosition = (hand.position - target.position).sqrMagnitude;

			// A local anchor, so the static version keeps no state between calls.
			Vector3 startingUpperArmPosition = upperArm.position;
			Vector3 A = upperArm.position;
			Vector3 B = forearm.position;
			Vector3 C = hand.position;

			// Fixed limits replace the instance fields: a squared distance of 0.00001 (about
			// 0.0032 units) and 10 passes.
			while (targetDeltaPosition > 0.00001f && iterations < 10) {
				
				C = target.position;
				B = StretchArmTowards(C, B, forearmLength);
				A = StretchArmTowards(B, A, upperArmLength);

				// Pull the chain back to the shoulder
				if (!unreachableTarget || iterations <= 1) {
					A = startingUpperArmPosition;
					B = StretchArmTowards(A, B, upperArmLength);
					C = StretchArmTowards(B, C, forearmLength);
				}

				targetDeltaPosition = (C - target.position).sqrMagnitude;
				iterations++;
			}

			if (positionIKRatio >= 1.0f) {
				upperArm.position = A;
			}
			else {
				upperArm.position = Vector3.Lerp(upperArm.position, A, positionIKRatio);
			}
			
			// Rotate the bones in the arm to lean in the IK direction
			if (positionIKRatio >= 1.0f) {
				RotateTowardsTarget(upperArm, B, upperArmForwards);
			}
			else {
				RotateTowardsTarget(upperArm, B, upperArmForwards, positionIKRatio);
			}

			forearmForwards = Vector3.Normalize(hand.position - forearm.position);
			if (positionIKRatio >= 1.0f) {
				RotateTowardsTarget(forearm, C, forearmForwards);
			}
			else {
				RotateTowardsTarget(forearm, C, forearmForwards, positionIKRatio);
			}
		}




		// Direction
		if (targetDirection != Vector3.zero && directionIKRatio > 0.0f && camDistRatio > 0.0f) {
			
			// Get the new hand direction
			if (directionIKRatio >= 1.0f && camDistRatio >= 1.0f) {
				RotateTowardsDirection(hand, lookDirection, hand.rotation * targetDirection);
			}
			else {
				RotateTowardsDirection(hand, lookDirection, hand.rotation * targetDirection, Mathf.Min(directionIKRatio, camDistRatio));
			}
		}
		else if (target && positionIKRatio > 0.0f) {
			if (positionIKRatio >= 1.0f) {
				hand.rotation = target.rotation * Quaternion.Inverse(handAttach.rotation) * hand.rotation;
			}
			else {
				hand.rotation = Quaternion.Lerp(Quaternion.identity, target.rotation * Quaternion.Inverse(handAttach.rotation), positionIKRatio) * hand.rotation;
			}
		}

	}

	// Positions, rotates, and sets the IK target for the weapon
	public void PositionWeaponRight(WeaponHandler weapObject, Transform handAttach) {
		// Zeroing the local pose puts the weapon's origin and axes exactly on the attach point
		// before its shot direction is read.
		if (weapObject != null && handAttach != null) {
			weapObject.transform.SetParent(handAttach);
			weapObject.transform.localPosition = Vector3.zero;
			weapObject.transform.localRotation = Quaternion.identity;

			StartWeaponRight(weapObject);
		}
	}

	public void StartWeaponRight(WeaponHandler weapObject) {
		// rightShotDirection is preferred, with shotDirection as the fallback. If both are zero,
		// targetDirection keeps its old value. The chosen direction goes from weapon space to
		// world space and then into hand space.
		if (weapObject.rightShotDirection != Vector3.zero) {
			targetDirection = Quaternion.Inverse(hand.rotation) * (weapObject.transform.rotation * weapObject.rightShotDirection);
		}
		else if (weapObject.shotDirection != Vector3.zero) {
			targetDirection = Quaternion.Inverse(hand.rotation) * (weapObject.transform.rotation * weapObject.shotDirection);
		}
	}

		// Positions, rotates, and sets the IK target for the weapon
	public void PositionWeaponLeft(WeaponHandler weapObject, Transform handAttach) {
		if (weapObject != null && handAttach != null) {
			weapObject.transform.SetParent(handAttach);
			weapObject.transform.localPosition = Vector3.zero;
			weapObject.transform.localRotation = Quaternion.identity;

			StartWeaponLeft(weapObject);
		}
	}

	public void StartWeaponLeft(WeaponHandler weapObject) {
		// Same as the right-hand version but prefers leftShotDirection.
		if (weapObject.leftShotDirection != Vector3.zero) {
			targetDirection = Quaternion.Inverse(hand.rotation) * (weapObject.transform.rotation * weapObject.leftShotDirection);
		}
		else if (weapObject.shotDirection != Vector3.zero) {
			targetDirection = Quaternion.Inverse(hand.rotation) * (weapObject.transform.rotation * weapObject.shotDirection);
		}
	}
	
	   //
	  // The helper methods below:
	 //   

	// Lerps from start to end by length
	private static Vector3 StretchArmTowards(Vector3 start, Vector3 end, float length) {
		// For example, start (0,0,0), end (3,4,0) and length 0.5 give direction (0.6,0.8,0) and
		// the result (0.3,0.4,0). If start equals end, the normalized zero vector returns start.
		Vector3 dir = (end - start).normalized;
		return start + dir * length;
	}
	
	// Gets a rotation 
	private Quaternion GetRotationToPoint(Transform bone, Quaternion startRotation, Vector3 targetPosition) {
		// LookRotation aims the forward axis at the point, keeping the bone's up as the up hint.
		// The inverse start rotation then removes that start orientation from the result.
		var direction = (targetPosition - bone.position).normalized;
		return Quaternion.LookRotation(direction, bone.up) * Quaternion.Inverse(startRotation);
	}

	// Rotates the bone so its limb line points at the target position
	private static void RotateTowardsTarget(Transform bone, Vector3 targetPosition, Vector3 startLimbLine) {
		var endDirection = (targetPosition - bone.position).normalized;

		// The clamp keeps float error in the dot product from pushing Acos outside its domain.
		float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(endDirection, startLimbLine), -1, 1)) * Mathf.Rad2Deg;
		// Tiny angles are skipped, which also avoids building an axis from a near-zero cross
		// product.
		if (float.IsNaN(angle) || angle < Mathf.Epsilon) {
			return;
		}
		Vector3 axis = Vector3.Cross(startLimbLine, endDirection).normalized;
		// Pre-multiplying applies the turn in world space.
		bone.rotation = Quaternion.AngleAxis(angle, axis) * bone.rotation;
	}

	// Partially rotates the bone so its limb line points at the target position
	private static void RotateTowardsTarget(Transform bone, Vector3 targetPosition, Vector3 startLimbLine, float ratio) {
		var endDirection = (targetPosition - bone.position).normalized;

		float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(endDirection, startLimbLine), -1, 1)) * Mathf.Rad2Deg;
		if (float.IsNaN(angle) || angle < Mathf.Epsilon) {
			return;
		}
		Vector3 axis = Vector3.Cross(startLimbLine, endDirection).normalized;
		// Lerping from identity scales the turn, so a ratio of 0.5 on a 40° turn gives about 20°.
		bone.rotation = Quaternion.Lerp(Quaternion.identity, Quaternion.AngleAxis(angle, axis), ratio) * bone.rotation;
	}

	// Rotates the bone so its limb line points along the target direction
	private static void RotateTowardsDirection(Transform bone, Vector3 targetDirection, Vector3 startLimbLine) {
		float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(targetDirection, startLimbLine), -1, 1)) * Mathf.Rad2Deg;
		if (float.IsNaN(angle) || angle < Mathf.Epsilon) {
			return;
		}
		Vector3 axis = Vector3.Cross(startLimbLine, targetDirection).normalized;
		bone.rotation = Quaternion.AngleAxis(angle, axis) * bone.rotation;
	}

	// Partially rotates the bone so its limb line points along the target direction
	private static void RotateTowardsDirection(Transform bone, Vector3 targetDirection, Vector3 startLimbLine, float ratio) {
		float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(targetDirection, startLimbLine), -1, 1)) * Mathf.Rad2Deg;
		if (float.IsNaN(angle) || angle < Mathf.Epsilon) {
			return;
		}
		Vector3 axis = Vector3.Cross(startLimbLine, targetDirection).normalized;
		bone.rotation = Quaternion.Lerp(Quaternion.identity, Quaternion.AngleAxis(angle, axis), ratio) * bone.rotation;
	}

	// Limits rotation while considering parent rotation
	private void LimitParentRotations(Quaternion childRot, ref Quaternion parentRot, BoneLimits childLimits, Quaternion initialRotation) {
		// The child keeps its world rotation and the parent is solved back from the clamped local
		// rotation, so that parent * local = child.
		Quaternion localRot = Quaternion.Inverse(parentRot) * childRot;
		Debug.Log("Limiting, BEFORE localRot angles = (" + localRot.eulerAngles.x + ", " + localRot.eulerAngles.y + ", " + localRot.eulerAngles.z + ")");
		localRot = LimitRotation(localRot, initialRotation, childLimits);
		Debug.Log("Limiting, AFTER localRot angles = (" + localRot.eulerAngles.x + ", " + localRot.eulerAngles.y + ", " + localRot.eulerAngles.z + ")");
		parentRot = childRot * Quaternion.Inverse(localRot);
	}

	// Limits rotation while considering parent rotation
	private void LimitChildRotations(ref Quaternion childRot, Quaternion parentRot, BoneLimits childLimits, Quaternion initialRotation) {
		// The parent stays and the child is rebuilt as parent * clamped local rotation.
		Quaternion localRot = Quaternion.Inverse(parentRot) * childRot;
		Debug.Log("Limiting, BEFORE localRot angles = (" + localRot.eulerAngles.x + ", " + localRot.eulerAngles.y + ", " + localRot.eulerAngles.z + ")");
		localRot = LimitRotation(localRot, initialRotation, childLimits);
		Debug.Log("Limiting, AFTER localRot angles = (" + localRot.eulerAngles.x + ", " + localRot.eulerAngles.y + ", " + localRot.eulerAngles.z + ")");
		childRot = parentRot * localRot;
	}

	// Limits the rotation to angle limits
	private Quaternion LimitRotation(Quaternion rotation, Quaternion initialRotation, BoneLimits rotationLimits) {
		Vector3 angleVector = rotation.eulerAngles;
		
		// Limit x angle
		float xAngle = Mathf.DeltaAngle(0.0f, angleVector.x - initialRotation.eulerAngles.x);
		float limitedAngle = Mathf.Clamp(xAngle, rotationLimits.xMin, rotationLimits.xMax);
		angleVector.x = initialRotation.eulerAngles.x + limitedAngle;
		Debug.Log("xAngle = " + xAngle + ", min = " + rotationLimits.xMin + ", max = " + rotationLimits.xMax + ", limitedAngle = " + limitedAngle + ", initial = " + initialRotation.eulerAngles.x + ", finalAngle = " + angleVector.x);
		
		// Limit y angle
		float yAngle = Mathf.DeltaAngle(0.0f, angleVector.y - initialRotation.eulerAngles.y);
		limitedAngle = Mathf.Clamp(yAngle, rotationLimits.yMin, rotationLimits.yMax);
		angleVector.y = initialRotation.eulerAngles.y + limitedAngle;
		Debug.Log("yAngle = " + yAngle + ", min = " + rotationLimits.yMin + ", max = " + rotationLimits.yMax + ", limitedAngle = " + limitedAngle + ", initial = " + initialRotation.eulerAngles.y + ", finalAngle = " + angleVector.y);
		
		// Limit z angle
		float zAngle = Mathf.DeltaAngle(0.0f, angleVector.z - initialRotation.eulerAngles.z);
		limitedAngle = Mathf.Clamp(zAngle, rotationLimits.zMin, rotationLimits.zMax);
		angleVector.z = initialRotation.eulerAngles.z + limitedAngle;
		Debug.Log("zAngle = " + zAngle + ", min = " + rotationLimits.zMin + ", max = " + rotationLimits.zMax + ", limitedAngle = " + limitedAngle + ", initial = " + initialRotation.eulerAngles.z + ", finalAngle = " + angleVector.z);

		return Quaternion.Euler(angleVector);
	}

	// Restricts the bone's rotation to within its hinge
	private void RestrictRotation(Transform bone, Quaternion initialRotation, BoneLimits rotationLimits) {
		// The same per-axis clamp as LimitRotation, written straight onto the bone's local
		// rotation.
		Vector3 angleVector = bone.localRotation.eulerAngles;
		
		// Limit x angle
		float newAngle = Mathf.Clamp(Mathf.DeltaAngle(0.0f, angleVector.x - initialRotation.eulerAngles.x), rotationLimits.xMin, rotationLimits.xMax);
		angleVector.x = initialRotation.eulerAngles.x + newAngle;
		
		// Limit y angle
		newAngle = Mathf.Clamp(Mathf.DeltaAngle(0.0f, angleVector.y - initialRotation.eulerAngles.y), rotationLimits.yMin, rotationLimits.yMax);
		angleVector.y = initialRotation.eulerAngles.y + newAngle;
		
		// Limit z angle
		newAngle = Mathf.Clamp(Mathf.DeltaAngle(0.0f, angleVector.z - initialRotation.eulerAngles.z), rotationLimits.zMin, rotationLimits.zMax);
		angleVector.z = initialRotation.eulerAngles.z + newAngle;

		bone.localRotation = Quaternion.Euler(angleVector);
	}

	// Keeps the angle between -180 and 180
	private float NormalizeAngle(float angle) {
		// For example, 370 becomes 10 and -190 becomes 170, while 180 and -180 are left unchanged.
		while (angle > 180.0f) {
			angle -= 360.0f;
		}
		while (angle < -180.0f) {
			angle += 360.0f;
		}

		return angle;
	}

	public Vector3 GetShotDirection() {
		// A zero vector means no shot direction has been set, so zero is returned rather than a
		// rotated vector.
		if (this.targetDirection == Vector3.zero) {
			return Vector3.zero;
		}
		return hand.rotation * targetDirection;
	}

}
