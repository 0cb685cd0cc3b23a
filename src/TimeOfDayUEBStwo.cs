/*
 * Runs a day and weather cycle. Start builds 24 hourly presets, each picked at random or fixed by
 * SetAllWeather, and taken from a weather's night, sunset or day variant by hour. Each frame
 * Update advances CurrentTime. When the time changes, it blends skybox, fog, sun, ambient colours
 * and rain between the current and next hour, then swings the sun along a fixed path. The static
 * Present and tod flags let other scripts find the instance, and SunOverride and SkyOverride take
 * over sun and sky when set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public partial class TimeOfDayUEBStwo : MonoBehaviour {
    /// <summary>
    /// Time of day in hours; Update wraps it to 0 at 24.
    /// </summary>
    [Range(0, 24)]
    public float CurrentTime = 10;
    public bool FreezeTime;
    /// <summary>
    /// Hours added per real second: 0.0167 makes one in-game hour last about 60 seconds.
    /// </summary>
    public float TimeScae = 0.0167f;
    public ParticleSystem Rain;
    public UEBSTwoLighting LightEngine;
    public Material SkyMat;

    /// <summary>
    /// Set SetTime with TimeSet to jump the clock; the next Update applies it and clears the flag.
    /// </summary>
    public static bool SetTime;
    public static float TimeSet;
    private float LastTime = 0;

    /// <summary>
    /// One preset per hour, indexed by the integer part of CurrentTime, rebuilt in Start.
    /// </summary>
    public List<WeatherOne> DayWeather;

    [System.Serializable]
    public class WeatherOne {
        public Material SkyMat;
        public float SunIntensity = 1.1f;
        public Color SunColor;
        public bool ExcludeFromRandomWeather;

        public Texture CubeM;
        public Color FogColor;
        public Color CubeTint;
        public Color SkyTop;
        public Color SkyHorz;
        public Color Ground;
        public float CloudPower = 0.7f;
        public float RainAmount;
        public int RainFloodMult = 1;
        public float FloodFrequency = 2f;
    }

    /// <summary>
    /// A named weather with separate presets for day, sunset and night hours.
    /// </summary>
    [System.Serializable]
    public class Weather {
        public string WeatherType;

        public WeatherOne Day;
        public WeatherOne Sunset;
        public WeatherOne Night;
    }

    public Weather[] AllWeathers;
    public Color EnvironmentFogTint = Color.white;
    public Color GroundColorTint = Color.white;
    public float EnviroFogDensity = 1;
    private Vector3[] SunDir;
    /// <summary>
    /// -1 picks a random weather for each hour; a value of 0 or more fixes every hour to that
    /// AllWeathers index.
    /// </summary>
    public int SetAllWeather = -1;
    private float rotation;
    public Color ReflectionLightTint;

    /// <summary>
    /// Registers this object as the active time of day so other scripts can find it through Present
    /// and tod.
    /// </summary>
    void Awake() {
        UEBSTwoLighting.Awaked = false;
        Present = true;
        tod = gameObject;
    }
    /// <summary>
    /// Clears the registration and both overrides for the next scene.
    /// </summary>
    void OnDestroy() {
        UEBSTwoLighting.Awaked = false;
        SkyOverride = null;
        SunOverride = null;
        Present = false;
        tod = null;
    }


    public static Light SunOverride;
    public static Material SkyOverride;

    Material mat;
    bool createmat;

    public static bool Present;
    public static GameObject tod;

    void Start() {
        LastTime = -99999f;


        Debug.Log("OTD PRESENT " + transform.name);

        // Fog multiplier at start, used as the dry end of the rain blend.
        fgstart = Camera.main.GetComponent<UEBSTwoLighting>().FogMult;
        // Without weathers the object is destroyed, though the rest of Start still runs this
        // frame.
        if (AllWeathers == null) {
            Destroy(gameObject);
        }

        createmat = true;

        if (SkyMat != null) {
            RenderSettings.skybox = SkyMat;
        }
        if (SkyOverride != null) {
            RenderSettings.skybox = SkyOverride;
        }


        SunDir = new Vector3[3];
        SunDir[0] = Vector3.forward;
        // A Lerp at 1 returns its target, so SunDir[1] is the normalised (right - 4 up) direction
        // and SunDir[2] is backward.
        SunDir[1] = Vector3.Lerp(SunDir[0], (Vector3.right + -Vector3.up * 4).normalized, 1f);
        SunDir[2] = Vector3.Lerp(SunDir[1], -Vector3.forward, 1f);

        DayWeather = new List<WeatherOne>();

        //Create new skybox instance and set it
        RenderSettings.skybox = new Material(RenderSettings.skybox);
        // Each preset's cubemap is read from its sky material's _Tex so Update can set it on the
        // shared skybox.
        if (SkyOverride == null) {
            for (int i = 0; i < AllWeathers.Length; i++) {
                AllWeathers[i].Day.CubeM = AllWeathers[i].Day.SkyMat.GetTexture("_Tex");
                AllWeathers[i].Night.CubeM = AllWeathers[i].Night.SkyMat.GetTexture("_Tex");
                AllWeathers[i].Sunset.CubeM = AllWeathers[i].Sunset.SkyMat.GetTexture("_Tex");
            }
        }

        for (int i = 0; i < (24); i++) {
            WeatherOne day = new WeatherOne();
            float val = Random.value;
            if (SetAllWeather >= 0) {
                val = (float)SetAllWeather;
            }
            float len = (float)AllWeathers.Length;
            // With 4 weathers, a draw of 0.6 gives (int)2.4 = 2. Up to eight redraws follow while
            // the pick is excluded from random weather.
            int u = Mathf.Min(AllWeathers.Length - 1, (int)((val) * len));

            for (int d = 0; d < 8; d++) {
                if (AllWeathers[u].Day.ExcludeFromRandomWeather) {
                    val = Random.value;
                    u = Mathf.Min(AllWeathers.Length - 1, (int)((val) * len));
                }
            }
            if (SetAllWeather >= 0) {
                u = SetAllWeather;
            }


            // Hours 0 to 4 and 20 to 23 use the night preset, 5 to 7 and 18 to 19 the sunset
            // preset, and 8 to 17 the day preset.
            if (i <= 4 || i >= 20) {
                day = AllWeathers[u].Night;
            } else if (i > 4 && i < 8 || i < 20 && i >= 18) {
                day = AllWeathers[u].Sunset;
            } else {
                day = AllWeathers[u].Day;
            }

            DayWeather.Add(day);
        }
    }

    float fgstart;
    Vector3 last;

    void Update() {
        // Rain is placed 8 units above the camera and pushed ahead by 40 times the camera's last
        // movement.
        Rain.transform.position = Camera.main.transform.position + ((Camera.main.transform.position - last) * 40f) + Vector3.up * 8f;
        last = Camera.main.transform.position;

        if (CurrentTime < 0) {
            CurrentTime = 0;
        }
        if (LightEngine == null) {
            LightEngine = Camera.main.gameObject.GetComponent<UEBSTwoLighting>();
        }
        if (SetTime) {
            SetTime = false;
            CurrentTime = TimeSet;
        }
        if (Application.isPlaying && !FreezeTime) {
            CurrentTime += Time.deltaTime * TimeScae;
        }

        // Wraps at midnight; CurrentTime stays below 24 so the cast to int below indexes 0..23.
        if (CurrentTime >= 24f) {
            CurrentTime = 0;
        }

        // Sky rotation turns backwards through a full circle over the day: at 6:00, (1 - 0.25) *
        // 360 + 180 = 450 degrees.
        rotation = ((1f - CurrentTime / 24f) * 360) + (180f);

        if (LightEngine.MainProb != null) {
            LightEngine.MainProb.transform.position = new Vector3(Camera.main.transform.position.x, TerrainSettings.currentTerrain.transform.position.y - 999f, Camera.main.transform.position.z);
        }

        // Lighting is recomputed only when the time changed, so frozen time costs nothing here.
        if (LastTime != CurrentTime) {
            LastTime = CurrentTime;

            int currentInt = (int)CurrentTime;
            float frac = (CurrentTime - currentInt);
            int nextInt = currentInt + 1;
            // Hour 23 blends into hour 0.
            if (nextInt > DayWeather.Count - 1) {
                nextInt = 0;
            }

            RenderSettings.skybox.SetTexture("_Tex", DayWeather[currentInt].CubeM);
            RenderSettings.skybox.SetTexture("_Tex2", DayWeather[nextInt].CubeM);
            RenderSettings.skybox.SetFloat("_Rotation", rotation);
            RenderSettings.skybox.SetColor("_Tint", DayWeather[currentInt].CubeTint);
            RenderSettings.skybox.SetColor("_Tint2", DayWeather[nextInt].CubeTint);

            RenderSettings.skybox.SetFloat("fade", frac);

            if (SkyOverride != null) {
                LightEngine.FogColor = RenderSettings.ambientEquatorColor;
            } else {
                LightEngine.FogColor = Color.Lerp(DayWeather[currentInt].FogColor * EnvironmentFogTint, DayWeather[nextInt].FogColor * EnvironmentFogTint, frac);
            }

            LightEngine.Sun.color = Color.Lerp(DayWeather[currentInt].SunColor, DayWeather[nextInt].SunColor, frac);
            LightEngine.Sun.Intensity = Mathf.Lerp(DayWeather[currentInt].SunIntensity, DayWeather[nextInt].SunIntensity, frac);

            if (SkyOverride == null) {
                RenderSettings.ambientSkyColor = Color.Lerp(DayWeather[currentInt].SkyTop, DayWeather[nextInt].SkyTop, frac);
                RenderSettings.ambientEquatorColor = Color.Lerp(DayWeather[currentInt].SkyHorz, DayWeather[nextInt].SkyHorz, frac);
                RenderSettings.ambientGroundColor = Color.Lerp(DayWeather[currentInt].Ground * GroundColorTint, DayWeather[nextInt].Ground * GroundColorTint, frac);
            }
            // Rain blends only in the second half of the hour: at frac 0.75 the blend factor is
            // 0.5.
            float rainpow = Mathf.Lerp(DayWeather[currentInt].RainAmount, DayWeather[nextInt].RainAmount, Mathf.Max(0f, frac - 0.5f) * 2f);
            // When either hour has rain, the flood settings take the larger value of the two
            // hours.
            if (DayWeather[currentInt].RainAmount > 0 || DayWeather[nextInt].RainAmount > 0) {
                NavGrid.rainAmount = Mathf.Max(DayWeather[currentInt].RainFloodMult, DayWeather[nextInt].RainFloodMult);
                NavGrid.rainFrequency = Mathf.Max(DayWeather[currentInt].FloodFrequency, DayWeather[nextInt].FloodFrequency);
                NavGrid.RainControl = true;
            } else {
                NavGrid.rainAmount = 0;
            }

            Rain.emissionRate = 10000f * rainpow;

            // Heavier rain pulls the fog multiplier toward 1.4.
            LightEngine.FogMult = Mathf.Lerp(fgstart, 1.4f, rainpow);


            if (LightEngine.MainProb != null) {
                LightEngine.MainProb.intensity = 1f;
                // On the first update with a probe, it is made a realtime, every-frame, HDR probe.
                // A plane textured with the map image is placed 1020 units below the terrain on
                // layer 20, and the probe culls only that layer.
                if (createmat) {
                    if (LightEngine.MainProb.mode != ReflectionProbeMode.Realtime) {
                        LightEngine.MainProb.mode = ReflectionProbeMode.Realtime;
                        LightEngine.MainProb.refreshMode = ReflectionProbeRefreshMode.EveryFrame;
                        LightEngine.MainProb.cullingMask = 0;
                        LightEngine.MainProb.size = new Vector3(9999, 9999, 9999);
                        LightEngine.MainProb.hdr = true;

                    }
                    createmat = false;

                    var gc = GameObject.CreatePrimitive(PrimitiveType.Plane);
                    float smsize = TerrainSettings.currentTerrain.GetComponent<Terrain>().terrainData.size.x;
                    // The built-in plane is 10 units wide, so a scale of size * 0.1 covers the
                    // terrain.
                    gc.transform.localScale = new Vector3(smsize * 0.1f, 1f, smsize * 0.1f);
                    gc.transform.position = TerrainSettings.currentTerrain.transform.position + new Vector3(smsize * 0.5f, 0f, smsize * 0.5f);
                    gc.transform.position = new Vector3(gc.transform.position.x, gc.transform.position.y - 1020f, gc.transform.position.z);
                    gc.transform.eulerAngles = new Vector3(0f, 180, 0f);

                    mat = new Material(Shader.Find("Unlit/RefGround"));
                    int setmap = 0;

                    for (int i = 0; i < TerrainSettings.currentTerrain.MapSetup.MapList.Maps.Count; i++) {
                        if (TerrainSettings.currentTerrain.MapSetup.MapList.Maps[i].SceneName == TerrainSettings.currentTerrain.MapSetup.SceneName) {
                            setmap = i;
                        }
                    }
                    if (BattleMenu.mapimage != null) {
                        mat.mainTexture = BattleMenu.mapimage;
                    } else {
                        mat.mainTexture = TerrainSettings.currentTerrain.MapSetup.MapList.Maps[setmap].MapImage;
                    }
                    // Ground ambient is tinted by the map image's average colour.
                    GroundColorTint = GetAverageColorFromLastMipmap(TerrainSettings.currentTerrain.MapSetup.MapList.Maps[setmap].MapImage);
                    gc.layer = 20;
                    gc.GetComponent<Renderer>().sharedMaterial = mat;
                    LightEngine.MainProb.cullingMask = 1 << 20;
                }

                if (mat != null) {
                    // The reflection tint is the sun colour pulled 70 percent toward grey, scaled
                    // by sun intensity and an elevation factor from 0.25 to 1, plus the ambient
                    // sky colour.
                    float smcol = (LightEngine.Sun.color.r + LightEngine.Sun.color.g + LightEngine.Sun.color.b) * 0.3f;
                    Color smc = Color.Lerp(LightEngine.Sun.color, new Color(smcol, smcol, smcol, 1f), 0.7f);
                    smcol = Mathf.Min(Mathf.Max(Mathf.Abs(LightEngine.Sun.transform.forward.y), 0f) + 0.25f, 1f);
                    ReflectionLightTint = smc * LightEngine.Sun.Intensity * smcol * 1.2f + RenderSettings.ambientSkyColor;
                    mat.color = ReflectionLightTint;
                }
            }

            if (mat != null) {
                mat.color = ReflectionLightTint;
            }

            // From 4.5 to 12 the sun moves from SunDir[0] to SunDir[1], and from 12 to 19 on to
            // SunDir[2]. Intensity ramps over the first and last hour: at 5.0 it is 0.5, and from
            // 5.5 to 18.0 it is 1.
            if (CurrentTime > 4.5f && CurrentTime < 19f) {
                if (CurrentTime < 12) {
                    float val = (CurrentTime - 4.5f) / 7.5f;
                    LightEngine.Sun.transform.forward = Vector3.Lerp(SunDir[0], SunDir[1], val);
                    LightEngine.Sun.Intensity = Mathf.Min(1f, CurrentTime - 4.5f);
                } else {
                    float val = (CurrentTime - 12) / 7f;
                    LightEngine.Sun.transform.forward = Vector3.Lerp(SunDir[1], SunDir[2], val);
                    LightEngine.Sun.Intensity = Mathf.Min(1f, 19f - CurrentTime);

                }
            } else {
                // After 19 the path repeats from SunDir[0] over five hours, and intensity rises
                // from 0 at 19.5 to 1 at 20.5.
                if (CurrentTime > 19f) {
                    {
                        float val = (CurrentTime - 19f) / 5f;
                        LightEngine.Sun.transform.forward = Vector3.Lerp(SunDir[0], SunDir[1], val);
                    }
                    LightEngine.Sun.Intensity = Mathf.Max(0f, Mathf.Min(1f, CurrentTime - 19.5f));
                } else {
                    // Before 4.5 the sun moves from SunDir[1] to SunDir[2] and fades from 1 at 3.5
                    // to 0 at 4.5.
                    float val = CurrentTime / 4.5f;
                    LightEngine.Sun.transform.forward = Vector3.Lerp(SunDir[1], SunDir[2], val);
                    LightEngine.Sun.Intensity = Mathf.Min(1f, 4.5f - CurrentTime);

                }
            }

        }

        // An override light is switched off and its colour, intensity and rotation copied onto the
        // engine's sun every frame, after the time-based values.
        if (SunOverride != null) {
            if (SunOverride.enabled) {
                SunOverride.enabled = false;
            }
            LightEngine.Sun.color = SunOverride.color;
            LightEngine.Sun.Intensity = SunOverride.intensity;
            LightEngine.Sun.transform.rotation = SunOverride.transform.rotation;
        }

    }

    /// <summary>
    /// Averages the pixels of mip level mipmapCount - 3 and brightens the result by 1.5. A texture
    /// with one mip level gives black.
    /// </summary>
    private Color GetAverageColorFromLastMipmap(Texture2D tex) {
        if (tex.mipmapCount > 1) {
            int MipLevel = tex.mipmapCount - 3;
            Color[] pixels = tex.GetPixels(MipLevel);
            Color col = pixels[0];
            for (int i = 0; i < pixels.Length; i++) {
                col += pixels[i];
            }
            return (col / pixels.Length) * 1.5f;
        } else return Color.black;
    }
}
