using UnityEngine;

/// <summary>
/// Spins the object about its Y axis at RotateSpeed degrees per second.
/// </summary>
public class rotatesun : MonoBehaviour {
    public float RotateSpeed = 10.0f;
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        Vector3 rt = transform.eulerAngles;
        rt.y += RotateSpeed * Time.deltaTime;
        transform.eulerAngles = rt;
	}
}
