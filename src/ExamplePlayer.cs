/*
 * Lets the local player take over an AI unit, driven by the flags on ThirdPersoncam. Each frame,
 * Update polls InputManager, handles the cursor and menu, and then picks one of three steps. It
 * starts possession by spawning and wiring a character, drives that character's camera, movement
 * and HUD, or ends possession by tearing it down. Character is static and is the shared
 * "possessed" marker, so its null state decides which step runs. The HUD shows damage by comparing
 * snapshots (lastHealth, lastDamage) against ThreadManager totals, so those fields must be reset
 * whenever a possession starts.
 */
using System;
using System.Collections.Generic;
using KinematicCharacterController.Examples;
using UnityEngine;
using UnityEngine.UI;

public class ExamplePlayer : MonoBehaviour
{
	/// <summary>
	/// Pairs the fill bar and label of one HUD vital; only health uses it.
	/// </summary>
	private class UIVital
	{
		public Text text;

		public Image image;
	}

	/// <summary>
	/// A floating damage number that scrolls upward and expires after duration seconds.
	/// </summary>
	private class UIDamage
	{
		public Text text;

		private float timer;

		private float duration = 1.5f;

		public UIDamage(Text text, int damage)
		{
			this.text = text;
			this.text.text = damage.ToString();
		}

		/// <summary>
		/// Moves the text by damageScrollSpeed each call and returns true once the timer reaches
		/// 1.5 s, e.g. rising 60 × 1.5 = 90 px, so the caller knows to destroy it.
		/// </summary>
		public bool Update(float deltaTime, int id)
		{
			text.rectTransform.anchoredPosition += damageScrollSpeed * deltaTime;
			timer += deltaTime;
			if (timer >= duration)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Found in Start by looking up the scene object named "THREADMANAGE".
	/// </summary>
	public static ThreadManager threadManager;

	public GameObject characterPrefab;

	public Text damagePrefab;

	public LayerMask attackLayers;

	public GameObject menuCanvas;

	public AudioClip swingSound;

	private Vector2 damageStartPosition = new Vector2(100f, 100f);

	private float deathDuration = 2f;

	private float swingVolume = 0.4f;

	/// <summary>
	/// Starts equal to damageInterval so the first HUD frame's increment already passes the &gt;
	/// check and damage is sampled at once.
	/// </summary>
	private float damageTimer = 0.5f;

	private float damageInterval = 0.5f;

	private float verticalSensitivity = 1f;

	private float horizontalSensitivity = 1f;

	private AudioSource attackSource;

	private AudioSource cheerSource;

	private GameObject CharacterUICanvas;

	private UIVital health;

	private Text playerKills;

	private Text weaponName;

	private Text ammoCount;

	/// <summary>
	/// Created in PossessUnit; HandlePossessionUI requires it, so possession must set it up first.
	/// </summary>
	private List<UIDamage> damageList;

	private SimpleDamageIndicator damageIndicator;

	private const string MouseXInput = "Mouse X";

	private const string MouseYInput = "Mouse Y";

	private const string MouseScrollInput = "Mouse ScrollWheel";

	private const string HorizontalInput = "Horizontal";

	private const string VerticalInput = "Vertical";

	/// <summary>
	/// Static so the nested UIDamage can read it without a reference to the player.
	/// </summary>
	private static Vector2 damageScrollSpeed = new Vector2(0f, 60f);

	private int healthMax;

	private int playerDamage;

	/// <summary>
	/// Snapshots compared against current totals to detect new damage since the last check.
	/// </summary>
	private int lastDamage;

	private int lastHealth;

	private float deathTimer;

	/// <summary>
	/// Previous frame's movement axes, used to detect a switch to backward or leftward movement.
	/// </summary>
	private float lastHoriz;

	private float lastVert;

	/// <summary>
	/// Non-null exactly while a unit is possessed; Update uses it to choose between starting,
	/// driving and stopping possession.
	/// </summary>
	public static ExampleCharacterController Character { get; set; }

	public ExampleCharacterCamera CharacterCamera { get; set; }

	public bool lockedFPCam;

	public bool lockedTPCam;

	private bool walk;

	private bool sprint;

	/// <summary>
	/// Latched false when movement starts while BlockScope is held; released only when BlockScope
	/// is let go.
	/// </summary>
	private bool canScope;

	private bool toggleSprint;

	private bool toggleWalk;

	public CameraOffsetManager camOffsetManager;

	/// <summary>
	/// Static copy of camOffsetManager, assigned in PossessUnit.
	/// </summary>
	public static CameraOffsetManager CamOffsetManager;

	public AnimationCurve smoothLerp;

	public AnimationCurve recoilCurve;

	private void Start()
	{
		// The property is static and outlives this instance, so it is cleared to make Update treat
		// the game as unpossessed.
		Character = null;
		UnityEngine.Object.Instantiate(menuCanvas);
		threadManager = GameObject.Find("THREADMANAGE").GetComponent<ThreadManager>();
		// Toggles are stored as integer prefs where 1 means on.
		toggleSprint = PlayerPrefs.GetInt("sprinttog", 0) == 1;
		toggleWalk = PlayerPrefs.GetInt("sneaktog", 0) == 1;
		verticalSensitivity = PlayerPrefs.GetFloat("vertsens", 1f);
		horizontalSensitivity = PlayerPrefs.GetFloat("horzsens", 1f);
		CharacterUICanvas = GetComponentInChildren<Canvas>().gameObject;
		if (CharacterUICanvas != null)
		{
			// The HUD stays hidden until PossessUnit shows it and PossessUnitStop hides it again.
			CharacterUICanvas.SetActive(false);
			health = new UIVital
			{
				image = CharacterUICanvas.transform.Find("Health").Find("FillBar").GetComponent<Image>(),
				text = CharacterUICanvas.transform.Find("Health").GetComponentInChildren<Text>(true)
			};
			playerKills = CharacterUICanvas.transform.Find("Kills").GetComponent<Text>();
			weaponName = CharacterUICanvas.transform.Find("WeaponName").GetComponent<Text>();
			weaponName.enabled = false;
			ammoCount = CharacterUICanvas.transform.Find("AmmoCount").GetComponent<Text>();
			ammoCount.enabled = false;
			damageIndicator = new DirectionalDamageIndicator(CharacterUICanvas.transform.Find("ForwardDamageIndicator").GetComponent<Image>());
		}
		// Two standalone 3D sources with linear falloff to 15 units, parented to the character on
		// possession and detached again on stop so they can be reused.
		attackSource = new GameObject().AddComponent<AudioSource>();
		cheerSource = new GameObject().AddComponent<AudioSource>();
		attackSource.spatialBlend = 1f;
		cheerSource.spatialBlend = 1f;
		attackSource.rolloffMode = AudioRolloffMode.Linear;
		cheerSource.rolloffMode = AudioRolloffMode.Linear;
		attackSource.maxDistance = 15f;
		cheerSource.maxDistance = 15f;
		attackSource.volume = swingVolume;
	}

	private void Update()
	{
		// Must run first so every input check below sees this frame's state.
		InputManager.UpdateAll(Time.deltaTime);
		if (MenuManager.MenuOpen)
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}
		else if (Character)
		{
			// While a character is possessed and no menu is open, the cursor is locked and hidden.
			Cursor.lockState = CursorLockMode.None;
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
		// Checked before the MenuOpen return so the menu key works during play.
		if (InputManager.AllGlobalInputs[(int)InputManager.GlobalInputNames.OpenMainMenu].checkDown)
		{
			MenuManager.OpenMainMenu();
		}
		// While a menu is open, no possession changes or gameplay input are processed.
		if (MenuManager.MenuOpen)
		{
			return;
		}
		// Possession state machine: a character without an AI flag means stop, both mean drive,
		// and a flag without a character means spawn.
		if (Character && !ThirdPersoncam.AiPossesed)
		{
			PossessUnitStop();
		}
		else if (Character)
		{
			HandleCameraInput();
			HandleCharacterInput();
			HandlePossessionUI(Time.deltaTime);
		}
		else if (ThirdPersoncam.AiPossesed && !Character)
		{
			PossessUnit(ThirdPersoncam.ControledAi);
		}
	}

	private void HandleCameraInput()
	{
		// yInverted flips the sign before sensitivity scales it, e.g. raw 0.5 inverted at
		// sensitivity 2 gives -1.
		float lookVertical = ((!InputManager.yInverted) ? 1 : (-1)) * InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.LookVertical].Check();
		float lookHorizontal = InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.LookHorizontal].Check();
		Vector3 lookInputVector = new Vector3(lookHorizontal * horizontalSensitivity, lookVertical * verticalSensitivity, 0f);
		float scrollInput = InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.ZoomIn].Check();
		CharacterCamera.UpdateWithInput(Time.deltaTime, scrollInput, lookInputVector, Character.turretForward);
	}

	private void HandleCharacterInput()
	{
		// Built fresh from default each frame, so any field not set below is false or zero.
		PlayerCharacterInputs inputs = default(PlayerCharacterInputs);
		inputs.MoveAxisForward = InputManager.moveVertical.Check();
		inputs.MoveAxisRight = InputManager.moveHorizontal.Check();
		inputs.CameraRotation = CharacterCamera.Camera.transform.rotation;
		// In toggle mode each Walk release sends a one-frame pulse: the first sends CrouchDown and
		// sets walk, the next sends CrouchUp and clears it.
		if (toggleWalk)
		{
			inputs.CrouchDown = false;
			inputs.CrouchUp = false;
			if (InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.Walk].checkUp)
			{
				if (walk)
				{
					inputs.CrouchUp = true;
				}
				else
				{
					inputs.CrouchDown = true;
				}
				walk = !walk;
			}
		}
		else
		{
			inputs.CrouchDown = InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.Walk].checkDown;
			inputs.CrouchUp = InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.Walk].checkUp;
		}
		// In toggle mode sprintDown stays true as long as sprint is on, and sprintUp pulses only
		// on the release that turns it off.
		if (toggleSprint)
		{
			inputs.sprintUp = false;
			if (InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.Sprint].checkUp)
			{
				if (sprint)
				{
					inputs.sprintUp = true;
				}
				sprint = !sprint;
			}
			inputs.sprintDown = sprint;
		}
		else
		{
			inputs.sprintDown = InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.Sprint].Check() > 0f;
			inputs.sprintUp = InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.Sprint].checkUp;
		}
		inputs.cheer = InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.Cheer].checkDown;
		inputs.scopeBlock = InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.BlockScope].Check() > 0f;
		// While BlockScope is held, scoping is cancelled if a movement key is pressed this frame,
		// or if an axis crosses from non-negative to negative, e.g. lastVert 0 and now -1.
		if (inputs.scopeBlock)
		{
			if (InputManager.moveVertical.checkDown || InputManager.moveHorizontal.checkDown || (inputs.MoveAxisForward < 0f && lastVert >= 0f) || (inputs.MoveAxisRight < 0f && lastHoriz >= 0f))
			{
				canScope = false;
			}
		}
		else
		{
			canScope = true;
		}
		inputs.canScope = canScope;
		// Saved after the crossing test above, so that test compares against the previous frame.
		lastVert = inputs.MoveAxisForward;
		lastHoriz = inputs.MoveAxisRight;
		// Inputs are handed over before attack, reload and weapon calls, and StandardUpdate runs
		// last.
		Character.SetInputs(ref inputs);
		if (InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.Attack].Check() > 0f)
		{
			// Called every frame Attack is held; the argument tells the controller whether this is
			// the first pressed frame.
			Character.Attack(InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.Attack].checkDown);
		}
		if (InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.Reload].checkDown)
		{
			Character.Reload();
		}
		// The sign is dropped and the value truncated, e.g. -1 becomes 1 and 0.5 becomes 0.
		if (Mathf.Abs(InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.NextWeapon].Check()) > 0f)
		{
			Character.NextWeapon((int)Mathf.Abs(InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.NextWeapon].Check()));
		}
		// Assumes the ten SwitchToWeapon entries are consecutive in the enum; the lowest pressed
		// slot wins, and slots are zero-based.
		for (int i = 0; i < 10; i++)
		{
			if (InputManager.AllCharacterInputs[(int)InputManager.CharacterInputNames.SwitchToWeapon1 + i].checkDown)
			{
				Character.SwitchToWeapon(i);
				break;
			}
		}
		Character.StandardUpdate();
	}

	private void HandlePossessionUI(float deltaTime)
	{
		damageIndicator.Update(deltaTime);
		damageIndicator.SetScale();
		// Once the recorded health is zero or below it stops updating, so the indicator no longer
		// flashes; e.g. lastHealth 100 and health 80 flashes it and records 80.
		if (lastHealth > 0)
		{
			if (ThirdPersoncam.ControledAi.Health < lastHealth)
			{
				damageIndicator.ResetTimer();
			}
			lastHealth = ThirdPersoncam.ControledAi.Health;
		}
		// The fill is the health fraction, e.g. 50 / 200 gives 0.25.
		health.image.fillAmount = (float)ThirdPersoncam.ControledAi.Health / (float)healthMax;
		health.text.text = ThirdPersoncam.ControledAi.Health + " / " + healthMax;
		if (Character.currentWeapon == null)
		{
			weaponName.enabled = false;
			ammoCount.enabled = false;
		}
		else
		{
			weaponName.enabled = true;
			if (Character.currentWeapon.useAmmo)
			{
				ammoCount.enabled = true;
			}
			else
			{
				ammoCount.enabled = false;
			}
			weaponName.text = Character.currentWeapon.name;
			if (Character.currentWeapon.useAmmo)
			{
				// Quantities above one million display as "--", e.g. "12 / --".
				ammoCount.text = Character.currentWeapon.currentMagazine.ToString() + " / " + ((Character.currentWeapon.ammo.quantity > 1000000) ? "--" : Character.currentWeapon.ammo.quantity.ToString());
			}
		}
		playerKills.text = "Kills: " + ThreadManager.PlayerKillsTotal;
		// PlayerDamageTotal is cumulative and is sampled at most every damageInterval seconds. The
		// timer only resets when damage rises, so after a quiet spell the next hit shows at once.
		// A jump from 100 to 130 spawns a popup reading 30.
		damageTimer += deltaTime;
		if (damageTimer > damageInterval)
		{
			playerDamage = ThreadManager.PlayerDamageTotal;
			if (playerDamage > lastDamage)
			{
				damageTimer = 0f;
				Text text = UnityEngine.Object.Instantiate(damagePrefab);
				text.transform.SetParent(CharacterUICanvas.transform);
				text.rectTransform.anchoredPosition = damageStartPosition;
				damageList.Add(new UIDamage(text, playerDamage - lastDamage));
			}
			// Re-baselined even when the total did not rise, so a drop in the total never produces
			// a popup.
			lastDamage = playerDamage;
		}
		// Iterates in reverse so RemoveAt does not skip the next element.
		for (int i = damageList.Count - 1; i > -1; i--)
		{
			if (damageList[i].Update(deltaTime, i))
			{
				UnityEngine.Object.Destroy(damageList[i].text.gameObject);
				damageList.RemoveAt(i);
			}
		}
	}

	private void PossessUnit(Army.GPUAi posAI)
	{
		InputManager.SetPossession();
		// Switches InputManager to possession, spawns the controller and places both motor and
		// transform at the AI's start point, so the local collision follower tracks the new
		// character.
		Character = UnityEngine.Object.Instantiate(characterPrefab).GetComponent<ExampleCharacterController>();
		Character.Motor.SetPositionAndRotation(ThirdPersoncam.PossesedAiStartPosition, Quaternion.identity, true);
		Character.transform.position = ThirdPersoncam.PossesedAiStartPosition;
		ThreadManager.LocalPlayerCollision.GetComponent<TestGridToCpu>().ObjectFollow = Character.transform;
		GameObject avatar = UnityEngine.Object.Instantiate(ThreadManager.AllArmies[posAI.Army].CharacterMesh.EmptyPlayerAvatar);
		avatar.transform.SetParent(Character.transform);
		avatar.transform.localPosition = Vector3.zero;
		avatar.transform.localRotation = Quaternion.identity;
		// Any IKTest copied with the avatar prefab is removed and a fresh one added below, to be
		// initialized with this possession's camera and bones.
		IKTest ikTest = avatar.GetComponent<IKTest>();
		if (ikTest)
		{
			UnityEngine.Object.Destroy(avatar.GetComponent<IKTest>());
		}
		Army army = ThreadManager.AllArmies[posAI.Army];
		CharacterSetup3 characterSetup = army.CharacterMesh.GetComponent<CharacterSetup3>();
		ikTest = avatar.AddComponent<IKTest>();
		// Includes inactive bones. The settings reference bones of the prefab, not this clone, so
		// bones are matched by name.
		Transform[] avatarBones = avatar.GetComponentsInChildren<Transform>(true);
		Transform headBone = null;
		Transform spineBone = null;
		// Head preference is FpsAlternateHeadPosition, then the mesh's HeadBone. A spine is
		// searched for only when SpineBone is set, and each loop stops once every wanted bone is
		// found.
		if (characterSetup.PlayerCameraSettings.SpineBone == null)
		{
			if (characterSetup.PlayerCameraSettings.FpsAlternateHeadPosition != null)
			{
				for (int i = 0; i < avatarBones.Length; i++)
				{
					if (avatarBones[i].name == characterSetup.PlayerCameraSettings.FpsAlternateHeadPosition.name)
					{
						headBone = avatarBones[i];
						break;
					}
				}
			}
			else if (ThreadManager.AllArmies[posAI.Army].CharacterMesh.MeshData.HeadBone != null)
			{
				for (int j = 0; j < avatarBones.Length; j++)
				{
					if (avatarBones[j].name == ThreadManager.AllArmies[posAI.Army].CharacterMesh.MeshData.HeadBone.name)
					{
						headBone = avatarBones[j];
						break;
					}
				}
			}
		}
		else if (characterSetup.PlayerCameraSettings.FpsAlternateHeadPosition != null)
		{
			for (int k = 0; k < avatarBones.Length; k++)
			{
				if (avatarBones[k].name == characterSetup.PlayerCameraSettings.FpsAlternateHeadPosition.name)
				{
					headBone = avatarBones[k];
					if (spineBone != null)
					{
						break;
					}
				}
				if (avatarBones[k].name == characterSetup.PlayerCameraSettings.SpineBone.name)
				{
					spineBone = avatarBones[k];
					if (headBone != null)
					{
						break;
					}
				}
			}
		}
		else if (ThreadManager.AllArmies[posAI.Army].CharacterMesh.MeshData.HeadBone != null)
		{
			for (int l = 0; l < avatarBones.Length; l++)
			{
				if (avatarBones[l].name == ThreadManager.AllArmies[posAI.Army].CharacterMesh.MeshData.HeadBone.name)
				{
					headBone = avatarBones[l];
					if (spineBone != null)
					{
						break;
					}
				}
				if (avatarBones[l].name == characterSetup.PlayerCameraSettings.SpineBone.name)
				{
					spineBone = avatarBones[l];
					if (headBone != null)
					{
						break;
					}
				}
			}
		}
		CharacterCamera = Character.GetComponentInChildren<ExampleCharacterCamera>();
		// The numeric argument is 0.5 + GridSpace − 1, e.g. 1.5 for a GridSpace of 2.
		CharacterCamera.SetFollowTransform(Character.CameraFollowPoint, Character, 0.5f + army.GridSpace - 1f, smoothLerp, lockedFPCam, lockedTPCam);
		// Cleared first so colliders from a previous possession don't linger; the camera then
		// ignores the character's own colliders.
		CharacterCamera.IgnoredColliders.Clear();
		CharacterCamera.IgnoredColliders.AddRange(Character.GetComponentsInChildren<Collider>());
		// headBone may still be null here, because the CameraFollowPoint fallback is applied after
		// this call.
		ikTest.Initialize(Character.CameraFollowPoint, headBone, characterSetup.PlayerCameraSettings, CharacterCamera, characterSetup.GetComponent<CharacterRenderer3>().FourLegs, army.Projectile != null);
		camOffsetManager.ForceStart(CharacterCamera);
		CamOffsetManager = camOffsetManager;
		// Without a bone, CameraFollowPoint is used only to place the audio sources;
		// Character.PossessUnit still receives null.
		bool noHeadBone = false;
		if (headBone == null)
		{
			noHeadBone = true;
			headBone = Character.CameraFollowPoint;
		}
		attackSource.transform.SetParent(Character.transform);
		cheerSource.transform.SetParent(Character.transform);
		// Audio sits at head height relative to the root and 0.2 forward, e.g. head y 1.7 and root
		// y 0 give (0, 1.7, 0.2).
		attackSource.transform.localPosition = new Vector3(0f, headBone.position.y - Character.transform.position.y, 0.2f);
		cheerSource.transform.localPosition = new Vector3(0f, headBone.position.y - Character.transform.position.y, 0.2f);
		// An avatar without its own animator gets a single full-body layer masked at the avatar
		// root.
		if (avatar.GetComponent<BGAnimator>() == null)
		{
			BGAnimator bgAnimator = avatar.AddComponent<BGAnimator>();
			bgAnimator.SkeletonRoot = avatar.transform;
			bgAnimator.animate = true;
			bgAnimator.layers = new BGAnimLayer[1];
			bgAnimator.layers[0] = new BGAnimLayer("Full Body", bgAnimator)
			{
				mask = new BGAvatarMask
				{
					maskBones = new Transform[1] { avatar.transform }
				}
			};
		}
		// For four-legged characters the mesh's head bone replaces any alternate head found above,
		// but only for the call to Character.PossessUnit.
		if (characterSetup.GetComponent<CharacterRenderer3>().FourLegs && ThreadManager.AllArmies[posAI.Army].CharacterMesh.MeshData.HeadBone != null)
		{
			foreach (Transform bone in avatarBones)
			{
				if (bone.name == ThreadManager.AllArmies[posAI.Army].CharacterMesh.MeshData.HeadBone.name)
				{
					headBone = bone;
					break;
				}
			}
		}
		// Snapshots are reset so nothing from before possession shows as a new hit or indicator
		// flash.
		deathTimer = 0f;
		healthMax = ThreadManager.AllArmies[posAI.Army].MaxHealth;
		playerDamage = ThreadManager.PlayerDamageTotal;
		lastDamage = playerDamage;
		lastHealth = ThirdPersoncam.ControledAi.Health;
		damageIndicator.ZeroTimer();
		CharacterUICanvas.SetActive(true);
		damageList = new List<UIDamage>();
		Character.PossessUnit(CharacterCamera, army, characterSetup, avatar, noHeadBone ? null : headBone, ThirdPersoncam.AiId, attackSource, cheerSource, swingSound, attackLayers);
		// Mirrors the weapon HUD logic in HandlePossessionUI so the first frame is already
		// correct.
		if (Character.currentWeapon == null)
		{
			weaponName.enabled = false;
			ammoCount.enabled = false;
			return;
		}
		weaponName.enabled = true;
		if (Character.currentWeapon.useAmmo)
		{
			ammoCount.enabled = true;
		}
		else
		{
			ammoCount.enabled = false;
		}
		weaponName.text = Character.currentWeapon.name;
		if (Character.currentWeapon.useAmmo)
		{
			ammoCount.text = Character.currentWeapon.currentMagazine.ToString() + " / " + ((Character.currentWeapon.ammo.quantity > 1000000) ? "--" : Character.currentWeapon.ammo.quantity.ToString());
		}
	}

	private void PossessUnitStop()
	{
		// Hands input and the collision follower back to the free camera.
		InputManager.SetFreeCam();
		ThreadManager.LocalPlayerCollision.GetComponent<TestGridToCpu>().ObjectFollow = UnityEngine.Camera.main.transform;
		// Detached before Destroy, which would otherwise also remove these child sources.
		attackSource.transform.SetParent(null);
		cheerSource.transform.SetParent(null);
		UnityEngine.Object.Destroy(Character.gameObject);
		if (Character != null)
		{
			Character = null;
		}
		CharacterCamera.StopPossession();
		if (CharacterCamera != null)
		{
			CharacterCamera = null;
		}
		// Live popups are destroyed; the list itself is replaced at the next possession.
		for (int i = 0; i < damageList.Count; i++)
		{
			UnityEngine.Object.Destroy(damageList[i].text.gameObject);
		}
		CharacterUICanvas.SetActive(false);
	}

	/// <summary>
	/// Changes take effect live; none of these setters write PlayerPrefs.
	/// </summary>
	public void HorizontalSensitivityChange(float sens)
	{
		horizontalSensitivity = sens;
	}

	public void VerticalSensitivityChange(float sens)
	{
		verticalSensitivity = sens;
	}

	public void SetToggleWalk(bool state)
	{
		toggleWalk = state;
	}

	public void SetToggleSprint(bool state)
	{
		toggleSprint = state;
	}

	/// <summary>
	/// Sends a neutral frame that releases crouch and sprint and stops the camera. The walk and
	/// sprint toggle fields are left unchanged.
	/// </summary>
	public void CancelInputs()
	{
		if (Character)
		{
			PlayerCharacterInputs inputs = default(PlayerCharacterInputs);
			inputs.MoveAxisForward = 0f;
			inputs.MoveAxisRight = 0f;
			inputs.CameraRotation = CharacterCamera.Camera.transform.rotation;
			inputs.CrouchDown = false;
			inputs.CrouchUp = true;
			inputs.sprintDown = false;
			inputs.sprintUp = true;
			inputs.cheer = false;
			Character.SetInputs(ref inputs);
			CharacterCamera.UpdateWithInput(Time.deltaTime, 0f, Vector3.zero, Character.turretForward);
		}
	}
}
