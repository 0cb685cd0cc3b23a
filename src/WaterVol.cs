/*
 * Keeps a water mesh under the main camera, snapping it to the camera's x and z at height 0
 * whenever the camera has moved more than dst horizontally since the last snap: 20 units, or 250
 * with LargeWater.
 */
using UnityEngine;

public class WaterVol : MonoBehaviour
{
    Vector3 pos;
    Vector2 lastcam, newcam;
    public bool LargeWater;
    void Awake()
    {
        // Very large bounds keep the renderer from culling the mesh wherever the camera is.
        gameObject.GetComponent<MeshFilter>().mesh.bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(9999, 9999, 9999));
        dst = 20f;
        if (LargeWater) {
            dst = 250f;
            // Reading material makes a per-object copy; assigning it as sharedMaterial means
            // setting "rnge" affects only this object.
            gameObject.GetComponent<Renderer>().sharedMaterial = gameObject.GetComponent<Renderer>().material;
            gameObject.GetComponent<Renderer>().sharedMaterial.SetFloat("rnge", 190);
        }
    }
    float dst;
    void Update()
    {
        newcam.x = Camera.main.transform.position.x;
        newcam.y = Camera.main.transform.position.z;
        if (Vector2.Distance(newcam, lastcam) > dst) {
            lastcam = newcam;
            pos = Camera.main.transform.position;
            pos.y = 0;
            transform.position = pos;
        }
    }
}
