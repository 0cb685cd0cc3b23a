/*
 * Raises a gate once its level trigger is done, hides a named obstacle on the way up, and stops at
 * a set height.
 */
using UnityEngine;

public class GateOpen : MonoBehaviour
{
	public int TriggerOpenIndex;
	public float MoveUpSpeed = 2;
	public float OpenHeight = 10;
	public float ObstacleRemoveDist = 2;
	public string ObstacleName = "DYNAMICOBSTACLE";
	public AudioClip GateOpenSound;
	bool playedsound;
	public GameObject Obstacle;
	bool done;
	Vector3 spos;
	float dst;
	void Start()
	{
		spos = transform.position;
	}
	void Update()
	{
		// Searches the streamed prefabs every frame until an object with the obstacle name has
		// been spawned.
		if(Obstacle == null)
        {
			if (CampaignLevel.streamedPrefabs != null)
			{
				for (int i = 0; i < CampaignLevel.streamedPrefabs.Count; i++)
				{
					if (CampaignLevel.streamedPrefabs[i].PrefabName == ObstacleName)
					{
						if (CampaignLevel.streamedPrefabs[i].prefabEdit != null)
						{
							Obstacle = CampaignLevel.streamedPrefabs[i].prefabEdit.gameObject;
							Debug.Log("Found prefab");
							break;
						}
					}
				}
			}
		}
		if(CampaignLevel.allTriggers != null)
		{
			// TriggerOpenIndex must be a valid index into the level's triggers once that list
			// exists.
			if (CampaignLevel.allTriggers[TriggerOpenIndex].TriggerDone && !done)
			{
				if (!playedsound)
				{
					playedsound = true;
					// Needs an AudioSource on this object whenever a sound is assigned; the sound
					// plays only once.
					if (GateOpenSound != null)
					{
						this.gameObject.GetComponent<AudioSource>().PlayOneShot(GateOpenSound);
					}
				}
				transform.position += Vector3.up * MoveUpSpeed * Time.deltaTime;
				dst = Vector3.Distance(transform.position, spos);
				// Obstacle is hidden once it has been found and the gate has lifted by
				// ObstacleRemoveDist.
				if (dst >= ObstacleRemoveDist)
				{
					if (Obstacle != null && Obstacle.activeInHierarchy)
					{
						Obstacle.SetActive(false);
					}
				}
				// With the defaults, the obstacle is hidden after about 1 second and the gate
				// stops after about 5 seconds.
				if (dst > OpenHeight)
				{
					done = true;
				}
			}
		}
	}
}
