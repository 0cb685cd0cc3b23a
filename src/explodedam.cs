/*
 * Triggers an explosion when B is released outside an active campaign or when explodenow is
 * ticked. It places the exploder 20 units along world forward and 10 up from this object, calls
 * ExplodeRadius, then deactivates every object in ObjectsDisable.
 */
using UnityEngine;

public class explodedam : MonoBehaviour
{
    public bool explodenow;

    public DynamicObstacle gupdate;


    public Exploder.ExploderObject exob;
    public GameObject[] ObjectsDisable;
    public GameObject test;
    int waitc;
    bool updategrid;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.B) && !CampaignLevel.CampaignActive)
        {
            explodenow = true;
            Debug.Log("exploded");
        }


        if (explodenow)
        {
            explodenow = false;
            // World axes are used here, so this object's rotation does not change where the
            // explosion is placed.
            exob.transform.position = transform.position + Vector3.forward * 20 + Vector3.up * 10;
            exob.ExplodeRadius();
            for (int i = 0; i < ObjectsDisable.Length; i++)
            {
                ObjectsDisable[i].SetActive(false);
            }
           
        }
    }
}
