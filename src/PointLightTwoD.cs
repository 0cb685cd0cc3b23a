/*
 * Registers this light in NavGrid.PointLights on Start and records its position only then, so
 * later movement is not copied into Settings.
 */
using UnityEngine;
using System.Collections.Generic; //list

public class PointLightTwoD : MonoBehaviour
{
	public bool Dynamic;
	[System.Serializable]
	public struct BgLightData
	{
		public Color color;
		public float Intensity;
		[HideInInspector]
		public Vector3 Position;

		[HideInInspector]
		public int LastGrid;
	}

	public BgLightData Settings;



	void Start ()
    {

		Settings.Position = transform.position;
		NavGrid.PointLights.Add(this);

	}

}
