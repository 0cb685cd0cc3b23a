/// <summary>
/// Plain holder pairing an array of ammunition variants with an array of simple weapons.
/// </summary>
public class Inventory
{
    public AmmunitionVariant[] ammo;
    public SimpleWeapon[] weapons;
}
