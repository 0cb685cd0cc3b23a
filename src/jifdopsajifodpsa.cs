/*
 * On start, logs how many MonoBehaviour components share this GameObject, and then each one's full
 * name, short name and base type.
 */
using UnityEngine;

public class jifdopsajifodpsa : MonoBehaviour
{
	private void Start()
	{
		MonoBehaviour[] components = GetComponents<MonoBehaviour>();
		Debug.Log("scripts.length = " + components.Length);
		for (int i = 0; i < components.Length; i++)
		{
			Debug.Log("mono[" + i + "] fullName = " + components[i].GetType().FullName + ", name = " + components[i].GetType().Name + ", base type name = " + components[i].GetType().BaseType.FullName);
			// Compares exact runtime types, so a subclass of MonoBehaviour does not match.
			if (components[i].GetType() == typeof(MonoBehaviour))
			{
				Debug.Log("mono[" + i + "] is a monoBehaviour type");
			}
		}
	}

	private void Update()
	{
	}
}
