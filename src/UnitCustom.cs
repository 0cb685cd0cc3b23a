/*
 * Holds the editable stats of a custom unit in one serializable class: its names and category, and
 * the army and unit it is linked to. It also holds health, damage, range, speed, projectile,
 * splash, block and armour values. Nothing here reads or checks them.
 */
using UnityEngine;

public class UnitCustom : MonoBehaviour {

    [System.Serializable]
    public class CustomStats
    {
        public string CustomUnitName;
        public string CustomCategory;
        public int ArmyIndex;

        public string ArmyUnitName;
        public string ArmyUnitCat;
        public Army ArmyOfficial;

        public int Health;
        public int Damage;

        public float AttackRange;

        public float AttackSpeedMult;

        public float MoveSpeed;

        public bool IsRanged;

        public ProjectileSettings Projectile;
        public float Accuracy;
        public float ProjectileSpeed;
        public float ImpaceForce;
        public int SplashDamage;
        public int SplashRadius;

        public int MeleeBlock;
        public int RangeBlock;
        public float RangeBlockForce;
        public int MeleeArmor;
        public int RangeArmor;
        public float RangeArmorForce;
    }

}
