/*
 * Gives ammo, and possibly a weapon, when the player comes within one unit, then removes itself.
 * AmmoTypes and AmmoAdd are matched by index, so AmmoTypes must be at least as long as AmmoAdd.
 */
using UnityEngine;

public class GiveAmmo : MonoBehaviour
{
	// Start is called before the first frame update
	public AmmoType[] AmmoTypes;
	public int[] AmmoAdd;
	public int UnlockGun = -1;
	public bool TestGiveNow;
	public AudioClip PickSound;
	/// <summary>
	/// Each entry's x is a points threshold and its y a weapon index.
	/// </summary>
	public Vector2[] GunUnlocksOnPoints;
	public int TriggerPointTrack = -1;
	int cnter;
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		cnter++;
		// Checked on the 40th frame only; every met threshold overwrites UnlockGun, so with 15
		// points and entries (10,2),(20,3) weapon 2 is chosen.
		if(cnter == 40)
		{
			if (TriggerPointTrack >= 0)
			{
				int points = CampaignLevel.allTriggers[TriggerPointTrack].OnPointsComplete.CurrentPoints;
				for (int i = 0; i < GunUnlocksOnPoints.Length; i++)
				{
					if(points >= GunUnlocksOnPoints[i].x)
					{
						UnlockGun = (int)GunUnlocksOnPoints[i].y;
					}
				}
			}
		}
		// Gives the ammo without removing the pickup or unlocking a weapon.
		if (TestGiveNow)
		{
			for (int i = 0; i < AmmoAdd.Length; i++)
			{
				TestGiveNow = false;
				ExamplePlayer.Character.AddAmmo(AmmoTypes[i], AmmoAdd[i]);
			}
		}
		if (ExamplePlayer.Character != null)
		{
			if (Vector3.Distance(ExamplePlayer.Character.transform.position, transform.position) < 1)
			{
				giveAmmo();
				if (PickSound != null)
				{
					// Plays through a temporary source because this object is destroyed on the
					// next line.
					AudioSource.PlayClipAtPoint(PickSound, transform.position, 1);
				}
				Destroy(this.gameObject);
			}
		}
	}
	void giveAmmo()
	{
		for (int i = 0; i < AmmoAdd.Length; i++)
		{
			TestGiveNow = false;
			ExamplePlayer.Character.AddAmmo(AmmoTypes[i], AmmoAdd[i]);
		}
		// A negative UnlockGun means no weapon is given.
		if(UnlockGun >= 0)
        {
			ExamplePlayer.Character.UnlockWeapon(UnlockGun);
			Debug.Log("gun unlocked: " + UnlockGun);
        }
		else
        {
			Debug.Log("No gun dropped ");
		}
	}
}
