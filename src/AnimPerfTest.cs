/*
 * Runs in edit mode as well as play mode. Each frame it repeats the arm IK solve and/or the
 * application of both hand poses loopCount times, so their per-frame cost can be measured.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimPerfTest : MonoBehaviour
{
	public Transform upperArm;
	public Transform forearm;
	public Transform hand;
	public Transform handTarget;
	public Transform handAttach;

	public Transform lookDirecTransform;

	public CharacterSetup3 charSetup;

	public float positionRatio = 1;
	public float directionRatio = 1;
	public int loopCount = 10000;
	public bool applyIK;
	public bool applyHandPoses;

	void Start()
	{
	}

	void Update()
	{
		// Both lengths are taken from the current bone positions once per frame, before the loop,
		// so every iteration gets the same values.
		float upperArmLength = Vector3.Distance(upperArm.position, forearm.position);
		float lowerArmLength = Vector3.Distance(hand.position, forearm.position);

		for (int i = 0; i < loopCount; i++)
		{
			if (applyIK)
			{
				HumanArmIK.SolveArmIK(upperArm, forearm, hand, handTarget, handAttach,
					upperArmLength + lowerArmLength, lowerArmLength, upperArmLength, lookDirecTransform.forward, lookDirecTransform.forward,
					positionRatio, directionRatio, 1.0f);
			}

			if (applyHandPoses)
			{
				BGAnimator.ApplyHandPose(charSetup.PlayerCameraSettings.leftHandPose);
				BGAnimator.ApplyHandPose(charSetup.PlayerCameraSettings.rightHandPose);
			}
		}
	}
}
