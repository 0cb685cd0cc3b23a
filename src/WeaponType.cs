/// <summary>
/// Lists weapon kinds: melee styles, bows, crossbows, guns and thrown weapons.
/// </summary>
public enum WeaponType
{
    Melee_One_Handed,
    Melee_Two_Handed,
    Melee_Pole,
    Melee_Dual_Wield,
    Sword_and_Shield,
    Bow,
    Crossbow,
    Gun_Handgun,
    Gun_Rifle,
    Gun_Dual_Wield,
    Throwing
}
