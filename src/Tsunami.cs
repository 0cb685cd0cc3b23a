/*
 * Moves a wave object forward across the ground, holding it a fixed height above whatever a
 * downward raycast hits and drifting it from side to side. Awake points it opposite to
 * SpawnCamOff, optionally taken from the main camera's dominant horizontal axis, and lines the
 * LiqChilds emitters up along its right axis. The first Update sets the wobble from NavGrid.gs,
 * scales emission and calls SpawnCam. Each time the distance travelled passes the largest
 * component of SpawnCamOff, SpawnCam runs again, moving the wave back to its start if SpawnCamera
 * is set. With Expire on, after TimeToExpire seconds emission fades and the object is destroyed.
 */
using UnityEngine;

public class Tsunami : MonoBehaviour
{
    public float TsunamiHeight = 50f;
    public float MoveSpeed = 7f;
    bool right;
    float rightrack;
    public float SideWobble = 100f;
    public bool SpawnCamera = true;
    public bool SpawnCameraForwardRev;
    public Vector2 SpawnCamOff;

    public float TimeToExpire = 20;
    public bool Expire;
    float ExpireTimer;
    private void Awake()
    {
        // Unparenting makes the later localScale and position writes act in world space.
        transform.parent = null;

        float sscale = 0;
        if (SpawnCameraForwardRev) {
            Vector3 fwd = Camera.main.transform.forward;
            // Example: a camera forward of (0.3, -0.5, -0.9) has |x| < |z| and z < 0, so
            // SpawnCamOff becomes (0, -1), the scale becomes (60, 0, 15) and sscale is 60.
            if (Mathf.Abs(fwd.x) >= Mathf.Abs(fwd.z)) {
                if (fwd.x >= 0f) {
                    SpawnCamOff = new Vector2(1, 0);
                }
                if (fwd.x < 0f) {
                    SpawnCamOff = new Vector2(-1, 0);
                }
                transform.localScale = new Vector3(15, 0, 60f);
                sscale = transform.localScale.z;
            } else {
                if (fwd.z >= 0f) {
                    SpawnCamOff = new Vector2(0, 1);
                }
                if (fwd.z < 0f) {
                    SpawnCamOff = new Vector2(0, -1);
                }
                transform.localScale = new Vector3(60f, 0, 15f);
                sscale = transform.localScale.x;
            }
        }


        // The wave faces away from the offset side: an offset of (1, 0) gives forward (-1, 0, 0).
        Vector3 mt = new Vector3(-SpawnCamOff.x, 0, -SpawnCamOff.y).normalized;
        transform.forward = mt;
        if (Mathf.Abs(mt.z) > Mathf.Abs(mt.x) && SpawnCamera) {
            
            transform.localScale = new Vector3(200f, 0, 10f);
        }

        if (LiqChilds.Length > 0) {
            // Shifts back by half of sscale per child, and each child then steps sscale before
            // placement; with sscale 60 and three children the shift is -90 and the children land
            // at -30, +30 and +90 along right. sscale stays 0 without SpawnCameraForwardRev, which
            // stacks every child on this position.
            transform.position -= transform.right * (sscale / 2f * LiqChilds.Length);

            float off = sscale;
            Vector3 childPosition = transform.position;
            Vector3 ls = transform.localScale;
            for (int i = 0; i < LiqChilds.Length; i++) {
                childPosition += transform.right * off;
                LiqChilds[i].transform.position = childPosition;
                LiqChilds[i].transform.forward = transform.forward;
                LiqChilds[i].transform.localScale = ls;
            }
        }
    }

    void Start()
    {
        sp = true;
        le = gameObject.GetComponent<LiquidEmmitter>();
    }
    void SpawnCam(Vector2 side)
    {
        strt = transform.position;
        if (SpawnCamera) {
            // The offset is rescaled to half of NavGrid.gs, which also sets Update's respawn
            // distance: gs 100 and offset (0, -1) give (0, -50), so the wave restarts every 50
            // units travelled.
            SpawnCamOff = SpawnCamOff.normalized * (NavGrid.gs) * 0.5f;
            side = SpawnCamOff;

            Vector3 plc = NavGrid.gpos;
            plc.x += NavGrid.gs * 0.5f;
            plc.z += NavGrid.gs * 0.5f;
            plc.x += side.x;
            plc.z += side.y;
            plc.y = 2000f;
            plc.y = TsHeight(plc).y;
            transform.position = plc;
            strt = plc;
        }
    }

    /// <summary>
    /// Casts down from y 2000; on a hit, y becomes the hit height plus TsunamiHeight, and on a miss
    /// y stays 2000.
    /// </summary>
    Vector3 TsHeight(Vector3 strt)
    {
        strt.y = 2000f;
        ht = new RaycastHit();
        if (Physics.Raycast(strt, Vector3.down * 5000f, out ht)) {
            strt.y = (ht.point.y + TsunamiHeight);
        }
        return strt;
    }
    Vector3 curmove;

    RaycastHit ht;
    float dsttrack;
    Vector3 strt;
    public LiquidEmmitter[] LiqChilds;
    bool sp;
    LiquidEmmitter le;
    void Update()
    {
        if (Expire) {
            ExpireTimer += Time.deltaTime;
            if (ExpireTimer >= TimeToExpire) {
                // Emission drops by 4 per second on this emitter and on each child, and the object
                // is destroyed once this emitter reaches zero.
                if (le.EmissionPerSecond > 0) {
                    le.EmissionPerSecond -= Time.deltaTime * 4f;
                    for (int i = 0; i < LiqChilds.Length; i++) {
                        LiqChilds[i].GetComponent<LiquidEmmitter>().EmissionPerSecond -= Time.deltaTime * 4f;
                    }
                } else {
                    le.EmissionPerSecond = 0f;
                    UnityEngine.Object.Destroy(gameObject);
                }
            }
        }

        // Runs once, on the first Update after Start has set sp and found le. Emission is scaled
        // by max(0.7, wobble / 1500): gs 5000 gives a wobble of 2000 and a factor of about 1.33.
        if (sp && !Expire) {
            SideWobble = NavGrid.gs * 0.4f;
            le.EmissionPerSecond *= Mathf.Max(0.7f, SideWobble / 1500f);
            sp = false;
            SpawnCam(SpawnCamOff);
            transform.position += transform.right * (SideWobble * 0.5f);
            transform.position += transform.forward * (SideWobble * 0.25f);
        }

        transform.position += transform.forward * MoveSpeed * Time.deltaTime;

        dsttrack += MoveSpeed * Time.deltaTime;
        // Each frame moves a random 0 to 10 percent of SideWobble sideways and adds it to
        // rightrack; once the total reaches SideWobble, the direction flips. right starts false,
        // so the first sweep goes left.
        if (SideWobble > 0) {
            if (right) {
                float rnd = UnityEngine.Random.value;
                transform.position += transform.right * rnd * SideWobble * 1f * 0.1f;
                rightrack += rnd * SideWobble * 1f * 0.1f;
                if (rightrack >= SideWobble) {
                    rightrack = 0f;
                    right = false;
                }
            } else {
                float rnd = UnityEngine.Random.value;
                transform.position -= transform.right * rnd * SideWobble * 1f * 0.1f;
                rightrack += rnd * SideWobble * 1f * 0.1f;
                if (rightrack >= SideWobble) {
                    rightrack = 0;
                    right = true;
                }

            }
        }

        transform.position = TsHeight(transform.position);
        // Respawn is suppressed while expiring, so a fading wave keeps moving forward.
        if (dsttrack > Mathf.Max(Mathf.Abs(SpawnCamOff.x), Mathf.Abs(SpawnCamOff.y)) && !Expire) {
            dsttrack = 0f;
            SpawnCam(SpawnCamOff);

        }
    }

}
