/*
 * Each frame it renders the scene through a hidden child camera, with LightShader as the
 * replacement shader, into rt. It then combines that with the previous frame's result through mat
 * and publishes the output globally as BgPostLight. rt2 holds the output and rt3 a copy of the
 * last frame's rt2, so mat sees both the fresh light render and its own history.
 */
using UnityEngine;
[ExecuteInEditMode]
public class PostBgLighting : MonoBehaviour {

    RenderTexture rt;
    public RenderTexture rt2;
    RenderTexture rt3;
    public Shader LightShader;
    public Camera cam;
    public Material mat;
    public Material mat2;
    void Update()
    {
        if (cam == null)
        {
            // The helper camera takes this object's transform as a child and the main camera's far
            // plane. It stays disabled, so it renders only through the Render call below.
            GameObject obj = new GameObject("cam");
            obj.transform.parent = this.transform;
            obj.transform.position = this.transform.position;
            obj.transform.rotation = this.transform.rotation;
            cam = obj.AddComponent<Camera>();
            cam.enabled = false;
            cam.farClipPlane = Camera.main.farClipPlane;
        }
        if(rt == null)
        {
            // All three targets follow the main camera's pixel size and are recreated on resize;
            // the old ones are released first.
            rt = new RenderTexture(Camera.main.pixelWidth,Camera.main.pixelHeight,1,RenderTextureFormat.ARGB32);
            rt.useMipMap = true;
            rt.Create();
        }else
        if(rt.width != Camera.main.pixelWidth || rt.height != Camera.main.pixelHeight)
        {
            // The camera's target is detached before rt is released; it is assigned again below.
            cam.targetTexture = null;
            rt.Release();
            rt = new RenderTexture(Camera.main.pixelWidth, Camera.main.pixelHeight, 1, RenderTextureFormat.ARGB32);
            rt.useMipMap = true;
            rt.Create();
        }
        if (rt2 == null)
        {
            rt2 = new RenderTexture(Camera.main.pixelWidth, Camera.main.pixelHeight, 1, RenderTextureFormat.ARGB32);
            rt2.useMipMap = true;
            rt2.Create();
        }
        else if (rt2.width != Camera.main.pixelWidth || rt2.height != Camera.main.pixelHeight)
        {
            rt2.Release();
            rt2 = new RenderTexture(Camera.main.pixelWidth, Camera.main.pixelHeight, 1, RenderTextureFormat.ARGB32);
            rt2.useMipMap = true;
            rt2.Create();
        }
        if (rt3 == null)
        {
            rt3 = new RenderTexture(Camera.main.pixelWidth, Camera.main.pixelHeight, 1, RenderTextureFormat.ARGB32);
            rt3.useMipMap = true;
            rt3.Create();
        }
        else if (rt3.width != Camera.main.pixelWidth || rt3.height != Camera.main.pixelHeight)
        {
            rt3.Release();
            rt3 = new RenderTexture(Camera.main.pixelWidth, Camera.main.pixelHeight, 1, RenderTextureFormat.ARGB32);
            rt3.useMipMap = true;
            rt3.Create();
        }
			
		cam.targetTexture = rt;
		cam.SetReplacementShader(LightShader,"RenderType");
		cam.Render();
		mat.mainTexture = rt;
		// rt2 is copied into rt3 before the blit because rt2 is the blit's destination; mat reads
		// the copy through Last.
		if (rt2 != null && rt3 != null)
            Graphics.CopyTexture(rt2, rt3);
        mat.SetTexture("Last",rt3);
        Graphics.Blit(rt,rt2,mat);
		Shader.SetGlobalTexture("BgPostLight",rt2);
		
    }
}
