/*
 * Benchmarks the selected replacement shader by rendering the camera four times each frame into an
 * offscreen 1024x1024 float texture.
 */
using UnityEngine;

public class TestshaderSpeed : MonoBehaviour {
    public int UseShader;
    public Shader[] Shaders;
    // Use this for initialization
    void Start () {
        RenderTexture R = new RenderTexture(1024, 1024, 1,RenderTextureFormat.ARGBFloat);
        R.Create();
        gameObject.GetComponent<Camera>().targetTexture = R;
        // The camera is disabled so only the manual Render calls below draw.
        gameObject.GetComponent<Camera>().enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
        gameObject.GetComponent<Camera>().SetReplacementShader(Shaders[UseShader], "RenderType");
        for (int i = 0; i < 4; i++)
        {
            gameObject.GetComponent<Camera>().Render();
        }
	}
}
