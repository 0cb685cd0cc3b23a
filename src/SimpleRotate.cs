using UnityEngine;

public class SimpleRotate : MonoBehaviour
{
    public int speed;
    // Update is called once per frame
    void Update()
    {
        // Speed is degrees per second around the local Y axis.
        transform.Rotate(0, speed * Time.deltaTime, 0);
    }
}
