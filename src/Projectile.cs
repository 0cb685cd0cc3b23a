/*
 * Stores a projectile's team, damage, velocity and damage type, each set once by the constructor
 * and kept private.
 */
using UnityEngine;

[System.Serializable]
public class Projectile
{
	private int team;

	private int damage;

	private Vector3 velocity;

	private DamageType damageType;

	public Projectile(int team, int damage, Vector3 velocity, DamageType damageType)
	{
		this.team = team;
		this.damage = damage;
		this.velocity = velocity;
		this.damageType = damageType;
	}

	public void Update(float deltaTime)
	{
	}
}
