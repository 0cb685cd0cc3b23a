/*
 * Serializable record naming an ammunition type, with its projectile and variants.
 */
using UnityEngine;

[System.Serializable]
public class AmmunitionType
{
    public string type;
    [Tooltip("This must not be left null")]
    public GameObject defaultProjectile;
    public AmmunitionVariant[] allVariants;
}
