using UnityEngine;

/// <summary>
/// Empty Start and Update; nothing beyond AbstractCharacterController is added here.
/// </summary>
public class HumanoidCharacterController : AbstractCharacterController
{
    // Start is called before the first frame update
    void Start()
    {
        
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
