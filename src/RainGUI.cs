/*
 * Draws a slider whose value, 0.02 to 1, drives Time.timeScale on every GUI pass.
 */
using UnityEngine;

public class RainGUI : MonoBehaviour
{
	void Start(){}
	
	void OnGUI()
	{
		GUI.Label(new Rect(15,30, 120, 35), "Time");
		currentTime = GUI.HorizontalSlider(new Rect(50, 37, 120, 15), currentTime, 0.02f, 1.0f);
		Time.timeScale = currentTime;
	}
	private float currentTime = 1.0f;
}
