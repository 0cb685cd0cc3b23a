/*
 * Drives a terrain in both edit and play mode. In play mode, OnEnable bakes each tree prototype's
 * instances into one combined mesh and packs up to four height maps into one texture, and Update
 * then draws those meshes, animates wind values and pushes textures to the terrain material. In
 * the editor, LateUpdate renders a top-down map image when the inspector flag is set and stores a
 * copy in a MapListing, while Update removes a listed map once both delete flags are set. Awake
 * publishes this component and its Terrain through static fields, with the last one to wake taking
 * them.
 */
using UnityEngine;
using System.Collections.Generic;


[ExecuteInEditMode()]
public class TerrainSettings : MonoBehaviour
{

    public NavGrid Grid;

    [System.Serializable]
    public class MapDelete
    {
        /// <summary>
        /// Deletion needs both this and Confirm set; Update clears both after removing the entry.
        /// </summary>
        public bool DeleteMapNow;
        public bool Confirm;
        /// <summary>
        /// Index into MapList.Maps.
        /// </summary>
        public int MapToDelete;
    }

    public MapDelete DeleteMap;

    [System.Serializable]
    public class MapCreate
    {

        public bool UpdateMapImage;
        public MapListing MapList;
        public string MapName;
        public string SceneName;
        public string SubFolderDirectory;
        public Texture2D MapImage;
        public Vector3 TerrainCorner;
        public Vector3 GridCorner;
        public int GridSize;
        /// <summary>
        /// Width and height in pixels of the rendered map image.
        /// </summary>
        public int MapResolution = 2048;
        [HideInInspector]
        public float TerrainSize;
        /// <summary>
        /// Shallow copy: the copy shares the MapImage texture and MapList references with the
        /// original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

    }

    public MapCreate MapSetup;

    /// <summary>
    /// Last TerrainTexMip handled; OnEnable sets -1 so the first play-mode Update treats it as
    /// changed.
    /// </summary>
    int lastex = 0;

    public int TerrainTexMip = 1;
    public int normRes = 4096;

    public Texture2D HeightSummed;

    public Texture2D[] Heights;
    public RenderTexture Norms;
    public Material TerrainMat;

    [HideInInspector]
    public bool lastheight;
    public bool HeightBlending = true;
    void OnDestroy()
    {
        if (Norms != null)
        {
            // Releases the GPU memory held by the normals texture.
            Norms.Release();
            Norms = null;
        }
    }

    int counter=0;
    bool set = false;

    public Vector2 WindBlowdirection;
    public float windSpeed = 0.1f;
    public float windSpeedVary = 0.5f;
    public bool SetbillboardDist =true;

    /// <summary>
    /// Accumulated wind offset sent to the material; it keeps growing along WindBlowdirection.
    /// </summary>
    public Vector2 curwind;
    float curgoalspeed;
    float curspeed;
    float wtimer;
    Terrain tdat;

    public Shader normshad;

    Camera tcm;

    [System.Serializable]
    public class BGTreeSprite
    {
        public Mesh TMesh;
        public Material Mat;
        /// <summary>
        /// Values of zero or less are reset to 1 in OnEnable.
        /// </summary>
        public float ScaleMlt = 1;
        /// <summary>
        /// Built in OnEnable from every tree of the matching prototype index and drawn in Update.
        /// </summary>
        public Mesh Combined;

    }

    public BGTreeSprite[] sprites;

    [System.Serializable]
    public class BGDetail
    {
        public Mesh TMesh;
        public Material Mat;
        public List<Vector3> Positions;

    }
    public bool NoSpriteScale;

    public static Terrain MapTerrain;

    public List<Texture> texs;

    public static TerrainSettings currentTerrain;

    public BGDetail[] Grasses;

    void Awake()
    {
        currentTerrain = this;
        MapTerrain = gameObject.GetComponent<Terrain>();

    }

    public void RenderTerrainNorms()
    {
        // The camera is centred over the terrain using size.x for both x and z, and its
        // orthographic size of half that width frames a square of side size.x.
        var size = gameObject.GetComponent<Terrain>().terrainData.size;

        //START RENDER TERRAIN NORMALS
        var g = new GameObject("DKJHSDKJHFKDJSHFKJDSH");
        tcm = g.AddComponent<Camera>();
        tcm.enabled = false;
        tcm.orthographic = true;
        tcm.orthographicSize = size.x * 0.5f;
        tcm.farClipPlane = 8000;
        g.transform.position = transform.position + new Vector3(size.x * 0.5f, 1000, size.x * 0.5f);
        tcm.transform.forward = Vector3.down;
        // Objects are drawn with the subshader of normshad whose RenderType tag matches their own.
        tcm.SetReplacementShader(normshad, "RenderType");

        Norms = new RenderTexture(normRes, normRes, 1, RenderTextureFormat.ARGB32);
        Norms.useMipMap = true;
        Norms.autoGenerateMips = true;
        Norms.enableRandomWrite = true;
        tcm.targetTexture = Norms;
        tcm.Render();
        // The camera object is left in place; the next Update destroys it through tcm.
        tcm.targetTexture = null;
    }


    void OnEnable()
    {
        if (Application.isPlaying)
        {



            // Filled in pairs, so prototype k's texture sits at 2k and its normal map at 2k+1.
            texs = new List<Texture>();
            lastex = -1;
            var data = gameObject.GetComponent<Terrain>().terrainData;



            for (int i = 0; i < data.splatPrototypes.Length; i++)
            {

                texs.Add(data.splatPrototypes[i].texture);
                texs.Add(data.splatPrototypes[i].normalMap);


            }


            var size = data.size;
            var terr = gameObject.GetComponent<Terrain>();
            var trees = data.treeInstances;
            var scl = Vector3.one;
            var intro = Quaternion.identity;


            //COMBINE SPRITES

            for (int i = 0; i < sprites.Length; i++)
            {
                if (sprites[i].TMesh != null)
                {
                    if (sprites[i].ScaleMlt <= 0)
                    {
                        sprites[i].ScaleMlt = 1;
                    }

                    float scalemult = sprites[i].ScaleMlt;

                    var mts = new List<Matrix4x4>();

                    Debug.Log("tree count " + trees.Length);
                    for (int j = 0; j < trees.Length; j++)
                    {
                        // Trees are grouped by prototype index, so sprites[i] must line up with
                        // the terrain's tree prototype i.
                        if (trees[j].prototypeIndex == i)
                        {

                            // Tree positions are stored normalized to 0..1 over the terrain;
                            // multiplying by size gives a terrain-local offset, e.g. (0.5, 0.1,
                            // 0.25) with size (1000, 600, 1000) becomes (500, 60, 250).
                            var pos = trees[j].position;
                            pos.x *= size.x;
                            pos.y *= size.y;
                            pos.z *= size.z;

                            // Width scale drives x and z, height scale drives y, both times the
                            // sprite's multiplier.
                            scl = new Vector3(trees[j].widthScale * scalemult, trees[j].heightScale * scalemult, trees[j].widthScale * scalemult);
                            if (NoSpriteScale)
                            {
                                scl = Vector3.one;
                            }
                            Matrix4x4 m = new Matrix4x4();
                            // Tree rotation is stored in radians and converted for Euler.
                            intro = Quaternion.Euler(0, trees[j].rotation * Mathf.Rad2Deg, 0);
                            m.SetTRS(pos, intro, scl);
                            mts.Add(m);
                        }


                    }

                    if (mts.Count > 0)
                    {
                        var cis = new CombineInstance[mts.Count];
                        for (int j = 0; j < mts.Count; j++)
                        {
                            cis[j].transform = mts[j];
                            cis[j].mesh = sprites[i].TMesh;
                        }
                        sprites[i].Combined = new Mesh();
                        // UInt32 indices allow the combined mesh to pass 65535 vertices when there
                        // are many trees.
                        sprites[i].Combined.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;

                        sprites[i].Combined.CombineMeshes(cis);

                    }


                }
            }
        }

        

        // The shader is looked up by name on every enable, replacing any value set in the
        // inspector.
        normshad = Shader.Find("Unlit/TerrainNorm");
        //SETUP TERRAIN PARAMETERS

        curspeed = windSpeed + Random.value * windSpeedVary;
        curgoalspeed = curspeed;

        tdat = gameObject.GetComponent<Terrain>();

        //BUILD HEIGHT TEXTURE

        Debug.Log("refreshing heights ");
        if (Heights.Length != 0)
        {

            // Heights[i]'s red channel is copied into channel i (r, g, b, a) of one 256x256
            // texture; sources beyond the fourth are ignored and unused channels stay white.
            HeightSummed = new Texture2D(256, 256, TextureFormat.ARGB32, true);
            Color[] heinfo = new Color[256 * 256];
            Color[] summed = new Color[256 * 256];

            //DEFAULT IS BLACK, WE WANT WHITE
            for (int i = 0; i < summed.Length; i++)
            {
                summed[i] = Color.white;
            }

            for (int i = 0; i < Heights.Length; i++)
            {
                // GetPixels needs a readable texture, and its pixel count must not exceed the
                // 65536 entries of summed.
                heinfo = Heights[i].GetPixels();
                if (i == 0)
                {
                    for (int j = 0; j < heinfo.Length; j++)
                    {
                        summed[j].r = heinfo[j].r;
                    }
                }
                if (i == 1)
                {
                    for (int j = 0; j < heinfo.Length; j++)
                    {
                        summed[j].g = heinfo[j].r;
                    }
                }
                if (i == 2)
                {
                    for (int j = 0; j < heinfo.Length; j++)
                    {
                        summed[j].b = heinfo[j].r;
                    }
                }
                if (i == 3)
                {
                    for (int j = 0; j < heinfo.Length; j++)
                    {
                        summed[j].a = heinfo[j].r;
                    }
                }
            }
            Debug.Log("Heights summed");
            HeightSummed.SetPixels(summed);
            HeightSummed.Apply();
        }
        

        
    }

    bool comb;
    void FixedUpdate()
    {
        comb = false;
        if (comb)
        {
            comb = false;

            var terr = gameObject.GetComponentsInChildren<Transform>();

            StaticBatchingUtility.Combine(gameObject);
        }
    }

    bool PxSet = false;

	// Use this for initialization
	void Start ()
    {
        if (Application.isPlaying)
        {
            comb = true;
        }
        set = true;

        if (Heights.Length != 0)
        {

            if (TerrainMat != null)
            {
                // Start runs after OnEnable, so HeightSummed is already built here.
                TerrainMat.SetTexture("HeightMaps", HeightSummed);
                gameObject.GetComponent<Terrain>().materialTemplate.SetTexture("HeightMaps", HeightSummed);

            }
        }


	}

    void GenerateMapImage()
    {
        // A temporary warm directional light lights the snapshot and is destroyed afterwards.
        var l = new GameObject();
        var lc = l.AddComponent<Light>();
        lc.intensity = 1.5f;
        lc.lightShadowCasterMode = LightShadowCasterMode.Everything;
        lc.type = LightType.Directional;
        lc.transform.eulerAngles = new Vector3(20, -67, 0);
        lc.color = new Color(1, 0.9f, 0.7f, 1f);
        MapSetup.MapImage = new Texture2D(MapSetup.MapResolution, MapSetup.MapResolution, TextureFormat.ARGB32, true);

        var g = new GameObject("mapcam");
        var cm = g.AddComponent<Camera>();
        // Reads Camera.main, so a main camera must exist when the map image is generated.
        cm.cullingMask = Camera.main.cullingMask;
        cm.transform.position = gameObject.transform.position;
        cm.farClipPlane = 3000;

        cm.orthographic = true;
        var size = gameObject.GetComponent<Terrain>().terrainData.size;
        cm.transform.position = transform.position + new Vector3(size.x * 0.5f, 2000, size.x * 0.5f);
        cm.transform.forward = Vector3.down;

        var terr = gameObject.GetComponent<Terrain>();
        var trrdata = terr.terrainData;
        // Terrain detail, LOD bias and shadow distance are raised for the snapshot and restored
        // once the pixels are read.
        float trrierr = terr.heightmapPixelError;
        terr.heightmapPixelError = 2;
        float lodbias = QualitySettings.lodBias;
        QualitySettings.lodBias = 80;
        float shadowdist = QualitySettings.shadowDistance;
        QualitySettings.shadowDistance = 8000;

        cm.orthographicSize = trrdata.size.x * 0.5f;

        RenderTexture tex = new RenderTexture(MapSetup.MapResolution, MapSetup.MapResolution, 1);
        // ReadPixels reads from the active render texture, so tex must be active before it is
        // called.
        RenderTexture.active = tex;
        cm.targetTexture = tex;
        cm.Render();

        // Corner and size are stored so points on the map image can be mapped back to world
        // positions.
        MapSetup.TerrainCorner = transform.position;
        MapSetup.TerrainSize = size.x;

        if (Grid != null)
        {
            MapSetup.GridCorner = Grid.transform.position;
            MapSetup.GridSize = Grid.Size;
        }
        else
        {
            // Without a grid, the grid area falls back to the whole terrain.
            MapSetup.GridCorner = MapSetup.TerrainCorner;
            MapSetup.GridSize = (int)MapSetup.TerrainSize;
        }



        MapSetup.MapImage.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        MapSetup.MapImage.Apply();
        tex.Release();

        DestroyImmediate(g);
        DestroyImmediate(l);

        terr.heightmapPixelError = trrierr;
        QualitySettings.lodBias = lodbias;
        QualitySettings.shadowDistance = shadowdist;


        if (MapSetup.MapList != null)
        {
            // The stored entry is a copy, so later edits to MapSetup do not change it; every entry
            // with the same MapName is replaced, and otherwise the copy is appended.
            var entry = (MapCreate)MapSetup.Clone();
            bool found = false;
            for (int i = 0; i < MapSetup.MapList.Maps.Count; i++)
            {
                if (MapSetup.MapList.Maps[i].MapName == MapSetup.MapName)
                {
                    found = true;
                    MapSetup.MapList.Maps[i] = entry;
                }
            }
            if (!found)
            {
                MapSetup.MapList.Maps.Add(entry);
            }

        }
    }

    void LateUpdate()
    {
        if (!Application.isPlaying)
        {
            // In the editor this runs after Update and overrides the billboard-based clip distance
            // set there.
            Shader.SetGlobalFloat("maxclip", 9999f);

        }

        if (MapSetup.UpdateMapImage && !Application.isPlaying)
        {
            Shader.SetGlobalFloat("maxclip", 9999f);
            // One-shot inspector trigger, cleared before generating so it fires once.
            MapSetup.UpdateMapImage = false;
            GenerateMapImage();
        }

        if (Application.isPlaying)
        {
            // Quality adjustments apply once per component lifetime.
            if (!PxSet)
            {
                PxSet = true;
                float modder = PlayerPrefs.GetInt("environmentgraphics");
                // With setting 0 the detail distance is scaled by about 0.35, with setting 4 by
                // about 0.93; missing settings read as 0.
                float setter = ((modder + 1f) / 5.5f)*0.8f+0.2f;

                gameObject.GetComponent<Terrain>().detailObjectDistance = gameObject.GetComponent<Terrain>().detailObjectDistance*setter;

                // Setting 0 adds 9 to the pixel error and setting 4 adds 1, so lower settings draw
                // coarser terrain.
                modder = (4.5f - modder) * 2f;
                gameObject.GetComponent<Terrain>().heightmapPixelError += modder;
            }
        }

    }
    // Update is called once per frame
    void Update ()
    {
        if (SetbillboardDist)
        {
            // The shader clip distance stays 10 units inside the tree billboard distance.
            Shader.SetGlobalFloat("maxclip", gameObject.GetComponent<Terrain>().treeBillboardDistance - 10);
        }
        
        

        if (DeleteMap.DeleteMapNow)
        {
            if (DeleteMap.Confirm)
            {
                DeleteMap.DeleteMapNow = false;
                DeleteMap.Confirm = false;

                if (MapSetup.MapList != null)
                {

                    MapSetup.MapList.Maps.RemoveAt(DeleteMap.MapToDelete);
                }
            }
        }


        if (Application.isPlaying)
        {
            // Runs on the first play-mode frame and whenever TerrainTexMip changes.
            if (lastex != TerrainTexMip)
            {
                lastex = TerrainTexMip;
                Debug.Log("changed mip");
                for (int i = 0; i < texs.Count; i++)
                {

                }
                HeightSummed.mipMapBias = 0;

            }

            for (int i = 0; i < sprites.Length; i++)
            {

                if (sprites[i].Combined != null)
                {

                    // Drawn at the terrain's position because the combined vertices are
                    // terrain-local; layer 10, no shadows.
                    Graphics.DrawMesh(sprites[i].Combined, transform.position, Quaternion.identity, sprites[i].Mat, 10, null, 0, null, UnityEngine.Rendering.ShadowCastingMode.Off);
                }
            }

        }

        if (tcm != null)
        {
            // Removes the normals camera made by RenderTerrainNorms on the frame after it
            // rendered.
            Destroy(tcm.gameObject);
        }
        if (TerrainMat != null)
        {
            TerrainMat.SetTexture("TerrNorm", Norms);
        }

        if (Heights.Length != 0)
        {

            if (TerrainMat != null)
            {
                TerrainMat.SetTexture("HeightMaps", HeightSummed);
                gameObject.GetComponent<Terrain>().materialTemplate.SetTexture("HeightMaps", HeightSummed);

            }
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            HeightBlending = !HeightBlending;


        }

        {


            // lastheight defaults to false, so with HeightBlending on the keyword is enabled on
            // the first Update.
            if (HeightBlending != lastheight)
            {
                lastheight = HeightBlending;
                if (HeightBlending)
                {
                    gameObject.GetComponent<Terrain>().materialTemplate.EnableKeyword("FANCY_STUFF_ON");
                }
                else
                {
                    gameObject.GetComponent<Terrain>().materialTemplate.DisableKeyword("FANCY_STUFF_ON");
                }
            }
        }


        if (Application.isPlaying)
        {
            {
                // Speed eases toward the goal at rate deltaTime times 4, which smooths each jump
                // in goal speed.
                curspeed = Mathf.Lerp(curspeed, curgoalspeed, Time.deltaTime * 4);
                curwind += WindBlowdirection * curspeed * Time.deltaTime;



                wtimer += Time.deltaTime;
                // Every half second a new goal is drawn; squaring the random value skews gusts
                // low, e.g. windSpeed 0.1, vary 0.5 and r 0.5 give 0.225.
                if (wtimer > 0.5f)
                {
                    wtimer = 0;
                    curgoalspeed = windSpeed + Mathf.Pow(Random.value, 2) * windSpeedVary;
                }

                if (TerrainMat != null)
                {
                    TerrainMat.SetVector("windblowoffset", curwind);
                    // Dust intensity is a quarter of the current wind speed.
                    TerrainMat.SetFloat("WindDustIntensity", curspeed * 0.25f);
                }

                if (set)
                {
                    counter++;
                    if (counter > 10)
                    {
                        set = false;

                    }
                }
            }

        }

    }
}
