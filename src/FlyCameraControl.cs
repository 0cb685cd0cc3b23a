using UnityEngine;

public class FlyCameraControl : MonoBehaviour
{
    public float Speed = 1f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        float _h = Input.GetAxis("Horizontal");
        float _v = Input.GetAxis("Vertical");
        float _s = 1f;
        if (Input.GetKey(KeyCode.LeftShift))
        {
            _s = 3f;
        }
        // Input is normalized so diagonal movement is no faster, and Shift triples the step.
        transform.Translate((Vector3.forward * _v+Vector3.right*_h).normalized * Speed * _s);
    }
}
