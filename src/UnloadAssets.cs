/*
 * Keeps this object alive across scene loads and, each frame, parents it to the current main
 * camera with zeroed local position and rotation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class UnloadAssets : MonoBehaviour {

	// Use this for initialization
	void Start () {
        DontDestroyOnLoad(this.gameObject);
	}
	
	// Update is called once per frame
	void Update () {
  
            if(Camera.main != null)
            {
                if(this.transform.parent != Camera.main.transform)
                {
                    this.transform.parent = Camera.main.transform;
                    this.transform.localPosition = Vector3.zero;
                    this.transform.localEulerAngles = Vector3.zero;
                }
            }

        
    }
}
