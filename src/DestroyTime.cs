/*
 * Destroys its GameObject after a fixed lifetime, or sooner if it has nearly stopped moving;
 * Update adds frame time toward both checks.
 */
using UnityEngine;

public class DestroyTime : MonoBehaviour {
    public float TimeToDestroy = 14.0f;
    public bool EnableRenderOnAwake;

    float tmer;
    public bool DestroyWhenStill;
    public float MinSpeedDestroy = 0.8f;

    Vector3 last;
    float ptimer;

    void Awake() {
        if (EnableRenderOnAwake == true)
        {
            gameObject.GetComponent<Renderer>().enabled = true;
        }

        // A negative lifetime destroys the object immediately on Awake.
        if (TimeToDestroy < 0.0f) {
            Destroy(gameObject);
        }


    }
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        tmer += Time.deltaTime;
        if(tmer >= TimeToDestroy){
            Destroy(gameObject);
        }
        if (DestroyWhenStill == true) {
            ptimer += Time.deltaTime;
            if(ptimer >= 1.0f){
                ptimer = 0.0f;
                // Movement is measured over one-second windows, so MinSpeedDestroy acts as units
                // per second: with 0.8, moving 0.5 in a second destroys it. The first check
                // compares against the origin, because last starts at zero.
                if(Vector3.Distance(transform.position,last) < MinSpeedDestroy){
                    Destroy(gameObject);
                }
                last = transform.position;
            }


        }
	}
}
