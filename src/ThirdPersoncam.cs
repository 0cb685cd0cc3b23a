/*
 * Lets the camera possess one GPU-simulated AI unit and follow it. On the possess input, or
 * automatically when permanent possession is enabled, FindPossessUnit picks a unit. It either
 * dispatches compute kernel 9 along the camera direction or reads a spawn slot of a given army,
 * then stores the unit in ControlAi and ThreadManager.LocalAis[0]; a second call releases it.
 * LateUpdate places the camera behind the unit, sends movement and player position to
 * Army.AiCompute and publishes AiId as ControlledAi. The static fields carry possession state to
 * other code.
 */
using UnityEngine;

public class ThirdPersoncam : MonoBehaviour {
    public bool CpuControls = true;
    public bool DebugPaths = false;
    public bool DebugAiVisible = false;
    bool debugPaths = false;

    /// <summary>
    /// -1 means nothing is possessed; being static, every instance shares one possession, and Start
    /// resets it.
    /// </summary>
    static public int AiId = -1;
    public bool EnablePerminentPosses = false;
    public Army PerminentArmyPosses;
    public int AiIdPerminent = 0;
    int permcount = 0;
    public Army.GPUAi ControlAi;

    static public bool AiPossesed;

    /// <summary>
    /// Set at possession from the unit's Position.x, Height and Position.y, so the unit's 2D
    /// position maps to world x and z.
    /// </summary>
    static public Vector3 PossesedAiStartPosition;

    static public Vector3 CpuPlayerPosition;

    public Vector3 cpuPlayerPosition;

    static public Army.GPUAi ControledAi;

    [System.Serializable]
    public class DebugGRay
    {
        public bool EnableCameraRayDebug;
        public float FireRate = 0.2f;
        public Vector3 ExplosionForce;
        public bool ShowCast;
        public int CastCount;
        public float Range;
        public int Damage;
        public int Team;
    }
    public DebugGRay DebugGpuRayCast;

    public Army.GPUAi[] ar;
	void Start ()
    {
        AiId = -1;

        // One-slot array that LateUpdate refills from ThreadManager.LocalAis[0] each frame.
        ar = new Army.GPUAi[1];
        playercur = gameObject.GetComponent<FlyCam>();
        // Unparenting lets Update place the dust marker in world space without it moving along
        // with the camera.
        if (GroundDust != null)
        {
            GroundDust.parent = null;
        }

        Army.AiCompute.SetInt("LastControlledAi", -1);
    }

    Vector3 LastPos;

    FlyCam playercur;

    int attackcount = 0;

    public Transform GroundDust;
    void FindPossessUnit()
    {
        // Called while already possessing, the method acts as a toggle: it records the current
        // unit as LastControlledAi and takes the release branch below.
        if (AiId >= 0)
        {
            Army.AiCompute.SetInt("LastControlledAi", AiId);
        }

        if (AiId < 0)
        {
            // The readback array and buffers are created on the first selection and reused; slot 1
            // of the array receives the chosen unit in both modes.
            if (AiDebuggingSelected.Length == 0)
            {
                AiDebuggingSelected = new Army.GPUAi[2];
                RememberSelected = new ComputeBuffer(1, 4);
                DebugBuff = Army.NewArmyBuffer(2);
            }
            int[] select = new int[1];
            if (EnablePerminentPosses == false)
            {
                Army.AiCompute.SetBuffer(9, "ai", Army.AllAi);
                Army.AiCompute.SetBuffer(9, "debugai", DebugBuff);
                Army.AiCompute.SetTexture(9, "Grid", NavGrid.AiGpuGrid);
                Army.AiCompute.SetTexture(9, "Ground", NavGrid.GroundDepthTex);
                Army.AiCompute.SetInt("selectdebugnow", 1);
                // NullIfNothingSelected is set back to 0 at the end of the method.
                Army.AiCompute.SetInt("NullIfNothingSelected", 1);
                Army.AiCompute.SetBuffer(9, "rememberselect", RememberSelected);
                Army.AiCompute.SetVector("MyCamDir", Camera.main.transform.forward);
                Army.AiCompute.Dispatch(9, 1, 1, 1);


                ColBuff = new ComputeBuffer(2, 4);

                
                // GetData waits for the dispatch to finish, so the selection is read back in this
                // same frame.
                DebugBuff.GetData(AiDebuggingSelected);


                RememberSelected.GetData(select);

            }
            else//perminent possess just find from official army class
            {
                // The spawn entry's x is used as an index into Army.AllAi; this GetData overload
                // copies that single entry into slot 1.
                select[0] = PerminentArmyPosses.GetSpawnAi(AiIdPerminent).x;
                Army.AllAi.GetData(AiDebuggingSelected, 1, select[0], 1);
            }

            // A result with Health 0 or less leaves AiId at -1, so nothing is possessed.
            if (AiDebuggingSelected[1].Health > 0)
            {
                AiId = select[0];
                if (AiId >= 0 == false)
                {
                    Debug.Log("No ai found in raycast");
                }
                else
                {
                    PossesedAiStartPosition = new Vector3(AiDebuggingSelected[1].Position.x, AiDebuggingSelected[1].Height, AiDebuggingSelected[1].Position.y);

                    CpuPlayerPosition = PossesedAiStartPosition;

                    cpuPlayerPosition = CpuPlayerPosition;

                    ThreadManager.LocalAis[0] = AiDebuggingSelected[1];
                    ControlAi = AiDebuggingSelected[1];
                    AiPossesed = true;
                    // Runs FlyCam's update once right away, with AiPossesed already set.
                    playercur.Update();

                }

            }

        }
        
        else
        {
            // Release: control returns to the free-flying FlyCam, which re-reads its rotation.
            AiId = -1;
            AiPossesed = false;
            playercur.enabled = true;
            playercur.GetRotation();
        }
            
        Debug.Log("POSSESSED IS "+AiPossesed);
        Army.AiCompute.SetInt("NullIfNothingSelected", 0);
    }
    // Update is called once per frame
    void Update()
    {
        if (playercur != null)
        {
            playercur.CheckBounds();
        }

        // While Keypad0 is held, CastCount GPU rays are queued along the view each FireRate
        // seconds; ShowCast draws the queued rays in red.
        if(DebugGpuRayCast.EnableCameraRayDebug)
        {
            ftimer -= Time.deltaTime;
            if (ftimer < 0)
            {
                if(Input.GetKey(KeyCode.Keypad0))
                {
                    ftimer = DebugGpuRayCast.FireRate;
                    for(int i = 0; i < DebugGpuRayCast.CastCount; i++)
                    {
                        Army.AiCompute.SetVector("ExplosionForce", DebugGpuRayCast.ExplosionForce);
                        ThreadManager.GpuRayCastGlobal(transform.position,
                        transform.forward.normalized, DebugGpuRayCast.Range, DebugGpuRayCast.Damage, DebugGpuRayCast.Team);
                    }
                    
                    Debug.Log("Ray count: "+ThreadManager.RayQue.Count);
                }

                if(DebugGpuRayCast.ShowCast)
                {
                    for(int i = 0; i < ThreadManager.RayQue.Count; i++)
                    {
                        Debug.DrawRay(ThreadManager.RayQue[i].Start, ThreadManager.RayQue[i].Direction *ThreadManager.RayQue[i].Distance, Color.red);
                    }
                }
            }
        }

        Army.AiCompute.SetBool("PlayerAiVisible", DebugAiVisible);

        // debugPaths mirrors the last applied value, so the replacement shader is swapped only
        // when the flag changes, not every frame.
        if(DebugPaths != debugPaths)
        {
            debugPaths = DebugPaths;
            if(DebugPaths)
            {
                Camera.main.SetReplacementShader(Shader.Find("Custom/DebugNav"), "");
            }
            else
            {
                Camera.main.SetReplacementShader(null, "");
            }
        }

        if (GroundDust != null)
        {
            // The marker sits 40 units ahead of the camera, dropped onto whatever the downward ray
            // hits; with no hit it keeps the camera's height.
            nd = transform.position + transform.forward * 40;
            RaycastHit hit;
            hit = new RaycastHit();
            if (Physics.Raycast(nd, Vector3.down * 200, out hit))
            {
                nd.y = hit.point.y;
            }
            GroundDust.position = nd;
            lstpos = transform.position;
        }

        if(InputManager.AllGlobalInputs[(int)InputManager.GlobalInputNames.PossessUnit].checkDown)
        {
            // Manual possession is ignored in RTS mode and when permanent possession handles
            // selection.
            if(playercur.RtsControls == false && EnablePerminentPosses == false)
            FindPossessUnit();
        }
        if (EnablePerminentPosses)
        {
            // permcount counts frames; from the 16th on, selection is retried each frame until a
            // living unit is found.
            permcount++;
            if (AiId < 0 && permcount > 15)
            {
                FindPossessUnit();
            }
        }


        if (AiId >= 0)
        {
            // Each scroll step forward brings the camera 0.2 closer; -0.2 is the lower limit, and
            // there is no upper one.
            CamDist -= Input.mouseScrollDelta.y * 0.2F;
            if(CamDist < -0.2f)
            {
                CamDist = -0.2f;            
            }
        }


        if (Input.GetKey(KeyCode.Keypad0))
        {
            attackcount = 5;
        }
        attackcount--;
	}
    public float CamDist = 2;

    Vector3 nd;
    Vector3 lstpos;
    Vector3 newpos;

	public Army.GPUAi[] AiDebuggingSelected;
	public ComputeBuffer DebugBuff;
    public ComputeBuffer RememberSelected;
	public ComputeBuffer ColBuff;

	public static bool PositionToArmy;

    public static Vector3 ArmyPosition;
	void LateUpdate () 
    {
        

        // Publishes ControlAi as it stood before this frame's refresh below.
        ControledAi = ControlAi;

        cpuPlayerPosition = CpuPlayerPosition;
        if (AiId >= 0)
        {
            if (CpuControls)
            {
                Army.AiCompute.SetVector("cpuplayerpos", CpuPlayerPosition);
                Army.AiCompute.SetInt("usecpupos", 1);
            }
            else
            {
                Army.AiCompute.SetInt("usecpupos", 0);
            }

            AiPossesed = true;
            ar[0] = ThreadManager.LocalAis[0];
            // ControlAi keeps the copy taken at selection until ctimer exceeds eight frame times
            // plus 0.3 s, about 0.43 s at 60 fps (8 × 0.0167 + 0.3); ctimer is reset on release.
            ctimer += Time.deltaTime;
            if (ctimer > Time.deltaTime * 8 + 0.3f)
            {
                ControlAi = ar[0];
            }
            playercur.DisableMove = true;

            if (CpuControls == false)
            {
                // The camera rises as it closes in: CamDist 2 gives 1.55, CamDist -0.2 gives 1.55
                // + 2.2 × 0.1 = 1.77.
                float hei = 1.55f + Mathf.Max(0, (2 - CamDist) * 0.1f);
                if (playercur.enabled == false)
                {
                    playercur.enabled = true;
                }
                newpos = new Vector3(ControlAi.Position.x, ControlAi.Height + hei, ControlAi.Position.y);

                // LastPos eases toward the unit; while nothing is possessed it tracks the camera,
                // so the view glides from where the camera was.
                LastPos = Vector3.Lerp(LastPos, newpos, ThreadManager.Lerp * 0.5f);

                // The camera is offset 0.3 along world x, then pulled back along its view by
                // CamDist; a negative CamDist puts it slightly ahead.
                transform.position = LastPos + Vector3.right * 0.3f;

                transform.position -= transform.forward * CamDist;


                Vector3 camd = playercur.nd;
                // Input longer than 0.5 is scaled to unit length, shorter input keeps its length;
                // it is then sent at 0.6, or 1 with LeftShift, e.g. full forward becomes length
                // 0.6.
                if (camd.magnitude > 0.5)
                {
                    camd = camd.normalized;
                }
                float movespeed = 0.6f;
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    movespeed = 1;
                }
                Army.AiCompute.SetVector("PlayerDirection", camd * movespeed);
            }
            else
            {

                // In CPU-control mode FlyCam is switched off, and the shader gets cpuplayerpos
                // with usecpupos set to 1.
                playercur.enabled = false;

            }
        }
        else
        {
            LastPos = transform.position;
            AiPossesed = false;
            playercur.DisableMove = false;
            ctimer = 0;
        }

        // ControlledAi is sent as -1 when nothing is possessed; the check skips the write when no
        // compute shader is assigned.
        if(Army.AiCompute)
        {
            Army.AiCompute.SetInt("ControlledAi", AiId);
        }
    }

    float ctimer;
    float ftimer;
}
