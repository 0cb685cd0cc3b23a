/*
 * Adds health to one AI unit through a GPU compute kernel, either once on request or as a pickup
 * that the controlled unit walks into. Update sets collide when the controlled unit comes within
 * one unit of this object, then calls GiveAiHP. A pickup then plays its sound and destroys itself,
 * while TestGive fires once and clears itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class GiveHealth : MonoBehaviour
{
    public bool TestGive;
    public bool GiveToPlayer;
    public bool IsHealthPack;
    public int GiveToIndex;
    public AudioClip PickSound;
    bool collide;
    Vector3 ppos;
    public int HealthBoost=100;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (IsHealthPack)
        {
        // The controlled unit's 2D Position maps x to x and y to z, and Height becomes y.
        ppos.x = ThirdPersoncam.ControledAi.Position.x;
        ppos.z = ThirdPersoncam.ControledAi.Position.y;
        ppos.y = ThirdPersoncam.ControledAi.Height;
            if(Vector3.Distance(ppos, transform.position) < 1f)
            {
                    collide = true;
            }
        }
        if (TestGive || collide)
        {
            TestGive = false;
            if (GiveToPlayer)
            {
                GiveToIndex = ThirdPersoncam.AiId;
            }
            // This cap applies unless GiveToPlayer swaps in the player's army limit.
            int maxhealth = 2000000000;
            if(GiveToPlayer)
            {
                maxhealth = Army.GpuArmies[ThirdPersoncam.ControledAi.Army].MaxHealth;
            }
            GiveAiHP(HealthBoost, GiveToIndex, maxhealth);
            if (collide)
            {
                if(PickSound!=null)
                {
                AudioSource.PlayClipAtPoint(PickSound, transform.position);
                }
                Destroy(gameObject);
            }
            
        }
    }
    /// <summary>
    /// Binds AllAi to kernel 19, passes the amount, cap and index, and dispatches a single thread
    /// group.
    /// </summary>
    public static void GiveAiHP(int HealthAmount, int AiIndex,int MaxHealth)
    {
        Army.AiCompute.SetBuffer(19, "ai", Army.AllAi);
        Army.AiCompute.SetInt("hpgive", HealthAmount);
        Army.AiCompute.SetInt("maxhp", MaxHealth);
        Army.AiCompute.SetInt("hpindex", AiIndex);
        Army.AiCompute.Dispatch(19, 1, 1, 1);
    }
}
