/*
 * Holds two inspector-assigned GameObjects, a WebGL canvas and a warning panel.
 */
using UnityEngine;

public class BuildManager : MonoBehaviour
{
	public GameObject WebGLCanvas;

	public GameObject WarningPanel;

	private void Awake()
	{
	}

	private void Update()
	{
	}
}
