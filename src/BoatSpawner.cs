/*
 * Moves a landing boat through a repeating cycle. It sails forward until a short downward ray hits
 * something, then opens its door and releases soldiers from its armies one at a time. After that
 * it backs away to its starting point with the door closing, and sails in again. BoatManager sets
 * its armies and spawn settings and calls CallUpdate each frame, since the boat has no Update of
 * its own. Once every army is fully spawned, the boat is destroyed at the end of its return.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoatSpawner : MonoBehaviour
{
    public Transform SpawnPos;

    public int SpawnPerLoad = 100;

    public float MaxReturnTime = 30;

    public float SpawnRate = 0.2f;
    float rtime;
    int spcounter;
    public bool Spawning;
    public bool OnRoute;
    public bool Returning;

    float sptimer;

    public List<Army> armies;
    public List<int> SpawnAmounts;

    int currentspawn;

    Vector3[] pos;

    Vector3 strt;

    public Transform door;

    Vector3 rt;
    Vector3 rtst;
    void Awake()
    {
        MaxReturnTime = 30;
        rt = new Vector3(90, 0, 0);
        // rtst keeps the closed door rotation and rt the open one, 90 degrees on x.
        rtst = door.localEulerAngles;
        pos = new Vector3[1];
        // Taken before the random shift below, so each return heads to the unshifted spot.
        strt = transform.position;
        OnRoute = true;

        if (BoatManager.AllBoats == null)
        {
            BoatManager.AllBoats = new List<BoatSpawner>();
        }

        BoatManager.AllBoats.Add(this);

        // Shifts the boat along its forward axis by up to half of SpawnRandomOff either way; a
        // value of 10 gives -5 to +5.
        transform.position += transform.forward * (Random.value - 0.5f) * SpawnRandomOff;

        gameObject.SetActive(false);
    }

    public void CallUpdate()
    {
        if (OnRoute)
        {
            transform.position += transform.forward * 10 * Time.deltaTime;

            // The ray starts one unit above the boat and is one unit long, so it reaches down to
            // the boat's own position.
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down * 1.4f, 1))
            {
                OnRoute = false;
                Spawning = true;
                sptimer = SpawnRate;

                if (SpawnPos == null)
                {
                    pos[0] = transform.position;
                }
                else
                {
                    pos[0] = SpawnPos.position;
                }
            }
        }

        if (Returning)
        {
            // The door closes only after it has been opened once, easing toward rtst until its x
            // angle is within one degree.
            if (closedoor && Mathf.Abs(door.localEulerAngles.x - rtst.x) > 1)
            {
                door.localEulerAngles = Vector3.Lerp(door.localEulerAngles, rtst, Time.deltaTime * 8);
            }

            transform.position -= transform.forward * 10 * Time.deltaTime;

            rtime += Time.deltaTime;

            // The return ends within 2 units of the start or after MaxReturnTime seconds,
            // whichever comes first.
            if (Vector3.Distance(transform.position, strt) < 2 || rtime >= MaxReturnTime)
            {
                // Destroy takes effect at the end of the frame; BoatManager then drops the null
                // entry.
                if (done)
                {
                    Destroy(gameObject);
                }

                Returning = false;
                OnRoute = true;
            }
        }

        if (Spawning)
        {
            if (door != null && Mathf.Abs(door.localEulerAngles.x - 90) > 1)
            {
                closedoor = true;
                door.localEulerAngles = Vector3.Lerp(door.localEulerAngles, rt, Time.deltaTime * 8);
            }

            sptimer -= Time.deltaTime;

            if (sptimer <= 0)
            {
                sptimer = SpawnRate;

                if (armies.Count > curspawn)
                {
                    armies[curspawn].QueSpawnInactive(pos[0], armies[curspawn].transform.forward);
                  
                    // A fully spawned army is removed, and done is set once none remain.
                    if (armies[curspawn].ActiveSpawned >= armies[curspawn].ArmyCount)
                    {
                        armies.RemoveAt(curspawn);

                        if (armies.Count <= 0)
                        {
                            done = true;
                        }
                    }

                    // Moves to the next army and wraps to the first after the last, so the armies
                    // take turns.
                    if (curspawn < armies.Count - 1)
                    {
                        curspawn++;
                    }
                    else
                    {
                        curspawn = 0;
                    }

                    spcounter++;

                    // With SpawnPerLoad 150 and SpawnRate 0.2, a load lasts about 30 seconds
                    // before the boat turns back.
                    if (spcounter >= SpawnPerLoad || done)
                    {
                        spcounter = 0;
                        Spawning = false;
                        Returning = true;
                        rtime = 0;
                    }
                }
            }
        }
    }

    public float SpawnRandomOff;

    bool closedoor;
    int curspawn;

    bool done;
}
