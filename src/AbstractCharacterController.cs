/*
 * Base class for character controllers. Initialize stores the army and tests the collider as a
 * capsule, then a box, then a sphere. CheckMovement sphere-casts ahead along the stored velocity.
 * UpdateFunction is an overridable hook.
 */
using UnityEngine;

public abstract class AbstractCharacterController : MonoBehaviour
{
	public Army myArmy;

	private float deltaTime;

	private Vector3 position;

	private Vector3 velocity;

	private float radius;

	public virtual void Initialize(Army army, Collider collider)
	{
		myArmy = army;
		CapsuleCollider capsule = CapsuleParse(collider);
		if (capsule != null)
		{
		}
		else
		{
			BoxCollider box = BoxParse(collider);
			if (box == null)
			{
				SphereCollider sphere = SphereParse(collider);
				if (sphere != null)
				{
				}
			}
		}
	}

	public virtual void UpdateFunction()
	{
	}

	/// <summary>
	/// The sphere starts one radius above position, so its bottom rests on that point. It travels
	/// speed times deltaTime, the distance covered in one step.
	/// </summary>
	public virtual bool CheckMovement()
	{
		RaycastHit hitInfo;

		// Perform the cast
		return Physics.SphereCast(position + Vector3.up * radius, radius, velocity.normalized, out hitInfo, velocity.magnitude * deltaTime);
	}

	private CapsuleCollider CapsuleParse(object o)
	{
		if (o == null)
			return null;

		try
		{
			if (o is CapsuleCollider support)
				return support;
		}
		catch
		{
			return null;
		}
		return null;
	}

	private BoxCollider BoxParse(object o)
	{
		if (o == null)
			return null;

		try
		{
			if (o is BoxCollider support)
				return support;
		}
		catch
		{
			return null;
		}
		return null;
	}

	private SphereCollider SphereParse(object o)
	{
		if (o == null)
			return null;

		try
		{
			if (o is SphereCollider support)
				return support;
		}
		catch
		{
			return null;
		}
		return null;
	}
}
