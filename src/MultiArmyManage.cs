/*
 * Splits one army's soldier count across several sibling armies under this object and lays out the
 * extra armies in a diagonal line to the side and behind. Awake takes the first Army found as the
 * main one and keeps the rest in a list. Start and every Update call BalanceArmies, which acts
 * only when the main army's count differs from the value stored after the last split.
 */
using UnityEngine;
using System.Collections.Generic;


public class MultiArmyManage : MonoBehaviour
{
    public List<Army> Armies;
    public Army MainArmy;

    [HideInInspector]
    public int LastNumber;

    private void Awake()
    {
        // GetComponentsInChildren also returns an Army on this object itself, and at least one
        // Army must exist or reading the first element throws.
        Army[] G1 = gameObject.GetComponentsInChildren<Army>();
        Armies = new List<Army>(G1);
        MainArmy = Armies[0];
        Armies.RemoveAt(0);
    }
    void Start()
    {
        BalanceArmies();
    }

    void BalanceArmies()
    {
        //rebalance ranks
        if(LastNumber != MainArmy.ArmyCount)
        {
            if (Armies.Count > 0)
            {
                int AccumulatedSoldiers = 0;
                int AproximateTotalSoldiers = MainArmy.ArmyCount;
                // Divides by the total number of armies and rounds up: 100 soldiers over 4 armies
                // gives 25 each.
                MainArmy.ArmyCount = Mathf.CeilToInt((float)MainArmy.ArmyCount / (Armies.Count + 1));
                AccumulatedSoldiers += MainArmy.ArmyCount;
                MainArmy.Spacing *= Armies.Count;
                float SumSpacing = MainArmy.Spacing * (Armies.Count);
                float Gap = 0;
                for (int i = 0; i < Armies.Count; i++)
                {
                    // Armies are filled until the copied counts reach the original total, and any
                    // armies left over are disabled. With 5 soldiers and 3 extras the share is 2,
                    // the totals run 2, 4, 6, and the third extra is switched off.
                    if (AccumulatedSoldiers < AproximateTotalSoldiers)
                    {
                        // Each step adds 1.5 times the scaled spacing, so the nth extra army sits
                        // n times that distance right of and behind the parent.
                        Gap += ((SumSpacing / Armies.Count)*1.5f);
                        CopyArmyStats(MainArmy, Armies[i]);
                        Armies[i].transform.localPosition = Vector3.zero;
                        Armies[i].transform.position += transform.right * Gap;
                        Armies[i].transform.position += -transform.forward * Gap;
                        AccumulatedSoldiers += MainArmy.ArmyCount;
                    }
                    else
                    {
                        Armies[i].gameObject.SetActive(false);
                    }
                }
                // Storing the divided count stops the next Update from splitting again unless the
                // count is changed.
                LastNumber = MainArmy.ArmyCount;
            }
        }
    }

    public static void CopyArmyStats(Army From, Army To)
    {
        To.ArmyCount = From.ArmyCount;
        To.RankShape = From.RankShape;
        To.Team = From.Team;
        To.Spacing = From.Spacing;
        To.MaxHealth = From.MaxHealth;
        To.Damage = From.Damage;
        To.BlockChance = From.BlockChance;
        To.BlockTime = From.BlockTime;
        To.BlockProjectileChance = From.BlockProjectileChance;
        To.BlockProjectileForce = From.BlockProjectileForce;
        To.BlockProjSpeedNerf = From.BlockProjSpeedNerf;
        To.StrafeDodge = From.StrafeDodge;
        To.HoldPosition = From.HoldPosition;
        To.HoldGuard = From.HoldGuard;
        To.VisionAlertness = From.VisionAlertness;
        To.AttackRange = From.AttackRange;
        To.ChargeAttackRange = From.ChargeAttackRange;
        To.ChargeAttackSpeed = From.ChargeAttackSpeed;
        To.AttackSpeed = From.AttackSpeed;
        To.AttackBreakTime = From.AttackBreakTime;
        To.StrafeDodge = From.StrafeDodge;
        To.BlockChance = From.BlockChance;
        To.RunSpeed = From.RunSpeed;
        To.WalkSpeed = From.WalkSpeed;
        To.JogSpeed = From.JogSpeed;
        To.RunAttackSpeed = From.RunAttackSpeed;
        To.MoveAcceleration = From.MoveAcceleration;
        To.SuicidePile = From.SuicidePile;
    }

    void Update()
    {
        BalanceArmies();
    }
}
