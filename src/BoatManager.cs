/*
 * Assigns armies to landing boats once at the start of a battle and then drives those boats each
 * frame. Boats add themselves to the static AllBoats list and deactivate in their own Awake. Start
 * picks the armies lying on the side this object's right axis points to and hands each one to
 * nearby boats in 200-soldier portions. It then activates the boats that received an army and
 * drops the rest from the list. Once ThreadManager.StartBattle is set, Update calls CallUpdate on
 * every remaining boat.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoatManager : MonoBehaviour
{
    public bool showSpawnBox;
    public static List<BoatSpawner> AllBoats;
    List<Vector3> pos;
    bool setarmies;

    public List<Army> ArmiesInWater;

    public void AddSpawn(Vector3[] pos)
    {

    }

    void Awake()
    {
        setarmies = true;
        // Boats register in their own Awake, which may run before this one, so only the boats of
        // an earlier scene are dropped here.
        if (AllBoats == null)
        {
            AllBoats = new List<BoatSpawner>();
        }
        AllBoats.RemoveAll(b => b == null);
    }



    void Start()
    {
        if (setarmies)
        {
            Debug.Log("CHEKING IF ARMIES ARE IN WATERRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRR  ARMY COUNT " + ThreadManager.Teams.Count);
            setarmies = false;
            Vector3 dir, dir2;
            dir = new Vector3();
            dir2 = new Vector3();

            ArmiesInWater = new List<Army>();

            int nearbysoldiers = 0;

            for (int i = 0; i < ThreadManager.Teams.Count; i++)
            {
                for (int j = 0; j < ThreadManager.Teams[i].Armies.Count; j++)
                {
                    // Direction from this object to the army's centre, flattened to the ground
                    // plane.
                    dir = ThreadManager.Teams[i].Armies[j].transform.position - transform.position;
                    dir.y = 0;
                    dir = dir.normalized;

                    // Side length of a square formation, at least 1; 400 soldiers give 20.
                    float Shape = (int)Mathf.Max(1, Mathf.Round(Mathf.Sqrt((float)ThreadManager.Teams[i].Armies[j].ArmyCount)));

                    // A point behind the army, (Spacing / RankShape) * Shape back along its
                    // forward axis, so an army whose centre is on the near side but whose rear
                    // ranks reach across is still caught. Spacing 2, RankShape 1 and Shape 20 give
                    // 40 units.
                    dir2 = ThreadManager.Teams[i].Armies[j].transform.position -
                        ThreadManager.Teams[i].Armies[j].transform.forward *
                        (ThreadManager.Teams[i].Armies[j].Spacing / ThreadManager.Teams[i].Armies[j].RankShape * Shape) - transform.position;

                    dir2.y = 0;
                    dir2 = dir2.normalized;

                    // An army counts if either its centre or its rear point lies on the positive
                    // side of the right axis.
                    if (Vector3.Dot(dir, transform.right) > 0 || Vector3.Dot(dir2, transform.right) > 0)
                    {
                        nearbysoldiers += ThreadManager.Teams[i].Armies[j].ArmyCount;

                        ThreadManager.Teams[i].Armies[j].PoolAllInactive = true;
                        ThreadManager.Teams[i].Armies[j].InactiveAddtoRemaining = true;
                        ArmiesInWater.Add(ThreadManager.Teams[i].Armies[j]);
                    }
                }
            }

            // Soldiers already allotted to each army. Each boat assignment adds 200, so a
            // 500-soldier army goes to at most three boats (0, 200 and 400 are all below 500).
            int[] soldiersspawned = new int[ArmiesInWater.Count];

            float BoundsCheck = 10;

            bool spawnboat = false;

            // Integer division adds one soldier per load for each full 10,000 soldiers beyond a
            // million. For example, 1,500,000 gives 50, so SpawnPerLoad becomes 200, while any
            // count up to a million leaves it at 150.
            int spawnperloadadd = Mathf.Max(
                0, nearbysoldiers - 1000000
                ) / 10000;

            for (int j = 0; j < AllBoats.Count; j++)
            {
                AllBoats[j].SpawnPerLoad = 150 + spawnperloadadd;
                for (int i = 0; i < ArmiesInWater.Count; i++)
                {
                    if (soldiersspawned[i] < ArmiesInWater[i].ArmyCount)
                    {
                        // The allowed z distance grows with army size: 400 soldiers give 20 * 1.8
                        // + 20 = 56 units.
                        BoundsCheck = Mathf.Sqrt(ArmiesInWater[i].ArmyCount) * 1.8f + 20;
                        if (Mathf.Abs(ArmiesInWater[i].transform.position.z - AllBoats[j].transform.position.z) < BoundsCheck && NavGrid.CheckBounds(AllBoats[j].transform.position))
                        {
                            // add to boat

                            spawnboat = true;

                            // Only the boat's first army is checked, so once a monopoly army is
                            // first it keeps all later armies off the boat.
                            if (AllBoats[j].armies.Count > 0 && AllBoats[j].armies[0].boatMonopoly)
                            {
                                // cant add anything cuz its in here
                                spawnboat = false;
                            }

                            if (spawnboat)
                            {

                                // A monopoly army empties the boat's list so that it becomes the
                                // first and only entry.
                                if (ArmiesInWater[i].boatMonopoly)
                                {
                                    Debug.Log(Time.frameCount + ": boat: " + AllBoats[j].name + ", boatMonopoly");
                                    AllBoats[j].armies = new List<Army>();
                                }

                                // Army settings overwrite the defaults set above; if several such
                                // armies share a boat, the last one wins.
                                if (ArmiesInWater[i].modifyBoatSpawn || ArmiesInWater[i].boatMonopoly)
                                {
                                    Debug.Log(Time.frameCount + ": boat: " + AllBoats[j].name + ", boatMonopoly = " + ArmiesInWater[i].boatMonopoly.ToString() + ", modBoatSpawn = " + ArmiesInWater[i].modifyBoatSpawn.ToString());
                                    AllBoats[j].SpawnPerLoad = ArmiesInWater[i].boatSpawnAmount;
                                    AllBoats[j].SpawnRate = ArmiesInWater[i].boatSpawnRate;

                                }

                                soldiersspawned[i] += 200;

                                AllBoats[j].armies.Add(ArmiesInWater[i]);

                                if (!AllBoats[j].gameObject.activeInHierarchy)
                                {
                                    AllBoats[j].gameObject.SetActive(true);
                                }
                            }
                        }
                    }
                }
            }


            // Iterates backwards so RemoveAt does not shift unvisited entries. Boats with no army
            // stay inactive and are no longer driven by Update.
            for (int j = AllBoats.Count - 1; j >= 0; j--)
            {
                if (!AllBoats[j].gameObject.activeInHierarchy)
                {
                    AllBoats.RemoveAt(j);
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (ThreadManager.StartBattle)
        {
            // Boats destroy themselves after their last trip; destroyed objects compare equal to
            // null and are dropped here before any call.
            for (int i = AllBoats.Count - 1; i >= 0; i--)
            {
                if (AllBoats[i] == null)
                {
                    AllBoats.RemoveAt(i);
                }

            }

            for (int j = 0; j < AllBoats.Count; j++)
            {
                AllBoats[j].CallUpdate();
            }
        }
    }
}
