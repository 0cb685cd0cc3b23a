/*
 * Loads a map from an AssetBundle when the scene starts and instantiates the prefab of the same
 * name at a placeholder terrain's position. It then adapts the map using its MapModSetup: it sizes
 * and shifts the grid, turns water volumes into lakes, removes cameras, and trims lights and sky
 * settings. The static fields let earlier code choose what loads before Awake runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadMapMod : MonoBehaviour {
    public string PrefabName;
    public static string prefabName;
    public string SubFolder;
    public static string subFolder;

    public GameObject SpawnPrefab;
    public GameObject SpawnedPrefab;

    public NavGrid grid;

    public Terrain blankterr;

    public MapModSetup mapsettings;
	AssetBundle ab;

    public Texture2D mapImage;
    public static bool IsMod = false;

    /// <summary>
    /// Unload(true) also destroys the assets loaded from the bundle, including the prefab held in
    /// SpawnPrefab.
    /// </summary>
    void OnDestroy() 
    {
        if(ab != null)
        {
            ab.Unload(true);
        }
    }

    // Use this for initialization
    void Awake() {

        // The static name is cleared after it is copied, so it drives only the next load. The
        // static subfolder is never cleared and keeps applying to later loads.
        if(!string.IsNullOrEmpty(prefabName))
        {
            PrefabName = prefabName;
            prefabName = "";
        }
        if (!string.IsNullOrEmpty(subFolder))
        {
            SubFolder = subFolder;
        }

        if(PrefabName != null)
        {
            IsMod = true;
            Debug.Log("Loading file " + Application.streamingAssetsPath + "/ModMapTest/" +PrefabName);
            // An empty SubFolder reads the bundle from ModMapTest under streaming assets. Any
            // other value is used as the directory that holds the bundle file.
            if (SubFolder == "") { 
                ab = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/ModMapTest/" + PrefabName);
            } else
            {
                ab = AssetBundle.LoadFromFile(SubFolder + "/" + PrefabName);
            }

            if (ab == null)
            {
                Debug.Log("FAILED TO LOAD ASSET");
                return;
            }
			blankterr.enabled = false;
			// The bundle needs a GameObject asset named like the bundle file with a MapModSetup
			// component for the steps below to work.
			SpawnPrefab = ab.LoadAsset(PrefabName) as GameObject;
			SpawnedPrefab = (GameObject)Instantiate(SpawnPrefab);
			SpawnedPrefab.transform.position = blankterr.transform.position;
			MapModSetup MS = SpawnedPrefab.GetComponent<MapModSetup>();
            mapsettings = MS;
            // Awake sets the pixel error to 1, and Update raises it to 10 on the tenth frame.
            MS.TerrainMain.heightmapPixelError = 1f;
            MS.TerrainMain.treeBillboardDistance = 120;
            grid.Size = (int)MS.MapSizeSquared;
            grid.transform.position += MS.MapCornerOffset;
            WaterVolume[] Waters =  SpawnedPrefab.GetComponentsInChildren<WaterVolume>();
            for (int i = 0; i < Waters.Length; i++)
            {
                // The water's own renderer and collider are switched off and a lake-building
                // LiquidEmmitter takes over. The object is lifted by half its vertical scale, and
                // the alpha is 0.1 times the fog multiplier, so a multiplier of 2 gives 0.2.
                if (Waters[i].gameObject.GetComponent<Renderer>() != null)
                {
                    Waters[i].gameObject.GetComponent<Renderer>().enabled = false;
                }
                if (Waters[i].gameObject.GetComponent<Collider>() != null)
                {
                    Waters[i].gameObject.GetComponent<Collider>().enabled = false;
                }

                Vector3 SpawnedVol = Waters[i].gameObject.transform.localScale;
                Waters[i].gameObject.transform.localScale = SpawnedVol;

                LiquidEmmitter LoadedLE = Waters[i].gameObject.AddComponent<LiquidEmmitter>();
                Waters[i].gameObject.transform.position += Vector3.up * Waters[i].gameObject.transform.localScale.y * 0.5f;
                LoadedLE.Dynamic = true;
                LoadedLE.ColorClarity = Waters[i].WaterColor;
                LoadedLE.ColorClarity.a = 0.1f * Waters[i].WaterFogMult;

                LoadedLE.CreateLake = true;
            }

            Camera[] Cams = SpawnedPrefab.GetComponentsInChildren<Camera>();

            for (int i = 0; i < Cams.Length; i++)
            {
                Destroy(Cams[i].gameObject);
            }


            Light[] Lights = SpawnedPrefab.GetComponentsInChildren<Light>();
            for (int i = 0; i < Lights.Length; i++)
            {
                Lights[i].shadows = LightShadows.None;
                // Directional lights other than the sun override stay on only when the map uses
                // its own sky and ambient settings.
                if ((Lights[i] != MS.SunDirectionalLightOverride) && Lights[i].type == LightType.Directional)
                {
                    if (!MS.UseSceneSkyAndAmbientSettings)
                    {
                        Lights[i].enabled = false;
                    }
                }
            }


            if(MS.SunDirectionalLightOverride != null)
            {
                TimeOfDayUEBStwo.SunOverride = MS.SunDirectionalLightOverride;
            }

            if (MS.UseSceneSkyAndAmbientSettings)
            {
                UEBSTwoLighting.SkyOverride = MS.SkyMat;
                TimeOfDayUEBStwo.SkyOverride = MS.SkyMat;
                RenderSettings.ambientSkyColor = MS.AmbientSky;
                RenderSettings.ambientEquatorColor = MS.AmbientHorz;
                RenderSettings.ambientGroundColor = MS.AmbientGround; ;
            }
		}



	}

    private int counter;
    // Update is called once per frame
    void Update () {
        counter++;
        if(counter == 10)
        {
            mapsettings.TerrainMain.heightmapPixelError = 10f;
        }
	}
}
