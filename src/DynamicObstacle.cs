/*
 * Raises the global NavGrid.UpdateDynamicGrid flag when the object has moved more than 0.5 units
 * since the last raise, or once UpdateDelay frames have counted up after UpdateGrid is ticked.
 */
using UnityEngine;

public class DynamicObstacle : MonoBehaviour
{
    public bool UpdateGrid;
    bool updateGrid;
    public int UpdateDelay;
    Vector3 lst;
    int delay;
    // Start is called before the first frame update
    void Start()
    {
        lst = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (UpdateGrid)
        {
            delay++;
            if (delay >= UpdateDelay)
            {
                delay = 0;
                updateGrid = true;
            }
        }

        if (updateGrid || Vector3.Distance(lst, transform.position) > 0.5f)
        {
            Debug.Log("grid updated..");
            lst = transform.position;
            // Clearing UpdateGrid makes a manual request one-shot; a movement trigger clears it as
            // well.
            UpdateGrid = false;
            updateGrid = false;
            NavGrid.UpdateDynamicGrid = true;
        }
    }
}
