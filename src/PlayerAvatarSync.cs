using UnityEngine;


//Client end avatar...
public class PlayerAvatarSync : MonoBehaviour
{
	

	void Start ()
    {
		
	}

	// Update is called once per frame
	void Update ()
    {
		
	}
}
