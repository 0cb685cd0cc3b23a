/*
 * Describes one kind of ammunition: its type, projectile prefab, damage modifiers, count, capacity
 * and damage type. Either constructor creates one, by copying another variant with a new quantity
 * or by starting from an ammo type alone.
 */
using System;
using UnityEngine;

[System.Serializable]
public class AmmunitionVariant
{
	public string name;

	public AmmoType type;

	public GameObject defaultProjectile;

	public float damMult = 1f;

	public int damAdd;

	public int quantity;

	public int maxAmmo;

	public DamageType damageType;

	public AmmunitionVariant(AmmunitionVariant copy, int quant)
	{
		name = copy.name;
		type = copy.type;
		defaultProjectile = copy.defaultProjectile;
		damMult = copy.damMult;
		damAdd = copy.damAdd;
		quantity = quant;
		damageType = copy.damageType;
	}

	public AmmunitionVariant(AmmoType type, int quantity)
	{
		// The display name is the enum member's identifier, and the defaults are neutral damage
		// (×1, +0) with Slash damage.
		name = Enum.GetName(typeof(AmmoType), type);
		this.type = type;
		damMult = 1f;
		damAdd = 0;
		this.quantity = quantity;
		damageType = DamageType.Slash;
	}
}
