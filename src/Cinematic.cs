/*
 * Plays a camera fly-through along a list of waypoints and, in the editor, lets those waypoints be
 * edited through spawned marker objects. In edit mode, toggling EditWaypoints spawns or destroys
 * one marker per waypoint, and each frame the waypoint's position and rotation are read back from
 * its marker. In play mode, setting Play waits 20 frames, snaps to black and mutes music if asked,
 * then after 3 seconds takes over the main camera, fades back in and moves segment by segment.
 * EndCin restores the camera and the controls it switched off.
 */
using System.Collections.Generic;
using UnityEngine;
[ExecuteAlways]
public class Cinematic : MonoBehaviour
{
	[System.Serializable]
	public class Waypoint
	{
		public bool RemoveWaypoint;
		public Vector3 Position;
		public Quaternion Rotation;
		public float Duration;
		public bool TrackObject;
		public int ObjectIndex;
		public Vector3 DeterminedMoveDir;
		public Transform EditWay;
		[HideInInspector]
		public WaypointEdit wayedit;
		public AudioClip PlayAudio;
	}
	public List<Waypoint> Waypoints;
	Transform cam;
	bool fade;
	Texture2D Fade;
	Color bfade;

	Vector3 StartPos;
	Quaternion StartRot;
	public bool Play;
	public bool MuteMusic;
	public bool NoSkip;
	public static bool IsPlaying;
	public float PlayHead;
	public int CurrentWay;
	/// <summary>
	/// Counts play-mode frames; the 20- and 25-frame thresholds below wait on this counter.
	/// </summary>
	int pcount;
	Vector3 movedir;
	float ptimer;
	/// <summary>
	/// Makes StartCin run only once per playback; EndCin clears it.
	/// </summary>
	bool startcin;
	public AnimationCurve MoveCurve;
	[HideInInspector]
	public bool lastedit;
	public bool EditWaypoints;
	public bool AddWaypoint;
	void Start()
	{
		Fade = new Texture2D(1, 1);
		fvalue = 0;
		// The audio source exists only in play mode, so waypoint audio is played only there.
		if (Application.isPlaying)
		{
			EditWaypoints = false;
			GameObject gor = new GameObject("cinaudio");
			srce = gor.AddComponent<AudioSource>();
		}
	}
	AudioSource srce;
	float fvalue;
	/// <summary>
	/// Writes the current fade amount into the alpha of the 1x1 texture that OnGUI stretches over
	/// the screen; negative values are clamped to 0.
	/// </summary>
	void SetBlackScreen()
	{
		Fade.SetPixel(0, 0, new Color(0, 0, 0, Mathf.Max(0, fvalue)));
		bfade = new Color(1, 0, 0, 0);
		Fade.Apply();
	}
	void OnGUI()
	{
		if (fvalue > 0)
		{
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Fade);
		}
	}
	public bool ContainsTransform(Transform trans)
	{
		for (int i = 0; i < Waypoints.Count; i++)
		{
			if (Waypoints[i].EditWay == trans)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Replaces any existing WaypointEdit on the marker, so each marker has exactly one that points
	/// back at this waypoint and its index.
	/// </summary>
	void SetupWaypointTrans(Waypoint nw,int index)
	{
		nw.EditWay.position = nw.Position;
		nw.EditWay.rotation = nw.Rotation;
		nw.EditWay.parent = this.transform;
		nw.EditWay.name = "waypoint " + index;
		if (nw.EditWay.gameObject.GetComponent<WaypointEdit>() != null)
		{
			DestroyImmediate(nw.EditWay.gameObject.GetComponent<WaypointEdit>());
		}
		nw.wayedit = nw.EditWay.gameObject.AddComponent<WaypointEdit>();
		nw.wayedit.WayInfo = nw;
		nw.wayedit.cin = this;
		nw.wayedit.MyIndex = index;
	}
	void SpawnDummyCams()
	{
		for (int i = 0; i < Waypoints.Count; i++)
		{
			Waypoints[i].EditWay = Instantiate(Resources.Load("CAMERAWAY") as GameObject).transform;
			SetupWaypointTrans(Waypoints[i],i);
		}
	}
	void DestroyDummyCams()
	{
		for (int i = 0; i < Waypoints.Count; i++)
		{
			if (Waypoints[i].EditWay != null)
			{
				DestroyImmediate(Waypoints[i].EditWay.gameObject);
			}
		}
	}
	/// <summary>
	/// A new waypoint starts one unit forward of the last one, with its rotation and duration, or
	/// at this object with a 2 second duration if the list is empty.
	/// </summary>
	public void AddNewWay(Transform EditWay)
	{
		Waypoint nw = new Waypoint();
		if (Waypoints.Count > 0)
		{
			nw.Position = Waypoints[Waypoints.Count - 1].Position + Vector3.forward;
			nw.Rotation = Waypoints[Waypoints.Count - 1].Rotation;
			nw.Duration = Waypoints[Waypoints.Count - 1].Duration;
		}
		else
		{
			nw.Position = this.transform.position;
			nw.Rotation = this.transform.rotation;
			nw.Duration = 2;
		}
		if (EditWay == null)
		{
			nw.EditWay = Instantiate(Resources.Load("CAMERAWAY") as GameObject).transform;
		}
		else
		{
			nw.EditWay = EditWay;
		}
		SetupWaypointTrans(nw,Waypoints.Count);
		Waypoints.Add(nw);
	}
	void Update()
	{
		if(lastedit != EditWaypoints)
		{
			lastedit = EditWaypoints;
			if(EditWaypoints)
			{
				SpawnDummyCams();
			}
			else
			{
				DestroyDummyCams();
			}
		}
		if (EditWaypoints)
		{
			// Acts as an inspector button: it is cleared at once, so each tick adds one waypoint.
			if(AddWaypoint)
			{
				AddWaypoint = false;
				AddNewWay(null);
			}
			for (int i = 0; i < Waypoints.Count; i++)
			{
				if (Waypoints[i].RemoveWaypoint)
				{
					if (Waypoints[i].EditWay != null)
					{
						DestroyImmediate(Waypoints[i].EditWay.gameObject);
					}
					Waypoints.RemoveAt(i);
				}
				else
				{
					if(Waypoints[i].EditWay != null)
					{
						// Markers are the source of truth while editing; a waypoint whose marker
						// was deleted is dropped from the list.
						Waypoints[i].wayedit.MyIndex = i;
						Waypoints[i].Position = Waypoints[i].EditWay.position;
						Waypoints[i].Rotation = Waypoints[i].EditWay.rotation;
					}
					else
					{
						Waypoints.RemoveAt(i);
					}
				}
			}
		}
		if (Application.isPlaying)
		{
			pcount++;
			if (Play)
			{
				IsPlaying = true;
			}
			if (Play && pcount > 20)
			{
				// Runs only on the first counted frame of a playback, snapping the screen to full
				// black.
				if (ptimer == 0)
				{
					fvalue = 1.0f;
					SetBlackScreen();
					ThreadManager.MuteMusic = MuteMusic;
				}
				ptimer += Time.deltaTime;
			}
			// Camera motion begins only after 3 seconds of black.
			if (Play && pcount > 25 && ptimer > 3)
			{
				if (Input.GetKeyUp(KeyCode.Space) && !NoSkip)
				{
					// Space jumps to the last segment with its time already full, so the next
					// advance ends the cinematic.
					CurrentWay = Waypoints.Count - 2;
					PlayHead = Waypoints[CurrentWay].Duration;
				}
				if (ptimer > 0)
				{
					// Fades at 2 per second, so the screen clears about half a second after motion
					// starts.
					fvalue -= Time.deltaTime * 2;
					SetBlackScreen();
				}
				else
				{
					fvalue = 0;
				}
				if (!startcin)
				{
					startcin = true;
					StartCin();
				}
				// PlayHead is 0 only at the start of a segment, so each waypoint's clip plays
				// once, at the camera's position.
				if (PlayHead <= 0)
				{
					//start of  new
					if(Waypoints[CurrentWay].PlayAudio != null)
					{
						srce.transform.position = Camera.main.transform.position;
						srce.PlayOneShot(Waypoints[CurrentWay].PlayAudio);
					}
				}
				PlayHead += Time.deltaTime;
				float value = PlayHead / Waypoints[CurrentWay].Duration;
				// The target speed is segment length divided by duration, e.g. 10 units over 2
				// seconds gives 5 units per second; lerping the velocity smooths turns at
				// waypoints.
				movedir = Vector3.Lerp(movedir,(Waypoints[CurrentWay + 1].Position - cam.position).normalized * (Vector3.Distance(Waypoints[CurrentWay].Position, Waypoints[CurrentWay + 1].Position) / Waypoints[CurrentWay].Duration),Time.deltaTime * 2);
				cam.position += movedir * Time.deltaTime;
				if (Waypoints[CurrentWay].TrackObject)
				{
					// Tracking turns the camera toward a streamed prefab chosen by ObjectIndex
					// instead of blending waypoint rotations.
					cam.rotation = Quaternion.Slerp(cam.rotation,Quaternion.LookRotation((CampaignLevel.streamedPrefabs[Waypoints[CurrentWay].ObjectIndex].prefabEdit.transform.position- cam.transform.position).normalized),Time.deltaTime * 2.5f);
				}
				else
				{
					cam.rotation = Quaternion.Slerp(Waypoints[CurrentWay].Rotation, Waypoints[CurrentWay + 1].Rotation,value);
				}
				if (PlayHead >= Waypoints[CurrentWay].Duration)
				{
					CurrentWay++;
					PlayHead = 0;
					// The last waypoint is only an end point, so playback needs at least two
					// waypoints.
					if (CurrentWay >= Waypoints.Count - 1)
					{
						EndCin();
					}
				}
			}
		}
	}
	/// <summary>
	/// Saves the camera pose and switches off both camera controllers and the order menu's parent,
	/// which EndCin turns back on.
	/// </summary>
	void StartCin()
	{
		cam = Camera.main.transform;
		cam.GetComponent<FlyCam>().enabled = false;
		cam.GetComponent<ThirdPersoncam>().enabled = false;
        cam.GetComponent<FlyCam>().OrderMenu.transform.parent.gameObject.SetActive(false);
        StartPos = cam.transform.position;
		StartRot = cam.transform.rotation;
		cam.transform.position = Waypoints[0].Position;
		cam.transform.rotation = Waypoints[0].Rotation;
		CurrentWay = 0;
	}
	/// <summary>
	/// Clears Play and the timers, so setting Play again replays the whole sequence from the black
	/// screen.
	/// </summary>
	void EndCin()
	{
		ThreadManager.MuteMusic = false;
		IsPlaying = false;
		ptimer = 0;
		cam = Camera.main.transform;
		cam.GetComponent<FlyCam>().enabled = true;
		cam.GetComponent<ThirdPersoncam>().enabled = true;
        cam.GetComponent<FlyCam>().OrderMenu.transform.parent.gameObject.SetActive(true);
        cam.transform.position = StartPos;
		cam.transform.rotation = StartRot;
		startcin = false;
		Play = false;
	}
}
