/*
 * Debug tool for UEBSTwoLighting. The arrow keys swap its lighting material between the shaders in
 * Deb, and two optional quads show its ShadowDraw and WorldPos textures. When debugTest is on, the
 * image effect renders a debug pass into a float texture and overlays it on the frame.
 */
using UnityEngine;

public class DebugLighting : MonoBehaviour {

	public int CurrentDebug;
	public Shader[] Deb;
	bool strt;
	public Renderer quad1;
	public Renderer quad2;
	public bool debugTest = true;
	public Material mattest;
    public Material matwrite;
    public RenderTexture nt;
    public RenderTexture destcopy;
	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {

		// The first arrow press only applies the current shader without moving the index; later
		// presses step the index, clamped to 0 and Deb.Length - 1, and each press creates a new
		// Material.
		if (Input.GetKeyDown (KeyCode.UpArrow)) {
			if (strt) {
				if(CurrentDebug < Deb.Length-1){
					CurrentDebug += 1;
				}
			}
			strt = true;
			gameObject.GetComponent<UEBSTwoLighting> ().ApplyLight = new Material (Deb[CurrentDebug]);
		}
		if (Input.GetKeyDown (KeyCode.DownArrow)) {
			if (strt) { if(CurrentDebug > 0){CurrentDebug -= 1;}}
			strt = true;
			gameObject.GetComponent<UEBSTwoLighting> ().ApplyLight = new Material (Deb[CurrentDebug]);
		}
		// quad2 is used whenever quad1 is set, so both must be assigned together.
		if (quad1 != null) {
			quad1.sharedMaterial.mainTexture = gameObject.GetComponent<UEBSTwoLighting> ().ShadowDraw;
			quad2.sharedMaterial.mainTexture = gameObject.GetComponent<UEBSTwoLighting> ().WorldPos;

		}
	}

	[ImageEffectOpaque]
	void OnRenderImage(RenderTexture source, RenderTexture destination){
		if (debugTest) {

			Camera cam = Camera.main;

			Vector3 topleft = (cam.ScreenToWorldPoint (new Vector3 (0, cam.pixelHeight, cam.nearClipPlane)) - transform.position).normalized;
			Vector3 topright = (cam.ScreenToWorldPoint (new Vector3 (0, 0, cam.nearClipPlane)) - transform.position).normalized;
			Vector3 botleft = (cam.ScreenToWorldPoint (new Vector3 (cam.pixelWidth, cam.pixelHeight, cam.nearClipPlane)) - transform.position).normalized;
			Vector3 botright = (cam.ScreenToWorldPoint (new Vector3 (cam.pixelWidth, 0, cam.nearClipPlane)) - transform.position).normalized;
			mattest.SetVector ("bgtopleft", topleft);
			mattest.SetVector ("bgtopright", topright);
			mattest.SetVector ("bgbotleft", botleft);
			mattest.SetVector ("bgbotright", botright);
			mattest.SetVector ("CamviewDir", transform.forward);
			mattest.SetVector ("camright", transform.right);
			mattest.SetVector ("camup", transform.up);
			  		
			int resx = source.width;
			int resy = source.height;
			if (nt == null) {
				// nt is a random-write float target with point filtering at the source size;
				// destcopy follows the destination's depth and format, or the source's when
				// destination is null, which means the screen.
				nt = new RenderTexture (resx, resy, 1, RenderTextureFormat.ARGBFloat);
                nt.enableRandomWrite = true;
                nt.filterMode = FilterMode.Point;
				nt.Create ();
                destcopy = new RenderTexture(resx, resy, destination != null ? destination.depth : source.depth, destination != null ? destination.format : source.format);
                
            } else if (nt.width != resx || nt.height != resy) {
				// On a resize, both targets are released and destroyed before being rebuilt at the
				// new size.
				nt.Release ();
				Destroy (nt);
				if (destcopy != null) {
					destcopy.Release ();
					Destroy (destcopy);
				}
				nt = new RenderTexture (resx, resy, 1, RenderTextureFormat.ARGBFloat);
                nt.enableRandomWrite = true;
                nt.filterMode = FilterMode.Point;
                nt.Create ();
                destcopy = new RenderTexture(resx, resy, destination != null ? destination.depth : source.depth, destination != null ? destination.format : source.format);

			}
            // rand is a small jitter, each component within plus or minus 0.0005, picked anew
            // every frame.
            mattest.SetVector("rand",new Vector2( (Random.value - 0.5f) * 0.001f , (Random.value - 0.5f) * 0.001f ));
			// The order matters: the debug pass is rendered into nt, the destination is
			// reset to the source, and then matwrite overlays nt.

            Graphics.Blit (source,nt,mattest);

            matwrite.SetTexture("ALT",nt);
            
            Graphics.Blit(source, destination);

			Graphics.Blit(nt,destination,matwrite);
		} else {
			Graphics.Blit (source, destination);
		}

	}
}
