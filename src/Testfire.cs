/*
 * Fires a test projectile from this object along its forward direction while Keypad0 is held, at
 * most once per FireRate seconds.
 */
using UnityEngine;

public class Testfire : MonoBehaviour {
    public ProjectileSettings ProTest;
    public int Damage = 100;
    public float FireRate = 0.1f;
    public float Accuracy = 90;
    public float Speed = 100;

    float ftimer = 0;
	void Start () {
        
    }
	
	void Update () {
        if (ProTest != null)
        {
            ftimer -= Time.deltaTime;
            if (ftimer < 0 && Input.GetKey(KeyCode.Keypad0))
            {
                ftimer = FireRate;
                ProTest.FireProjectileCpu(transform.position, transform.forward, Damage, Speed, Accuracy, 1,0,-10);
            }
        }
	}
}
