/*
 * Spins a rigidbody about its local X axis from arrow-key input and passes the spin rate to an
 * optional renderer's material. Start caches the rigidbody and raises its angular speed cap.
 * Update adds torque, then scales the spin rate for the shader.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
    public float acceleration;
    public Renderer motionVectorRenderer;
    Rigidbody m_Rigidbody;
    // Use this for initialization
    void Start ()
	{
	    m_Rigidbody = GetComponent<Rigidbody>();
	    m_Rigidbody.maxAngularVelocity = 100;
	}
	
	// Update is called once per frame
	void Update ()
	{
	    if (Input.GetKey(KeyCode.UpArrow))
	    {
	        m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0, 0), ForceMode.Acceleration);
	    }
	    else if (Input.GetKey(KeyCode.DownArrow))
	    {
	        m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0, 0), ForceMode.Acceleration);
	    }
	    // Negated and divided by 100: an X angular velocity of -10 gives 0.1, and anything beyond
	    // ±25 is clamped to ±0.25.
	    var motionMagnitude = -m_Rigidbody.angularVelocity.x / 100;
	    if (motionVectorRenderer)
	        motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount,
	            Mathf.Clamp(motionMagnitude, -0.25f, 0.25f));
	}
}
