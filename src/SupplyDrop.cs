/*
 * Drops a crate at MoveSpeed units per second until a short downward raycast finds ground. It then
 * snaps to the ground, hides the parachute and starts swinging the latch. A countdown destroys the
 * crate after DestroyTime seconds, and a label shows the whole seconds left.
 */
using UnityEngine;

public class SupplyDrop : MonoBehaviour {

    public float DestroyTime = 60;

	private bool grounded = false;

    public float MoveSpeed = 10;

	void Start () 
    {

	}

    private bool opendoor = false;
	public Transform Parachute;
	public Transform Latch;
    void Update () 
    {
        DestroyTime -= Time.deltaTime;
        if(DestroyTime <= 0)
        {
            Destroy(gameObject);
        }

		if(grounded == false)
		{
			hit = new RaycastHit ();
			// The ray covers only the half unit above the crate, so ground counts once the crate
			// has reached it, and the hit point becomes its resting position.
			if (Physics.Raycast (transform.position + Vector3.up * 0.5f, Vector3.down, out hit, 0.5f)) {
				transform.position = hit.point;
				grounded = true;
				Parachute.gameObject.SetActive (false);
				opendoor = true;
			} else {
				transform.position -= Vector3.up * MoveSpeed * Time.deltaTime;
			}
		}
        
		if(opendoor == true)
		{
			if(Latch.localEulerAngles.y < 350)
			{
				Latch.localEulerAngles = new Vector3 (
					Latch.localEulerAngles.x, 
					Latch.localEulerAngles.y - 60 * Time.deltaTime,
					Latch.localEulerAngles.z);
			}
		}
	}
    private RaycastHit hit;
    void OnGUI()
    {
        // The dot product is negative only when the camera faces the crate, so crates behind the
        // view get no label.
        if(Vector3.Dot((Camera.main.transform.position - transform.position).normalized, Camera.main.transform.forward) < 0)
        {
            Vector2 p = Camera.main.WorldToScreenPoint(this.transform.position);
            // GUI y runs top-down, hence Screen.height - p.y; the cast truncates, e.g. 59.7 shows
            // as 59.
            GUI.Label(new Rect(p.x, Screen.height - p.y, 300, 30), "Supply Drop: " + (int)DestroyTime);
        }
    }
}
