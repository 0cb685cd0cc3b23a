/*
 * Picks animation clips for a character, plays them through a BGAnimator, and layers per-animation
 * bone rotation offsets on top of the played pose. Initialize caches the clips, speed multipliers
 * and animator. SetupOffsets then builds one offset set per mesh animation, plus an optional slot
 * for the alternate combat idle. Animate has two paths: one draws clips by index from the mesh's
 * animation list and cross-fades the matching bone offsets, while the other draws hand-specific
 * clips from an AnimationManager and starts no offsets. ExternalLateUpdate1 advances the offset
 * fades each frame, and the remaining public methods pass weapon, IK and camera calls straight to
 * the animator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using KinematicCharacterController.Examples;
using static Army;

public class CharacterAnimator : BGAnimationController
{
	private ExampleCharacterController characterController;
    private BGAnimator animator;
    private AnimationManager animManager;
	private CharacterSetup3.CharacterMesh characterMesh;
	private AnimationList animationList;
	private HandPrefab currentHandType;

	/// <summary>
	/// Resolved offsets for one animation. boneOffsets uses the same index as
	/// characterMesh.Animations, plus one trailing slot for the alternate combat idle when that
	/// clip is set.
	/// </summary>
	private struct BoneOffsets
	{
		public CharacterSetup3.OffSets[] offsets;
	}

	private BoneOffsets[] boneOffsets;
	private List<BoneOffsetHandler> activeOffsets;

	/// <summary>
	/// Fades one animation's set of limb rotation offsets in over a duration, holds them, then
	/// fades them out after FadeOut matches its id. ManageOffsets drops it once Update reports that
	/// the fade-out has finished.
	/// </summary>
	private class BoneOffsetHandler
	{
		private CharacterSetup3.OffSets[] offsets;
		/// <summary>
		/// The rotation most recently added to each limb. When fullSet is false, only the change
		/// since the last call is added, and this value is subtracted again when the fade-out ends.
		/// </summary>
		private Vector3[] prevOffsets;
		private int animID;
		/// <summary>
		/// Counts up to duration while active, then counts back down toward zero after FadeOut
		/// clears active.
		/// </summary>
		private float timer;
		private float duration;

		/// <summary>
		/// True while fading in or holding; FadeOut sets it false, and it is never set back.
		/// </summary>
		private bool active = true;

		public BoneOffsetHandler(CharacterSetup3.OffSets[] offsets, int animID, float duration)
		{
			this.animID = animID;
			this.duration = duration;

			// Builds the handler's own array of entries with the same limbs and rotations, so
			// later edits to these entries do not touch the caller's array.
			this.offsets = new CharacterSetup3.OffSets[offsets.Length];
			prevOffsets = new Vector3[offsets.Length];
			for(int i = 0; i < offsets.Length; i++)
			{
				this.offsets[i] = new CharacterSetup3.OffSets() { Limb = offsets[i].Limb, OffsetRotation = offsets[i].OffsetRotation };
			}
		}

		/// <summary>
		/// Returns true only when the fade-out has run out, which tells ManageOffsets to remove
		/// this handler. With fullSet, the whole current offset is added on every call. Without it,
		/// only the difference from the previous call is added, so the limb carries exactly the
		/// current offset at any time.
		/// </summary>
		public bool Update(float deltaTime, bool fullSet)
		{
			if (active)
			{
				// Holding phase. With a duration of 0 (a crossfadeTime of 0), the first call lands
				// here, so the full offset applies at once with no fade-in.
				if (timer >= duration)
				{
					for (int i = 0; i < offsets.Length; i++)
					{
                        if (fullSet)
                        {
							offsets[i].Limb.eulerAngles += offsets[i].OffsetRotation;
							prevOffsets[i] = offsets[i].OffsetRotation;
						}
						else
						{
							offsets[i].Limb.eulerAngles += (offsets[i].OffsetRotation - prevOffsets[i]);
							prevOffsets[i] = offsets[i].OffsetRotation;
						}
					}
				}
				else
				{
					// The timer is clamped so t never passes 1. For example, with a duration of
					// 0.2 and a deltaTime of 0.05, the first call gives t = 0.25 and applies a
					// quarter of each OffsetRotation.
					timer = Mathf.Min(timer + deltaTime, duration);
					float t = timer / duration;
					for (int i = 0; i < offsets.Length; i++)
                    {
                        if (fullSet)
                        {
							prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, t);
							offsets[i].Limb.eulerAngles += prevOffsets[i];
						}
						else
						{
							offsets[i].Limb.eulerAngles += (Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, t) - prevOffsets[i]);
							prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, t);
						}
					}
				}
			}
			else
			{
				// The fade-out starts from wherever the timer stands. If FadeOut arrives halfway
				// through the fade-in, the offset ramps down from half strength rather than full
				// strength.
				timer = timer - deltaTime;
				if(timer <= 0f)
				{
					// Without fullSet, the offset stays on the limb until it is taken off
					// explicitly, so the last applied amount is subtracted before the handler
					// reports that it is done.
					if (!fullSet)
					{
						for (int i = 0; i < offsets.Length; i++)
						{
							offsets[i].Limb.eulerAngles -= (prevOffsets[i]);
						}
					}

					return true;
				}

				// t falls from its value at fade-out toward 0. For example, a timer of 0.1 over a
				// duration of 0.2 gives half of each OffsetRotation.
				float t = timer / duration;
				for (int i = 0; i < offsets.Length; i++)
				{
                    if (fullSet)
                    {
						prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, t);
						offsets[i].Limb.eulerAngles += prevOffsets[i];
					}
					else
					{
						offsets[i].Limb.eulerAngles += (Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, t) - prevOffsets[i]);
						prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, t);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Only a handler whose animID equals id starts fading. Calling this again on a handler
		/// that is already fading changes nothing.
		/// </summary>
		public void FadeOut(int id)
		{
			if (animID == id)
			{
				active = false;
			}
		}
	}
	
    

    /// <summary>
    /// Set to true by SetupOffsets when a head bone is supplied; it then enables the head-look
    /// offset as slot 0 of each set.
    /// </summary>
    private bool hasHead;
    private bool ragdoll;
    private float speedTolerance = 0.01f;
    private bool sameIdle;
    private bool needLegs;
    private bool inCombat;

    private float walkSpeed;
    private float jogSpeed;
    private float runSpeed;

    private float torsoPlaySpeed = 1f;
    private float legPlaySpeed = 1f;

	private float idleSpeedMult;
	private float walkSpeedMult;
	private float jogSpeedMult;
	private float runSpeedMult;
	private float strafeSpeedMult;

	private float getUpDuration;
	private AnimationClip tumbleAnimation;
	private AnimationClip fallAnimation;
	private AnimationClip getUpAnimation;
	private CharacterSetup3.AnimationData idleCombatAlt;

	/// <summary>
	/// Index of the current torso animation, used in both characterMesh.Animations and boneOffsets,
	/// or -1 when no offset set applies (falling, tumbling, getting up).
	/// </summary>
	private int torsoAnimationInt = -1;
	private float crossfadeTime;
	/// <summary>
	/// The index before the latest Animate call. CrossfadeTorsoOffsets fades out the handlers
	/// carrying this id.
	/// </summary>
	private int previousTorsoAnimInt = -1;

	private int bodyAnimationInt = -1;
	private int previousBodyAnimInt = -1;

	private int fullBodyLayer = 0;
	private int torsoLayer = 1;
	private int legLayer = 2;

	/// <summary>
	/// Raised by SetArms and cleared at the end of each ExternalLateUpdate1, so it lasts at most
	/// until the next late update.
	/// </summary>
	private bool setArms;

	/// <summary>
	/// True when the animator has more than one layer.
	/// </summary>
	public bool hasLayers;

	private System.Random rnd;
	/// <summary>
	/// Must run before any Animate call, because it fills the clip fields, speed multipliers,
	/// random source, offset list and offset sets. The two out flags report whether strafing and
	/// backstepping have clips.
	/// </summary>
	public void Initialize(ExampleCharacterController controller, BGAnimator anim, Transform headBone, CharacterSetup3 charSetup, AnimationList animList
		, float walkSpeed, float jogSpeed, float runSpeed, float crossfadeTime, out bool canStrafe, out bool canBackstep)
	{
		characterController = controller;
		canStrafe = true;
		canBackstep = true;

		animator = anim;
		animManager = animator.GetComponent<AnimationManager>();
		characterMesh = charSetup.MeshData;
		animationList = animList;
		// Each optional clip is kept only when both the data entry and its Clip exist. Otherwise
		// the field stays null, and the Falling, Tumbling or GetUp states then play nothing.
		if(characterMesh.FallAnimation != null)
		{
			if(characterMesh.FallAnimation.Clip != null)
			{
				fallAnimation = characterMesh.FallAnimation.Clip;
			}
		}

		if (characterMesh.TumbleAnimation != null)
		{
			if (characterMesh.TumbleAnimation.Clip != null)
			{
				tumbleAnimation = characterMesh.TumbleAnimation.Clip;
			}
		}

		if (characterMesh.FallGetUp != null)
		{
			if (characterMesh.FallGetUp.Clip != null)
			{
				getUpAnimation = characterMesh.FallGetUp.Clip;
				// The get-up duration is the clip length divided by 1.5, so a 3 s clip gives 2 s.
				getUpDuration = characterMesh.FallGetUp.Clip.length / 1.5f;
			}
		}

		if(charSetup.PlayerCameraSettings.AimAnim != null)
		{
			if(charSetup.PlayerCameraSettings.AimAnim.Clip != null)
			{
				// When set, this clip replaces the indexed combat idle in the clip path of Animate
				// and gets its own offset slot at the end of boneOffsets.
				idleCombatAlt = charSetup.PlayerCameraSettings.AimAnim;
			}
		}

		this.walkSpeed = walkSpeed;
		this.jogSpeed = jogSpeed;
		this.runSpeed = runSpeed;
		this.crossfadeTime = crossfadeTime;

		idleSpeedMult = animList.IdleSpeedMult;
		walkSpeedMult = animList.WalkSpeedMult;
		jogSpeedMult = animList.JogSpeedMult;
		runSpeedMult = animList.RunSpeedMult;
		strafeSpeedMult = animList.StrafeSpeedMult;

		hasLayers = animator.layers.Length > 1;

		// True when the combat idle index equals the first idle index.
		sameIdle = animationList.IdleCombat == animationList.Idle[0];

		rnd = new System.Random();
		
		activeOffsets = new List<BoneOffsetHandler>();

		// With an alternate FPS head position, no head bone is passed, so no head-look offsets are
		// built.
		if (charSetup.PlayerCameraSettings.FpsAlternateHeadPosition != null)
		{ SetupOffsets(null); }
		else
		{ SetupOffsets(headBone); }
		

		// A strafe index of 0 turns canStrafe off, and both the left and the right index must be
		// non-zero to keep it on.
		if (animationList.strafeLeft == 0 || animList.strafeRight == 0)
		{
			canStrafe = false;
		}

		if(animList.strafeBack == 0)
		{
			canBackstep = false;
		}

		// The animator is initialized last, after the offset sets and flags exist, and it receives
		// this controller along with the hand attach points and poses.
		animator.Initialize(this, charSetup.PlayerCameraSettings.RightHandAttach, charSetup.PlayerCameraSettings.LeftHandAttach, charSetup.PlayerCameraSettings.NoSpineIK
			, charSetup.PlayerCameraSettings.leftHandPose, charSetup.PlayerCameraSettings.rightHandPose);
	}

	/// <summary>
	/// Builds boneOffsets from the mesh animation data. Each configured limb is matched by name to
	/// a transform under this GameObject, so offsets authored against other transforms act on this
	/// character's bones.
	/// </summary>
	private void SetupOffsets(Transform head)
	{
		if(head != null)
		{
			hasHead = true;
		}
		Transform giver = null;

		// One extra slot is reserved only when the alternate combat idle exists. Animate indexes
		// that slot as boneOffsets.Length - 1.
		if (idleCombatAlt == null)
		{ boneOffsets = new BoneOffsets[characterMesh.Animations.Length]; }
		else
		{ boneOffsets = new BoneOffsets[characterMesh.Animations.Length + 1]; }

		for (int i = 0; i < characterMesh.Animations.Length; i++)
		{
			// When a head is present and the animation has a non-zero head-look offset, slot 0
			// holds the head and the other offsets shift up by one. Otherwise the array holds only
			// the other offsets.
			if(hasHead && characterMesh.Animations[i].HeadLookOffset != Vector3.zero)
			{
				boneOffsets[i].offsets = new CharacterSetup3.OffSets[1 + characterMesh.Animations[i].OtherOffsets.Length];
				
				boneOffsets[i].offsets[0] = new CharacterSetup3.OffSets() { Limb = head, OffsetRotation = characterMesh.Animations[i].HeadLookOffset };
				
				for (int j = 0; j < characterMesh.Animations[i].OtherOffsets.Length; j++)
				{
					// Searches this object and all of its children, and the first transform whose
					// name matches wins.
					foreach (Transform bone in gameObject.transform.GetComponentsInChildren<Transform>())
					{
						if (bone.name == characterMesh.Animations[i].OtherOffsets[j].Limb.name)
						{ giver = bone; break; }
					}

					boneOffsets[i].offsets[j + 1] = new CharacterSetup3.OffSets() { Limb = giver, OffsetRotation = characterMesh.Animations[i].OtherOffsets[j].OffsetRotation };
				}
			}
			else
			{
                boneOffsets[i].offsets = new CharacterSetup3.OffSets[characterMesh.Animations[i].OtherOffsets.Length];
                for (int j = 0; j < characterMesh.Animations[i].OtherOffsets.Length; j++)
                {
                    foreach (Transform bone in gameObject.transform.GetComponentsInChildren<Transform>())
                    {
                        if (bone.name == characterMesh.Animations[i].OtherOffsets[j].Limb.name)
                        { giver = bone; break; }
                    }

                    boneOffsets[i].offsets[j] = new CharacterSetup3.OffSets() { Limb = giver, OffsetRotation = characterMesh.Animations[i].OtherOffsets[j].OffsetRotation };
                }
            }
		}

		// Fills the trailing slot for the alternate combat idle in the same way as the
		// per-animation slots above.
		if(idleCombatAlt != null)
		{
			if (hasHead && idleCombatAlt.HeadLookOffset != Vector3.zero)
			{
				boneOffsets[boneOffsets.Length - 1].offsets = new CharacterSetup3.OffSets[1 + idleCombatAlt.OtherOffsets.Length];

				boneOffsets[boneOffsets.Length - 1].offsets[0] = new CharacterSetup3.OffSets() { Limb = head, OffsetRotation = idleCombatAlt.HeadLookOffset };

				for (int j = 0; j < idleCombatAlt.OtherOffsets.Length; j++)
				{
					foreach (Transform bone in gameObject.transform.GetComponentsInChildren<Transform>())
					{
						if (bone.name == idleCombatAlt.OtherOffsets[j].Limb.name)
						{ giver = bone; break; }
					}

					boneOffsets[boneOffsets.Length - 1].offsets[j + 1] = new CharacterSetup3.OffSets() { Limb = giver, OffsetRotation = idleCombatAlt.OtherOffsets[j].OffsetRotation };
				}
			}
			else
			{
                boneOffsets[boneOffsets.Length - 1].offsets = new CharacterSetup3.OffSets[idleCombatAlt.OtherOffsets.Length];

                for (int i = 0; i < idleCombatAlt.OtherOffsets.Length; i++)
                {
                    foreach (Transform bone in gameObject.transform.GetComponentsInChildren<Transform>())
                    {
                        if (bone.name == idleCombatAlt.OtherOffsets[i].Limb.name)
                        { giver = bone; break; }
                    }

                    boneOffsets[boneOffsets.Length - 1].offsets[i] = new CharacterSetup3.OffSets() { Limb = giver, OffsetRotation = idleCombatAlt.OtherOffsets[i].OffsetRotation };
                }
            }
		}
	}
	public void SetArms()
	{
		setArms = true;
	}
    public void StandardUpdate(float deltaTime)
    {
    }
    /// <summary>
    /// Offsets advance here only when no AnimationManager is present, because only the clip path of
    /// Animate creates offset handlers. fullSet is true, so each call adds the whole current
    /// offset.
    /// </summary>
    public void ExternalLateUpdate1(float deltaTime)
    {
        if (animManager == null)
        {
            ManageOffsets(deltaTime, true);
        }

        setArms = false;
    }
    public void ExternalLateUpdate2(Vector3 lookDirection)
    {
        animator.ExternalLateUpdate(lookDirection);
    }

    private void ManageOffsets(float deltaTime, bool fullSet)
	{
		// Walks backwards so that RemoveAt does not shift an entry that has not yet been visited.
		for (int i = activeOffsets.Count - 1; i > -1; i--)
		{
			if (activeOffsets[i].Update(deltaTime, fullSet))
			{
				activeOffsets.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Must run after torsoAnimationInt is updated and previousTorsoAnimInt is saved. Picking the
	/// same index again fades out the old handler and starts a fresh fade-in for the same id.
	/// </summary>
	private void CrossfadeTorsoOffsets()
	{
		for (int i = 0; i < activeOffsets.Count; i++)
		{
			activeOffsets[i].FadeOut(previousTorsoAnimInt);
		}

		if (torsoAnimationInt > -1)
		{
			activeOffsets.Add(new BoneOffsetHandler(boneOffsets[torsoAnimationInt].offsets, torsoAnimationInt, crossfadeTime));
		}
	}

	/// <summary>
	/// Replays a state handed back through RequestAnimation, always on layer 0 with no duration
	/// mode and no strafe fire. Data states reuse the hand type from the last hand-type Animate
	/// call.
	/// </summary>
	private BGAnimationState Animate(BGAnimationState reference)
	{
		if (reference is BGAnimationClipState)
		{
			return Animate(0, (CharacterAnimState)reference.stateID, reference.Speed, reference.fadeInDuration, false, false);
		}
		else if(reference is BGAnimationDataState)
		{
			return Animate(0, currentHandType, (CharacterAnimState)reference.stateID, reference.Speed, reference.fadeInDuration, false, false);
		}
		else
		{
			Debug.Log(Time.frameCount + ": Animate for a reference state called, and it's neither data nor clip???");
			return null;
		}

		
	}

	/// <summary>
	/// Clip path. Each state picks a clip by index from animationList, swaps bone offsets, sets
	/// looping, speed and head, aiming and steering flags, then plays or cross-fades the clip. A
	/// state with no case here returns null.
	/// </summary>
	public BGAnimationState Animate(int layer, CharacterAnimState state, float playSpeed, float fadeTime, bool speedIsDuration, bool strafeFire)
	{
		// Saved before the switch, because GetAnimation overwrites torsoAnimationInt through its
		// out parameter.
		previousTorsoAnimInt = torsoAnimationInt;

		AnimationClip newAnim = null;
		LoopType loopMode = LoopType.None;
		float animSpeedMod = 1f;
		bool useHead = false;
		bool aiming = false;
		bool ignoreSteer = false;

		switch (state)
		{
			case CharacterAnimState.Idle:
				newAnim = GetAnimation(animationList.Idle, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.Random;
				if (speedIsDuration)
				{
					// With speedIsDuration, playSpeed arrives as a wanted duration and becomes a
					// rate: a 3 s clip asked to last 1.5 s plays at 2.
					playSpeed = newAnim.length / playSpeed;
				}
				else
				{
					// Otherwise the rate modifier scales with clip length per keyframe. For
					// example, with a multiplier of 1, a 2 s clip and 40 keyframes: 1 × (2 / 40) ×
					// 10 = 0.5.
					animSpeedMod = idleSpeedMult * (newAnim.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 10f;
				}

				useHead = false;
				aiming = false;
				ignoreSteer = true;
				break;

			case CharacterAnimState.IdleCombat:
				// Without the alternate clip, the indexed combat idle is used. With it, the
				// alternate clip is played, and its offsets come from the last boneOffsets slot.
				if (idleCombatAlt == null)
				{
					newAnim = GetAnimation(animationList.IdleCombat, out torsoAnimationInt);
					CrossfadeTorsoOffsets();
					loopMode = LoopType.Loop;

					if (speedIsDuration)
					{
						playSpeed = newAnim.length / playSpeed;
					}
					else
					{
						animSpeedMod = idleSpeedMult * (newAnim.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 10f;
					}
				}
				else
				{
					newAnim = idleCombatAlt.Clip;
					torsoAnimationInt = boneOffsets.Length - 1;
					CrossfadeTorsoOffsets();
					loopMode = LoopType.Loop;

					if (speedIsDuration)
					{
						playSpeed = newAnim.length / playSpeed;
					}
					else
					{
						animSpeedMod = idleSpeedMult * (newAnim.length / idleCombatAlt.KeyFrames) * 10f;
					}
				}
				
				useHead = true;
				aiming = true;
				ignoreSteer = true;
				break;

			case CharacterAnimState.Walk:
				
				newAnim = GetAnimation(animationList.Walk, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.Loop;

				if (speedIsDuration)
				{
					playSpeed = newAnim.length / playSpeed;
				}
				else
				{
					animSpeedMod = walkSpeedMult * (newAnim.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 9f;
				}
				
				useHead = true;
				aiming = strafeFire;
				ignoreSteer = true;
				break;

			case CharacterAnimState.Jog:
				newAnim = GetAnimation(animationList.Jog, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.Loop;
				if (speedIsDuration)
				{
					playSpeed = newAnim.length / playSpeed;
				}
				else
				{
					// Same formula as the other gaits with a jog constant of 6.5 × 1.1 = 7.15. For
					// example, a multiplier of 1, a 1 s clip and 30 keyframes gives about 0.24.
					animSpeedMod = jogSpeedMult * (newAnim.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 6.5f * (1.1f);
				}
				
				useHead = true;
				aiming = strafeFire;
				ignoreSteer = true;
				break;

			case CharacterAnimState.Run:
				newAnim = GetAnimation(animationList.Run, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.Loop;
				if (speedIsDuration)
				{
					playSpeed = newAnim.length / playSpeed;
				}
				else
				{
					animSpeedMod = runSpeedMult * (newAnim.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 5f;
				}

				// Head use while running depends on the combat idle clip: it is off only when that
				// clip carries exactly this name.
				int trueIdleIndex;
				AnimationClip trueIdle = GetAnimation(animationList.IdleCombat, out trueIdleIndex);

				if (trueIdle.name != "W1_Stand_Aim_Idle_IPC")
				{
					useHead = true;
				}
				else
				{
					useHead = false;
				}

				aiming = false;
				ignoreSteer = true;
				break;

			case CharacterAnimState.StrafeLeft:
				newAnim = GetAnimation(animationList.strafeLeft, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.Loop;
				if (speedIsDuration)
				{
					playSpeed = newAnim.length / playSpeed;
				}
				else
				{
					animSpeedMod = strafeSpeedMult * (newAnim.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 20f;
				}

				useHead = true;
				aiming = strafeFire;
				ignoreSteer = true;
				break;

			case CharacterAnimState.StrafeRight:
				
				newAnim = GetAnimation(animationList.strafeRight, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.Loop;
				if (speedIsDuration)
				{
					playSpeed = newAnim.length / playSpeed;
				}
				else
				{
					animSpeedMod = strafeSpeedMult * (newAnim.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 20f;
				}

				useHead = true;
				aiming = strafeFire;
				ignoreSteer = true;
				break;

			case CharacterAnimState.StrafeBack:
				
				newAnim = GetAnimation(animationList.strafeBack, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.Loop;
				if (speedIsDuration)
				{
					playSpeed = newAnim.length / playSpeed;
				}
				else
				{
					animSpeedMod = strafeSpeedMult * (newAnim.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 20f;
				}

				useHead = true;
				aiming = strafeFire;
				ignoreSteer = true;
				break;

			case CharacterAnimState.Falling:
				newAnim = fallAnimation;
				// -1 fades out the current offsets without adding new ones. The clip may be null
				// if Initialize found none, hence the null check before length.
				torsoAnimationInt = -1;
				CrossfadeTorsoOffsets();
				loopMode = LoopType.Loop;
				if (speedIsDuration && newAnim != null)
				{
					playSpeed = newAnim.length / playSpeed;
				}

				useHead = false;
				aiming = false;
				ignoreSteer = false;
				break;

			case CharacterAnimState.Tumbling:
				newAnim = tumbleAnimation;
				torsoAnimationInt = -1;
				CrossfadeTorsoOffsets();
				loopMode = LoopType.Loop;
				if (speedIsDuration && newAnim != null)
				{
					playSpeed = newAnim.length / playSpeed;
				}

				useHead = false;
				aiming = false;
				ignoreSteer = false;
				break;

			case CharacterAnimState.GetUp:
				newAnim = getUpAnimation;
				torsoAnimationInt = -1;
				CrossfadeTorsoOffsets();
				loopMode = LoopType.None;
				if (speedIsDuration && newAnim != null)
				{
					playSpeed = newAnim.length / playSpeed;
				}

				useHead = false;
				aiming = false;
				ignoreSteer = false;
				break;

			// Attack, charge attack, block and death have no keyframe scaling, so animSpeedMod
			// stays 1.
			case CharacterAnimState.Attack:
				newAnim = GetAnimation(animationList.Attacks, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.None;
				if (speedIsDuration)
				{
					playSpeed = newAnim.length / playSpeed;
				}

				useHead = true;
				aiming = true;
				ignoreSteer = true;
				break;

			case CharacterAnimState.ChargeAttack:
				newAnim = GetAnimation(animationList.ChargeAttacks, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.None;
				if (speedIsDuration)
				{
					playSpeed = newAnim.length / playSpeed;
				}

				useHead = true;
				aiming = true;
				ignoreSteer = true;
				break;

			case CharacterAnimState.Block:
				newAnim = GetAnimation(animationList.Block, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.Loop;
				if (speedIsDuration)
				{
					playSpeed = newAnim.length / playSpeed;
				}

				useHead = true;
				aiming = false;
				ignoreSteer = true;
				break;

			case CharacterAnimState.Death:
				newAnim = GetAnimation(animationList.Deaths, out torsoAnimationInt);
				CrossfadeTorsoOffsets();
				loopMode = LoopType.None;
				if (speedIsDuration)
				{
					playSpeed = newAnim.length / playSpeed;
				}

				useHead = false;
				aiming = false;
				ignoreSteer = false;
				break;
		}

		// A null clip plays nothing and returns null, but the offset crossfade has already
		// happened.
		if (newAnim != null)
		{
			// A fadeTime of exactly 0 switches instantly. Any other value cross-fades over
			// fadeTime.
			if (fadeTime == 0f)
                return animator.Play(layer, (int)state, newAnim, playSpeed, animSpeedMod, loopMode, useHead, aiming, ignoreSteer);
            else
                return animator.Crossfade(layer, (int)state, newAnim, playSpeed, animSpeedMod, fadeTime, loopMode, useHead, aiming, ignoreSteer);
        }
	    return null;
    }

	/// <summary>
	/// Hand-type path. The clip comes from the AnimationManager set for handType, and keyFrames
	/// comes from that data rather than the mesh. Bone offsets are neither started nor faded here,
	/// although falling, tumbling and get-up still set torsoAnimationInt to -1.
	/// </summary>
	public BGAnimationState Animate(int layer, HandPrefab handType, CharacterAnimState state, float playSpeed, float fadeTime, bool speedIsDuration, bool strafeFire)
	{
		// Stored so that Animate(reference) can replay data states with the same hand type.
		currentHandType = handType;
		previousTorsoAnimInt = torsoAnimationInt;

		AnimationManager.AnimationData data = GetAnimData(handType, state);

		LoopType loopMode = LoopType.None;
		float animSpeedMod = 1f;
		bool useHead = false;
		bool aiming = false;
		bool ignoreSteer = false;

		// When GetAnimData finds no usable entry, the clip is null and the method returns null
		// without playing anything.
		if (data.clip != null)
		{
			switch (state)
			{
				case CharacterAnimState.Idle:

					useHead = false;
					aiming = false;
					ignoreSteer = true;

					loopMode = LoopType.Random;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}
					else
					{
						animSpeedMod = idleSpeedMult * (data.clip.length / data.keyFrames) * 10f;
					}

					break;
				case CharacterAnimState.IdleCombat:

					useHead = true;
					aiming = true;
					ignoreSteer = true;

					loopMode = LoopType.Loop;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}
					else
					{
						animSpeedMod = idleSpeedMult * (data.clip.length / data.keyFrames) * 10f;
					}

					break;

				case CharacterAnimState.Walk:

					useHead = true;
					aiming = strafeFire;
					ignoreSteer = true;

					loopMode = LoopType.Loop;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}
					else
					{
						animSpeedMod = walkSpeedMult * (data.clip.length / data.keyFrames) * 9f;
					}

                    break;

				case CharacterAnimState.Jog:

					useHead = true;
					aiming = strafeFire;
					ignoreSteer = true;

					loopMode = LoopType.Loop;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}
					else
					{
						animSpeedMod = jogSpeedMult * (data.clip.length / data.keyFrames) * 6.5f * (1.1f);
					}

					break;

				case CharacterAnimState.Run:
					// Running with a handgun turns head use off; every other hand type keeps it
					// on.
					if (handType == HandPrefab.Gun_Handgun)
					{ useHead = false; }
					else
					{ useHead = true; }
					aiming = false;
					ignoreSteer = true;

					loopMode = LoopType.Loop;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}
					else
					{
						animSpeedMod = runSpeedMult * (data.clip.length / data.keyFrames) * 5f;
					}

                    break;

				case CharacterAnimState.StrafeLeft:

					useHead = true;
					aiming = strafeFire;
					ignoreSteer = true;
					loopMode = LoopType.Loop;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}
					else
					{
						animSpeedMod = strafeSpeedMult * (data.clip.length / data.keyFrames) * 20f;
					}

					break;

				case CharacterAnimState.StrafeRight:

					useHead = true;
					aiming = strafeFire;
					ignoreSteer = true;
					loopMode = LoopType.Loop;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}
					else
					{
						animSpeedMod = strafeSpeedMult * (data.clip.length / data.keyFrames) * 20f;
					}

					break;

				case CharacterAnimState.StrafeBack:

					useHead = true;
					aiming = strafeFire;
					ignoreSteer = true;
					loopMode = LoopType.Loop;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}
					else
					{
						animSpeedMod = strafeSpeedMult * (data.clip.length / data.keyFrames) * 20f;
					}
					break;

				case CharacterAnimState.Falling:

					useHead = false;
					aiming = false;
					ignoreSteer = false;

					torsoAnimationInt = -1;
					loopMode = LoopType.Loop;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}

					break;

				case CharacterAnimState.Tumbling:

					useHead = false;
					aiming = false;
					ignoreSteer = false;

					torsoAnimationInt = -1;
					loopMode = LoopType.Loop;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}

					break;

				case CharacterAnimState.GetUp:

					useHead = false;
					aiming = false;
					ignoreSteer = false;

					torsoAnimationInt = -1;
					loopMode = LoopType.None;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}

					break;

				case CharacterAnimState.Attack:

					useHead = true;
					aiming = true;
					ignoreSteer = true;

					loopMode = LoopType.None;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}

					break;

				case CharacterAnimState.ChargeAttack:

					useHead = true;
					aiming = true;
					ignoreSteer = true;

					loopMode = LoopType.None;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}
					break;

				case CharacterAnimState.Block:

					useHead = true;
					aiming = false;
					ignoreSteer = true;

					loopMode = LoopType.Loop;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}

					break;

				case CharacterAnimState.Death:

					useHead = false;
					aiming = false;
					ignoreSteer = false;

					loopMode = LoopType.None;
					if (speedIsDuration)
					{
						playSpeed = data.clip.length / playSpeed;
					}

					break;
			}

			// Same rule as the clip path: a fadeTime of 0 plays instantly, and anything else
			// cross-fades.
			if (fadeTime == 0f)
                return animator.Play(layer, (int)state, data, playSpeed, animSpeedMod, loopMode, useHead, aiming, ignoreSteer);
			else
			    return animator.Crossfade(layer, (int)state, data, playSpeed, animSpeedMod, fadeTime, loopMode, useHead, aiming, ignoreSteer);
		}
        return null;
    }

	/// <summary>
	/// Fixed pick: echoes the index back and returns that mesh animation's clip.
	/// </summary>
	private AnimationClip GetAnimation(int i, out int num)
	{
		num = i;
        return characterMesh.Animations[i].Clip;
	}
	/// <summary>
	/// Random pick: rnd.Next(Length) returns 0 to Length - 1, so each listed index is equally
	/// likely. An empty array throws IndexOutOfRangeException at i[0].
	/// </summary>
	private AnimationClip GetAnimation(int[] i, out int num)
	{
		num = i[rnd.Next(i.Length)];
        return characterMesh.Animations[num].Clip;
	}

	/// <summary>
	/// Returns a default AnimationData (clip null) when there is no AnimationManager or no match.
	/// It scans every set without stopping early, so a later matching set or state entry overwrites
	/// an earlier pick.
	/// </summary>
	private AnimationManager.AnimationData GetAnimData(HandPrefab hand, CharacterAnimState state)
	{
		AnimationManager.AnimationData data = new AnimationManager.AnimationData();
		bool foundMatchingHand = false;
		bool foundMatchingState = false;

		if (animManager != null)
		{
			for (int i = 0; i < animManager.animationSets.Length; i++)
			{
				if (animManager.animationSets[i].handType == hand)
				{
					foundMatchingHand = true;
					for (int j = 0; j < animManager.animationSets[i].stateAnimations.Length; j++)
					{
						if (animManager.animationSets[i].stateAnimations[j].state == state
							&& animManager.animationSets[i].stateAnimations[j].animations.Length > 0)
						{
							foundMatchingState = true;
							// Picks one entry uniformly at random from the matching state's
							// animations.
							int r = rnd.Next(animManager.animationSets[i].stateAnimations[j].animations.Length);
							// A null clip is logged and skipped, which leaves data as whatever an
							// earlier match or the default set.
							if (animManager.animationSets[i].stateAnimations[j].animations[r].clip == null)
							{
								Debug.Log("The AnimationManager " + hand + " set's " + state + " state's " + r + " entry's clip is null");
							}
							else
							{ data = animManager.animationSets[i].stateAnimations[j].animations[r]; }
						}
					}

					if (!foundMatchingState)
					{
						Debug.Log("No matching stateAnimation for the selected CharacterAnimState");
					}
				}
			}

			if (!foundMatchingHand)
			{
				Debug.Log("No AnimationSets in the AnimationManager match the selected handType");
			}
		}

		return data;
	}

	/// <summary>
	/// Passes a state from the animator back to the character controller.
	/// </summary>
	public override void ReturnAnimationState(BGAnimationState state)
    {
		characterController.ReturnAnimationState(state);
    }

	/// <summary>
	/// Replays the requested state through Animate(reference) and hands the result to the
	/// controller, even when it is null.
	/// </summary>
	public override void RequestAnimation(BGAnimationState state)
	{
		characterController.ReturnAnimationState(Animate(state));
	}

	/// <summary>
	/// This method and the ones below are thin pass-throughs to the BGAnimator set in Initialize,
	/// so they need Initialize to have run first.
	/// </summary>
	public void CameraUpdate(float camDistRatio)
	{
		animator.SetCamDistRatio(camDistRatio);
	}

	public void SetLowerArmsRatio(float ratio)
	{
		animator.SetLowerArmsRatio(ratio);
	}

	public void SetScopeRatio(float ratio)
	{
		animator.SetScopeRatio(ratio);
	}

    /// <summary>
    /// The bothHands flag is handed to the animator unchanged.
    /// </summary>
    public void PositionWeaponRight(WeaponHandler weapObject, bool bothHands)
	{
		animator.PositionWeaponRight(weapObject, bothHands);
	}

	public void PositionWeaponLeft(WeaponHandler weapObject, bool bothHands)
	{
		animator.PositionWeaponLeft(weapObject,bothHands);
	}

	public void StartWeaponRight(WeaponHandler weapObject, bool bothHands)
	{
		animator.StartWeaponRight(weapObject, bothHands);
	}

	public void StartWeaponLeft(WeaponHandler weapObject, bool bothHands)
	{
		animator.StartWeaponLeft(weapObject, bothHands);
	}

    public bool HasRightHandAttach()
    {
        return animator.HasRightHandAttach();
    }

    public bool HasLeftHandAttach()
    {
        return animator.HasLeftHandAttach();
    }

	/// <summary>
	/// Clears the animator's arm IK through its ClearIK call.
	/// </summary>
	public void ClearArmIK()
	{
		animator.ClearIK();
	}
}
