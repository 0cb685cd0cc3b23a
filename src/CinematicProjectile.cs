/*
 * Holds the settings for an airstrike of projectiles and draws a flat wire box in the scene view
 * that shows the ground it covers.
 */
using UnityEngine;

public class CinematicProjectile : MonoBehaviour
{
	[Min(1)]
	public int count = 30;
	public int damage = 1000;
	public ProjectileSettings projectile;
	[Tooltip("This is the number of columns (in the direction of the strike) in the airstrike")]
	[Min(1)]
	public int columns = 2;
	[Tooltip("This is the distance between each column")]
	[Min(0)]
	public float width = 3;
	[Tooltip("This is the spacing in the z-direction between each shot")]
	[Min(0)]
	public float spacing = 2;
	[Tooltip("This is the amount of time between each projectile in the airstrike")]
	[Min(0)]
	public float timing = 0.025f;
	public int team;
	[HideInInspector]
	public Mesh CubeWire;
	/// <summary>
	/// Box width is the column gap times (columns - 1) plus 0.1, and length is spacing times (count
	/// - 1); the defaults give 3.1 by 58 units.
	/// </summary>
	void OnDrawGizmos()
	{
		float width = this.width * (columns - 1) + 0.1f;
		float height = spacing * (count - 1);

		// Centres the box half its length forward and half its width right, so the area starts at
		// this object and extends forward and to the right.
		Vector3 offset = transform.position + transform.forward * height * 0.5f + transform.right * width * 0.5f;

		// Takes the cube mesh from a temporary primitive once and destroys that primitive at once.
		if (CubeWire == null)
		{
			GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
			CubeWire = go.GetComponent<MeshFilter>().sharedMesh;
			DestroyImmediate(go);
		}
		Gizmos.DrawWireMesh(CubeWire, 0, offset, transform.rotation, new Vector3(width, 0.001f, height));
	}
}
