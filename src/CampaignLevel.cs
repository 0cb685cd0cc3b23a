/*
 * Runs one campaign mission in a Unity scene. On play, Awake applies the player settings,
 * instantiates the configured armies and prefabs, and registers army-entry triggers on their
 * armies. From the 26th Update on, every trigger's enabled conditions are polled and
 * ExecuteTriggerResult applies the outcome of those that fire. That outcome changes points,
 * objectives, trigger flags, army orders and spawn queues, and queues text prompts that OnGUI
 * draws one at a time. In the editor, toggling EditCampaign creates scene objects for armies,
 * triggers and prefabs, and Update copies their edited state back into the serialized lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>
/// ExecuteInEditMode makes Awake, Update and OnGUI run outside play mode too, which the edit-time
/// load, unload and sync branches depend on.
/// </summary>
[ExecuteInEditMode]
[System.Serializable]
public class CampaignLevel : MonoBehaviour
{
	public bool prepareCampaign;
	public bool prepareTriggers;
	/// <summary>
	/// Works as an inspector button: Update writes playerSettings as JSON to ModName plus ".txt"
	/// under Application.dataPath, then clears the flag.
	/// </summary>
	public bool SaveToModFile;
	public string ModName;
	/// <summary>
	/// Works as an inspector button: Update reads the first line of the same file back into
	/// playerSettings, then clears the flag.
	/// </summary>
	public bool LoadModFile;
	/// <summary>
	/// Works as an inspector button: Update calls SaveCompleted(1) and clears the flag.
	/// </summary>
	public bool TestSave;
	/// <summary>
	/// Works as an inspector button: Update calls SaveCompleted(0) and clears the flag.
	/// </summary>
	public bool TestDelete;
	/// <summary>
	/// SaveCompleted builds its PlayerPrefs key from this campaign's CampaignName and MyLevel.
	/// </summary>
	public CampaignFull ParentCampaign;
	public int MyLevel;
	public bool UnlockedByDefault;
	public bool Unlocked;
	public string MapName;
	public string SceneName;
	public string MissionName=" The Ambush";
	public string MissionDescription;
	public bool EditCampaign;
	/// <summary>
	/// When set, Update queues an "Objective" prompt about 4 seconds after start and again after
	/// each completed objective that is not the last.
	/// </summary>
	public bool ShowLinearObjectiveInstructions;
	/// <summary>
	/// OnGUI draws this once victory is set. VictoryText takes precedence over DefeatText when both
	/// flags are true.
	/// </summary>
	public string VictoryText="Victory!";
	public string DefeatText="Defeat!";
	/// <summary>
	/// Mission-wide options for the player: team, camera restrictions, HUD choices, RTS limits,
	/// avatar setup, objects to hide and the navigation grid.
	/// </summary>
	[System.Serializable]
	public class PlayerSettings
	{
		public int PlayerTeam;
		public bool RtsOnly;
		public bool PlayerAvatarOnly;
		public bool GodPowersDisabled=true;
		public bool ShowPlayersTeamRemainingOnly;
		/// <summary>
		/// When set, the stats window opens 4 unscaled seconds after victory and game time is
		/// slowed to 0.1.
		/// </summary>
		public bool ShowEndStatsScreen=true;
		public RtsSettings rtsSettings;
		public FpsSettings PlayerAvatarSettings;
		/// <summary>
		/// Awake looks up each name with GameObject.Find and deactivates the object. Names that
		/// match no active object are skipped.
		/// </summary>
		public List<string> DisableObjects;
		public GridSettings gridSettings;
		public GameObject TestOb;
	}

	/// <summary>
	/// Awake packs these settings into NavGrid.CampaignGrid, and OnDrawGizmos draws the grid as a
	/// box in the scene view.
	/// </summary>
	[System.Serializable]
	public class GridSettings
	{
		public bool UseCustomGrid;
		public Vector3 GridCorner;
		public bool ShowGridBox;

		/// <summary>
		/// Side length of the square grid in world units. It is measured along +x and +z from
		/// GridCorner.
		/// </summary>
		public float GridSize=1000;
	}
	/// <summary>
	/// Applied only to armies on the player's team, in LoadArmies. Each limit takes effect only
	/// when its Enable flag is set.
	/// </summary>
	[System.Serializable]
	public class RtsSettings
	{
		public bool EnableMaxAttackAtWill;
		public float MaxAttackAtWill;
		public bool EnableMaxPathDistance;
		public float MaxPathDistance;

	}
	/// <summary>
	/// Used on the first play-mode Update when PlayerAvatarOnly is set. Army indexes ArmiesToSpawn
	/// and Index is passed to the third-person camera as the unit to possess.
	/// </summary>
	[System.Serializable]
	public class FpsSettings
	{
		public int Army;
		public int Index;
		public bool FirstPersonOnly;
		public bool ThirdPersonOnly;
	}
	/// <summary>
	/// PrefabName is either a Resources path or both a StreamingAssets bundle file name and the
	/// asset name inside that bundle. prefabEdit is the live instance, and Position, Rotation and
	/// Scale are its stored transform.
	/// </summary>
	[System.Serializable]
	public class StreamedPrefab
	{
		public string PrefabName;
		public bool StreamBundle;
		public Transform prefabEdit;
		public Vector3 Position;
		public Quaternion Rotation;
		public Vector3 Scale;
	}
	private Rect windowRect = new Rect (20, 20, 120, 50);

	public PlayerSettings playerSettings;
	/// <summary>
	/// Holds the previous value of EditCampaign, so Update can load or unload the edit objects only
	/// when the toggle changes.
	/// </summary>
	[HideInInspector]
	public bool LastEdit;
	/// <summary>
	/// Spawn definitions for every army. After LoadArmies, each ArmyEdit holds the instantiated
	/// Army. Trigger fields such as ArmyIndex and ArmyToOrder index this list.
	/// </summary>
	public List<BattleMenu.ArmySpawnSettings> ArmiesToSpawn;
	public List<Objective> Objectives;
	public List<StreamedPrefab> Prefabs;
	/// <summary>
	/// Static mirror of Prefabs, refreshed in Awake and in every Update and cleared in OnDestroy.
	/// </summary>
	public static List<StreamedPrefab> streamedPrefabs;
	public static bool CampaignActive;
	public bool victory;
	public bool defeat;
	/// <summary>
	/// Set to true after every trigger result. This class never clears it.
	/// </summary>
	public static bool CheckObjectives;
	public bool ShowSpawningUnitsProgress;
	/// <summary>
	/// Sum of SpawnAmount over all spawners queued since the queue was last empty. It is the
	/// denominator of the "Spawning.." label.
	/// </summary>
	private int totalspawning;
	/// <summary>
	/// Units spawned since the queue was last empty. Update resets it and totalspawning to 0 once
	/// CurrentSpawners is empty.
	/// </summary>
	private int spwncount;
	/// <summary>
	/// Queue of on-screen messages. OnGUI shows and advances only the element at index 0.
	/// </summary>
	private List<TextPromp> TextPromps;
	public List<Trigger> AllTriggers;
	public static List<Trigger> allTriggers;
	/// <summary>
	/// Counts seconds toward the 4-second instruction prompt. After queuing, it is parked at -9999
	/// so no repeat occurs until an objective completes and resets it to 0.
	/// </summary>
	private float objectivetimer;
	/// <summary>
	/// Index of the objective the player is working on. OnGUI shows waypoints only for triggers
	/// whose ObjectiveToAffect equals it.
	/// </summary>
	private int currentobjective;
	/// <summary>
	/// Recounted from zero on every play-mode Update.
	/// </summary>
	private int objectivescomplete;
	/// <summary>
	/// Unscaled seconds of play, frozen once victory is set. The stats window shows it in minutes.
	/// </summary>
	private float ElapsedTime;
	/// <summary>
	/// Counts play-mode Updates. Value 0 runs the one-time avatar setup, and trigger polling starts
	/// once it exceeds 25.
	/// </summary>
	private int TCOUTNER;
	/// <summary>
	/// One-element direction array passed with each single-unit spawn position to SpawnInactive.
	/// </summary>
	private Vector3[] frw;
	private float statstimer;
	/// <summary>
	/// Spawners queued by trigger results. Update spawns from them until each one reaches its
	/// SpawnAmount.
	/// </summary>
	private List<SpawnAi> CurrentSpawners;
	private ObjectEnter oe;
	public bool ShowStatsWindow;
	private Vector3 sp;
	private Army[] childs;
	private Transform[] prefabs;
	/// <summary>
	/// Set for each trigger during polling. While true, ExecuteTriggerResult leaves TriggerDone
	/// false, so the trigger can fire again.
	/// </summary>
	private bool RestartLoopTrigger;
	private float sttest;

	[Tooltip("Set this to the army index in the list of ArmiesToSpawn")]
	public int troopsRemainingOverride=-1;
	/// <summary>
	/// Undoes the global state this level sets: the 0.1 time scale used on victory or defeat and
	/// the static campaign references, so a later scene does not inherit them.
	/// </summary>
	private void OnDestroy ()
		{
			Time.timeScale = 1;
			CampaignActive = false;
			allTriggers = null;
			streamedPrefabs = null;
		}
	private void OnEnable ()
		{
			oe = new ObjectEnter ();
			oe.Enable = true;
			System.Reflection.FieldInfo[] fieldInfos = oe.GetType ().GetFields ();
			foreach (var field in fieldInfos) {
				object val = new object ();
				field.GetType ();
			}
		}
	string GetVarName<T> (ref T finput)
		{
			return "finput";
		}
	/// <summary>
	/// Returns an empty string for null. Otherwise it returns the name of the first public property
	/// of the type T, not of the item, and throws if T has no public properties.
	/// </summary>
	public static string GetParameterName<T> (T item) where T : class
		{
			if (item == null) return string.Empty;
			return typeof(T).GetProperties ()[0].Name;
		}
	public void TestSendMessage (float val, int yoyo, string hi)
		{
			Debug.Log ("Values are" + val + "," + yoyo + "," + hi);
		}
	/// <summary>
	/// Setup runs in a fixed order: grid, hidden objects and HUD flags first, then armies and
	/// prefabs are spawned, and only then are triggers wired to those armies, because that step
	/// needs ArmyEdit to exist.
	/// </summary>
	void Awake ()
		{
			frw = new Vector3[] { Vector3.forward };

			CurrentSpawners = new List<SpawnAi> ();
			// Runs in both edit and play mode, so other scripts can see the prefab list in the
			// editor.
			streamedPrefabs = Prefabs;
			if (Application.isPlaying) {
				if (playerSettings.gridSettings.UseCustomGrid) {
					NavGrid.UseCampGrid = true;
					// The grid is packed as (corner x, 1000, corner z, size). For example, corner
					// (100, 0, 200) and size 500 give (100, 1000, 200, 500).
					NavGrid.CampaignGrid = new Vector4 (playerSettings.gridSettings.GridCorner.x, 1000, playerSettings.gridSettings.GridCorner.z, playerSettings.gridSettings.GridSize);

				} 
				TextPromps = new List<TextPromp> ();
				if (playerSettings.DisableObjects.Count > 0) {
					for (int i = 0; i < playerSettings.DisableObjects.Count; i++) {
						if (GameObject.Find (playerSettings.DisableObjects [i]) != null) {
							GameObject.Find (playerSettings.DisableObjects [i]).SetActive (false);
						}
					}
				}
				if (playerSettings.ShowPlayersTeamRemainingOnly) {
					ThreadManager.NoTeamScores = true;
					ThreadManager.ShowTRoopsRemaining = true;
					ThreadManager.TeamToShow = playerSettings.PlayerTeam;
				}
				// If edit mode was left on when play starts, the edit-time instances are destroyed
				// and the flag is cleared, so the block below spawns fresh copies instead of
				// adding duplicates.
				if (EditCampaign) {
					LastEdit = EditCampaign;
					EditCampaign = false;
					UnloadCampaign ();
				}
				if (troopsRemainingOverride >= 0) {
					ThreadManager.SetTroopsRemainOverride (troopsRemainingOverride);
				}
			}
			if (!EditCampaign && Application.isPlaying) {
				if (playerSettings.RtsOnly) {

					// Requires the main camera to carry a FlyCam component.
					Camera.main.GetComponent<FlyCam> ().RtsOnly = true;
					Camera.main.GetComponent<FlyCam> ().StaticRtsTeam = playerSettings.PlayerTeam;

				}
				CampaignActive = true;
				LoadArmies ();
				LoadPrefabs ();
				for (int j = 0; j < AllTriggers.Count; j++) {
					if ( AllTriggers [j].OnTeamDeathCount.Enable) {
						// A StartAmount of -1 marks the baseline as unset. The first poll records
						// the team's TotalLost then, so only deaths after that point count.
						AllTriggers [j].OnTeamDeathCount.StartAmount = -1;
					}
					if ( AllTriggers [j].OnTriggerEnter.Enable) {
						// Army-entry triggers register an AiTrigger with the trigger's position,
						// radius and index on the army named by ArmyIndex. Update then compares
						// that trigger's AmountPresent with AmountRequired.
						if ( AllTriggers [j].OnTriggerEnter.ArmyEnter) {
							Army.AiTrigger thisAiTrigger = new Army.AiTrigger ();
							thisAiTrigger.TriggerLocation = AllTriggers [j].TriggerPosition;
							thisAiTrigger.TriggerRadius = AllTriggers [j].OnTriggerEnter.AreaRadius;
							thisAiTrigger.TriggerIndex = j;		
							// The army's AiTriggers list is created on first use.
							if (ArmiesToSpawn [AllTriggers [j].OnTriggerEnter.ArmyIndex].ArmyEdit.AiTriggers == null) {
								ArmiesToSpawn [AllTriggers [j].OnTriggerEnter.ArmyIndex].ArmyEdit.AiTriggers = new List<Army.AiTrigger> ();
							}
							ArmiesToSpawn [AllTriggers [j].OnTriggerEnter.ArmyIndex].ArmyEdit.AiTriggers.Add (thisAiTrigger);

						}
					}
				}
				for (int i = 0; i < ArmiesToSpawn.Count; i++) {
					// Boat settings are copied onto the spawned army when either the spawn entry
					// asks for it or the army already has boatMonopoly. In both cases
					// modifyBoatSpawn is forced on.
					if (ArmiesToSpawn [i].modifyBoatSpawn || ArmiesToSpawn [i].ArmyEdit.boatMonopoly) {
						ArmiesToSpawn [i].ArmyEdit.modifyBoatSpawn = true;
						ArmiesToSpawn [i].ArmyEdit.boatMonopoly = ArmiesToSpawn [i].boatMonopoly;
						ArmiesToSpawn [i].ArmyEdit.boatSpawnAmount = ArmiesToSpawn [i].boatSpawnAmount;
						ArmiesToSpawn [i].ArmyEdit.boatSpawnRate = ArmiesToSpawn [i].boatSpawnRate;

					}
				}
			}
		}
	/// <summary>
	/// Spawns armies and prefabs but not trigger markers.
	/// </summary>
	void LoadAll ()
		{
			Debug.Log ("loading all..");
			LoadArmies ();
			LoadPrefabs ();

		}
	/// <summary>
	/// Fills the stats window. Kills are summed over the player's armies, and "Losses" is Amount
	/// minus Dead for each of those armies. For example, Amount 100 and Dead 30 add 70.
	/// </summary>
	void DoMyWindow (int windowID)
		{
			int kills=0;
			int losses=0;
			for (int i = 0; i < ArmiesToSpawn.Count; i++) {
				if (ArmiesToSpawn [i].ArmyEdit.Team == playerSettings.PlayerTeam) {
					kills += ArmiesToSpawn [i].ArmyEdit.TotalKills;
					losses += ArmiesToSpawn [i].Amount - ArmiesToSpawn [i].ArmyEdit.Dead;
				}
			}
			int hei = 50;

			// Scales text with screen height. At 1080 pixels the font is 21 and each row moves
			// down 43 pixels.
			float globalScale = Screen.height / 1000.0f;
			ThreadManager.ShadowLabel (new Rect(15,hei, 1000, 60), "Kills: " + kills, (int)(20 * globalScale));
			hei += (int)((20 * globalScale)*2);
			ThreadManager.ShadowLabel (new Rect(15,hei, 1000, 60), "Losses: " + losses, (int)(20 * globalScale));
			hei += (int)((20 * globalScale)*2);
			ThreadManager.ShadowLabel (new Rect(15,hei, 1000, 60), "Objectives Completed: " + objectivescomplete + "/" + Objectives.Count, (int)(20 * globalScale));
			hei += (int)((20 * globalScale)*2);
			// Converts seconds to minutes truncated to two decimals. For example, 125 seconds
			// gives 2.0833, then 208, then 2.08.
			float etime = Mathf.FloorToInt(((ElapsedTime/60.0f) * 100))/100.0f;
			ThreadManager.ShadowLabel (new Rect(15,hei, 1000, 60), "Time Played: " + etime + " Minutes", (int)(20 * globalScale));

		}
	// The frame whose first OnGUI call advanced the front prompt.
	int promptFrame = -1;
	void OnGUI ()
		{
			// Trigger countdowns, point counters and waypoints are hidden while a cinematic plays.
			// Stats, prompts and the end text are not.
			if (!Cinematic.IsPlaying) {
				int labelY = 40;
				for (int k = 0; k < AllTriggers.Count; k++) {
					if (Application.isPlaying && AllTriggers [k].OnTimerComplete.Enabled && !AllTriggers [k].TriggerDone && AllTriggers [k].OnTimerComplete.displayCountdown) {

						// Shows whole seconds left as (int)TimeRequired minus (int)Timer. For
						// example, 30 and 12.7 show 18.
						ThreadManager.ShadowLabel (new Rect (Screen.width / 2 - 200, Screen.height / 1.25f, 1000f, 60), AllTriggers [k].OnTimerComplete.TextDisplay + " " + ((int)AllTriggers [k].OnTimerComplete.TimeRequired - (int)AllTriggers [k].OnTimerComplete.Timer), 24);
						ThreadManager.FontAlphaFade = 1.0f;
					}
					// Point counters stack down from y 40 in 30-pixel steps, one for each trigger
					// that displays points.
					if (AllTriggers [k].OnPointsComplete.Enable && AllTriggers [k].OnPointsComplete.DisplayPoints) {
						ThreadManager.ShadowLabel (new Rect (10, labelY, 1000, 60), AllTriggers [k].OnPointsComplete.PointHeader + " " + AllTriggers [k].OnPointsComplete.CurrentPoints, 24);
						ThreadManager.FontAlphaFade = 1.0f;
						labelY += 30;
					}
				}
				// Integer font size for waypoint markers. A 1080-pixel screen gives 27.
				int scale = Screen.height / 40;
				for (int k = 0; k < AllTriggers.Count; k++) {
					if (AllTriggers [k].OnTriggerEnter.ShowScreenWaypoint && currentobjective == AllTriggers [k].ResultOutcome.ObjectiveToAffect) {

						sp = Camera.main.WorldToScreenPoint (AllTriggers [k].TriggerPosition);
						// GUI y runs top-down, so the screen-space y is flipped. Both axes are
						// clamped to 40 pixels inside the screen edges so an off-screen target
						// still shows a marker at the border.
						ThreadManager.ShadowLabel (new Rect (Mathf.Min (Screen.width - 40, Mathf.Max (40, sp.x)), Mathf.Min (Screen.height - 40, Mathf.Max (40, (Screen.height - sp.y))), 50, 50), "V", scale);
					}
				}
			}
			if (ShowStatsWindow && Application.isPlaying) {
				// A centered square window half the screen height on each side.
				int dim = Screen.height/2;
				windowRect = GUI.Window (0, new Rect (Screen.width / 2 - dim / 2, Screen.height / 2 - dim / 2, dim, dim), DoMyWindow, "Stats");
				            
			}
			if (Application.isPlaying) {
				if (ShowSpawningUnitsProgress) {
					if (spwncount > 0) {
						ThreadManager.ShadowLabel (new Rect (Screen.width / 2 - 80, 150, 300, 70), "Spawning.. " + spwncount + "/" + totalspawning, 28);
					}
				}
				if (TextPromps.Count > 0) {

					// Only the front prompt advances, once a frame although OnGUI runs for several
					// events a frame. Prompts play one at a time in queue order, on unscaled time
					// so slow motion does not stretch them.
					bool advance = promptFrame != Time.frameCount;
					promptFrame = Time.frameCount;
					if (advance) {
						TextPromps [0].Timer += Time.unscaledDeltaTime;
					}
					// A prompt stays invisible until its Timer passes Delay.
					if (TextPromps [0].Timer >= TextPromps [0].Delay) {

						if (TextPromps [0].FadeTime > 0) {

							// Fade-out starts FadeTime before the end. With Delay 1, ShowFor 15
							// and FadeTime 0.5, the prompt appears at 1 second, fades in, starts
							// fading at 15.5 and is removed at 16.
							if (TextPromps [0].Timer >= TextPromps [0].ShowFor + TextPromps [0].Delay - TextPromps [0].FadeTime) {
								if (advance) {
									TextPromps [0].Fd -= Time.deltaTime * (1.0f / (TextPromps [0].FadeTime));
								}
								if (TextPromps [0].Fd < 0) {
									TextPromps [0].Fd = 0;
								}
							} else {
								if (advance && TextPromps [0].Fd < 1) {
									TextPromps [0].Fd += Time.deltaTime * (1.0f / (TextPromps [0].FadeTime));
									if (TextPromps [0].Fd > 1) {
										TextPromps [0].Fd = 1;
									}
								}
							}
						} else {
							// With no fade time, the prompt is shown fully opaque at once.
							TextPromps [0].Fd = 1;

						}
						// FontAlphaFade is shared state for ShadowLabel, so it is reset to 1 right
						// after the prompt is drawn.
						ThreadManager.FontAlphaFade = TextPromps [0].Fd;

						Rect sizeThisText = new Rect();
						// Measures the text at the prompt's font size through the layout system.
						sizeThisText = GUILayoutUtility.GetRect(new GUIContent(TextPromps[0].text), new GUIStyle(){fontSize=TextPromps[0].FontSize});
						sizeThisText.height *= 1.15f;
						// Text wider than half the screen is drawn at 55% width with extra rows.
						// On a 1920 screen, a 2000-pixel line gives ceil(2000/960)+1 = 4 times the
						// height.
						if (sizeThisText.width > Screen.width * 0.5f)
						{
							int h = Mathf.CeilToInt(sizeThisText.width / (Screen.width * 0.5f)) + 1;
							sizeThisText.width = Screen.width * 0.55f;
							sizeThisText.height *= h;
						}
						// Centers the prompt horizontally, with its top at height divided by 1.4.
						sizeThisText.position = new Vector2 (Screen.width/2.0f - sizeThisText.width/2.0f, Screen.height / 1.4f);

						ThreadManager.ShadowLabel(sizeThisText, TextPromps [0].text, TextPromps [0].FontSize);
						ThreadManager.FontAlphaFade = 1.0f;
					}
	
					// Timer and Fd are reset before removal because the same TextPromp object from
					// a trigger result is queued again if that trigger fires again.
					if (TextPromps [0].Timer >= (TextPromps [0].ShowFor + TextPromps [0].Delay)) {
						
					
						TextPromps [0].Timer = 0;
						TextPromps [0].Fd = 0;
						TextPromps.RemoveAt (0);
					}

				}
			}
			// Returning here stops DefeatText from being drawn over VictoryText.
			if (victory) {
				ThreadManager.ShadowLabel (new Rect (Screen.width / 2 - 100, Screen.height / 2.6f, 600f, 60f), VictoryText, 40);
				return;
			}
			if (defeat) {
				ThreadManager.ShadowLabel (new Rect (Screen.width / 2 - 100, Screen.height / 2.6f, 600f, 60f), DefeatText, 40);
			}
		}

	/// <summary>
	/// Called when edit mode is switched on. It creates one child marker named "trigger" plus the
	/// index for each trigger and keeps its transform in TriggerEdit, so Update can copy dragged
	/// positions back.
	/// </summary>
	void LoadTriggers ()
		{
			for (int i = 0; i < AllTriggers.Count; i++) {
				GameObject tmpOb = new GameObject ("trigger" + i);
				tmpOb.transform.position = AllTriggers [i].TriggerPosition;
				AllTriggers [i].TriggerEdit = tmpOb.transform;
				TriggerEdit thisEdit = tmpOb.AddComponent<TriggerEdit> ();
				thisEdit.trigger = AllTriggers [i];
				tmpOb.transform.parent = transform;
			}
		}
	void UnloadCampaign ()
		{
			UnLoadArmies ();
			UnLoadTriggers ();
			UnLoadPrefabs ();

		}
	/// <summary>
	/// Destroys each trigger's marker. When the stored reference is missing, it looks for the child
	/// by the same "trigger" plus index name.
	/// </summary>
	void UnLoadTriggers ()
		{
			for (int i = 0; i < AllTriggers.Count; i++) {
				if (AllTriggers [i].TriggerEdit != null) {
					DestroyImmediate (AllTriggers [i].TriggerEdit.gameObject);
				} else {
					Transform t = transform.Find ("trigger" + i.ToString ());
					if (t != null) {
						DestroyImmediate (t.gameObject);
					}
				}
			}
		}
	/// <summary>
	/// Instantiates each prefab as a child of this object at its stored position, rotation and
	/// scale, and keeps the instance in prefabEdit.
	/// </summary>
	void LoadPrefabs ()
		{
			Debug.Log ("LOADING PREFABS");
			for (int i = 0; i < Prefabs.Count; i++) {

				if (Prefabs [i].StreamBundle) {
					Debug.Log ("streamed");
					// The bundle file is expected under StreamingAssets with the same name as the
					// asset it contains.
					AssetBundle TEMPBUNDLE = AssetBundle.LoadFromFile (Application.streamingAssetsPath + "/" + Prefabs [i].PrefabName);
					GameObject tmp = TEMPBUNDLE.LoadAsset<GameObject> (Prefabs [i].PrefabName);
					Prefabs [i].prefabEdit = Instantiate (tmp).transform;
					// Unload(false) frees the bundle but keeps the object just instantiated from
					// it.
					TEMPBUNDLE.Unload (false);
				} else {
					// Resources.Load takes a path relative to a Resources folder and returns null
					// when nothing is found there.
					Prefabs [i].prefabEdit = Instantiate ((Resources.Load (Prefabs [i].PrefabName) as GameObject)).transform;
				}
				Prefabs [i].prefabEdit.parent = transform;
				Prefabs [i].prefabEdit.position = Prefabs [i].Position;
				Prefabs [i].prefabEdit.rotation = Prefabs [i].Rotation;
				Prefabs [i].prefabEdit.localScale = Prefabs [i].Scale;
			}
		}
	/// <summary>
	/// Destroys every prefab instance, which requires each prefabEdit to be set, then frees assets
	/// that nothing references any more.
	/// </summary>
	void UnLoadPrefabs ()
		{
			for (int i = 0; i < Prefabs.Count; i++) {

				DestroyImmediate (Prefabs [i].prefabEdit.gameObject);
			}
			Resources.UnloadUnusedAssets ();
		}

	/// <summary>
	/// Instantiates every army. The main camera moves only to the first army on the player's team.
	/// </summary>
	void LoadArmies ()
		{
			Debug.Log ("LOADING ARMIES");
			bool camDone = true;
			for (int i = 0; i < ArmiesToSpawn.Count; i++) {
				if (ArmiesToSpawn [i].ArmyTospawn.gameObject == null) {
					Debug.Log (Time.frameCount + ": army to spawn [" + i + "] gameobject is null");
				}
				Army NewArmy = (Instantiate (ArmiesToSpawn [i].ArmyTospawn.gameObject, ArmiesToSpawn [i].WorldPosition, Quaternion.identity)).GetComponent<Army> () as Army;
				// Settings and parenting are applied only when WorldPosition is not the origin. An
				// army placed exactly at (0,0,0) keeps its prefab defaults and is not made a child
				// of this object.
				if (ArmiesToSpawn [i].WorldPosition.magnitude > 0) {
					NewArmy.transform.position = ArmiesToSpawn [i].WorldPosition;
					NewArmy.transform.eulerAngles = new Vector3 (0, ArmiesToSpawn [i].Rotation, 0);
					NewArmy.RankShape = ArmiesToSpawn [i].RankShape;
					NewArmy.Spacing = ArmiesToSpawn [i].Spacing;
					NewArmy.ArmyCount = ArmiesToSpawn [i].Amount;
					NewArmy.Team = ArmiesToSpawn [i].Team;
					NewArmy.HoldGuard = false;
					NewArmy.HoldPosition = false;
					NewArmy.WalkAttack = ArmiesToSpawn [i].Walk;
					// A health of 0 or less keeps the prefab's combat and speed stats. Any
					// positive value overrides all of them together.
					if (ArmiesToSpawn [i].health > 0) {

						NewArmy.NoRts = ArmiesToSpawn [i].noRTS;
						NewArmy.MaxHealth = ArmiesToSpawn [i].health;
						NewArmy.Damage = ArmiesToSpawn [i].damage;
						NewArmy.AttackRange = ArmiesToSpawn [i].range;
						NewArmy.AttackSpeed = ArmiesToSpawn [i].attackSpeed;
						NewArmy.AttackBreakTime = ArmiesToSpawn [i].attackWait;
						NewArmy.WalkSpeed = ArmiesToSpawn[i].WalkSpeed;
						NewArmy.JogSpeed = ArmiesToSpawn[i].JogSpeed;
						NewArmy.RunSpeed = ArmiesToSpawn[i].RunSpeed;
					}
					NewArmy.PoolAllInactive = ArmiesToSpawn [i].PoolAll;
					NewArmy.InactiveAddtoRemaining = ArmiesToSpawn [i].PoolAll;
					if (playerSettings.PlayerTeam == NewArmy.Team) {
						if (playerSettings.rtsSettings.EnableMaxAttackAtWill) {
							NewArmy.aiRestrictions.MaxAttackAtWillDistance = playerSettings.rtsSettings.MaxAttackAtWill;
						}
						if (playerSettings.rtsSettings.EnableMaxPathDistance) {
							NewArmy.aiRestrictions.MaxPathDistance = playerSettings.rtsSettings.MaxPathDistance;
						}
					}
					// Orders code: 1 is hold position, 2 is hold guard, and any other value leaves
					// both off. Update writes the same encoding back in edit mode.
					if (ArmiesToSpawn [i].Orders == 1) {
						NewArmy.HoldPosition = true;

					}
					if (ArmiesToSpawn [i].Orders == 2) {
						NewArmy.HoldGuard = true;
					}

					
					NewArmy.transform.parent = transform;
				}
				if (ArmiesToSpawn [i].Team == playerSettings.PlayerTeam && Application.isPlaying) {
					if (camDone) {
						camDone = false;
						Camera.main.transform.position = NewArmy.transform.position;


					}
				}

				// Kept even when no settings were applied, so every index in ArmiesToSpawn has a
				// live Army for triggers and spawners.
				ArmiesToSpawn [i].ArmyEdit = NewArmy;
			}
		}

	void UnLoadArmies ()
		{
			for (int i = 0; i < ArmiesToSpawn.Count; i++) {
				if (ArmiesToSpawn [i].ArmyEdit != null)
					DestroyImmediate (ArmiesToSpawn [i].ArmyEdit.gameObject);
			}
		}
	/// <summary>
	/// Applies every part of a trigger's result in a fixed order. Indices into AllTriggers,
	/// Objectives and ArmiesToSpawn are used unchecked, so an out-of-range index throws and the
	/// parts after it do not run.
	/// </summary>
	void ExecuteTriggerResult (Trigger trigger)
		{
			if (trigger.ResultOutcome.AddPoints.Count > 0) {
				for (int i = 0; i < trigger.ResultOutcome.AddPoints.Count; i++) {
					// Only positive amounts are added to the target trigger's point counter.
					if (trigger.ResultOutcome.AddPoints [i].PointsToAdd > 0) {
						AllTriggers [trigger.ResultOutcome.AddPoints [i].TriggerPointsIndex].OnPointsComplete.CurrentPoints += trigger.ResultOutcome.AddPoints [i].PointsToAdd;
					}
				}
			}
			if (trigger.ResultOutcome.changeTeamDeathCountTrigger.Enabled) {
				// Raises another trigger's required death count by AddDeaths.
				AllTriggers [trigger.ResultOutcome.changeTeamDeathCountTrigger.TriggerIndex].OnTeamDeathCount.DeathAmount += trigger.ResultOutcome.changeTeamDeathCountTrigger.AddDeaths;
			}
			if (trigger.ResultOutcome.MissionFail) {
				Debug.Log ("triggered defeat " + trigger.TriggerName);
				defeat = true;
				// Defeat slows game time to 0.1, and OnGUI then draws DefeatText.
				Time.timeScale = 0.1f;
			}
			if (trigger.ResultOutcome.ObjectivePointsAdd > 0) {
				Objectives [trigger.ResultOutcome.ObjectiveToAffect].CurrentPoints += trigger.ResultOutcome.ObjectivePointsAdd;
			}
			if (trigger.ResultOutcome.StartCinematic != null) {
				trigger.ResultOutcome.StartCinematic.Play = true;
			}
			// For each entry the flags are applied as Enable, then Disable, then LoopReset. If
			// both Disable and LoopReset are set, the trigger ends up enabled, because LoopReset
			// is applied last and also clears TriggerDone.
			for (int i = 0; i < trigger.ResultOutcome.TriggersChange.Count; i++) {
				if (trigger.ResultOutcome.TriggersChange [i].Enable) {
					AllTriggers [trigger.ResultOutcome.TriggersChange [i].TriggerChange].Disabled = false;
				}
				if (trigger.ResultOutcome.TriggersChange [i].Disable) {
					AllTriggers [trigger.ResultOutcome.TriggersChange [i].TriggerChange].Disabled = true;
				}
				if (trigger.ResultOutcome.TriggersChange [i].LoopReset) {
					AllTriggers [trigger.ResultOutcome.TriggersChange [i].TriggerChange].Disabled = false;
					AllTriggers [trigger.ResultOutcome.TriggersChange [i].TriggerChange].TriggerDone = false;
				}
			}
			if (trigger.ResultOutcome.ArmiesOrderChange.Length > 0) {
				for (int i = 0; i < trigger.ResultOutcome.ArmiesOrderChange.Length; i++) {
					// Guard, hold and walk are overwritten with the entry's values, so a false
					// value clears an existing order.
					ArmiesToSpawn [trigger.ResultOutcome.ArmiesOrderChange [i].ArmyToOrder].ArmyEdit.HoldGuard = trigger.ResultOutcome.ArmiesOrderChange [i].Guard;
					ArmiesToSpawn [trigger.ResultOutcome.ArmiesOrderChange [i].ArmyToOrder].ArmyEdit.HoldPosition = trigger.ResultOutcome.ArmiesOrderChange [i].Hold;
					ArmiesToSpawn [trigger.ResultOutcome.ArmiesOrderChange [i].ArmyToOrder].ArmyEdit.WalkAttack = trigger.ResultOutcome.ArmiesOrderChange [i].Walk;
					if (trigger.ResultOutcome.ArmiesOrderChange [i].goToLocation) {
						// The location transform must carry a Target component, which is switched
						// on.
						trigger.ResultOutcome.ArmiesOrderChange [i].location.GetComponent<Target>().enabled = true;
					}
				}
			}
			if (trigger.ResultOutcome.SpawnUnits.Count > 0) {
				
				for (int i = 0; i < trigger.ResultOutcome.SpawnUnits.Count; i++) {
					// The same SpawnAi objects can be queued again later, so the per-run count is
					// reset. The total adds their SpawnAmount to the progress label.
					trigger.ResultOutcome.SpawnUnits[i].SpawningCount = 0;
					totalspawning += trigger.ResultOutcome.SpawnUnits [i].SpawnAmount;
					CurrentSpawners.Add (trigger.ResultOutcome.SpawnUnits [i]);
				}
			}
			if (trigger.ResultOutcome.SpawnObjects.Length > 0) {
				
				for (int i = 0; i < trigger.ResultOutcome.SpawnObjects.Length; i++) {
					GameObject tmp = Instantiate ((Resources.Load (trigger.ResultOutcome.SpawnObjects [i].PrefabName) as GameObject)) as GameObject;

					if (trigger.ResultOutcome.SpawnObjects [i].Positions.Count > 0) {
						// Picks a random stored position. Min covers Random.value returning 1.0;
						// with 3 positions that gives index 3, which is clamped to 2. Rotations is
						// read at the same index.
						int selected = Mathf.Min (trigger.ResultOutcome.SpawnObjects [i].Positions.Count - 1, (int)(UnityEngine.Random.value * trigger.ResultOutcome.SpawnObjects [i].Positions.Count));
						tmp.transform.position = trigger.ResultOutcome.SpawnObjects [i].Positions [selected];
						tmp.transform.rotation = trigger.ResultOutcome.SpawnObjects [i].Rotations [selected];
					} else {
						tmp.transform.position = trigger.ResultOutcome.SpawnObjects [i].Position;
						tmp.transform.rotation = trigger.ResultOutcome.SpawnObjects [i].Rotation;
					}				
				}
			}
			if (trigger.ResultOutcome.ToggleEnabled.Length > 0) {
				for (int i = 0; i < trigger.ResultOutcome.ToggleEnabled.Length; i++) {
					// The toggle reads activeInHierarchy, so an object under an inactive parent is
					// set active rather than inactive.
					trigger.ResultOutcome.ToggleEnabled [i].SetActive (!trigger.ResultOutcome.ToggleEnabled [i].activeInHierarchy);
				}
			}
			if (trigger.ResultOutcome.SpawnProjectiles.Length > 0) {
				foreach (ProjectileSpawner ps in trigger.ResultOutcome.SpawnProjectiles) {
					ps.projectile.FireProjectileCpu (ps.startPosition, ps.startDirection, ps.damage, ps.projectile.ProjectileSpeed, 100, 1, 1, ps.team);
				}
			}
			if (trigger.ResultOutcome.SpawnAirstrikes.Length > 0) {
				foreach (CinematicProjectile cp in trigger.ResultOutcome.SpawnAirstrikes) {
					for(int i=0;i<cp.count;i++)
					{
						// Shot i is placed i·spacing ahead, (i mod columns)·width to the right,
						// and i·timing·speed higher. With spacing 10, columns 2, width 5, timing
						// 0.5 and speed 40, shot 3 is 30 ahead, 5 right and 60 up.
						Vector3 pos = cp.transform.position + cp.transform.forward*i*cp.spacing+ cp.transform.right*(i%cp.columns)*cp.width + cp.transform.up*i*cp.timing*cp.projectile.ProjectileSpeed;
						// Each shot is fired straight down along the negative up axis, so the
						// extra height delays its arrival by about timing seconds per step.
						cp.projectile.FireProjectileCpu (pos, -cp.transform.up, cp.damage, cp.projectile.ProjectileSpeed, 100, 1, 1, cp.team);
					}
				}
			}
			// Appends SpawnsToAdd to the target trigger's spawners. Then, for each AddToUnitTypes
			// entry (x = army index, y = count), it adds the count to the first spawner in list
			// order whose Armies contains x.
			if (trigger.ResultOutcome.AddNewUnitsToSpawner.Enabled) {
				Debug.Log ("added new spawn to trigger");
				int countspwn = 0;
				for (int i = 0; i < trigger.ResultOutcome.AddNewUnitsToSpawner.SpawnsToAdd.Count; i++) {
					AllTriggers [trigger.ResultOutcome.AddNewUnitsToSpawner.TriggerIndex].ResultOutcome.SpawnUnits.Add (trigger.ResultOutcome.AddNewUnitsToSpawner.SpawnsToAdd [i]);
				}
				bool doneThis=false;
				for (int j = 0; j < trigger.ResultOutcome.AddNewUnitsToSpawner.AddToUnitTypes.Count; j++) {
					// doneThis limits each entry to one spawner. Spawners appended just above can
					// match as well.
					doneThis = false;
					for (int i = 0; i < AllTriggers [trigger.ResultOutcome.AddNewUnitsToSpawner.TriggerIndex].ResultOutcome.SpawnUnits.Count; i++) {
						for(int p=0;p<AllTriggers [trigger.ResultOutcome.AddNewUnitsToSpawner.TriggerIndex].ResultOutcome.SpawnUnits[i].Armies.Count;p++)
						{
							if(!doneThis && (int)trigger.ResultOutcome.AddNewUnitsToSpawner.AddToUnitTypes[j].x==AllTriggers [trigger.ResultOutcome.AddNewUnitsToSpawner.TriggerIndex].ResultOutcome.SpawnUnits [i].Armies[p])
							{
								AllTriggers [trigger.ResultOutcome.AddNewUnitsToSpawner.TriggerIndex].ResultOutcome.SpawnUnits [i].SpawnAmount += (int)trigger.ResultOutcome.AddNewUnitsToSpawner.AddToUnitTypes [j].y;
								countspwn+=(int)trigger.ResultOutcome.AddNewUnitsToSpawner.AddToUnitTypes [j].y;
								doneThis=true;
							}
								
						}
					}
				}
				Debug.Log ("---------------------Added to spawners: " + countspwn);
				// Raises the death-count trigger's target by the units actually added, so it still
				// waits for the extra units to die.
				if (trigger.ResultOutcome.AddNewUnitsToSpawner.AddRequiredDeathCountFromUnitTypes) {
					AllTriggers [trigger.ResultOutcome.AddNewUnitsToSpawner.TriggerDeathPoints].OnTeamDeathCount.DeathAmount += countspwn;
				}
			}
			// A prompt is queued only when it has a positive ShowFor and non-empty text.
			if (trigger.ResultOutcome.TextPrompt.ShowFor > 0 && trigger.ResultOutcome.TextPrompt.text != "") {
				TextPromps.Add (trigger.ResultOutcome.TextPrompt);
			}
			CheckObjectives = true;
			// Non-looping triggers are marked done here, which removes them from polling.
			if (!RestartLoopTrigger) {
				trigger.TriggerDone = true;
			}
		}

	/// <summary>
	/// Compares by reference against each stored instance.
	/// </summary>
	bool PrefabExists (Transform pref)
		{
			for (int i = 0; i < Prefabs.Count; i++) {
				if (Prefabs [i].prefabEdit == pref) {
					return true;
				}
			}
			return false;
		}
	bool ArmyExists (Army army)
		{
			for (int i = 0; i < ArmiesToSpawn.Count; i++) {
				if (army == ArmiesToSpawn [i].ArmyEdit) {
					return true;
				}
			}
			return false;
		}

	[Serializable]
	private class SerializableFieldsContainer
	{
		public List<SerializableField> fields;
	}
	[Serializable]
	public class SerializableField
	{
		public string fieldName;
		public string fieldValue;
		public string fieldType;
	}
	/// <summary>
	/// Records every public instance field as name, ToString text and type name. Each value must be
	/// non-null, because ToString is called on it directly.
	/// </summary>
	public string Serialize ()
		{

			List<SerializableField> serializableFields = new List<SerializableField> ();
			System.Reflection.FieldInfo[] fieldInfos = typeof(CampaignLevel).GetFields (System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

			foreach (System.Reflection.FieldInfo field in fieldInfos) {
				string type = field.ToString ();
				// FieldInfo.ToString gives "TypeName FieldName", so the text before the first
				// space is the type.
				type = type.Split (" " [0]) [0];
				serializableFields.Add (new SerializableField
					{
						fieldName = field.Name,
						fieldValue = field.GetValue (this).ToString (),
						fieldType = type
					});
				// A CampaignFull value is stored as the instance id of its GameObject.
				if (field.GetValue (this).GetType () == typeof(CampaignFull)) {
					GameObject fieldObject = ((CampaignFull)field.GetValue (this)).gameObject;
					Debug.Log ("foudn game object");
					serializableFields [serializableFields.Count - 1].fieldValue = fieldObject.GetInstanceID ().ToString ();
				}
			}

			SerializableFieldsContainer container = new SerializableFieldsContainer { fields = serializableFields };

			return JsonUtility.ToJson (container);
		}

	/// <summary>
	/// Writes stored values back onto public fields with the same name. Names that no longer match
	/// a field are skipped.
	/// </summary>
	public void Deserialize (string json)
		{
			SerializableFieldsContainer container = JsonUtility.FromJson<SerializableFieldsContainer> (json);
			if (container == null || container.fields == null) {
				Debug.LogWarning ("Deserialization failed: JSON is invalid or null.");
				return;
			}
			Debug.Log ("fields: " + container.fields.Count);
			foreach (SerializableField serializableField in container.fields) {
				System.Reflection.FieldInfo field = typeof(CampaignLevel).GetField (serializableField.fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
				object value = (object)serializableField.fieldValue;

				// Only simple types are read back. Lists, classes, vectors and references were
				// stored as their ToString text or an instance id, so those fields keep their value.
				if (field != null && serializableField != null && IsSimpleType (field.FieldType)) {


					Debug.Log ("setting " + value + " type is " + field.FieldType);
					if (field.FieldType != typeof(string)) {
						// Parses the stored text into the field's type. For example, "True"
						// becomes a bool and "3" becomes an int.
						value = Convert.ChangeType (serializableField.fieldValue, field.FieldType, System.Globalization.CultureInfo.InvariantCulture);
					}
					field.SetValue (this, value);
				}



			}
		}
	/// <summary>
	/// Primitives such as bool, int and float count as simple, along with string and decimal. Enums
	/// and structs do not.
	/// </summary>
	bool IsSimpleType (Type type)
		{
			return
				type.IsPrimitive
			|| type.Equals (typeof(string))
			|| type.Equals (typeof(decimal));
		}

	/// <summary>
	/// Calls the generic JsonUtility.FromJson&lt;T&gt; through reflection, with T chosen at run
	/// time.
	/// </summary>
	object DeserializeJson (string json, Type type)
		{
			return typeof(JsonUtility).GetMethod ("FromJson", new Type[] { typeof(string) }).MakeGenericMethod (type).Invoke (null, new[]{ json });
		}
	/// <summary>
	/// Per frame, in order: file and test buttons, unit spawning, edit-mode load or unload, then in
	/// play mode timers, trigger polling, objectives and victory, then the stats window and
	/// edit-mode syncing.
	/// </summary>
	void Update ()
		{
			if (SaveToModFile) {
				SaveToModFile = false;
				string settingsJson = JsonUtility.ToJson (playerSettings);
				Debug.Log (settingsJson);
				// The file goes directly under Application.dataPath, named after ModName.
				File.WriteAllText (Application.dataPath + "/" + ModName + ".txt", settingsJson);
			}

			if (LoadModFile) {
				LoadModFile = false;
				string json;
				using (StreamReader reader = new StreamReader (Application.dataPath + "/" + ModName + ".txt")) {
					// Only the first line is read. That holds the whole object because ToJson
					// writes a single line when pretty printing is off.
					json = reader.ReadLine ();
				}
				Debug.Log ("json is " + json);
				Debug.Log ("Type is: " + JsonUtility.FromJson<PlayerSettings> (json));
				playerSettings = JsonUtility.FromJson<PlayerSettings> (json);

			}
			if (CurrentSpawners.Count <= 0) {
				totalspawning = 0;
				spwncount = 0;
			}
			// Each spawner adds one unit every SpawnRate seconds, at a randomly chosen location.
			for (int i = 0; i < CurrentSpawners.Count; i++) {
				CurrentSpawners [i].timer += Time.deltaTime;
				if (CurrentSpawners [i].timer > CurrentSpawners [i].SpawnRate) {
					int roc = (int)((float)UnityEngine.Random.value * CurrentSpawners [i].SpawnLocations.Count);
					Vector3[] temp = new Vector3[1];
					temp [0] = CurrentSpawners [i].SpawnLocations [roc].position;
					// CurrentArmy indexes the spawner's Armies list, and that value indexes
					// ArmiesToSpawn. Both must be in range, and ArmyEdit must already exist from
					// LoadArmies. Each unit comes from the next listed army in turn.
					ArmiesToSpawn [CurrentSpawners [i].Armies [CurrentSpawners [i].CurrentArmy]].ArmyEdit.SpawnInactive (temp, frw, 1, Vector3.zero);
					// Cycles through the listed armies. With Armies [4, 7], units come from army
					// 4, then 7, then 4 again.
					CurrentSpawners [i].CurrentArmy = (CurrentSpawners [i].CurrentArmy + 1) % CurrentSpawners [i].Armies.Count;
					CurrentSpawners [i].SpawningCount++;
					CurrentSpawners [i].timer = 0;
					CurrentSpawners [i].Spawned++;
					spwncount++;
					// After SpawnAmount units the spawner leaves the queue, with Spawned reset so
					// it can be queued again.
					if (CurrentSpawners [i].Spawned >= CurrentSpawners [i].SpawnAmount) {
						CurrentSpawners [i].Spawned = 0;
						CurrentSpawners.RemoveAt (i);
					}
				}

			}
			if (TestDelete) {
				TestDelete = false;
				SaveCompleted (0);
			}
			if (TestSave) {
				TestSave = false;
				SaveCompleted (1);
			}
			streamedPrefabs = Prefabs;
			// Only in the editor, and only when the toggle has changed since the last frame.
			if (Application.isPlaying == false && LastEdit != EditCampaign) {
				LastEdit = EditCampaign;
				if (EditCampaign == true) {
					LoadArmies ();
					LoadTriggers ();
					LoadPrefabs ();

				} else {
					UnloadCampaign ();
				}
			}
			if (Application.isPlaying) {
				if (!victory) {
					ElapsedTime += Time.unscaledDeltaTime;
				}
				if (!Cinematic.IsPlaying && ShowLinearObjectiveInstructions) {
					objectivetimer += Time.deltaTime;
					// After queuing, the timer is parked at -9999 so the prompt is not repeated.
					if (objectivetimer >= 4 && currentobjective < Objectives.Count) {
						objectivetimer = -9999.0f;
						TextPromp insTx = new TextPromp ();
						insTx.FontSize = 28;
						if (currentobjective == 0) {
							insTx.text = "Objective: " + Objectives [currentobjective].ObjectiveName;

						} else {
							insTx.text = "Next Objective: " + Objectives [currentobjective].ObjectiveName;
						}
						insTx.Delay = 1.0f;

						insTx.ShowFor = 15.0f;
						insTx.FadeTime = 0.5f;
						TextPromps.Add (insTx);
					}
				}
				Vector3 PlayerPosition = new Vector3 ();
				// One-time avatar setup. It requires a ThirdPersoncam on the main camera, and, for
				// first-person only, a GameObject named "Player" with ExamplePlayer.
				if (TCOUTNER == 0 && playerSettings.PlayerAvatarOnly) {
					ThirdPersoncam cm = Camera.main.GetComponent<ThirdPersoncam> ();
					cm.EnablePerminentPosses = true;
					cm.PerminentArmyPosses = ArmiesToSpawn [playerSettings.PlayerAvatarSettings.Army].ArmyEdit;
					cm.AiIdPerminent = playerSettings.PlayerAvatarSettings.Index;
					if (playerSettings.PlayerAvatarSettings.FirstPersonOnly) {
						GameObject.Find ("Player").GetComponent<ExamplePlayer> ().lockedFPCam = true;
					}
				}
				TCOUTNER++;
				// Polling starts on the 26th play-mode Update. The static trigger list is
				// republished each frame from then on.
				if (TCOUTNER > 25) {
					allTriggers = AllTriggers;
					for (int i = 0; i < AllTriggers.Count; i++) {
						// Cleared for each trigger, so only a loop flag read for that trigger can
						// keep it armed.
						RestartLoopTrigger = false;
						if (!AllTriggers [i].TriggerDone && !AllTriggers [i].Disabled) {
							if (AllTriggers [i].OnTeamDeathCount.Enable) {

								if (AllTriggers [i].OnTeamDeathCount.StartAmount < 0) {
									AllTriggers [i].OnTeamDeathCount.StartAmount = ThreadManager.Teams.Find (t => t.TeamNumber == AllTriggers [i].OnTeamDeathCount.TeamNumber).TotalLost;
								}
								// Deaths since the baseline. For example, TotalLost 130 and
								// StartAmount 100 give 30, which fires a trigger with DeathAmount
								// 30.
								AllTriggers [i].OnTeamDeathCount.CurrentDeaths = (ThreadManager.Teams.Find (t => t.TeamNumber == AllTriggers [i].OnTeamDeathCount.TeamNumber).TotalLost - AllTriggers [i].OnTeamDeathCount.StartAmount);


								if (AllTriggers [i].OnTeamDeathCount.CurrentDeaths >= AllTriggers [i].OnTeamDeathCount.DeathAmount) {

									// For a looping count, the baseline moves to the current
									// total, so the next firing needs another DeathAmount deaths.
									if(AllTriggers [i].OnTeamDeathCount.LoopRestartCount)
									{
										RestartLoopTrigger=AllTriggers [i].OnTeamDeathCount.LoopRestartCount;
									
										AllTriggers [i].OnTeamDeathCount.StartAmount=ThreadManager.Teams.Find (t => t.TeamNumber == AllTriggers [i].OnTeamDeathCount.TeamNumber).TotalLost;
									}
									Debug.Log ("All zombies dead! ");
									ExecuteTriggerResult (AllTriggers [i]);	
								
								}

							}
							if (AllTriggers [i].OnTeamWon.Enable) {

								// Fires when the battle is over and the winning team is this
								// trigger's team.
								if (ThreadManager.winningteam >= 0 && ThreadManager.BattleOver) {
									if (AllTriggers [i].OnTeamWon.TeamNumber == ThreadManager.winningteam) {
										ExecuteTriggerResult (AllTriggers [i]);	

									}
								}

							}
							if (AllTriggers [i].OnPointsComplete.Enable) {
								// With UseOtherPoints, another trigger's counter is tested against
								// this trigger's RequiredPoints.
								if (AllTriggers [i].OnPointsComplete.UseOtherPoints) {
									if (AllTriggers [AllTriggers [i].OnPointsComplete.OtherTriggerIndex].OnPointsComplete.CurrentPoints >= AllTriggers [i].OnPointsComplete.RequiredPoints) {
										ExecuteTriggerResult (AllTriggers [i]);	
									}
								} else {
									if (AllTriggers [i].OnPointsComplete.CurrentPoints >= AllTriggers [i].OnPointsComplete.RequiredPoints) {
										ExecuteTriggerResult (AllTriggers [i]);	
									}
								}



							}
							if (AllTriggers [i].OnArmyLoss.Enable) {

								// Fires when the army's Dead value is at or below
								// RemainUnitRequirment.
								if (ArmiesToSpawn [AllTriggers [i].OnArmyLoss.ArmyIndex].ArmyEdit.Dead <= AllTriggers [i].OnArmyLoss.RemainUnitRequirment) {
									Debug.Log ("Army dead trigger " + ArmiesToSpawn [AllTriggers [i].OnArmyLoss.ArmyIndex].ArmyEdit.name + " Remaining: " + ArmiesToSpawn [AllTriggers [i].OnArmyLoss.ArmyIndex].ArmyEdit.Dead);

									ExecuteTriggerResult (AllTriggers [i]);	
								}


							}

							if (AllTriggers [i].OnPlayerCharacterDeath.Enable) {
								if (ThirdPersoncam.ControledAi.Health <= 0) {
									ExecuteTriggerResult (AllTriggers [i]);	
								}
							}
							if (AllTriggers [i].OnTimerComplete.Enabled) {
								// The timer counts only once TimerStarted is true. This class
								// never sets that flag.
								if (AllTriggers [i].OnTimerComplete.TimerStarted) {

									if (!(AllTriggers [i].OnTimerComplete.PauseDuringCinematic && Cinematic.IsPlaying)) {
										AllTriggers [i].OnTimerComplete.Timer += Time.deltaTime;
										if (AllTriggers [i].OnTimerComplete.SkipButtonTEnabled) {
											// Pressing T jumps the timer past any target, so it
											// completes this frame.
											if (Input.GetKeyUp (KeyCode.T)) {
												AllTriggers [i].OnTimerComplete.Timer = 9999999;
											}
										}
										if (AllTriggers [i].OnTimerComplete.Timer >= AllTriggers [i].OnTimerComplete.TimeRequired) {
											// The timer goes back to 0, so a looping timer counts
											// again from zero. A non-looping one is marked done by
											// the result.
											RestartLoopTrigger = AllTriggers [i].OnTimerComplete.LoopTimeTrigger;
											AllTriggers [i].OnTimerComplete.Timer = 0;
											ExecuteTriggerResult (AllTriggers [i]);	
										}

									}
								}
							}
							if (AllTriggers [i].OnTriggerEnter.Enable) {
								// The default position is far away, so a trigger with neither
								// source selected cannot match on distance.
								PlayerPosition = Vector3.one * -99999f;
								if (AllTriggers [i].OnTriggerEnter.PlayerControlledUnit) {
									PlayerPosition.x = ThirdPersoncam.ControledAi.Position.x;
									// The controlled unit's 2D Position maps x to world x and y to
									// world z, and Height supplies world y.
									PlayerPosition.z = ThirdPersoncam.ControledAi.Position.y;
									PlayerPosition.y = ThirdPersoncam.ControledAi.Height;
									Debug.Log ("player pos is " + PlayerPosition);
								} else if (AllTriggers [i].OnTriggerEnter.Camera) {
									PlayerPosition = Camera.main.transform.position;
								}
								if (Vector3.Distance (PlayerPosition, AllTriggers [i].TriggerPosition) < AllTriggers [i].OnTriggerEnter.AreaRadius) {
									ExecuteTriggerResult (AllTriggers [i]);	
								}
								if (AllTriggers [i].OnTriggerEnter.ArmyEnter) {
									if (AllTriggers [i].OnTriggerEnter.AmountPresent >= AllTriggers [i].OnTriggerEnter.AmountRequired) {
										ExecuteTriggerResult (AllTriggers [i]);	
									}
								}


							}
						}
					}
				}


				// Objectives are counted from scratch each frame, and newly completed ones queue a
				// completion prompt once.
				objectivescomplete = 0;
				for (int i = 0; i < Objectives.Count; i++) {
					if (Objectives [i].CurrentPoints >= Objectives [i].ObjectivePointsRequired) {
						if (!Objectives [i].IsComplete) {
							// The timer is reset only when more objectives follow, so no "Next
							// Objective" prompt appears after the last one.
							if (i < Objectives.Count - 1) {
								objectivetimer = 0;
							}
							TextPromp cmpeTm = new TextPromp ();
							// The current objective moves to the one after the highest-indexed
							// objective just completed. It can equal Objectives.Count after the
							// last one.
							currentobjective = i + 1;
							cmpeTm.text = "Objective Complete: " + Objectives [i].ObjectiveName;
							cmpeTm.FontSize = 28;
							cmpeTm.FadeTime = 0.5f;
							cmpeTm.Delay = 0.4f;
							cmpeTm.ShowFor = 15.0f;
							TextPromps.Add (cmpeTm);
						}
						// Completion is latched, so later point changes cannot undo it.
						Objectives [i].IsComplete = true;
					}
					if (Objectives [i].IsComplete) {
						objectivescomplete++;
					}
				}
				// An empty Objectives list meets this at once, since 0 >= 0. The level unlock is
				// saved only on the first frame of victory.
				if (objectivescomplete >= Objectives.Count) {

					if (!victory) {
						SaveCompleted (1);
					}
					victory = true;
				}
			}
			// Recomputed every frame, so the window shows only while the victory condition below
			// holds.
			ShowStatsWindow = false;
			if (victory) {
				if (playerSettings.ShowEndStatsScreen) {
					statstimer += Time.unscaledDeltaTime;
					// The window opens 4 unscaled seconds after victory, and game time is slowed
					// to 0.1.
					if (statstimer >= 4) {
						Time.timeScale = 0.1f;
						ShowStatsWindow = true;
					}
				}
			}
			// While editing, dragged scene objects are copied back into the serialized data every
			// frame.
			if (EditCampaign == true) {
				for (int i = 0; i < AllTriggers.Count; i++) {
					if (AllTriggers [i].TriggerEdit != null) {
						AllTriggers [i].GenericTrigger = AllTriggers [i].OnPlayerCharacterDeath;
						AllTriggers [i].TriggerPosition = AllTriggers [i].TriggerEdit.position;
					}
					for (int j = 0; j < AllTriggers [i].ResultOutcome.SpawnObjects.Length; j++) {
						if (AllTriggers [i].ResultOutcome.SpawnObjects [j].CopyTransform != null) {
							AllTriggers [i].ResultOutcome.SpawnObjects [j].Position = AllTriggers [i].ResultOutcome.SpawnObjects [j].CopyTransform.position;
							AllTriggers [i].ResultOutcome.SpawnObjects [j].Rotation = AllTriggers [i].ResultOutcome.SpawnObjects [j].CopyTransform.rotation;
						}
						// Positions and Rotations are rebuilt together from TransArray, so the
						// random pick in ExecuteTriggerResult reads matching entries.
						AllTriggers [i].ResultOutcome.SpawnObjects [j].Positions.Clear ();
						AllTriggers [i].ResultOutcome.SpawnObjects [j].Rotations.Clear ();
						for (int p = 0; p < AllTriggers [i].ResultOutcome.SpawnObjects [j].TransArray.Count; p++) {
							AllTriggers [i].ResultOutcome.SpawnObjects [j].Positions.Add (AllTriggers [i].ResultOutcome.SpawnObjects [j].TransArray [p].position);
							AllTriggers [i].ResultOutcome.SpawnObjects [j].Rotations.Add (AllTriggers [i].ResultOutcome.SpawnObjects [j].TransArray [p].rotation);
						}
					}
				}
				for (int i = 0; i < Prefabs.Count; i++) {
					if (Prefabs [i].prefabEdit != null) {
						Prefabs [i].Position = Prefabs [i].prefabEdit.position;
						Prefabs [i].Rotation = Prefabs [i].prefabEdit.rotation;
						Prefabs [i].Scale = Prefabs [i].prefabEdit.localScale;
					} else {
						// A prefab whose instance was deleted in the scene is dropped from the
						// list.
						Prefabs.RemoveAt (i);
					}
				}
				for (int i = 0; i < ArmiesToSpawn.Count; i++) {

					if (ArmiesToSpawn [i].ArmyEdit != null) { 
						ArmiesToSpawn [i].Amount = ArmiesToSpawn [i].ArmyEdit.ArmyCount;
						ArmiesToSpawn [i].WorldPosition = ArmiesToSpawn [i].ArmyEdit.transform.position;
						ArmiesToSpawn [i].Rotation = ArmiesToSpawn [i].ArmyEdit.transform.eulerAngles.y;
						ArmiesToSpawn [i].RankShape = ArmiesToSpawn [i].ArmyEdit.RankShape;
						ArmiesToSpawn [i].PoolAll = ArmiesToSpawn [i].ArmyEdit.PoolAllInactive;
						ArmiesToSpawn [i].noRTS = ArmiesToSpawn [i].ArmyEdit.NoRts;
						ArmiesToSpawn [i].health = ArmiesToSpawn [i].ArmyEdit.MaxHealth;
						ArmiesToSpawn [i].damage = ArmiesToSpawn [i].ArmyEdit.Damage;
						ArmiesToSpawn [i].range = ArmiesToSpawn [i].ArmyEdit.AttackRange;
						ArmiesToSpawn [i].attackSpeed = ArmiesToSpawn [i].ArmyEdit.AttackSpeed;
						ArmiesToSpawn [i].attackWait = ArmiesToSpawn [i].ArmyEdit.AttackBreakTime;
						ArmiesToSpawn[i].WalkSpeed=ArmiesToSpawn[i].ArmyEdit.WalkSpeed;
						ArmiesToSpawn[i].JogSpeed=ArmiesToSpawn[i].ArmyEdit.JogSpeed;
						ArmiesToSpawn[i].RunSpeed=ArmiesToSpawn[i].ArmyEdit.RunSpeed;
						ArmiesToSpawn [i].Team = ArmiesToSpawn [i].ArmyEdit.Team;
						ArmiesToSpawn [i].Spacing = ArmiesToSpawn [i].ArmyEdit.Spacing;
						// HoldGuard is checked first, so an army with both flags is stored as 2.
						ArmiesToSpawn [i].Orders = 0;
						if (ArmiesToSpawn [i].ArmyEdit.HoldGuard) {
							ArmiesToSpawn [i].Orders = 2;
						} else if (ArmiesToSpawn [i].ArmyEdit.HoldPosition) {
							ArmiesToSpawn [i].Orders = 1;
						}
						ArmiesToSpawn [i].Walk = ArmiesToSpawn [i].ArmyEdit.WalkAttack;
					} else {
						// An army whose instance was deleted in the scene is dropped from the
						// list.
						ArmiesToSpawn.RemoveAt (i);
					}					
				}
			}
		}

	/// <summary>
	/// Strips Unity's numbered or clone suffix. "Tower (2)" splits into "Tower " and "2)" and
	/// becomes "Tower". "Tower(Clone)" becomes "Tower". A name without "(" is returned unchanged
	/// with a warning.
	/// </summary>
	string GetName (string name)
		{
			string[] split = name.Split (new char[]{ '(' });
			if (split.Length < 2) {
				Debug.LogWarning (string.Format ("Warning during GetName: Couldn't split: {0}", name));
				return name;
			}
			bool first = true;
			string oldName = name;
			name = "";
			int result = 0;
			for (int i = 1; i < split.Length; i++) {
				if (Int32.TryParse (split [i] [0].ToString (), out result)) {
					if ((split [i - 1] [split [i - 1].Length - 1]).ToString () == " ") {
						if (first)
							name += split [i - 1].Substring (0, split [i - 1].Length - 1);
						
					} else {
						Debug.Log (string.Format ("!!!!!!!!!!!!!!! This should never happen, name = {0}, i = {1}, split[i - 1] = {2}, split[i] = {3}",
							oldName, i, split [i - 1], split [i]));
						if (first)
							name += split [i - 1];
					}
				} else if (split [i].Contains ("Clone")) {
					if (first) {
						name += split [i - 1];
					}


				} else {
					Debug.Log (string.Format ("@@@@@@@@@@ This also shouldn't happen, there must be a '(' in the name...? name = {0}, i = {1}, split[i - 1] = {2}, split[i] = {3}",
						oldName, i, split [i - 1], split [i]));
					if (first) {
						name += split [i - 1];
					}
					// Text after a "(" that is neither a digit nor "Clone" is kept, with its
					// parenthesis put back.
					name += "(" + split [i];
				}
				first = false;
			}
			return name;
		}

	/// <summary>
	/// Stores val under the campaign name plus "levelunlocked " plus the level number. Victory and
	/// TestSave pass 1, and TestDelete passes 0.
	/// </summary>
	void SaveCompleted (int val)
		{
			PlayerPrefs.SetInt (ParentCampaign.CampaignName + "levelunlocked " + MyLevel, val);
		}
	string GetTriggerName (Trigger trigger)
		{
			string result = "Trigger";
			return result;
		}

	/// <summary>
	/// Draws the custom grid as a wire box 2000 units tall, centered on GridCorner plus half the
	/// size in x and z.
	/// </summary>
	void OnDrawGizmos ()
		{
			if (playerSettings.gridSettings.UseCustomGrid && playerSettings.gridSettings.ShowGridBox) {
				Vector3 p = (playerSettings.gridSettings.GridCorner + new Vector3(playerSettings.gridSettings.GridSize/2,0,playerSettings.gridSettings.GridSize/2));
				Vector3 s = (new Vector3 (playerSettings.gridSettings.GridSize, 2000, playerSettings.gridSettings.GridSize));

				Gizmos.DrawWireCube (p, s);
			}
		}

	/// <summary>
	/// An objective completes once CurrentPoints reaches ObjectivePointsRequired. Trigger results
	/// add the points.
	/// </summary>
	[System.Serializable]
	public class Objective
	{
		public string ObjectiveName;
		public int CurrentPoints;
		public int ObjectivePointsRequired = 1;
		public bool IsComplete;
	}
	/// <summary>
	/// A trigger is polled only while both Disabled and TriggerDone are false. TriggerPosition is
	/// set from its edit marker while editing.
	/// </summary>
	[System.Serializable]
	public class Trigger
	{
		public string TriggerName = "Trigger";
		public bool Disabled;
		public OnTeamWon OnTeamWon;
		public OnArmyDeath OnArmyLoss;
		public OnTeamDeathCount OnTeamDeathCount;
		public PlayerDie OnPlayerCharacterDeath;
		public ObjectEnter OnTriggerEnter;
		public OnTimer OnTimerComplete;
		public OnPointsComplete OnPointsComplete;
		[HideInInspector]
		public Transform TriggerEdit;
		[HideInInspector]
		public Vector3 TriggerPosition;
		public bool TriggerDone;
		public TriggerResult ResultOutcome;
		public object GenericTrigger;
	}
	/// <summary>
	/// ObjectiveToAffect selects both the objective that receives ObjectivePointsAdd and which
	/// objective this trigger's waypoint belongs to.
	/// </summary>
	[System.Serializable]
	public class TriggerResult
	{
		public int ObjectiveToAffect;
		public bool MissionFail;
		public Cinematic StartCinematic;
		/// <summary>
		/// With the default of 1, one firing completes an objective that keeps its default
		/// requirement of 1.
		/// </summary>
		public int ObjectivePointsAdd = 1;
		public OrderArmy[] ArmiesOrderChange;
		public SpawnObject[] SpawnObjects;
		[Tooltip("This will set enabled things to disabled and vice versa")]
		public GameObject[] ToggleEnabled;
		public List<AddPoints> AddPoints;
		public List<TriggerDisable> TriggersChange;
		public List<SpawnAi> SpawnUnits;
		public ChangeTeamDeathCountTrigger changeTeamDeathCountTrigger;
		public AddToUnitSpawn AddNewUnitsToSpawner;
		public TextPromp TextPrompt;
		public ProjectileSpawner[] SpawnProjectiles;
		public CinematicProjectile[] SpawnAirstrikes;
	}
	[System.Serializable]
	public class ProjectileSpawner
	{
		public ProjectileSettings projectile;
		public int team;
		public int damage;
		public Transform startData;
		public bool copyStart;
		public Vector3 startPosition;
		public Vector3 startDirection;

	}
	/// <summary>
	/// Delay and ShowFor are measured from the moment the prompt reaches the front of the queue.
	/// Timer and Fd are runtime state cleared when it is removed.
	/// </summary>
	[System.Serializable]
	public class TextPromp
	{
		public string text;
		public int FontSize = 24;
		public float Delay;
		/// <summary>
		/// Prompts with ShowFor of 0 or less are not queued by trigger results.
		/// </summary>
		public float ShowFor = 2.0f;
		public float FadeTime;
		[HideInInspector]
		public float Timer;
		public bool ListedItem;
		[HideInInspector]
		public float Fd;

	}
	/// <summary>
	/// Adds PointsToAdd to the OnPointsComplete counter of the trigger at TriggerPointsIndex.
	/// </summary>
	[System.Serializable]
	public class AddPoints
	{
		public int PointsToAdd;
		public int TriggerPointsIndex;
	}
	[System.Serializable]
	public class ChangeTeamDeathCountTrigger
	{
		public bool Enabled;
		public int TriggerIndex;
		public int AddDeaths;
	}
	/// <summary>
	/// Each AddToUnitTypes entry is read as (army index, unit count), with both parts truncated to
	/// int.
	/// </summary>
	[System.Serializable]
	public class AddToUnitSpawn
	{
		public bool Enabled;
		public int TriggerIndex;
		public List<SpawnAi> SpawnsToAdd;
		public List<Vector2> AddToUnitTypes;
		public bool AddRequiredDeathCountFromUnitTypes;
		public int TriggerDeathPoints;

	}
	/// <summary>
	/// Armies holds indices into ArmiesToSpawn, used in turn. The hidden fields are runtime
	/// counters that Update resets when the spawner finishes.
	/// </summary>
	[System.Serializable]
	public class SpawnAi
	{
		public List<Transform> SpawnLocations;
		public List<int> Armies;
		public int SpawnAmount;
		public float SpawnRate;
		[HideInInspector]
		public int Spawned;
		[HideInInspector]
		public float timer;
		[HideInInspector]
		public int CurrentArmy;
		[HideInInspector]
		public int SpawningCount;

	}
	/// <summary>
	/// Targets the trigger at TriggerChange in AllTriggers.
	/// </summary>
	[System.Serializable]
	public class TriggerDisable
	{
		public bool Disable;
		public bool Enable;
		public bool LoopReset;
		public int TriggerChange;
	}
	/// <summary>
	/// Update fills Positions and Rotations from TransArray while editing. When they are empty, the
	/// single Position and Rotation are used.
	/// </summary>
	[System.Serializable]
	public class SpawnObject
	{
		public string PrefabName;
		public Vector3 Position;
		public Quaternion Rotation;
		public Transform CopyTransform;
		public List<Transform> TransArray;
		[HideInInspector]
		public List<Vector3> Positions;
		[HideInInspector]
		public List<Quaternion> Rotations;


	}
	/// <summary>
	/// ArmyToOrder indexes ArmiesToSpawn. The three flags replace the army's current orders.
	/// </summary>
	[System.Serializable]
	public class OrderArmy
	{
		public int ArmyToOrder;
		public bool Hold;
		public bool Guard;
		public bool Walk;
		public bool goToLocation;
		public Transform selectionArea;
		public Transform location;


	}
	[System.Serializable]
	public class PlayerDie
	{
		public bool Enable;
	}
	/// <summary>
	/// Timer counts up in scaled seconds, and the trigger fires when it reaches TimeRequired.
	/// </summary>
	[System.Serializable]
	public class OnTimer
	{
		public bool Enabled;
		public bool SkipButtonTEnabled;
		public bool PauseDuringCinematic;
		public bool TimerStarted;
		public float TimeRequired;
		public float Timer;
		public bool LoopTimeTrigger;
		public bool displayCountdown;
		public string TextDisplay="Count Down: ";
	}
	/// <summary>
	/// ArmyIndex indexes ArmiesToSpawn, and RemainUnitRequirment is compared with that army's Dead
	/// value.
	/// </summary>
	[System.Serializable]
	public class OnArmyDeath
	{
		public bool Enable;
		public int ArmyIndex;
		public int RemainUnitRequirment;
	}

	[System.Serializable]
	public class OnTeamWon
	{
		public bool Enable;
		public int TeamNumber;
		public int OpposingTeamRemainUnitRequirment;
	}
	[System.Serializable]
	public class OnPointsComplete
	{
		public bool Enable;
		public int RequiredPoints;
		public int CurrentPoints;
		public bool UseOtherPoints;
		public int OtherTriggerIndex;
		public bool DisplayPoints;
		public string PointHeader="Points: ";

	}
	/// <summary>
	/// StartAmount is the team's TotalLost at the first poll, or at the last loop restart.
	/// CurrentDeaths counts the deaths since then.
	/// </summary>
	[System.Serializable]
	public class OnTeamDeathCount
	{
		public bool Enable;
		public int TeamNumber;
		public int DeathAmount;
		[HideInInspector]
		public int StartAmount;
		public int CurrentDeaths;
		public bool LoopRestartCount;
	}

	/// <summary>
	/// AreaRadius is used for the distance test in Update and is also sent to the army's AiTrigger
	/// when ArmyEnter is set.
	/// </summary>
	[System.Serializable]
	public class ObjectEnter
	{
		public bool Enable;
		public bool Camera;
		public bool PlayerControlledUnit;
		public bool ArmyEnter;
		public int AmountRequired;
		public int AmountPresent;
		public int ArmyIndex;
		public float AreaRadius;
		public bool ShowScreenWaypoint;

	}
	[System.Serializable]
	public class CampaignEvent
	{
	}
	[System.Serializable]
	public class ArmyOrderEvent
	{
		public int ArmyToOrder;
		public int ChangeOrderTo;
	}
}
