/*
 * Runs in the editor too; on Awake it registers this transform with its Cinematic unless already
 * contained.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WaypointEdit : MonoBehaviour {
    public Cinematic.Waypoint WayInfo;

    public Cinematic cin;

    [HideInInspector]
    public int MyIndex;

    void Awake()
    {
        if(cin != null && WayInfo != null && cin.ContainsTransform(this.transform) == false)
        {
            cin.AddNewWay(this.transform);
        }
    }
}
