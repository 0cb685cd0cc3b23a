/*
 * Replicates one networked object's position, yaw, movement and look pitch as bytes. Every
 * ToServerSendRate seconds the owner splits its position into a coarse cell (GridPos) and a fine
 * offset inside it, sends the cell reliably when it changes or on a jittered timer, and sends a
 * six-byte offset, yaw, move-direction and pitch packet each tick. On the server the non-owner
 * copy takes these through SyncGrid and SyncLocalGrid and keeps the bytes TransformServer batches;
 * clients receive the batches through ApplyNewGrid, SetLocalBytePos and SetMoveRotByte. Non-owner
 * copies then dead-reckon along MoveDirection or ease toward the decoded position, and lerp
 * rotation. TransformServer drives TransUpdate, and the static AllTransforms list, sorted by
 * ObjectId, is the index space both sides share.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//This handles the dynamics of transform spawning and replication.
public class TransformSync : MonoBehaviour//Runs on server:Async per
{
    //HOW MUCH WORLD SIZE AMOUNT
    public float MaxWorldSize = 4000;//How far out time is. NOTE NEVER USE A FLOAT IN A BYTEARRAY
    /// <summary>
    /// Overwritten in Start with MaxWorldSize / 256, so 256 cells span the world on each axis; 4000
    /// gives 15.625 units per cell.
    /// </summary>
    float GridSize = 4;
    public  float ToServerSendRate = 0.05f;//Client to server
    public bool PositionThisTransform = true;


    public int StressServ=1;
    public int StressMult=1;
    [HideInInspector]
    public float stimer = 0.0f;
    byte[] bts;
    ushort[] fts;
    [HideInInspector]
    public NetworkViewTELVOTRO nv;//Client use
    float bmlt;//Byte float mult
    float bdiv;//Byte divider

    public Vector3 OwnerPos;
    Vector3 LastOwnerPos;
    public float OwnerYRot;
    public float OwnerForwardY;//0-1,Packed to 0-255
    public Vector3 MoveDirection;
    [HideInInspector]
    public int RecievesSinceLast = 0;//Track for action commands
    [HideInInspector]
    public Vector3 NewPos;//Client use
    [HideInInspector]
    public Quaternion NewQuatRot;
    [HideInInspector]
    public Vector3 SmoothPos;
    [HideInInspector]
    public Quaternion SmoothRot;
    [HideInInspector]
    public byte ByteRot;
    [HideInInspector]
    public byte ByteMove;
    [HideInInspector]
    public byte ByteVert;
    public float SmoothVertDir;
    Vector3 NewRot;
    Vector3 LastPos;
    Quaternion LastQuatRot;
    float curlerptime;
    float curlerptimerot;
    float curlerp;

    public Vector3 GridPos;//Client Use                                                       The breakdown, albiet might need more precision   30m/127*254=60.03
    Vector3 LastGridPos;
    public Vector3 LocGridPos;//Client send byteform converted to uints. For best precision, multiple locgrid precision by 1.1f                   The inbetweens, or:30/250=0.12
    float LocPrecision;
    /// <summary>
    /// mygrid is what TransformServer sends as each transform's position bytes; SyncLocalGrid and
    /// SetLocalBytePos write fine offsets into it and ApplyNewGrid writes cell bytes, while
    /// sentgrid keeps the last cell bytes for the SendNewGrid relay.
    /// </summary>
    [HideInInspector]
    public byte[] mygrid;
    [HideInInspector]
    public byte[] sentgrid;
    byte[] mypos;
    float sendgrd = 0.0f;
    /// <summary>
    /// Shared by all instances; an object's index in this list is its id in TransformServer
    /// packets.
    /// </summary>
    public static List<TransformSync> AllTransforms;
    float CalculatedServSend = 0;
    float ServTimer = 0;

    /// <summary>
    /// Orders by ObjectId so list order depends on network ids rather than on the order Start ran;
    /// every entry needs nv assigned.
    /// </summary>
    public void SortTransforms()
    {
        AllTransforms.Sort(new Comparison<TransformSync>((TransformSync p1, TransformSync p2) =>
        {
            return p1.nv.ObjectId.CompareTo(p2.nv.ObjectId);
        }));
    }
    /// <summary>
    /// Truncates to whole cells: x = 100 with GridSize 15.625 is 6.4, so cell 6.
    /// </summary>
    void SetGridPos()//Client .These are all ints at the end. Translated to ints server side. 
    {
        GridPos.x = (int)(OwnerPos.x / GridSize);
        GridPos.y = (int)(OwnerPos.y / GridSize);
        GridPos.z = (int)(OwnerPos.z / GridSize);
    }
    public int ObId;
    /// <summary>
    /// The offset from the cell origin plus a tenth of a cell, in LocPrecision steps: x = 100 in
    /// cell 6 gives (100 - 93.75 + 1.5625) / 0.0732 = 106.7, byte 106. A full-cell offset reaches
    /// about 234, so it fits a byte, and the margin keeps offsets up to a tenth of a cell below the
    /// origin above zero.
    /// </summary>
    void SetLocalGridPos()//Client side uses vec3 version 
    {
        LocGridPos.x = (int)((OwnerPos.x - GridPos.x * GridSize + GridSize * 0.1f) / LocPrecision);
        LocGridPos.y = (int)((OwnerPos.y - GridPos.y * GridSize + GridSize * 0.1f) / LocPrecision);
        LocGridPos.z = (int)((OwnerPos.z - GridPos.z * GridSize + GridSize * 0.1f) / LocPrecision);
        mypos[0] = (byte)LocGridPos.x;
        mypos[1] = (byte)LocGridPos.y;
        mypos[2] = (byte)LocGridPos.z;
        // Yaw in 1.40625-degree steps: 90 degrees becomes byte 64.
        mypos[3] = (byte)(OwnerYRot / RotMlt);
        // Pitch from -1 to 1 mapped onto 0 to 255; a level look, 0, gives 127.
        mypos[5] = (byte)((OwnerForwardY * 0.5f + 0.5f) * 255.0f);
        curposmove = OwnerPos;
        curposmove.y = 0;
        // Horizontal displacement since the last tick times the send frequency, i.e. speed in
        // units per second; below 1 unit per second byte 0 is sent, which receivers turn into a
        // zero MoveDirection.
        checkdir = (curposmove - lastposmove)* (1.0f/ToServerSendRate);
        lastposmove = curposmove;
        if (checkdir.magnitude > 1.0f)
        {
            mypos[4] = DirectionCalc.CalculateInputDirection(checkdir);
        }else
        {
            mypos[4] = 0;
        }
    }
    /// <summary>
    /// Leaves both shared lists; when an owned object empties AllTransforms the list becomes null,
    /// which stops TransformServer.Update from advancing any TransformSync until the next Start
    /// recreates it.
    /// </summary>
    void OnDestroy()
    {
        if (AllTransforms != null)
        {
            AllTransforms.Remove(this);
            TransformServer.TransformUpdates.Remove(this);
        }
        if (nv.IsOwner && AllTransforms != null && AllTransforms.Count == 0)
        {
            AllTransforms = null;
        }

    }
    private void Start()
    {
        sentgrid = new byte[3];
        // A random start of 0 to 5 seconds spreads the periodic cell resends of different objects
        // apart.
        sendgrd = UnityEngine.Random.value * 5.0f;
        CalculatedServSend = ToServerSendRate;
        dffmlt = 0.5f;
        MoveDirection = new Vector3();
        RotMlt = 360.0f / 256.0f;
        smlt = (1.0f / ToServerSendRate);
        SmoothRot = Quaternion.identity;
        NewQuatRot = Quaternion.identity;
        LastQuatRot = Quaternion.identity;
        vals = new ushort[2];
        if (AllTransforms == null)
        {
              AllTransforms = new List<TransformSync>();
        }
        AllTransforms.Add(this);
        // TransformServer.TransformUpdates must already exist here, so TransformServer.Start has
        // to run first.
        TransformServer.TransformUpdates.Add(this);
        mygrid = new byte[3];
        mypos = new byte[6];
        // With MaxWorldSize 4000, LocPrecision is 15.625 / 256 * 1.2 = 0.0732 units per step, so
        // one byte spans about 18.7 units, more than a cell.
        GridSize = MaxWorldSize / 256.0f;
        LocPrecision = GridSize / 256.0f * 1.2f;// The higher the number sent, the closer you can get
        bmlt = 65534.0f / MaxWorldSize;
        bdiv = MaxWorldSize / 65534.0f;
        fts = new ushort[4];
        bts = new byte[fts.Length * 4];
        nv = this.gameObject.GetComponent<NetworkViewTELVOTRO>();
        nv.RegisterRpc("SyncGrid", this);
        nv.RegisterRpc("SyncLocalGrid", this);
        nv.RegisterRpc("DamageTest", this);
        ppos = new Vector3();
        rpos = new Vector3();
        LastQuatRot = new Quaternion();
        NewPos = transform.position;
        NewRot = transform.eulerAngles;
        NewQuatRot = transform.rotation;
        // Static flag: each new instance makes owners re-sort AllTransforms during the next 0.3
        // seconds.
        BeginSort = true;
    }
    static bool BeginSort = false;
    float sortimer;
    public bool GridUpdate = false;
    ushort[] vals;
    float damtimer = 0.0f;
    Vector3 lastposmove;
    Vector3 checkdir;
    Vector3 curposmove;
    Vector3 newpos;
    Vector3 ppos;
    Vector3 rpos;
    float smlt;
    float RotMlt;
    public void DamageTest(ushort[] Damage)
    {
        vals = Damage;
        damtimer = 6.0f;
    }
    /// <summary>
    /// Only the non-owner copy acts; GridUpdate puts this cell into the next grid relay of
    /// TransformServer.SendPos.
    /// </summary>
    public void SyncGrid(byte[] grd)//On Server.Unreliable send of grid position. Should be about 1meter res
    {
        if (!nv.IsOwner)
        {
        
            if (grd.Length >= 3)
            {
                GridUpdate = true;
                ApplyNewGrid(grd, 0);
               
            }
            else
            {
                Debug.Log("Grid byte length too short..");
            }
        }
    }
    /// <summary>
    /// Reads three cell bytes at start; both callers make sure they exist.
    /// </summary>
    public void ApplyNewGrid(byte[] grd,int start)
    {
        if (!nv.IsOwner)
        {
            mygrid[0] = grd[start];
            mygrid[1] = grd[start + 1];
            mygrid[2] = grd[start + 2];
            sentgrid[0] = grd[start];
            sentgrid[1] = grd[start + 1];
            sentgrid[2] = grd[start + 2];
            GridPos.x = grd[start];
            GridPos.y = grd[start + 1];
            GridPos.z = grd[start + 2];
        }
    }
    /// <summary>
    /// Decodes the owner's six-byte tick: bytes 0-2 offset, 3 yaw, 4 move direction, 5 pitch. The
    /// raw bytes are kept in ByteRot, ByteMove and ByteVert for TransformServer.SendMove, and the
    /// decoded position is checked against SmoothPos.
    /// </summary>
    public void SyncLocalGrid(byte[] grd)//LocGridPos and GridPos are translated to NewPos and SmoothPos
    {
        if (!nv.IsOwner)
        {
            if (grd.Length >= 6)
            {
                mygrid[0] = grd[0];
                mygrid[1] = grd[1];
                mygrid[2] = grd[2];
                LocGridPos.x = grd[0];
                LocGridPos.y = grd[1];
                LocGridPos.z = grd[2];
                ByteRot = grd[3];
                ByteMove = grd[4];//Pack as local move!
                ByteVert = grd[5];
                
                SmoothVertDir = ((ByteVert / 255.0f)-0.5f)*2.0f;
                rpos.y= (grd[3]*RotMlt);
                NewRot = rpos;
                // Starting the rotation lerp from the current SmoothRot avoids a jump when a new
                // target arrives mid-lerp.
                LastQuatRot = SmoothRot;
                NewQuatRot = Quaternion.Euler(NewRot);
                GetPosFromGrid();
                pdst = Vector3.Distance(NewPos, SmoothPos);
                if (grd[4] == 0)
                {
                    MoveDirection = Vector3.zero;
                }
                else
                {
                    MoveDirection = DirectionCalc.GetInputDirection(grd[4]);
                }
                // Errors under 0.2 plus 0.2 per unit of speed are left to dead reckoning, over 10
                // units snap, and those in between set correct so TransUpdate eases in.
                if(pdst> 0.2f+(MoveDirection.magnitude*0.2)) {
                
                if (pdst> 10.0f)
                    {
                        SmoothPos = NewPos;
                    }else
                    {
                        correct = true;
                    }
                }
                curlerptime = 0;
                curlerptimerot = 0;
            }
            else {
                Debug.Log("Grid local byte length too short..");
            }
        }
    }
  
    public void SetLocalBytePos(byte[] grd,int start)
    {
        if (!nv.IsOwner)
        {
            // ServTimer is the time since the previous position packet and becomes the expected
            // interval; with packets every 1 second and sendMoveRate 0.1, dffmlt = 1 / 0.1 * 0.6 =
            // 6, so the correction lerp hits its 0.999 cap about 0.17 seconds after ServTimer
            // restarts.
            CalculatedServSend = ServTimer;
            dffmlt = Mathf.Max(0.1f, CalculatedServSend/TransformServer.sendMoveRate*0.6f);
            ServTimer = 0;
            mygrid[0] = grd[start];
            mygrid[1] = grd[start + 1];
            mygrid[2] = grd[start + 2];
            LocGridPos.x = grd[start];
            LocGridPos.y = grd[start + 1];
            LocGridPos.z = grd[start + 2];
            GetPosFromGrid();
            pdst = Vector3.Distance(NewPos, SmoothPos);
            // Looser threshold than SyncLocalGrid: 0.5 plus 0.3 per unit of speed.
            if (pdst > 0.5f+(MoveDirection.magnitude*0.3)) {
                if (pdst > 10.0f)
                {
                    SmoothPos = NewPos;
                }else
                {
                    correct = true;//Try smooththe correction
                }
            }
        }
    }
    float pdst;
    //Local direction set
    public void SetMoveRotByte(byte[] grd, int start,byte sendmode)
    {
        if (!nv.IsOwner)
        {
            // Counted here; TransformServer.SendMove zeroes it on the server.
            RecievesSinceLast++;
            if (grd[start] == 0)
            {
                MoveDirection = Vector3.zero;
            } else
            {
                MoveDirection = DirectionCalc.GetInputDirection(grd[start]);
            }
            if (sendmode == 0)
            {
                rpos.y = (grd[start + 1] * RotMlt);
                NewRot = rpos;
                LastQuatRot = SmoothRot;
                NewQuatRot = Quaternion.Euler(NewRot);
                curlerptimerot = 0;
            }else
            {
                SmoothVertDir = ((grd[start + 1] / 255.0f) - 0.5f) * 2.0f;
            }
            curlerptime = 0;
        }
    }
    /// <summary>
    /// Inverse of SetGridPos and SetLocalGridPos: 6 * 15.625 + 106 * 0.0732 - 1.5625 = 99.95 for
    /// the x = 100 example. LastPos keeps SmoothPos as the start of any correction lerp.
    /// </summary>
    public void GetPosFromGrid()
    {
        
        LastPos = SmoothPos;
        NewPos.x = GridPos.x * GridSize + (LocGridPos.x * LocPrecision)-GridSize*0.1f;
        NewPos.y = GridPos.y * GridSize + (LocGridPos.y * LocPrecision)-GridSize * 0.1f;
        NewPos.z = GridPos.z * GridSize + (LocGridPos.z * LocPrecision)-GridSize * 0.1f;
    }
    int wcnt = 0;
    public void TransUpdate()
    {
        wcnt++;
        // Does nothing during the first ten calls after creation.
        if (TELVOTRONetworkUdp.Online && wcnt>10)
        {
            if (nv.IsOwner)//Local transform .Serverside client side,we can move
            {
                // Sorts at once, since sortimer starts at zero, and again once 0.3 seconds have
                // passed, then clears the shared flag.
                if (BeginSort)
                {
                    if (sortimer <= 0)
                    {
                        SortTransforms();
                    }
                    sortimer +=Time.deltaTime;
                    if(sortimer> 0.3f)
                    {
                        sortimer = 0;
                        BeginSort = false;
                        SortTransforms();
                    }
                }
                // A middle click raycasts from the main camera; on a TransformSync hit it sends
                // DamageTest reliably to client OwnerId - 1, with 60 in nw[0] and the hit object's
                // OwnerId in nw[1].
                if (Input.GetKeyDown(KeyCode.Mouse2))
                {
                    Debug.Log("PEW!");
                    RaycastHit hit=new RaycastHit();
                    if(Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward*1000.0f, out hit))
                    {
                        TransformSync ts = hit.transform.gameObject.GetComponent<TransformSync>();
                        if (ts != null)
                        {
                            ushort[] nw = new ushort[3];
                            nw[1] = (ushort)ts.nv.OwnerId;
                            nw[0] =60;
                            Debug.Log("enemy hit");
                            ts.nv.RPCClient("DamageTest", nw, NetworkViewTELVOTRO.SendType.ToClientReliable, (int)ts.nv.OwnerId - 1);
                        }
                    }
                }
                sendgrd += Time.unscaledDeltaTime;
                stimer += Time.unscaledDeltaTime;
                if (stimer >= ToServerSendRate)
                {
                    stimer = 0;
                    if (PositionThisTransform)
                    {
                        // When PositionThisTransform is false, OwnerPos and OwnerYRot come from
                        // other code, such as ControllerToTransform.
                        OwnerPos = transform.position;
                        OwnerYRot = transform.eulerAngles.y;
                        OwnerForwardY =Camera.main.transform.forward.y;
                    }
                    SetGridPos();//Maybe needs to be  berformed seperately, but will leave in for now.
                    //Network overflow caution need to send another send var for grid update.Since two bytes..
                    //If you've moved more than 4.0f meters, send grid update
                    if (Vector3.Distance(LastGridPos, GridPos) > 0.1f || sendgrd>4.0f)//Send rarely,not every cycle
                    {
                        // Cell coordinates are whole numbers, so the 0.1 test fires on any cell
                        // change; otherwise the cell is resent once sendgrd passes 4 seconds.
                        sendgrd = UnityEngine.Random.value*0.5f;//Jitter a bit under 0.5 seconds
                        LastGridPos = GridPos;
                        mygrid[0] = (byte)GridPos.x;
                        mygrid[1] = (byte)GridPos.y;
                        mygrid[2] = (byte)GridPos.z;
                        for (int i = 0; i < StressMult; i++)
                        {
                           
                        }
                        if (!TELVOTRONetworkUdp.IsServer)
                        {

                            nv.RPC("SyncGrid", mygrid, NetworkViewTELVOTRO.SendType.ToServerReliable);
                        } else
                        {
                            // On the server nothing is sent; the flag makes
                            // TransformServer.SendPos relay this cell to clients.
                            GridUpdate = true;
                        }
                        sentgrid[0] = mygrid[0];
                        sentgrid[1] = mygrid[1];
                        sentgrid[2] = mygrid[2];
                        
                        if (!TELVOTRONetworkUdp.IsServer)
                        {
                            for (int s = 0; s < StressServ; s++)
                            {
                              
                            }
                        }

                    }
                    SetLocalGridPos();
                    if (!TELVOTRONetworkUdp.IsServer)
                    {
                        for (int i = 0; i < StressMult; i++)
                        {
                            nv.RPC("SyncLocalGrid", mypos, NetworkViewTELVOTRO.SendType.ToServerOnly);
                        }
                    }else
                    {
                        ByteMove = mypos[4];
                        ByteRot = mypos[3];
                        // mygrid now refers to mypos, whose first three bytes are the fine offsets
                        // TransformServer sends; the byte copies mirror what SyncLocalGrid stores
                        // for remote owners.
                        mygrid = mypos;
                        RecievesSinceLast += 1;
                        ByteVert = mypos[5];
                    }
                }
            }
            else if(!TransformServer.noServerPlayer || !TELVOTRONetworkUdp.IsServer)//Slave transform. We cant move these.
            {
                // Runs on clients, and on the server unless noServerPlayer is set.
                ServTimer += Time.unscaledDeltaTime;

                curlerptimerot += Time.unscaledDeltaTime;
                curlerptime += Time.unscaledDeltaTime;
                curlerp = Mathf.Min(1.0f, (curlerptime / ToServerSendRate));
                if (correct)
                {
                  
                    // Eases from where SmoothPos stood when the last position arrived; within 0.05
                    // units the correction ends and dead reckoning resumes.
                    SmoothPos = Vector3.Lerp(LastPos, NewPos,Mathf.Min(0.999f, (ServTimer / CalculatedServSend) * dffmlt));
                    if (Vector3.Distance(SmoothPos, NewPos) < 0.05f)
                    {
                        correct = false;
                    }
                }
                else
                {
                    SmoothPos += MoveDirection * Time.unscaledDeltaTime;
                }
                
     

                // Rotation reaches its target after twice ToServerSendRate, 0.1 seconds with the
                // default 0.05.
                SmoothRot = Quaternion.Lerp(LastQuatRot, NewQuatRot, Mathf.Min(1.0f, curlerptimerot / (ToServerSendRate * 2.0f)));
             
                if (PositionThisTransform)
                {
                    transform.position = SmoothPos;
                    transform.rotation = SmoothRot;
                }

            }
        }
    }
    /// <summary>
    /// On owned objects, shows the last DamageTest values for 6 seconds after they arrive.
    /// </summary>
    void OnGUI()
    {
        if (nv.IsOwner)
        {
            damtimer -= Time.unscaledDeltaTime;
            if (damtimer > 0.0f)
            {
                GUI.Label(new Rect(Screen.width / 2, Screen.height / 2, 400, 30), "You were Damaged! "+vals[0]+" From: "+vals[1]);
            }
        }
    }
    bool correct;
    float dffmlt;
}
