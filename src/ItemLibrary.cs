/*
 * Holds the weapon and ammunition tables and clones simple-weapon projectiles when Initialize is
 * called; Start is empty, so nothing here calls it. Update runs every frame, edit mode included,
 * and acts on inspector flags. It regenerates an AmmoType enum source file from the ammunition
 * names, appends copies of weapons, and refreshes weapon stats from army data. Each flag is
 * cleared as soon as it is handled, so each request runs once.
 */
using System;
using System.IO;
using UnityEngine;

[ExecuteInEditMode]
public class ItemLibrary : MonoBehaviour
{
    [Tooltip("This needs to be used any time the AmmoTypes \nnumber of entries or names are changed")]
    public bool buildAmmoEnum;
    [Space(10f)]
    public Weapon[] AllWeapons;
    public SimpleWeapon[] AllSimpleWeapons;
    public AmmunitionType[] AllAmmo;

    private void Start()
    {
    }

    /// <summary>
    /// Weapon 0 takes the army's projectile as is and is skipped by the cloning loop. Every later
    /// weapon's projectile is replaced by a fresh copy, so calling this twice copies the copies.
    /// </summary>
    public void Initialize()
    {
        Army army = GetComponent<Army>();
        int first = 0;
        // If the army component is missing, the projectiles are still cloned but their team is
        // left unset.
        if (army != null && army.Projectile != null)
        {
            //the first weapon always uses the army's own projectile
            AllSimpleWeapons[0].projectile = army.Projectile;
            first = 1;
        }
        for (int i = first; i < AllSimpleWeapons.Length; i++)
        {
            if (AllSimpleWeapons[i].projectile != null)
            {
                AllSimpleWeapons[i].projectile = Instantiate(AllSimpleWeapons[i].projectile);
                if (army != null)
                    AllSimpleWeapons[i].projectile.TeamSplashTest = army.Team;
            }
        }
    }

    private void Update()
    {
        if (buildAmmoEnum)
        {
            // Cleared before the work, so a failing build is not retried every frame.
            buildAmmoEnum = false;
            try
            {
                bool valid = true;
                string enumName = "AmmoType";
                string[] names = new string[AllAmmo.Length];
                // Every entry is checked before anything is written, so all problems are logged in
                // one pass; names become enum members, so each must be non-empty, start with a
                // letter and be unique.
                for (int i = 0; i < AllAmmo.Length; i++)
                {
                    string type = AllAmmo[i].type;
                    if (string.IsNullOrEmpty(type))
                    {
                        valid = false;
                        Debug.LogError("AllAmmo[" + i + "] is null, please enter a name, and retry.");
                    }
                    else if (!char.IsLetter(type[0]))
                    {
                        valid = false;
                        Debug.LogError("AllAmmo[" + i + "] does not start with a letter, please rename, and retry.");
                    }
                    else
                    {
                        for (int j = 0; j < i; j++)
                        {
                            // Each name is compared case-sensitively against earlier names only,
                            // so a clash is reported once, at the later index.
                            if (type == names[j])
                            {
                                valid = false;
                                Debug.LogError("AllAmmo[" + i + "] matches AllAmmo[" + j + "], please rename or remove one, and retry.");
                            }
                        }
                    }
                    names[i] = type;
                }
                if (valid)
                {
                    // Overwrites the enum file; every member line ends with a comma, which C#
                    // accepts after the last member.
                    using (StreamWriter writer = new StreamWriter("Assets/CynenixScripts/" + enumName + ".cs"))
                    {
                        writer.WriteLine("public enum " + enumName);
                        writer.WriteLine("{");
                        for (int i = 0; i < names.Length; i++)
                        {
                            writer.WriteLine("\t" + names[i] + ",");
                        }
                        writer.WriteLine("}");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("Exception: " + e.Message);
                // Rethrown after logging, so it still leaves Update as an unhandled exception.
                throw;
            }
        }
        for (int i = 0; i < AllWeapons.Length; i++)
        {
            if (AllWeapons[i].createCopy)
            {
                AllWeapons[i].createCopy = false;
                // The loop re-reads AllWeapons.Length, so a copy appended here is visited later in
                // the same pass: with 3 weapons and index 1 flagged, the copy lands at index 3 and
                // is checked too.
                Array.Resize(ref AllWeapons, AllWeapons.Length + 1);
                AllWeapons[AllWeapons.Length - 1] = new Weapon(AllWeapons[i]);
            }
            // Army data is pulled in whenever the flag is set; CopyArmyData clears the flag.
            if (AllWeapons[i].copyArmyAttacks)
                AllWeapons[i].CopyArmyData();
        }
        for (int i = 0; i < AllSimpleWeapons.Length; i++)
        {
            if (AllSimpleWeapons[i].copyArmyAttacks)
                AllSimpleWeapons[i].CopyArmyData();
        }
    }
}
