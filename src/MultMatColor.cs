using UnityEngine;

[ExecuteInEditMode]
public class MultMatColor : MonoBehaviour {
    Material mt;
    public Color Col = Color.white;
    public float ColorMult = 1.4f;
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Works on the shared material, so every renderer using it gets the colour.
        if (mt == null)
        {
            mt = gameObject.GetComponent<Renderer>().sharedMaterial;
        }
        // Col is multiplied by ColorMult, so white at 1.4 becomes (1.4,1.4,1.4,1.4), alpha
        // included.
        mt.color = Col * ColorMult;
	}
}
