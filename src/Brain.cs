using UnityEngine;

public class Brain : MonoBehaviour {
	public float[][] Cells;
	public int Inputs = 1;
	public int OutPuts = 1;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
