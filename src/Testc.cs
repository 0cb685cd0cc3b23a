using UnityEngine;

public class Testc : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Pins the object at (1,1,1) every frame, overriding any other movement.
        transform.position = Vector3.one;
    }
}
