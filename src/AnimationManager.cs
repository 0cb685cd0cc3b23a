/*
 * Builds and edits an array of character animation sets in the editor. A get fills one set from
 * this object's CharacterSetup3 mesh data, using the ids in an Army. A copy replaces or extends
 * the array with another AnimationManager's sets. Inspector booleans act as one-shot buttons:
 * Update checks each one and runs its action, and the action clears the flag. Get and copy keep
 * backups in hidden serialized fields, so the last of each can be undone once, and a bone check
 * confirms offset limbs and remaps a copied head bone onto this rig's head.
 */
using System;
using UnityEngine;


[ExecuteInEditMode]
public class AnimationManager : MonoBehaviour
{
	[Header("Get Animation Data")]
	[Tooltip("This uses the data in the attached CharacterSetup3 component with the linked army data component to build the targeted array element in the AnimationSets array")]
	public bool getAnimationData;
	public Army armyData;
	/// <summary>
	/// Index of the set that a get refills. When the array already has entries, this must be below
	/// its length or the get stops with a log message.
	/// </summary>
	public int targetAnimationSet;
	[Tooltip("The head bone is linked in CharacterSetup3")]
	public Transform head;
	/// <summary>
	/// When true, built animation data carries no head offsets, the bone check never remaps a limb
	/// to head, and a null head is accepted.
	/// </summary>
	public bool noHead;
	/// <summary>
	/// One-shot flag for UndoGet. It only restores something after a get that refilled an existing
	/// index.
	/// </summary>
	[Tooltip("This is the target array ID in the 'animationSet' array for the 'getAnimationData' bool to fill")]
	public bool undoGet;

	[Header("Weapon References")]
	[Tooltip("Z: From wrist to the hand\nX: Back of hand facing direction\nY: Grab handle axis")]
	public Transform weaponAttach;
	public GameObject[] weaponObjects;

	[Header("Copy Animation Data")]
	public bool copyAnimationData;
	/// <summary>
	/// Read by CopyAnimationData: true replaces the whole array with the target's sets, false
	/// appends them after the current ones.
	/// </summary>
	[Tooltip("This will overwrite the existing AnimationSets with the data on the target AnimationManager, else it will add the target's data to the end of the sets array")]
	public bool overwrite;
	/// <summary>
	/// Source for copies. The bone check also compares limbs against this manager's head to
	/// recognise head bones carried over from its rig.
	/// </summary>
	public AnimationManager copyTarget;
	public bool undoCopy;

	/// <summary>
	/// Also set by every copy, so the check runs right after it in the same Update.
	/// </summary>
	[Header("Animation Data")]
	public bool checkOffsetBones;
	public CharacterAnimations[] animationSets;

	// Internal state
	[HideInInspector]
	public bool getSet;
	/// <summary>
	/// Public fields are serialized by Unity; HideInInspector only keeps them out of the inspector.
	/// targetedSet is the index that the last undoable get refilled.
	/// </summary>
	[HideInInspector]
	public int targetedSet;
	[HideInInspector]
	public bool copySet;
	[HideInInspector]
	public bool copyMethod;
	/// <summary>
	/// Copy of the set as it was before the last get that hit an existing index. Each such get
	/// replaces it, so only the latest one can be undone.
	/// </summary>
	[HideInInspector]
	public CharacterAnimations backup;
	/// <summary>
	/// Copies of every set taken before the last copy. UndoCopy restores from it whichever mode
	/// that copy used, then clears it.
	/// </summary>
	[HideInInspector]
	public CharacterAnimations[] fullBackup;
	
    void Start()
    {
        
    }

    /// <summary>
    /// The checks run in a fixed order. CopyAnimationData sets checkOffsetBones, and since the bone
    /// check comes last, it runs in this same call right after the copy.
    /// </summary>
    void Update()
    {
		if (getAnimationData) GetAnimationData();
		if (undoGet) UndoGet();
		if (copyAnimationData) CopyAnimationData();
		if (undoCopy) UndoCopy();
		if (checkOffsetBones) CheckOffsetBones();
    }

	private void GetAnimationData()
	{
		// Cleared before any check so a failed request is not retried every frame; each action
		// here clears its own flag first for the same reason.
		getAnimationData = false;

		if (armyData == null)
		{
			Debug.Log("armyData is required to fill out the animationData");
			return;
		}

		if (GetComponent<CharacterSetup3>() == null)
		{
			Debug.Log("This gameObject doesn't have a 'CharacterSetup3' component present, this is required to copy animation data from");
			return;
		}

		// A head is required unless noHead is set, because built offsets put the head bone in
		// front of the other limbs.
		if (head == null && !noHead)
		{
			Debug.Log("head needs to be set because many things have headOffsets or noHead needs to be true to skip any headOffsets");
			return;
		}

		// Build a new sets array
		if (animationSets == null)
		{
			// Here and in the empty-array branch below, a fresh one-element array is built. getSet
			// is not set on these paths, so UndoGet has nothing to restore.
			Debug.Log("animationSets was null, so we made a new one");
			animationSets = new CharacterAnimations[] { new CharacterAnimations() };
			animationSets[targetAnimationSet].GetAnimationSet(GetComponent<CharacterSetup3>().MeshData, armyData, head, noHead);
		}
		else if (animationSets.Length == 0)
		{
			Debug.Log("animationSets.length was 0, so we made a new one");
			animationSets = new CharacterAnimations[] { new CharacterAnimations() };
			animationSets[targetAnimationSet].GetAnimationSet(GetComponent<CharacterSetup3>().MeshData, armyData, head, noHead);
		}
		else
		{
			// Make sure our targeted index exists within the array
			if (targetAnimationSet >= animationSets.Length)
			{
				Debug.Log("targetAnimationSet is out of range of the animationSet array, can't apply animations");
				return;
			}

			// Recorded before the rebuild so UndoGet knows which index held the backed-up set.
			getSet = true;
			targetedSet = targetAnimationSet;

			// backup existing animation data and copy new animation data
			backup = new CharacterAnimations(animationSets[targetAnimationSet]);
			// GetAnimationSet rebuilds this object in place, which is why the backup above is a
			// separate object taken first.
			animationSets[targetAnimationSet].GetAnimationSet(GetComponent<CharacterSetup3>().MeshData, armyData, head, noHead);
		}
	}

	private void UndoGet()
	{
		undoGet = false;

		if (getSet)
		{
			getSet = false;

			// The array grows by one: the backup is inserted at targetedSet, and every later
			// entry, including the set the get filled, moves up one. Example: 3 sets with
			// targetedSet 1 become [set0, backup, refilled set1, set2].
			CharacterAnimations[] backupSet = new CharacterAnimations[animationSets.Length + 1];
			// Rebuild the array with the backup inserted at the targeted ID
			for (int i = 0; i < targetedSet; i++)
			{
				backupSet[i] = new CharacterAnimations(animationSets[i]);
			}
			// Built as a new object so the restored entry is its own copy before backup is
			// cleared.
			backupSet[targetedSet] = new CharacterAnimations(backup);
			for (int i = targetedSet + 1; i < backupSet.Length; i++)
			{
				backupSet[i] = new CharacterAnimations(animationSets[i - 1]);
			}

			animationSets = backupSet;
			backup = null;

			Debug.Log("backup animation set restored to array ID: " + targetedSet);
		}
		else
		{
			Debug.Log("getAnimationData has not been used?  Can't undo?");
		}
	}

	private void CopyAnimationData()
	{
		copyAnimationData = false;
		if (copyTarget == null)
		{
			Debug.Log("CopyTarget needs to be set");
			return;
		}
		// Recorded before the copy so UndoCopy can run. fullBackup below holds the whole array, so
		// undo needs no index.
		copySet = true;
		copyMethod = overwrite;

		// Every current set is copied before any change, so undo works the same whether the
		// target's sets were replaced or appended.
		fullBackup = new CharacterAnimations[animationSets.Length];
		for (int i = 0; i < fullBackup.Length; i++)
		{
			fullBackup[i] = new CharacterAnimations(animationSets[i]);
		}

		//Overwrite
		if (overwrite)
		{

			// The target's array is copied element by element, so later edits here, such as the
			// bone check remapping a head, leave the target's sets untouched.
			animationSets = new CharacterAnimations[copyTarget.animationSets.Length];

			for (int i = 0; i < animationSets.Length; i++)
			{
				animationSets[i] = new CharacterAnimations(copyTarget.animationSets[i]);
			}
			checkOffsetBones = true;
		}
		// Append the new sets to an extended version of the existing animation data
		else
		{
			// Example: 2 current sets and 3 target sets give 5 entries, with the current ones at 0
			// and 1 and the target's at 2 to 4.
			CharacterAnimations[] combArray = new CharacterAnimations[animationSets.Length + copyTarget.animationSets.Length];
			for (int i = 0; i < animationSets.Length; i++)
			{
				combArray[i] = new CharacterAnimations(animationSets[i]);
			}
			for (int i = 0; i < copyTarget.animationSets.Length; i++)
			{
				combArray[animationSets.Length + i] = new CharacterAnimations(copyTarget.animationSets[i]);
			}

			animationSets = combArray;
			checkOffsetBones = true;
		}
	}

	private void UndoCopy()
	{
		undoCopy = false;

		if (copySet)
		{
			copySet = false;

			// Rebuilt from copies, so fullBackup's own objects are not put back into the array
			// before it is cleared.
			animationSets = new CharacterAnimations[fullBackup.Length];

			for (int i = 0; i < animationSets.Length; i++)
			{
				animationSets[i] = new CharacterAnimations(fullBackup[i]);
			}
			fullBackup = null;
			Debug.Log("Backup animationSet array restored");
		}
		else
		{
			Debug.Log("copyAnimationData has not been used?  Can't undo?");
		}
	}

	/// <summary>
	/// Walks every offset of every animation of every state of every set. A null limb, or a limb
	/// outside this object's hierarchy that can't be remapped, logs an error and clears check.
	/// "It's all good" is logged only when none did.
	/// </summary>
	private void CheckOffsetBones()
	{
		checkOffsetBones = false;

		bool check = true;

		for (int s = 0; s < animationSets.Length; s++)
		{
			for (int t = 0; t < animationSets[s].stateAnimations.Length; t++)
			{
				for (int a = 0; a < animationSets[s].stateAnimations[t].animations.Length; a++)
				{
					for (int o = 0; o < animationSets[s].stateAnimations[t].animations[a].offsets.Length; o++)
					{
						if (animationSets[s].stateAnimations[t].animations[a].offsets[o].Limb == null)
						{
							check = false;
							Debug.LogError("AnimationSet[" + s + "].StateAnimation[" + t + "].Animation[" + a + "].Offset[" + o + "]: limb is null");
						}
						else if (!animationSets[s].stateAnimations[t].animations[a].offsets[o].Limb.IsChildOf(transform))
						{
							// Reached when the limb is outside this hierarchy (IsChildOf also
							// accepts this transform itself). Without a copy target there is
							// nothing to compare against, so the limb is reported.
							if (copyTarget != null)
							{
								// The only remapped case: the limb is the copy target's head and
								// neither manager has noHead set. It is then pointed at this rig's
								// head, if one is assigned.
								if (!copyTarget.noHead && !noHead && animationSets[s].stateAnimations[t].animations[a].offsets[o].Limb == copyTarget.head)
								{
									if (head == null)
									{
										check = false;
										Debug.LogError("AnimationSet[" + s + "].StateAnimation[" + t + "].Animation[" + a + "].Offset[" + o + "]: head is null, but noHead is false");
									}
									else
									{
										animationSets[s].stateAnimations[t].animations[a].offsets[o].Limb = head;
										Debug.Log("AnimationSet[" + s + "].StateAnimation[" + t + "].Animation[" + a + "].Offset[" + o + "]: head bone set");
									}
								}
								else
								{
									check = false;
									Debug.LogError("AnimationSet[" + s + "].StateAnimation[" + t + "].Animation[" + a + "].Offset[" + o + "]: check the limb");
								}
							}
							else
							{
								check = false;
								Debug.LogError("AnimationSet[" + s + "].StateAnimation[" + t + "].Animation[" + a + "].Offset[" + o + "]: check the limb");
							}
						}
					}
				}
			}
		}

		if (check)
		{
			Debug.Log("It's all good");
		}
	}

	/// <summary>
	/// A named group of per-state animation lists for one hand type, stored on the component and
	/// copied with its own arrays by its copy constructor.
	/// </summary>
	[Serializable]
	public class CharacterAnimations
	{
		public string name;
		public HandPrefab handType;
		/// <summary>
		/// One entry per CharacterAnimState value. New entries start with null animations arrays
		/// until GetAnimationSet replaces the array.
		/// </summary>
		public AnimationType[] stateAnimations = new AnimationType[Enum.GetValues(typeof(CharacterAnimState)).Length];

		/// <summary>
		/// Used when a get starts a new array; the set keeps the default state array until
		/// GetAnimationSet fills it.
		/// </summary>
		public CharacterAnimations() { }

		/// <summary>
		/// name and handType are copied, and the stateAnimations, animations and offsets arrays are
		/// copied too, so the bone check remapping a limb in one set leaves the source as it was.
		/// Clips and limbs are still shared.
		/// </summary>
		public CharacterAnimations(CharacterAnimations copy)
		{
			name = copy.name;
			handType = copy.handType;
			stateAnimations = (AnimationType[])copy.stateAnimations.Clone();
			for (int t = 0; t < stateAnimations.Length; t++)
			{
				// Cloning a struct array copies each element, but each element's animations field
				// still points at the source's array. So each nested array is cloned in turn, and
				// a null animations array stays null.
				stateAnimations[t].animations = (AnimationData[])stateAnimations[t].animations?.Clone();
				for (int a = 0; stateAnimations[t].animations != null && a < stateAnimations[t].animations.Length; a++)
				{
					stateAnimations[t].animations[a].offsets = (OffSets[])stateAnimations[t].animations[a].offsets?.Clone();
				}
			}
		}

		/// <summary>
		/// Example: id 2 gives "2: " followed by the HandPrefab name of handType. A handType value
		/// with no defined name leaves nothing after the colon.
		/// </summary>
		public void SetName(int id)
		{
			name = id.ToString() + ": " + Enum.GetName(typeof(HandPrefab), handType);
		}

		/// <summary>
		/// Builds a fresh array and fills each state from the mesh data, using the ids in the army
		/// data. Index s is cast to a state, so only states whose values fall in 0 to count-1 are
		/// reached. Null, Jump, Reload and GetHit get no animations, and their animations arrays
		/// stay empty.
		/// </summary>
		public void GetAnimationSet(CharacterSetup3.CharacterMesh meshData, Army armyData, Transform head, bool noHead)
		{
			// Create animation data struct
			stateAnimations = new AnimationType[Enum.GetValues(typeof(CharacterAnimState)).Length];

			// Step through adding in all the different animations that are being pulled
			for (int s = 0; s < stateAnimations.Length; s++)
			{
				// Every state starts with an empty array. States with no case, or cases that add
				// nothing, therefore leave an empty array rather than null for the bone check to
				// loop over.
				stateAnimations[s].animations = new AnimationData[0];
				switch ((CharacterAnimState)s)
				{
					case CharacterAnimState.Null:
						stateAnimations[s].state = CharacterAnimState.Null;
						break;
					case CharacterAnimState.Idle:
						stateAnimations[s].state = CharacterAnimState.Idle;
						// Which GetAnimationData overload runs depends on the type of the Army
						// field: an id array yields one entry per id, and a single id yields one
						// entry.
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.Idle, head, noHead);
						break;
					case CharacterAnimState.IdleCombat:
						stateAnimations[s].state = CharacterAnimState.IdleCombat;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.IdleCombat, head, noHead);
						break;
					case CharacterAnimState.Walk:
						stateAnimations[s].state = CharacterAnimState.Walk;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.Walk, head, noHead);
						break;
					case CharacterAnimState.Jog:
						stateAnimations[s].state = CharacterAnimState.Jog;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.Jog, head, noHead);
						break;
					case CharacterAnimState.Run:
						stateAnimations[s].state = CharacterAnimState.Run;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.Run, head, noHead);
						break;
					case CharacterAnimState.StrafeLeft:
						stateAnimations[s].state = CharacterAnimState.StrafeLeft;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.strafeLeft, head, noHead);
						break;
					case CharacterAnimState.StrafeRight:
						stateAnimations[s].state = CharacterAnimState.StrafeRight;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.strafeRight, head, noHead);
						break;
					case CharacterAnimState.StrafeBack:
						stateAnimations[s].state = CharacterAnimState.StrafeBack;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.strafeBack, head, noHead);
						break;
					// Jump, like Reload and GetHit below, only logs the frame number and keeps the
					// empty array.
					case CharacterAnimState.Jump:
						stateAnimations[s].state = CharacterAnimState.Jump;
						Debug.Log(Time.frameCount + ": No animations for 'Jump'");
						break;
					case CharacterAnimState.Falling:
						stateAnimations[s].state = CharacterAnimState.Falling;
						// Falling, tumbling and get-up read one AnimationData straight from the
						// mesh data, with no army ids.
						stateAnimations[s].animations = GetAnimationData(meshData.FallAnimation, head, noHead);
						break;
					case CharacterAnimState.Tumbling:
						stateAnimations[s].state = CharacterAnimState.Tumbling;
						stateAnimations[s].animations = GetAnimationData(meshData.TumbleAnimation, head, noHead);
						break;
					case CharacterAnimState.GetUp:
						stateAnimations[s].state = CharacterAnimState.GetUp;
						stateAnimations[s].animations = GetAnimationData(meshData.FallGetUp, head, noHead);
						break;
					case CharacterAnimState.Attack:
						stateAnimations[s].state = CharacterAnimState.Attack;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.Attacks, head, noHead);
						break;
					case CharacterAnimState.ChargeAttack:
						stateAnimations[s].state = CharacterAnimState.ChargeAttack;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.ChargeAttacks, head, noHead);
						break;
					case CharacterAnimState.Reload:
						stateAnimations[s].state = CharacterAnimState.Reload;
						Debug.Log(Time.frameCount + ": No animations for 'Reload'");
						break;
					case CharacterAnimState.Block:
						stateAnimations[s].state = CharacterAnimState.Block;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.Block, head, noHead);
						break;
					case CharacterAnimState.GetHit:
						stateAnimations[s].state = CharacterAnimState.GetHit;
						Debug.Log(Time.frameCount + ": No animations for 'HitReact'");
						break;
					case CharacterAnimState.Death:
						stateAnimations[s].state = CharacterAnimState.Death;
						stateAnimations[s].animations = GetAnimationData(meshData.Animations, armyData.Animations.Deaths, head, noHead);
						break;
				}

				// The label is the index, a colon and the name of the stored state; an index
				// matching no case keeps the default state value.
				stateAnimations[s].name = s.ToString() + ": " + Enum.GetName(typeof(CharacterAnimState), stateAnimations[s].state);
			}
		}

		/// <summary>
		/// Offsets layout: when HeadLookOffset is non-zero and noHead is false, the head offset
		/// goes first at index 0 and OtherOffsets follow, shifted by one. Example: 2 other offsets
		/// plus a head give 3 entries, with the others at 1 and 2. With no head offset and no
		/// others, offsets is empty.
		/// </summary>
		public AnimationData[] GetAnimationData(CharacterSetup3.AnimationData animData, Transform head, bool noHead)
		{
			// Always one entry, holding the clip, its key frame count and the offsets.
			AnimationData[] animDataStruct = new AnimationData[1];

			animDataStruct[0].clip = animData.Clip;
			animDataStruct[0].keyFrames = animData.KeyFrames;
			// Starts empty so the no-head, no-others case returns an empty offsets array rather
			// than null.
			animDataStruct[0].offsets = new OffSets[0];

			// Handle character head offsets
			if (animData.HeadLookOffset == Vector3.zero || noHead)
			{
				// Don't include head tracking
				if (animData.OtherOffsets.Length != 0)
				{
					animDataStruct[0].offsets = new OffSets[animData.OtherOffsets.Length];
					for (int o = 0; o < animDataStruct[0].offsets.Length; o++)
					{
						animDataStruct[0].offsets[o].Limb = animData.OtherOffsets[o].Limb;
						animDataStruct[0].offsets[o].OffsetRotation = animData.OtherOffsets[o].OffsetRotation;
					}
				}
			}
			else
			{
				// The head offset is not a null value, set up the struct accordingly
				if (animData.OtherOffsets.Length != 0)
				{
					animDataStruct[0].offsets = new OffSets[animData.OtherOffsets.Length + 1];
					// When called from the manager's get, head is non-null here: the get refuses
					// to run with a null head unless noHead is set, and noHead skips this branch.
					animDataStruct[0].offsets[0] = new OffSets { Limb = head, OffsetRotation = animData.HeadLookOffset };
					for (int o = 1; o < animDataStruct[0].offsets.Length; o++)
					{
						animDataStruct[0].offsets[o].Limb = animData.OtherOffsets[o - 1].Limb;
						animDataStruct[0].offsets[o].OffsetRotation = animData.OtherOffsets[o - 1].OffsetRotation;
					}
				}
				else
				{
					animDataStruct[0].offsets = new OffSets[1];
					animDataStruct[0].offsets[0] = new OffSets { Limb = head, OffsetRotation = animData.HeadLookOffset };
				}
			}

			return animDataStruct;
		}
		/// <summary>
		/// One entry per id in animIDs, each built from animData at that id with the same offset
		/// layout as the single-data overload. Example: ids {4, 7} give two entries, from
		/// animData[4] then animData[7]; empty ids give an empty array.
		/// </summary>
		public AnimationData[] GetAnimationData(CharacterSetup3.AnimationData[] animData, int[] animIDs, Transform head, bool noHead)
		{
			AnimationData[] animDataStruct = new AnimationData[animIDs.Length];

			// Add each animation 
			for (int s = 0; s < animDataStruct.Length; s++)
			{
				// Each id must be a valid index into animData, or the array access throws.
				animDataStruct[s].clip = animData[animIDs[s]].Clip;
				animDataStruct[s].keyFrames = animData[animIDs[s]].KeyFrames;
				animDataStruct[s].offsets = new OffSets[0];

				// Handle character head offsets
				if (animData[animIDs[s]].HeadLookOffset == Vector3.zero || noHead)
				{
					// Don't include head tracking
					if (animData[animIDs[s]].OtherOffsets.Length != 0)
					{
						animDataStruct[s].offsets = new OffSets[animData[animIDs[s]].OtherOffsets.Length];
						for (int o = 0; o < animDataStruct[s].offsets.Length; o++)
						{
							animDataStruct[s].offsets[o].Limb = animData[animIDs[s]].OtherOffsets[o].Limb;
							animDataStruct[s].offsets[o].OffsetRotation = animData[animIDs[s]].OtherOffsets[o].OffsetRotation;
						}
					}
				}
				else
				{
					// The head offset is not a null value, set up the struct accordingly
					if (animData[animIDs[s]].OtherOffsets.Length != 0)
					{
						animDataStruct[s].offsets = new OffSets[animData[animIDs[s]].OtherOffsets.Length + 1];
						animDataStruct[s].offsets[0] = new OffSets { Limb = head, OffsetRotation = animData[animIDs[s]].HeadLookOffset };
						for (int o = 1; o < animDataStruct[s].offsets.Length; o++)
						{
							animDataStruct[s].offsets[o].Limb = animData[animIDs[s]].OtherOffsets[o - 1].Limb;
							animDataStruct[s].offsets[o].OffsetRotation = animData[animIDs[s]].OtherOffsets[o - 1].OffsetRotation;
						}
					}
					else
					{
						animDataStruct[s].offsets = new OffSets[1];
						animDataStruct[s].offsets[0] = new OffSets { Limb = head, OffsetRotation = animData[animIDs[s]].HeadLookOffset };
					}
				}
			}

			return animDataStruct;
		}
		/// <summary>
		/// Same offset layout as the other overloads, for one id, always returning a single entry.
		/// </summary>
		public AnimationData[] GetAnimationData(CharacterSetup3.AnimationData[] animData, int animID, Transform head, bool noHead)
		{
			AnimationData[] animDataStruct = new AnimationData[1];

			animDataStruct[0].clip = animData[animID].Clip;
			animDataStruct[0].keyFrames = animData[animID].KeyFrames;
			animDataStruct[0].offsets = new OffSets[0];

			// Handle character head offsets
			if (animData[animID].HeadLookOffset == Vector3.zero || noHead)
			{
				// Don't include head tracking
				if (animData[animID].OtherOffsets.Length != 0)
				{
					animDataStruct[0].offsets = new OffSets[animData[animID].OtherOffsets.Length];
					for (int o = 0; o < animDataStruct[0].offsets.Length; o++)
					{
						animDataStruct[0].offsets[o].Limb = animData[animID].OtherOffsets[o].Limb;
						animDataStruct[0].offsets[o].OffsetRotation = animData[animID].OtherOffsets[o].OffsetRotation;
					}
				}
			}
			else
			{
				// The head offset is not a null value, set up the struct accordingly
				if (animData[animID].OtherOffsets.Length != 0)
				{
					animDataStruct[0].offsets = new OffSets[animData[animID].OtherOffsets.Length + 1];
					animDataStruct[0].offsets[0] = new OffSets { Limb = head, OffsetRotation = animData[animID].HeadLookOffset };
					for (int o = 1; o < animDataStruct[0].offsets.Length; o++)
					{
						animDataStruct[0].offsets[o].Limb = animData[animID].OtherOffsets[o - 1].Limb;
						animDataStruct[0].offsets[o].OffsetRotation = animData[animID].OtherOffsets[o - 1].OffsetRotation;
					}
				}
				else
				{
					animDataStruct[0].offsets = new OffSets[1];
					animDataStruct[0].offsets[0] = new OffSets { Limb = head, OffsetRotation = animData[animID].HeadLookOffset };
				}
			}

			return animDataStruct;
		}
	}

	/// <summary>
	/// One clip with its key frame count and the limb offsets recorded for it.
	/// </summary>
	[Serializable]
	public struct AnimationData
	{
		public AnimationClip clip;
		public int keyFrames;
		public OffSets[] offsets;
	}

	/// <summary>
	/// A state's label, the state itself and all animations recorded for it.
	/// </summary>
	[Serializable]
	public struct AnimationType
	{
		public string name;
		public CharacterAnimState state;
		public AnimationData[] animations;
	}

	/// <summary>
	/// A limb and its rotation offset. Limb is what the bone check validates and may redirect to
	/// this rig's head.
	/// </summary>
	[Serializable]
	public struct OffSets
	{
		public int boneID;
		public Transform Limb;
		public Vector3 OffsetRotation;
	}
}
