/*
 * Holds a string array and an integer; both its callbacks are empty.
 */
using UnityEngine;

public class CheckStuff : MonoBehaviour
{
	public string[] Flags;
	public int DMemory;
	void Awake()
	{
		
	}
	void Update()
	{
		
	}
}
