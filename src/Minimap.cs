/*
 * Each frame, points this camera straight down along the main camera's heading. Scrolling scales
 * its orthographic size by one plus the scroll amount times zoom.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

public class Minimap : MonoBehaviour
{
    public Camera mainCamera;
    public float zoom = 2f;

    void Update ()
    {
        transform.rotation = Quaternion.Euler(90f, mainCamera.transform.eulerAngles.y, 0f);

        if (Input.GetAxis("Mouse ScrollWheel") != 0f)
        {
            this.GetComponent<Camera>().orthographicSize *= 1f + (Input.GetAxis("Mouse ScrollWheel") * zoom);
        }
    }
}
