/*
 * Editor-side helper for a map scene: it keeps copies of the scene's skybox and ambient colours,
 * draws the playable square as a gizmo, and can render the main terrain from above into a PNG.
 * Because the component runs in edit mode, Update refreshes the hidden sky fields continuously, so
 * they follow RenderSettings while the scene is being edited. GenerateMapImage builds a temporary
 * light and camera, raises quality settings for one render, then restores them and passes the
 * pixels to SaveTextureAsPNG.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class MapModSetup : MonoBehaviour
{
    [Tooltip("Folder in your project you wish to export to")]
    public string subFolderExport;

    public Terrain TerrainMain;

    [Tooltip("Width of playable space in meters. 2000 or more is recommended.(Make sure your terrain fills in the area)")]
    public float MapSizeSquared = 2000;

    [Tooltip("This offsets the world position of the playable space highlighted in yellow wireframe.")]
    public Vector3 MapCornerOffset;

    [Tooltip("Overrides UEBS2 sky/weather and time of day. When Enabled, you must choose your own sky box & ambient in light Unity settings.")]
    public bool UseSceneSkyAndAmbientSettings;

    [Tooltip("Overrides UEBS2 sun position and color when UseSceneSkyAndAmbientSettings is enabled")]
    public Light SunDirectionalLightOverride;

    [HideInInspector]
    public Material SkyMat;
    [HideInInspector]
    public Color AmbientSky;
    [HideInInspector]
    public Color AmbientHorz;
    [HideInInspector]
    public Color AmbientGround;

    /// <summary>
    /// Copies the current render settings every frame so the hidden fields stay in step with
    /// lighting changes; with ExecuteInEditMode this also happens outside play mode.
    /// </summary>
    void Update()
    {
        SkyMat = RenderSettings.skybox;
        AmbientSky = RenderSettings.ambientSkyColor;
        AmbientHorz = RenderSettings.ambientEquatorColor;
        AmbientGround = RenderSettings.ambientGroundColor;
    }

    [ContextMenu("Export Map")]
    void ExportCharacter()
    {
        Debug.Log("Exporting..");
        string exportError = "";

        if (exportError != "")
        {
            Debug.LogError("Error during export: " + exportError);
            return;
        }

        Debug.Log("Export Complete");
    }

    /// <summary>
    /// Logs and returns without writing when the texture is null or encoding gives no bytes; file
    /// write failures are caught and logged rather than thrown.
    /// </summary>
    public static void SaveTextureAsPNG(Texture2D texture, string filePath) {
        if (texture == null) {
            Debug.LogError("Texture is null, cannot save.");
            return;
        }

        // Encode the texture to PNG format
        byte[] bytes = texture.EncodeToPNG();
        if (bytes == null) {
            Debug.LogError("Failed to encode texture to PNG.");
            return;
        }

        try {  
            // Write the byte array to the specified file path
            System.IO.File.WriteAllBytes(filePath, bytes);
            Debug.Log("Texture saved to " + filePath);
        } catch (Exception ex) {
            Debug.LogError("Error saving texture: " + ex.Message);
        }
    }

    void GenerateMapImage()
    {
        int texSize = 4096;
        GameObject directionalLightGame = new GameObject();

        Light directionalLight = directionalLightGame.AddComponent<Light>();
        directionalLight.intensity = 1.5f;
        directionalLight.lightShadowCasterMode = LightShadowCasterMode.Everything;
        directionalLight.type = LightType.Directional;
        directionalLight.transform.eulerAngles = new Vector3(20, -67, 0);
        directionalLight.color = new Color(1.0f, .9f, .7f,1.0f);


        Texture2D result = new Texture2D(texSize, texSize, TextureFormat.ARGB32, true);
        Debug.Log("map tex created " + result.width);
        GameObject camObj = new GameObject("mapcam");
        Camera cam = camObj.AddComponent<Camera>();
        LayerMask lay1 = new LayerMask();
        // 2 << 12 is 8192, which is bit 13, so the inverted mask renders every layer except layer
        // 13.
        lay1.value = ~(2 << 12);
        cam.cullingMask = lay1;
        cam.transform.position = TerrainMain.transform.position;
        cam.farClipPlane = 3000;
        cam.orthographic = true;
        Vector2 TSize = TerrainMain.terrainData.size;
        // Places the camera 2000 above the terrain's centre and uses the width for both axes; for
        // a 2000 m terrain at the origin it sits at (1000, 2000, 1000), and the far plane of 3000
        // reaches below ground level.
        cam.transform.position = TerrainMain.transform.position + new Vector3(TSize.x * 0.5f, 2000, TSize.x * 0.5f);
        cam.transform.forward = Vector3.down;
        Terrain t = TerrainMain;
        TerrainData data = t.terrainData;
        // The terrain error, LOD bias and shadow distance are saved before high detail is forced,
        // so the same values can be put back after the single render.
        float heightmapPixelError = t.heightmapPixelError;
        t.heightmapPixelError = 2f;
        float lodBias = QualitySettings.lodBias;
        QualitySettings.lodBias = 80f;

        float shadowDistance = QualitySettings.shadowDistance;
        QualitySettings.shadowDistance = 8000;

        // Half the terrain width, so the orthographic view spans the whole terrain from edge to
        // edge.
        cam.orthographicSize = (data.size.x*0.5f);
        RenderTexture renderTexture = new RenderTexture(texSize, texSize, 1);
        // ReadPixels copies from the active render texture, so it must be made active before the
        // read.
        RenderTexture.active = renderTexture;
        cam.targetTexture = renderTexture;
        cam.Render();
        result.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        result.Apply();
        Debug.Log("map tex created " + result.width);
        renderTexture.Release();
        DestroyImmediate(camObj);
        DestroyImmediate(directionalLightGame);
        t.heightmapPixelError = heightmapPixelError;
        QualitySettings.lodBias = lodBias;
        QualitySettings.shadowDistance = shadowDistance;
        // The file goes to the project's Assets folder under subFolderExport, named mapimage -
        // followed by the lowercase object name and .png.
        string fileName = "mapimage" + " - " + gameObject.name.ToLower();
        string rawpath = Application.dataPath + "/" + subFolderExport + "/" + fileName + ".png";
        SaveTextureAsPNG(result, rawpath);
    }

    private void OnDrawGizmos()
    {
        // The offset marks the square's corner, so the centre moves by half the size on x and z;
        // with a size of 2000 and a corner at the origin the box is centred at (1000, y, 1000) and
        // is 300 high.
        Vector3 pos = transform.position + MapCornerOffset;
        pos.x += (MapSizeSquared * 0.5f);
        pos.z += (MapSizeSquared * 0.5f);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(pos, new Vector3(MapSizeSquared, 300, MapSizeSquared));
    }
}
