/*
 * Links a synced networked object to a player slot in the Army found by ArmyName. The owner
 * watches ThirdPersoncam.AiId, broadcasts a new slot reliably through ChangeOwnedAi, and while it
 * holds a slot pushes its position, camera direction and click state into Army.SyncPlayerAvatar
 * each frame. Other copies push the smoothed TransformSync position, rotation and movement for the
 * slot they were told.
 */
using UnityEngine;

//Paste to Transformsync object linking an AI unit
public class TransformToAi : MonoBehaviour
{
    public Army AiArmy;
    public int MyAi;
    TransformSync Ts;
    NetworkViewTELVOTRO nv;
    public string ArmyName = "USWW2";
    int lastai = -1;
    private void Start()
    {
        MyAi = -1;
        Trns = new Army.MultiplayerTransform();
        Trns.Position = new Vector3();
        Trns.Forward = new Vector3();
        Trns.MoveDir = new Vector3();
        nv = this.gameObject.GetComponent<NetworkViewTELVOTRO>();
        Ts = this.gameObject.GetComponent<TransformSync>();
        nv.RegisterRpc("ChangeOwnedAi", this);
        AiArmy = GameObject.Find(ArmyName).GetComponent<Army>();
    }
    /// <summary>
    /// Reliable RPC receiver; sets the slot this copy forwards to the Army.
    /// </summary>
    public void ChangeOwnedAi(ushort NewAi)
    {
        Debug.Log("recieved owner change " + transform.name + " ai " + NewAi);
        MyAi = NewAi;
    }
    Army.MultiplayerTransform Trns;
    void Update()
    {
        if (nv.IsOwner)
        {
          
            // Once a valid id has been sent, changes to a negative id are ignored, so MyAi keeps
            // the last valid slot.
            if(lastai!= ThirdPersoncam.AiId)//If my ai changes from a null id
            {
                if(ThirdPersoncam.AiId>=0 || lastai < 0)
                {
                    MyAi = ThirdPersoncam.AiId;
                    lastai = ThirdPersoncam.AiId;
                    ushort sendai =(ushort) lastai;
                    Debug.Log("Synced owner change!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    nv.RPC("ChangeOwnedAi", sendai, NetworkViewTELVOTRO.SendType.EveryoneReliable);
                }
             
            }
            if (MyAi >=0)
            {
                // Lets the object carrying ControllerToTransform write its position and yaw into
                // this TransformSync's OwnerPos and OwnerYRot.
                ControllerToTransform.MySyncTrans = Ts;
                Trns.Position = Ts.OwnerPos;
                Trns.Forward = Camera.main.transform.forward;
                Trns.MoveDir =Camera.main.transform.forward;
                if (Input.GetKeyUp(KeyCode.Mouse0)) {
                    // State is 1 only on the frame the left mouse button is released.
                    Trns.State = 1;
                }else
                {
                    Trns.State = 0;
                }
                if (MyAi >= 0)
                {
                    AiArmy.SyncPlayerAvatar(ref Trns, MyAi);
                }
            }
        }else
        {
            Trns.Position = Ts.SmoothPos;
            Trns.Forward = Ts.SmoothRot * Vector3.forward;
            Trns.MoveDir = Ts.MoveDirection;
            if (MyAi >= 0)
            {
                AiArmy.SyncPlayerAvatar(ref Trns, MyAi);
            }
        }
        //Sync up Position/Rotation from TransformSync
    }
}
