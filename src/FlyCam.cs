/*
 * Drives a Unity camera that switches each frame between free flight, RTS control and cinematic
 * views, and passes the player's unit selection and orders to the GPU army simulation. Update
 * reads input, toggles modes, casts and cycles god powers, and sets order flags on Army.AiCompute
 * over several frames. It then moves the camera with smoothed speed and holds it at a height above
 * ground found by a downward raycast. In auto cinematic mode it asks the compute shader for a
 * unit, reads that unit back from Army.AllAi and flies past it. OnGUI draws labels and the drag
 * box, and on mouse release calls Army.SelectAi or creates an order Target. Static fields mirror
 * instance state for other classes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FlyCam : MonoBehaviour
{
    /// <summary>
    /// True while in RTS mode. Update flips it on the Rts input; in free mode the cursor is locked
    /// and mouse look is always active.
    /// </summary>
    public bool RtsControls;
    /// <summary>
    /// Copied from NavGrid.DisableRts in Start. It blocks the manual RTS toggle in Update and the
    /// selection reset on that key in OnGUI.
    /// </summary>
    public bool DisableRts;
    /// <summary>
    /// Static copy of RtsControls, refreshed at the top of every Update.
    /// </summary>
    public static bool Rts;
    /// <summary>
    /// Blocks the manual toggle and, together with rtcounter, forces one switch into RTS shortly
    /// after start. It also stops free mouse look unless the RTS rotate input is held.
    /// </summary>
    public bool RtsOnly;
    public bool PossessionOnly;
    /// <summary>
    /// Counts Update calls from 0. Once it passes 15 (the 16th call) it is set to -99999, so the
    /// `&gt;= 0` test never passes again and the forced switch happens once.
    /// </summary>
    int rtcounter;
    /// <summary>
    /// One-frame flag that makes the RTS toggle branch run whatever the input and DisableRts say.
    /// </summary>
    bool forcert;

    /// <summary>
    /// Order button images; the chosen primary and secondary orders are tinted green, the rest
    /// white.
    /// </summary>
    public Buttons RtsButtons;

    /// <summary>
    /// 0 highlights Goto and 1 highlights GotoAttack (see SetPrimary). It is copied to the static
    /// primaryOrder every Update.
    /// </summary>
    public int PrimaryOrder;
    public static int primaryOrder;
    /// <summary>
    /// 1 Defend, 2 Charge, 3 HoldGround, matching the "suborder" values those button methods send
    /// to the compute shader.
    /// </summary>
    public int SecondaryOrder;

    /// <summary>
    /// Zero-based team index for selection and orders. TeamText shows it plus one, and ChangeTeam
    /// keeps it within ThreadManager.Teams.
    /// </summary>
    public int CurrentTeamSelect;
    public static int currentTeamSelect;
    /// <summary>
    /// When 0 or more, pins the selected team to this value every Update and hides the team
    /// selector.
    /// </summary>
    public int StaticRtsTeam = -1;
    /// <summary>
    /// Wanted clearance above ground in RTS mode. The scroll wheel changes it, and Start and every
    /// RTS toggle reset it to 34.
    /// </summary>
    public float GoalHeight;

    /// <summary>
    /// Smoothed current move speed. It is eased toward a target speed every frame, so stopping and
    /// starting ramp rather than jump.
    /// </summary>
    float curmove;
    float Current;
    /// <summary>
    /// Seconds since the last Boost press. A second press within 0.4 s sets doubleshift, which
    /// picks the fastest speed tier until the next press.
    /// </summary>
    float stimer;
    bool doubleshift;
    public float MoveSpeed = 12f;
    public float MoveAccel = 8f;
    public float Smooth = 6f;
    public float ShiftMult = 6f;
    /// <summary>
    /// Rotation is stored divided by this value and multiplied back when applied, so GetRotation
    /// divides by it too.
    /// </summary>
    public float speed = 3f;
    /// <summary>
    /// Per-frame mouse delta after smoothing: x turns yaw and y turns pitch.
    /// </summary>
    Vector2 RotAdd;

    /// <summary>
    /// Last non-idle move direction. It keeps its value after keys are released, so the camera
    /// coasts along it while curmove decays.
    /// </summary>
    public Vector3 CurDir;
    /// <summary>
    /// Direction built from this frame's keys. In free mode it is not normalized, so a diagonal
    /// press has length about 1.41; RTS mode normalizes it.
    /// </summary>
    public Vector3 nd;
    /// <summary>
    /// x is pitch and y is yaw, both in units of `speed` degrees.
    /// </summary>
    Vector2 rotation = new Vector2(0, 0);
    /// <summary>
    /// Screen position of the last left-mouse press, used as one corner of the drag-select box.
    /// </summary>
    Vector2 mousestart;

    /// <summary>
    /// Seconds since the last left click in free mode. A second click within 0.3 s locks and hides
    /// the cursor again.
    /// </summary>
    float doubleclick;

    public bool DisableMove;
    public static bool OrderUsed;
    /// <summary>
    /// Set by a right-click order in OnGUI; Update then runs a short multi-frame order sequence
    /// counted by chkcount.
    /// </summary>
    private bool CheckOrder;
    /// <summary>
    /// Set by the sub-order buttons; Update keeps the shader's CheckSubOrder flag on for a fixed
    /// number of frames counted by chkscount.
    /// </summary>
    private bool CheckSubOrder;
    int chkcount;
    int chkscount;
    /// <summary>
    /// World point halfway between the ground hits under the two corners of the last drag
    /// selection. New order targets take it as their LastPosition.
    /// </summary>
    public static Vector3 SelectCenter;
    public Transform OrderMenu;
    public Transform TeamOrderMenu;
    public Text SelectedAmountText;
    public Text AverageHpText;
    /// <summary>
    /// True while the pointer is over a UI panel (MouseInPanel/MouseOutPanel), so clicks there do
    /// not start a drag selection.
    /// </summary>
    public bool NoDragSelect;
    public Text TeamText;
    /// <summary>
    /// CinematicMode is any cinematic view. AutoCinematicMode flies past units by itself, FlyCin
    /// means the player flies while still in cinematic, and StartCinematicMode marks the cinematic
    /// entered at scene start.
    /// </summary>
    public static bool CinematicMode;
    bool FlyCin;
    public static bool AutoCinematicMode;
    public static bool StartCinematicMode;
    int bcnter;

    /// <summary>
    /// Color given to ThreadManager.BoundMat. Only its alpha changes, which shows how close the
    /// camera is to the playable edge.
    /// </summary>
    Color BndTrans;
    /// <summary>
    /// Ground height from the last successful ground raycast in Update. CheckBounds caps the camera
    /// at 500 above it.
    /// </summary>
    float lastgrnd;

    /// <summary>
    /// Extra minimum clearance. It is reset to 0 at the start of each Update and set to 1.3 while
    /// auto cinematic runs.
    /// </summary>
    private float camheightboost = 0;

    /// <summary>
    /// Countdown in seconds after toggling into cinematic. When it reaches 0 without fly mode, auto
    /// cinematic starts.
    /// </summary>
    private float autocintimer;
    /// <summary>
    /// One-shot request read in Start: place the camera over ArmyPosition, then clear the flag.
    /// </summary>
    public static bool PositionToArmy = false;
    public static Vector3 ArmyPosition = Vector3.zero;
    int lastgod;
    /// <summary>
    /// Inspector-visible group of the RTS order button images.
    /// </summary>
    [System.Serializable]
    public class Buttons
    {
        public Image HoldGround;
        public Image Defend;
        public Image Charge;
        public Image Goto;
        public Image GotoAttack;
    }
    /// <summary>
    /// Unity runs Awake before this object's Start, so CampaignMenu.LoadCampaign has been called
    /// before Start reads CampaignLevel.CampaignActive.
    /// </summary>
    private void Awake()
    {
        CampaignMenu.LoadCampaign();
    }

    /// <summary>
    /// Team index the auto cinematic steps through, wrapping over ThreadManager.Teams.
    /// </summary>
    private int currentTeam;
    // Use this for initialization
    Army.GPUAi[] arms;
        /// <summary>
        /// Sets up cinematic slots, cursor, mode flags and menus. arms is a one-element buffer that
        /// Update fills from Army.AllAi.GetData to read a single unit's position and height.
        /// </summary>
        void Start()
    {
        // Random.Range with ints excludes the upper bound, so this is a random army index.
        // Mathf.Min only matters when the list is empty.
        currentTeam = Mathf.Min(ThreadManager.AllArmies.Count - 1, UnityEngine.Random.Range(0, ThreadManager.AllArmies.Count));
        arms = new Army.GPUAi[1];

        // Reserves three slots. The compute shader is given their indices, and Update later reads
        // ThreadManager.armydata at the same indices to get the unit chosen for the cinematic.
        CurrentGuyIndex = Army.GetCountSlot();
        CurrentRunGuyIndex = Army.GetCountSlot();
        CurrentIdleGuyIndex = Army.GetCountSlot();

        Army.AiCompute.SetInt("CinSlot", CurrentGuyIndex);
        Army.AiCompute.SetInt("CinRunSlot", CurrentRunGuyIndex);
        Army.AiCompute.SetInt("CinIdleSlot", CurrentIdleGuyIndex);
        // Kernel 20 is dispatched with KillCounts bound. Update repeats the same pair of calls
        // after each cinematic pick.
        Army.AiCompute.SetBuffer(20, "KillCounts", Army.KillCounts);
        Army.AiCompute.Dispatch(20, 1, 1, 1);
        // Empty transform that follows the point the cinematic camera looks at.
        GameObject g = new GameObject("cintarg");
        cintarg = g.transform;
        OrderMenu.transform.parent.parent = null;
        InputManager.SetFreeCam();

        BndTrans = Color.white;

        if (Application.isPlaying)
        {
            // Unparents the camera so its movement is in world space.
            transform.parent = null;
        }
        // Outside a campaign the scene opens in auto cinematic; inside one it opens with cinematic
        // off.
        if (!CampaignLevel.CampaignActive)
        {
            CinematicMode = true;
            FlyCin = false;
            StartCinematicMode = true;
            AutoCinematicMode = true;
        }
        else
        {
            CinematicMode = false;
            FlyCin = false;
            StartCinematicMode = true;
            AutoCinematicMode = false;
        }

        // -10 matches no power index (-1 and up), so Update's comparison with CurrentActivePower
        // differs on the first frame.
        lastgod = -10;

        DisableRts = NavGrid.DisableRts;

        // Casts down from y = 2000 over the requested position and places the camera 20 units
        // above whatever it hits. On a miss it stays at ArmyPosition's own height.
        if (PositionToArmy)
        {
            Debug.Log("CAAAAAAMMMMMMMMMMMMMERAAAA POSITION CHAAAANGE" + ArmyPosition);
            transform.position = ArmyPosition;
            PositionToArmy = false;
            Vector3 ps = transform.position;
            ps.y = 2000f;
            RaycastHit Hit = new RaycastHit();
            if (Physics.Raycast(ps, Vector3.down * 10000f, out Hit))
            {

                ps.y = Hit.point.y + 20f;
                transform.position = ps;
            }
        }

        // Also resets PrimaryOrder to 0 and SecondaryOrder to 1.
        DefaultButtonColors();
        GoalHeight = 34f;
        // Free mode locks and hides the cursor. RTS mode starts pitched 30 degrees down, and the
        // 0.99 lerp factor makes RotAdd almost equal to this frame's mouse delta.
        if (!RtsControls)
        {
            Debug.Log("RTS ENABLED");
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }
        else
        {
            transform.eulerAngles = new Vector3(30, 0, 0);
            RotAdd.x = Mathf.Lerp(RotAdd.x, Input.GetAxis("Mouse X") * 0.5f, 0.99f);//for rtsmode
            RotAdd.y = Mathf.Lerp(RotAdd.y, -Input.GetAxis("Mouse Y") * 0.5f, 0.99f);//for rtsmode
        }

        TeamText.text = "" + (CurrentTeamSelect + 1);
        if(Army.AiCompute != null)
        Army.AiCompute.SetInt("suborder", 1);

        // Both order menus are visible only in RTS mode.
        TeamOrderMenu.gameObject.SetActive(RtsControls);
        OrderMenu.gameObject.SetActive(RtsControls);
    }
    /// <summary>
    /// Rebuilds `rotation` from the transform's current pose, so mouse look continues from wherever
    /// the camera was pointed. Pitch is the signed angle around the right axis between the
    /// flattened forward and the real forward; yaw is the signed angle around up from world forward
    /// to the flattened forward. Both are divided by speed because Update multiplies by it.
    /// Example: yawed 90 degrees with speed 3 gives a yaw of 30.
    /// </summary>
    public void GetRotation()
    {
        float p = Vector3.SignedAngle(Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized, transform.forward, transform.right) / speed;

        float t = Vector3.SignedAngle(Vector3.forward, Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized, Vector3.up) / speed;
        rotation = new Vector2(p, t);
    }
    /// <summary>
    /// Hides the container of the order menu while in cinematic.
    /// </summary>
    private void EnterCinematic()
    {
        CinematicMode = true;
        OrderMenu.transform.parent.gameObject.SetActive(false);

    }
    private void ExitCinematic()
    {
        CinematicMode = false;
        OrderMenu.transform.parent.gameObject.SetActive(true);
    }
    /// <summary>
    /// Makes up to 100 random draws of an army index and returns the first whose Team equals
    /// TargetTeam. If none match it returns the last draw, which may be another team's army. With 4
    /// armies and one on the target team, all 100 draws miss with chance (3/4)^100, about 3e-13.
    /// </summary>
    int GetNewTeamTarget(int TargetTeam)
    {
        int CurrentTeam = 0;


        for (int k = 0; k < 100; k++)
        {
            CurrentTeam = Mathf.Min(ThreadManager.AllArmies.Count - 1, UnityEngine.Random.Range(0, ThreadManager.AllArmies.Count));
            if (ThreadManager.AllArmies[CurrentTeam].Team == TargetTeam)
            {
                Debug.Log("found army target: " + CurrentTeam);
                return CurrentTeam;
            }
        }
        return CurrentTeam;
    }
    // Update is called once per frame
    public void Update()
    {
        // Update first resets per-frame values and mirrors RtsControls into the static Rts, then
        // handles mode toggles, powers, shader order flags, movement, cinematic flight, ground
        // height and mouse look, in that order.
        camheightboost = 0f;
        Rts = RtsControls;
        if (RtsOnly && rtcounter >= 0)
        {
            rtcounter++;
            if (rtcounter > 15)
            {
                forcert = true;
                rtcounter = -99999;

            }
        }


        // Hides the team selector's parent once, the first time the label is found active.
        if (StaticRtsTeam >= 0)
        {
            currentTeamSelect = StaticRtsTeam;
            CurrentTeamSelect = StaticRtsTeam;
            if(TeamText.gameObject.activeInHierarchy)
            TeamText.transform.parent.gameObject.SetActive(false);

        }

        // The null check covers only the next statement. C# binds `a && b || forcert` as `(a && b)
        // || forcert`, so a forced switch ignores DisableRts and RtsOnly. Toggling switches the
        // input map and cursor state and resets GoalHeight.
        if(InputManager.AllGlobalInputs != null)
        if (InputManager.AllGlobalInputs[(int)InputManager.Gc.Rts].checkUp && (!DisableRts && !RtsOnly) || forcert)
        {
            RtsControls = !RtsControls;
                forcert = false;
            if (RtsControls)
            {
                    InputManager.SetRTSCam();
                Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                }
            else
            {
                    InputManager.SetFreeCam();
                    Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
            TeamOrderMenu.gameObject.SetActive(RtsControls);
            GoalHeight = 34f;

        }

        // Any key other than left mouse, during a cinematic not entered at scene start, turns auto
        // flight into player-flown cinematic.
        if (CinematicMode && !StartCinematicMode && Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Mouse0))
        {
            AutoCinematicMode = false;
            FlyCin = true;
        }

        if (CinematicMode)
        {
            // The countdown runs only while in cinematic with neither auto nor fly mode active.
            if (!AutoCinematicMode && !FlyCin)
            {
                autocintimer -= Time.deltaTime;
                if (autocintimer <= 0)
                {
                    AutoCinematicMode = true;

                }

            }


        }

        if (!RtsControls)
        {
            // Outside campaigns the Cinematic input toggles cinematic mode. CinTimer = 0 makes the
            // first auto pick happen as soon as auto mode starts, and autocintimer starts the
            // 4-second countdown.
            if (InputManager.AllGlobalInputs[(int)InputManager.Gc.Cinematic].checkUp && !CampaignLevel.CampaignActive)
            {

                CinTimer = 0f;
                FlyCin = false;
                CinematicMode = !CinematicMode;
                AutoCinematicMode = false;
                autocintimer = 4f;
                StartCinematicMode = false;
                if (CinematicMode)
                {
                    EnterCinematic();

                }
                else
                {
                    ExitCinematic();
                }
            }

        }
        else
        if (CinematicMode)
        {
            // In RTS mode cinematic is switched off; ExitCinematic clears CinematicMode, so this
            // runs once.
            ExitCinematic();



        }

        // God powers work only in free mode, without a possessed unit and with no menu open.
        // Otherwise the selection is forced to -1.
        if (!RtsControls && !ThirdPersoncam.AiPossesed && !MenuManager.MenuOpen)
        {
            if (InputManager.AllGlobalInputs[(int)InputManager.Gc.SpellCast].checkDown && (ThreadManager.CurrentActivePower >= 0 && ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].CoolTimer <= 0f && ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].SpawnOb != null))
            {
                // The cooldown restarts before the raycast, so it runs even when the ray hits
                // nothing.
                ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].CoolTimer = ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].CoolDown;
                RaycastHit Hit = new RaycastHit();
                float mx = 999999f;

                if (Physics.Raycast(transform.position, transform.forward, out Hit, mx))
                {
                    Vector3 hitloc = Hit.point;
                    // A positive MaxSpawnDist caps the spawn distance along the view ray. Example:
                    // MaxSpawnDist 50 and a hit at 120 spawns at position + forward * 50.
                    if (ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].MaxSpawnDist > 0 && Hit.distance > ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].MaxSpawnDist)
                    {
                        hitloc = transform.position + transform.forward * ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].MaxSpawnDist;
                    }

                    GameObject TempObj = Instantiate(ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].SpawnOb, hitloc, Quaternion.identity);
                    ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].SpawnedPref = TempObj;
                    // ChildCamera powers are parented to the camera and aligned with it, so they
                    // follow the view.
                    if (ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].ChildCamera)
                    {
                        TempObj.transform.parent = transform;
                        TempObj.transform.rotation = transform.rotation;
                    }


                }


            }


            // For powers with ActiveDuringHoldClick, releasing the cast input destroys the object
            // spawned on press.
            if (InputManager.AllGlobalInputs[(int)InputManager.Gc.SpellCast].checkUp && (ThreadManager.CurrentActivePower >= 0 && ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].ActiveDuringHoldClick && ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].SpawnedPref != null))
            {
                Destroy(ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].SpawnedPref);



            }

            // Wheel up steps to the next power and wraps from the last one to -1 (none). Wheel
            // down steps back and stops at -1.
            if (InputManager.AllGlobalInputs[(int)InputManager.Gc.SpellChange].Check() > 0)
            {
                if (ThreadManager.CurrentActivePower < ThreadManager.ActivePowers.Count - 1)
                {
                    ThreadManager.CurrentActivePower++;
                }
                else
                {
                    ThreadManager.CurrentActivePower = -1;
                }

            }
            if (InputManager.AllGlobalInputs[(int)InputManager.Gc.SpellChange].Check() < 0)
            {
                if (ThreadManager.CurrentActivePower > -1)
                {
                    ThreadManager.CurrentActivePower--;
                }
                else
                {
                    ThreadManager.CurrentActivePower = -1;

                }
            }
            // Number keys 0..9 map to power indices -1..8.
            if (Input.GetKeyUp(KeyCode.Alpha0))
            {
                ThreadManager.CurrentActivePower = -1;
            }

            if (Input.GetKeyUp(KeyCode.Alpha1))
            {
                ThreadManager.CurrentActivePower = 0;
            }
            if (Input.GetKeyUp(KeyCode.Alpha2))
            {
                ThreadManager.CurrentActivePower = 1;
            }
            if (Input.GetKeyUp(KeyCode.Alpha3))
            {
                ThreadManager.CurrentActivePower = 2;
            }
            if (Input.GetKeyUp(KeyCode.Alpha4))
            {
                ThreadManager.CurrentActivePower = 3;
            }
            if (Input.GetKeyUp(KeyCode.Alpha5))
            {
                ThreadManager.CurrentActivePower = 4;
            }
            if (Input.GetKeyUp(KeyCode.Alpha6))
            {
                ThreadManager.CurrentActivePower = 5;
            }
            if (Input.GetKeyUp(KeyCode.Alpha7))
            {
                ThreadManager.CurrentActivePower = 6;
            }
            if (Input.GetKeyUp(KeyCode.Alpha8))
            {
                ThreadManager.CurrentActivePower = 7;
            }
            if (Input.GetKeyUp(KeyCode.Alpha9))
            {
                ThreadManager.CurrentActivePower = 8;
            }

            // Clamps key choices past the end. Example: with 3 powers, key 7 gives index 6, which
            // becomes 2.
            ThreadManager.CurrentActivePower = Mathf.Min(ThreadManager.CurrentActivePower, ThreadManager.ActivePowers.Count - 1);

        }
        else
        {
            ThreadManager.CurrentActivePower = -1;
        }

        // Only powers with a positive CoolDown tick down. CoolTimer keeps falling below zero;
        // casting only needs it to be at most 0.
        for (int k = 0; k < ThreadManager.ActivePowers.Count; k++)
        {
            if(ThreadManager.ActivePowers[k].CoolDown > 0)
            ThreadManager.ActivePowers[k].CoolTimer -= Time.deltaTime;


        }

        if (lastgod != ThreadManager.CurrentActivePower)
        {
            // Only the selected power's projectile gets CameraFireTest = true; every other power's
            // projectile is set to false.
            for (int k = 0; k < ThreadManager.ActivePowers.Count; k++)
            {
                if (k == ThreadManager.CurrentActivePower)
                {
                    if (ThreadManager.ActivePowers[k].Projectile != null)
                    ThreadManager.ActivePowers[k].Projectile.CameraFireTest = true;
                }
                else
                {
                    if (ThreadManager.ActivePowers[k].Projectile != null)
                    ThreadManager.ActivePowers[k].Projectile.CameraFireTest = false;
                }


            }


        }

        primaryOrder = PrimaryOrder;
        // After a sub-order button resets chkscount to 0, the shader flag is set true on the next
        // 11 Updates (chkscount 1 to 11), then false from the 12th.
        if (CheckSubOrder)
        {
            chkscount++;
            Army.AiCompute.SetBool("CheckSubOrder", true);
            if (chkscount > 10)
            {
                CheckSubOrder = false;
                chkscount = 0;

            }
        }
        else
            Army.AiCompute.SetBool("CheckSubOrder", false);
        // After a right-click sets chkcount to 0, the first Update only counts. The second cancels
        // Target.LatestTarg's order. From the third to the eleventh, CurrentOrder and CheckOrder
        // are pushed to the shader, then CheckOrder clears.
        if (CheckOrder)
        {
            if (chkcount == 1)
            {
                Army.CancelOrder(Target.LatestTarg);
            }
            chkcount++;
            if (chkcount > 2)
            {
                Army.AiCompute.SetInt("CurrentOrder", Target.LatestTarg);
                Army.AiCompute.SetBool("CheckOrder", true);
                Army.AiCompute.SetInt("CurrentOrder", Target.LatestTarg);
            }
            if (chkcount > 10)
            {
                CheckOrder = false;
            }



        }
        else
            Army.AiCompute.SetBool("CheckOrder", false);


        // Unscaled time keeps camera movement and double-press timing independent of
        // Time.timeScale.
        float dt = Time.unscaledDeltaTime;
        stimer += dt;
        if (InputManager.AllFreeCamInputs[(int)InputManager.Fc.Boost].checkDown)
        {
            if (stimer <= 0.4f)
            {
                doubleshift = true;
            }
            else
            {
                doubleshift = false;
            }
            stimer = 0f;
        }
        doubleclick += dt;
        // A free-mode double left click re-locks a cursor freed by a menu or mode change.
        if (!RtsControls && Input.GetKeyDown(KeyCode.Mouse0))
        {
            if (doubleclick < 0.3f)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
            doubleclick = 0f;
        }

        if (Input.GetKeyDown(KeyCode.Mouse0))
        {

            mousestart.x = Input.mousePosition.x;
            mousestart.y = Input.mousePosition.y;
        }
        Current = curmove;

        nd = Vector3.zero;
        bool Move = false;
        if (!RtsControls)
        {
            // Forward or back assigns or subtracts, and the other axes add, so opposite keys
            // cancel out.
            if (InputManager.freeMoveVertical.Check() > 0)
            {
                Move = true;
                nd = transform.forward;
            }
            if (InputManager.freeMoveVertical.Check() < 0)
            {
                Move = true;
                nd -= transform.forward;
            }

            if (InputManager.freeMoveHorizontal.Check() > 0)
            {
                Move = true;
                nd += transform.right;
            }
            if (InputManager.freeMoveHorizontal.Check() < 0)
            {
                Move = true;
                nd -= transform.right;
            }
            if (InputManager.AllFreeCamInputs[(int)InputManager.Fc.Up].Check() > 0)
            {
                Move = true;
                nd += transform.up;
            }
            if (InputManager.AllFreeCamInputs[(int)InputManager.Fc.Dwon].Check() > 0)
            {
                Move = true;
                nd -= transform.up;
            }

        }
        else
        {
            if (InputManager.rtsMoveVertical.Check() > 0)
            {
                Move = true;
                nd = transform.forward;
            }
            if (InputManager.rtsMoveVertical.Check() < 0)
            {
                Move = true;
                nd -= transform.forward;
            }

            if (InputManager.rtsMoveHorizontal.Check() > 0)
            {
                Move = true;
                nd += transform.right;
            }
            if (InputManager.rtsMoveHorizontal.Check() < 0)
            {
                Move = true;
                nd -= transform.right;
            }
        }

        // Each frame the shader gets the slot indices and the last chosen unit. Releasing left
        // mouse ends the current shot early.
        if (AutoCinematicMode)
        {
            CinTimer -= Time.deltaTime;

            camheightboost = 1.3f;
            Army.AiCompute.SetInt("GetDudeInState", 1);
            Army.AiCompute.SetInt("lastdude", CinGuy);
            Army.AiCompute.SetInt("CinSlot", CurrentGuyIndex);
            Army.AiCompute.SetInt("CinRunSlot", CurrentRunGuyIndex);
            Army.AiCompute.SetInt("CinIdleSlot", CurrentIdleGuyIndex);

            if (Input.GetKeyUp(KeyCode.Mouse0))
            {
                CinTimer = 0f;
            }
            Vector3 lookPos;
            if (CinTimer <= 0f && ThreadManager.armydata != null)
            {
                // A new shot steps to the next team, picks an army of that team and sends a random
                // unit index in it as CinIndexRange.
                currentTeam++;
                if (currentTeam >= ThreadManager.Teams.Count)
                {
                    currentTeam = 0;
                }
                int focs = GetNewTeamTarget(currentTeam);
                Army.AiCompute.SetInt("CinIndexRange", Mathf.Min(ThreadManager.AllArmies[focs].ArmyCount-1, UnityEngine.Random.Range(0, ThreadManager.AllArmies[focs].ArmyCount)));
                Debug.Log("target Team: " + currentTeam);
                Debug.Log("Focus team: ");
                Army.AiCompute.SetInt("dudeteam", focs);


                // Takes the shader's answer from the first slot. If it is negative, or with 30%
                // chance anyway, it uses the running slot, and falls back to the idle slot. A
                // negative result means no unit, and no new shot is set up.
                CinGuy = ThreadManager.armydata[CurrentGuyIndex];
                if (CinGuy < 0 || Random.value > 0.7f)
                {
                    CinGuy = ThreadManager.armydata[CurrentRunGuyIndex];
                }
                if(CinGuy < 0)
                {
                    CinGuy = ThreadManager.armydata[CurrentIdleGuyIndex];
                }
                Debug.Log("chosen Ai is " + CinGuy);
                if (CinGuy >= 0)
                {
                    // Raising a uniform value to 3.4 favours low heights. Example: 0.5 gives
                    // 0.5^3.4 ≈ 0.095, so CamHMax ≈ 9.5. The drift speed is then (9.5 × 0.7 + 10)
                    // × 0.5² ≈ 4.2, and 30% of shots do not drift.
                    float CamHMax = Mathf.Pow(Random.value, 3.4f) * 100f;
                    float HSpeed = (CamHMax * 0.7f + 10f) * Mathf.Pow(Random.value, 2);
                    if (Random.value > 0.7f)
                        HSpeed = 0;
                    // Random drift direction with its vertical part scaled by 0.7 before
                    // normalizing, so the camera drifts up or down less than sideways.
                    CinMoveDir = (new Vector3((Random.value - 0.5f) , (Random.value - 0.5f) *0.7f, Random.value - 0.5f)).normalized * HSpeed;
                    int i = CinGuy;


                    Army.AllAi.GetData(arms, 0, i, 1);
                    lookPos = new Vector3(arms[0].Position.x, arms[0].Height+1.5f, arms[0].Position.y);
                    cintarg.position = lookPos;
                    // Places the camera on a random horizontal heading at 4 + CamHMax from the
                    // unit and CamHMax above it. With CamHMax 9.5 that is 13.5 out and 9.5 up.
                    Vector3 Offs = new Vector3((Random.value - 0.5f) * 2f, 0, (Random.value - 0.5f) * 2f).normalized;
                    Offs.x *= 4f + CamHMax;
                    Offs.z *= 4f + CamHMax;
                    Offs.y = CamHMax;
                    transform.position = cintarg.position + Offs;
                    // Each shot lasts 4 to 5 seconds.
                    CinTimer = 4f + Random.value;
                    transform.LookAt(lookPos);
                    Debug.Log("chosen Ai is "+i+" cam dist is "+Vector3.Distance(transform.position,lookPos));
                    Army.AiCompute.SetBuffer(20, "KillCounts", Army.KillCounts);
                    Army.AiCompute.Dispatch(20, 1, 1, 1);
                }


            }
            if (CinGuy >= 0)
            {

                RaycastHit Hit = new RaycastHit();
                // When drifting down within 20 units of ground, the vertical speed is eased toward
                // 0, harder the closer the ground is. Example: 10 units up, y speed -4, dt 0.016
                // gives a lerp factor of 10 × 4 × 0.25 × 0.016 = 0.16.
                if (CinMoveDir.y < 0 && Physics.Raycast(transform.position, Vector3.down * 10000f, out Hit))
                {
                    if (Hit.distance < 20)
                    {
                        CinMoveDir.y = Mathf.Lerp(CinMoveDir.y, 0, (20 - Hit.distance) * Mathf.Abs(CinMoveDir.y) * 0.25f * Time.deltaTime);
                    }
                }
                transform.position += CinMoveDir * Time.deltaTime;
                int i = CinGuy;
                Army.AllAi.GetData(arms, 0, i, 1);
                lookPos = new Vector3(arms[0].Position.x, arms[0].Height + 2, arms[0].Position.y);
                cintarg.position = lookPos;
                // Turns toward the unit at a rate of 5 per second instead of snapping, so the view
                // follows smoothly while drifting.
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation((lookPos - transform.position).normalized), Time.deltaTime * 5f);
            }
        }



        Vector3 lastmv = transform.position;
        if (Move && !DisableMove)
        {
            // Any boost or slow input from either mode enters this tier. A double boost press
            // targets MoveSpeed × ShiftMult × 4 (288 with defaults), slow targets 3.6 and boost
            // 72. Plain movement targets 12, dropping twice as fast from above. The lerp factor is
            // capped at 0.999 so a long frame cannot overshoot.
            if (InputManager.AllFreeCamInputs[(int)InputManager.Fc.Boost].Check() > 0 || InputManager.AllFreeCamInputs[(int)InputManager.Fc.Slow].Check() > 0 || InputManager.AllRTSCamInputs[(int)InputManager.Rtsc.Boost].Check() > 0 || InputManager.AllRTSCamInputs[(int)InputManager.Rtsc.Slow].Check() > 0)
            {
                if (doubleshift)
                {
                    curmove = Mathf.Lerp(curmove, MoveSpeed * ShiftMult * 4f, Mathf.Min(.999f, MoveAccel * 0.25f * dt));

                }
                else if (InputManager.AllFreeCamInputs[(int)InputManager.Fc.Slow].Check() > 0 || InputManager.AllRTSCamInputs[(int)InputManager.Rtsc.Slow].Check() > 0)
                {
                    curmove = Mathf.Lerp(curmove, MoveSpeed * 0.3f, Mathf.Min(.999f, MoveAccel * .5f * dt));

                }
                else
                {
                    curmove = Mathf.Lerp(curmove, MoveSpeed * ShiftMult, Mathf.Min(.999f, MoveAccel * 0.5f * dt));


                }
            }
            else
            if (curmove > MoveSpeed)
            {
                curmove = Mathf.Lerp(curmove, MoveSpeed, Mathf.Min(.999f, MoveAccel * 2 * dt));
            }
            else
            {
                curmove = Mathf.Lerp(curmove, MoveSpeed, Mathf.Min(.999f, MoveAccel * dt));

            }

            CurDir = nd;

        }
        else
        {
            // With no input the speed decays four times faster than MoveAccel.
            curmove = Mathf.Lerp(curmove, 0, Mathf.Min(.999f, MoveAccel * 4f * dt));

        }
        float spdm = 1;
        // RTS movement stays horizontal and runs four times faster.
        if (RtsControls)
        {
            CurDir.y = 0f;
            CurDir = CurDir.normalized;
            spdm = 4;

        }
        // Auto cinematic moves the camera itself, so manual movement is skipped.
        if (!AutoCinematicMode)
        {
            transform.position += CurDir * curmove * spdm * dt;
        }
        RaycastHit Hit1 = new RaycastHit();
        // Casts down from 500 above a point one more frame's displacement ahead, against the
        // walkable layer, so ground height is read where the camera is heading. On a miss the
        // height is left unchanged.
        if (Physics.Raycast(transform.position + (transform.position - lastmv) + (Vector3.up * 500f), Vector3.down, out Hit1, 10000f, (int)NavGrid.walkable))
        {
            lastgrnd = Hit1.point.y;





            float goalheight = GoalHeight;

            if (RtsControls)
            {
                if (Input.GetAxis("Mouse ScrollWheel") < 0f) // back
                {
                    // Each scroll step changes the height by 10% plus 0.5. Example: from 34, back
                    // gives 37.9 and forward gives 30.1. Forward works only while the height is
                    // above 2.
                    GoalHeight += (GoalHeight * 0.1f) + 0.5f;
                }
                if (Input.GetAxis("Mouse ScrollWheel") > 0f && GoalHeight > 2) // forward
                {
                    GoalHeight -= (GoalHeight * 0.1f) + 0.5f;
                }







            }
            else
            {
                // In free mode the goal is the current clearance, so height is kept as flown, but
                // never below 1 + camheightboost.
                goalheight = Mathf.Max(1f + camheightboost, transform.position.y - Hit1.point.y);

            }

            // This simplifies to ground + goalheight. The camera eases toward it at rate 5, or 100
            // when below ground + 1 + camheightboost. Example: goal 34, ground 10, camera at 50,
            // dt 0.02 gives 50 + (44 - 50) × 0.1 = 49.4.
            float presetvalue = transform.position.y + (goalheight - (transform.position.y - Hit1.point.y));
            float adjustspeed = 5f;
            if (transform.position.y < Hit1.point.y + 1f + camheightboost)
            {
                adjustspeed = 100f;
            }
            presetvalue = Mathf.Lerp(transform.position.y, presetvalue, Time.unscaledDeltaTime * adjustspeed);

            transform.position = new Vector3(transform.position.x, presetvalue, transform.position.z);

        }
        // Parsed as `(!RtsControls && !RtsOnly) || rotate held`, so in RTS mode look works only
        // while the rotate input is held.
        if (!RtsControls && !RtsOnly || InputManager.AllRTSCamInputs[(int)InputManager.Rtsc.Rotate].Check() > 0)
        {
            if (!MenuManager.MenuOpen && !AutoCinematicMode)
            {
                RotAdd.x = Mathf.Lerp(RotAdd.x, Input.GetAxis("Mouse X") * 0.5f, (dt) * Smooth);//for rtsmode
                RotAdd.y = Mathf.Lerp(RotAdd.y, (InputManager.yInverted ? -1 : 1) * -Input.GetAxis("Mouse Y") * 0.5f, (dt) * Smooth);//for rtsmode

                rotation.y += RotAdd.x;//for rtsmode
                // Checks the pitch the next step would give. Past +85 or -85 degrees, further
                // motion in that direction is dropped. Example: speed 3, pitch 28.5 (85.5 degrees)
                // and a positive RotAdd.y stops. Yaw has no limit.
                Vector2 t = rotation;
                t.x += RotAdd.y;//for rtsmode
                t.x *= speed;
                if (t.x > 0)
                {
                    if (t.x > 85 && RotAdd.y > 0)
                    {
                        RotAdd.y = 0;
                    }
                }
                else
                {
                    if (t.x < -85 && RotAdd.y < 0)
                    {
                        RotAdd.y = 0f;
                    }
                }
                rotation.x += RotAdd.y;//for rtsmode
                // The Vector2 becomes (pitch, yaw, 0) degrees after scaling, so the camera never
                // rolls.
                transform.eulerAngles = (rotation * speed);
            }

        }

        // When a menu closes, the cursor state of the current mode is restored once.
        if (MenuManager.MenuOpen)
        {
            wasinmenu = true;
        }
        else if (wasinmenu)
        {
            wasinmenu = false;
            if (RtsControls)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
            else
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
        }
    }

    Vector3 boundrestrict;
    bool wasinmenu;
    /// <summary>
    /// Skips its first 11 calls, then on every later call fades the boundary material and clamps
    /// the position. PlayableBounds holds min x, max x, min z and max z in x, y, z and w. Height is
    /// capped at the lower of NavGrid.gpos.y + 20 and lastgrnd + 500.
    /// </summary>
    public void CheckBounds()
    {
        bcnter++;
        if (bcnter > 11)
        {
            boundrestrict = transform.position;
            if (!CinematicMode)
            {
                BndTrans.a = Mathf.Abs(boundrestrict.x - NavGrid.PlayableBounds.x);
                BndTrans.a = Mathf.Min(BndTrans.a, Mathf.Abs(boundrestrict.x - NavGrid.PlayableBounds.y));
                BndTrans.a = Mathf.Min(BndTrans.a, Mathf.Abs(boundrestrict.z - NavGrid.PlayableBounds.z));
                BndTrans.a = Mathf.Min(BndTrans.a, Mathf.Abs(boundrestrict.z - NavGrid.PlayableBounds.w));
                // Alpha grows as the nearest edge gets closer and is capped at 0.4. Example: 45
                // units gives 0.25, 30 units gives 0.5 capped to 0.4, and 60 or more gives 0.
                BndTrans.a = Mathf.Min(0.4f, 1f - Mathf.Min(1f, BndTrans.a / 60f));

            }
            else
            {
                BndTrans.a = 0f;
            }
            ThreadManager.BoundMat.color = BndTrans;



            boundrestrict.x = Mathf.Max(boundrestrict.x, NavGrid.PlayableBounds.x);
            boundrestrict.x = Mathf.Min(boundrestrict.x, NavGrid.PlayableBounds.y);
            boundrestrict.z = Mathf.Max(boundrestrict.z, NavGrid.PlayableBounds.z);
            boundrestrict.z = Mathf.Min(boundrestrict.z, NavGrid.PlayableBounds.w);
            boundrestrict.y = Mathf.Min(boundrestrict.y, Mathf.Min(NavGrid.gpos.y + 20f, lastgrnd + 500f));
            transform.position = boundrestrict;
        }

    }
    
    /// <summary>
    /// Draws nothing while Cinematic.IsPlaying. Otherwise it draws mode hints and the power label,
    /// shows the order menu when units are selected, and handles drag selection and right-click
    /// orders in RTS mode.
    /// </summary>
    private void OnGUI()
    {
        if (!Cinematic.IsPlaying)
        {

            if (CinematicMode)
            {
                if (!AutoCinematicMode && !FlyCin)
                {
                    ThreadManager.ShadowLabel(new Rect(Screen.width / 2 - 200, Screen.height - 200, 1000, 60), "Entering Auto Cinematic In: " + ((int)(autocintimer)), 18);
                    ThreadManager.ShadowLabel(new Rect(Screen.width / 2 - 200, Screen.height - 150, 1000, 60), "Press Any Key To Enter Fly Cinematic Mode", 18);
                }
            }
            if (AutoCinematicMode)
            {
                if (StartCinematicMode)
                {
                    ThreadManager.ShadowLabel(new Rect(Screen.width / 2 - 200, Screen.height - 100, 1000, 60), "Press Any Key To Take Control", 28);
                    // On the startup cinematic, any key except left mouse and K leaves cinematic
                    // entirely.
                    if (Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Mouse0) && !Input.GetKeyDown(KeyCode.K))
                    {
                        AutoCinematicMode = false;
                        CinematicMode = false;
                        StartCinematicMode = false;

                    }
                }
            }
            if (RtsControls)
            {
                ThreadManager.ShadowLabel(new Rect(8, Screen.height / 2, 1000, 60), "-Use WASD To Move Camera", 16);
                ThreadManager.ShadowLabel(new Rect(8, (Screen.height / 2) + 20, 1000, 60), "-Hold Middle Mouse To Look Around", 16);
                ThreadManager.ShadowLabel(new Rect(8, (Screen.height / 2) + 40, 1000, 60), "-Left Click & Drag Mouse To Select Units", 16);
                ThreadManager.ShadowLabel(new Rect(8, (Screen.height / 2) + 60, 1000, 60), "-Right Click To Order Selected Units To Location", 16);
            }
            if (!RtsControls && !ThirdPersoncam.AiPossesed)
            {
                string gn = "None";
                if (ThreadManager.CurrentActivePower >= 0)
                {
                    gn = ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].GodPowerName;
                    // The remaining cooldown is shown only for cooldowns longer than 1 second,
                    // rounded up, so 2.3 shows as 3.
                    if (ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].CoolTimer > 0 && ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].CoolDown > 1)
                        gn += "(Cool Down: " + (Mathf.Max(0, Mathf.CeilToInt(ThreadManager.ActivePowers[ThreadManager.CurrentActivePower].CoolTimer))) + ")";
                }
                if(!CinematicMode)
                ThreadManager.ShadowLabel(new Rect(Screen.width / 2 - 300, 20, 1000, 60), "God Power Selected: " + gn + " (Num keys or mouse wheel to switch)", 16);
            }

            if (OrderMenu != null)
            {
                // The order menu is shown only while Army.SelectionState is above 0, which also
                // keeps the average from dividing by zero.
                if (Army.SelectionState > 0)
                {
                    if (!OrderMenu.gameObject.activeInHierarchy)
                    {
                        OrderMenu.gameObject.SetActive(true);
                    }
                    SelectedAmountText.text = "Units Selected: " + Army.SelectionState;
                    AverageHpText.text = "Average Health: " + (Army.SelectionHp / Army.SelectionState);
                }
                else
                {
                    if (OrderMenu.gameObject.activeInHierarchy)
                    {
                        OrderMenu.gameObject.SetActive(false);
                    }
                }
            }
            currentTeamSelect = CurrentTeamSelect;
            if (RtsControls && !NoDragSelect)
            {
                float x = 0;
                float y = 0;
                // Input.mousePosition starts at the bottom left and GUI at the top left, so y is
                // flipped. Example: start (100, 500), cursor (300, 400), screen height 1080 gives
                // Rect(100, 580, 200, 100). The box shows only after 4 pixels of drag.
                if (Input.GetKey(KeyCode.Mouse0))
                {
                    x = Input.mousePosition.x - mousestart.x;
                    y = mousestart.y - Input.mousePosition.y;

                    if (Mathf.Abs(x) > 4 || Mathf.Abs(y) > 4)
                    {
                        GUI.Box(new Rect(mousestart.x, -mousestart.y + Screen.height, x, y), "");
                    }
                }

                // A toggle press moves the drag start to the cursor, so the selection below uses a
                // zero-size box there.
                if (InputManager.AllGlobalInputs[(int)InputManager.Gc.Rts].checkUp && !DisableRts)
                {
                    mousestart = Input.mousePosition;

                }

                if (Input.GetKeyUp(KeyCode.Mouse0) || (InputManager.AllGlobalInputs[(int)InputManager.Gc.Rts].checkUp && !DisableRts))
                {
                    Army.AiCompute.SetInt("suborder", 1);
                    DefaultButtonColors();
                    x = Input.mousePosition.x - mousestart.x;
                    y = mousestart.y - Input.mousePosition.y;
                    // Passes the box centre and half-size in screen pixels. Example: from (100,
                    // 500) to (300, 400) gives centre (200, 450) and half-size (100, 50).
                    Army.SelectAi(CurrentTeamSelect, Target.LatestTarg, (mousestart + new Vector2(Input.mousePosition.x, Input.mousePosition.y)) * .5f, new Vector2(Mathf.Abs(x * 0.5f), Mathf.Abs(y * 0.5f)));
                    RaycastHit Hit = new RaycastHit();
                    // Averages the ground hits under both corners. If the first ray misses, the
                    // previous SelectCenter takes its place; if the second misses, only the first
                    // hit is kept.
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(mousestart), out Hit))
                    {
                        SelectCenter = Hit.point;

                    }
                    Hit = new RaycastHit();
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out Hit))
                    {
                        SelectCenter = (SelectCenter + Hit.point) * 0.5f;

                    }
                }
                if (Input.GetKeyUp(KeyCode.Mouse1))
                {
                    // Arms the order sequence that Update runs over the following frames.
                    CheckOrder = true;
                    chkcount = 0;
                    // The order goes to a new target on the ground under the cursor; it registers with NavGrid in its Start.
                    RaycastHit OrderHit;
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out OrderHit))
                    {
                        Target order = new GameObject("Order Target").AddComponent<Target>();
                        order.transform.position = OrderHit.point;
                        order.LastPosition = SelectCenter;
                        order.TargetsTeam = CurrentTeamSelect;
                    }

                }
            }

        }

    }


    public void ChangeTeam(int plus)
    {
        // Does nothing while a static team is set. Otherwise the step is dropped at either end.
        // Example: with 3 teams at index 2, +1 leaves it at 2.
        if (StaticRtsTeam < 0)
        {
            if (plus > 0 && CurrentTeamSelect >= ThreadManager.Teams.Count - 1)
            {
                plus = 0;
            }
            if (plus < 0 && CurrentTeamSelect <= 0)
            {
                plus = 0;
            }
            CurrentTeamSelect += plus;
            TeamText.text = "" + (CurrentTeamSelect + 1);
        }
    }
    void ResetPrimaryButtonColors()
    {
        RtsButtons.Goto.color = Color.white;
        RtsButtons.GotoAttack.color = Color.white;

    }
    void ResetSecondaryButtonColors()
    {
        RtsButtons.HoldGround.color = Color.white;
        RtsButtons.Defend.color = Color.white;
        RtsButtons.Charge.color = Color.white;

    }

    /// <summary>
    /// Default orders are Goto and Defend (0 and 1), matching Start's "suborder" value of 1.
    /// </summary>
    void DefaultButtonColors()
    {

        ResetPrimaryButtonColors();
        ResetSecondaryButtonColors();
        RtsButtons.Goto.color = Color.green;
        RtsButtons.Defend.color = Color.green;
        PrimaryOrder = 0;
        SecondaryOrder = 1;




    }
    /// <summary>
    /// Only 0 and 1 highlight a button. The shader gets the current SecondaryOrder again here, and
    /// the static primaryOrder picks up the new value on the next Update.
    /// </summary>
    public void SetPrimary(int prim)
    {
        PrimaryOrder = prim;
        ResetPrimaryButtonColors();
        if (prim == 0)
        {
            RtsButtons.Goto.color = Color.green;
        }
        if (prim == 1)
        {
            RtsButtons.GotoAttack.color = Color.green;

        }
        Army.AiCompute.SetInt("suborder", SecondaryOrder);

    }

    /// <summary>
    /// Ignored on the frame left mouse is released, so a drag ending over a panel still selects.
    /// </summary>
    public void MouseInPanel()
    {
        if (!Input.GetKeyUp(KeyCode.Mouse0))
            NoDragSelect = true;
    }
    public void MouseOutPanel()
    {
        NoDragSelect = false;
    }
    /// <summary>
    /// Sends suborder -1 but records SecondaryOrder 3 and highlights Goto and HoldGround.
    /// </summary>
    public void Cancel()
    {
        CheckSubOrder = true;
        chkscount = 0;
        Army.AiCompute.SetBool("CheckSubOrder", true);
        Army.AiCompute.SetInt("suborder", -1);
        ResetPrimaryButtonColors();
        ResetSecondaryButtonColors();
        RtsButtons.Goto.color = Color.green;
        RtsButtons.HoldGround.color = Color.green;
        PrimaryOrder = 0;
        SecondaryOrder = 3;
    }
    public void HoldGround()
    {
        CheckSubOrder = true;
        chkscount = 0;
        Army.AiCompute.SetBool("CheckSubOrder", true);
        Army.AiCompute.SetInt("suborder", 3);
        SecondaryOrder = 3;
        ResetSecondaryButtonColors();
        RtsButtons.HoldGround.color = Color.green;

    }
    public void Defend()
    {
        CheckSubOrder = true;
        chkscount = 0;
        Army.AiCompute.SetBool("CheckSubOrder", true);
        Army.AiCompute.SetInt("suborder", 1);
        SecondaryOrder = 1;
        ResetSecondaryButtonColors();
        RtsButtons.Defend.color = Color.green;

    }
    public void Charge()
    {
        CheckSubOrder = true;
        chkscount = 0;
        Army.AiCompute.SetBool("CheckSubOrder", true);
        Army.AiCompute.SetInt("suborder", 2);
        SecondaryOrder = 2;
        ResetSecondaryButtonColors();
        RtsButtons.Charge.color = Color.green;

    }

    /// <summary>
    /// Unit index read from ThreadManager.armydata; negative means the shader found none. It is
    /// used to fetch that unit from Army.AllAi.
    /// </summary>
    private int CinGuy;
    private int CurrentGuyIndex;
    private int CurrentIdleGuyIndex;
    private int CurrentRunGuyIndex;
    private int lastm;
    /// <summary>
    /// Cinematic drift velocity in units per second, set per shot and slowed near the ground.
    /// </summary>
    private Vector3 CinMoveDir;
    /// <summary>
    /// Seconds left in the current auto cinematic shot; 0 or less starts a new pick.
    /// </summary>
    private float CinTimer;
    private Transform cintarg;

    /// <summary>
    /// Works on Euler degrees from 0 to 360. Values below 200 are capped at 70, values from 200 to
    /// 300 are raised to 300 (which is -60), and values of 300 and above are kept. Example: 100
    /// becomes 70, 250 becomes 300, 330 stays.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {

        if (angle < 200)
        {
            if (angle > 70)
                angle = 70;
        }
        else
        {
            if (angle < 300)
            {
                angle = 300;
            }

        }

        return angle;
    }
}
