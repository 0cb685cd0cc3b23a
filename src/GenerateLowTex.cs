using UnityEngine;

/// <summary>
/// Sits on the low-poly body of a character's LOD chain and builds the picture for the billboard,
/// the last LOD: it photographs its own mesh from the front with a hidden orthographic camera into
/// a small texture and gives that to Billboard's material. It is left disabled in the prefab and
/// started by hand (enabled, then Awake) once Billboard is set, so the engine's own Awake call,
/// which comes while it is still disabled or has no billboard, does nothing.
/// </summary>
public class GenerateLowTex : MonoBehaviour
{
    public SkinnedMeshRenderer Billboard;

    const int TexSize = 64;
    // A layer nothing else uses, so the camera sees only this body.
    const int BakeLayer = 31;

    public void Awake()
    {
        if (!enabled || Billboard == null)
        {
            return;
        }
        Renderer body = GetComponent<Renderer>();
        if (body == null)
        {
            return;
        }
        Bounds bounds = body.bounds;
        float size = Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z));
        if (size <= 0f)
        {
            return;
        }
        Transform front = transform.root;

        GameObject camObject = new GameObject("lowtexcam");
        Camera cam = camObject.AddComponent<Camera>();
        cam.enabled = false;
        cam.orthographic = true;
        cam.orthographicSize = size * 0.5f;
        cam.nearClipPlane = 0.01f;
        cam.farClipPlane = size * 3f;
        // Grey with no alpha, so the space around the body comes out cut away.
        Color background = Color.grey;
        background.a = 0f;
        cam.backgroundColor = background;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.cullingMask = 1 << BakeLayer;
        camObject.transform.position = bounds.center + front.forward * size * 1.5f;
        camObject.transform.rotation = Quaternion.LookRotation(-front.forward, front.up);

        int oldLayer = gameObject.layer;
        gameObject.layer = BakeLayer;
        RenderTexture target = new RenderTexture(TexSize, TexSize, 16);
        RenderTexture oldActive = RenderTexture.active;
        cam.targetTexture = target;
        cam.Render();
        RenderTexture.active = target;
        Texture2D lowTex = new Texture2D(TexSize, TexSize, TextureFormat.ARGB32, true);
        lowTex.ReadPixels(new Rect(0, 0, TexSize, TexSize), 0, 0);
        lowTex.Apply();
        RenderTexture.active = oldActive;
        cam.targetTexture = null;
        gameObject.layer = oldLayer;
        Destroy(camObject);
        target.Release();
        Destroy(target);

        Billboard.material.mainTexture = lowTex;
    }
}
