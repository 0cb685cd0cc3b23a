/*
 * Drives the world-rendering scripts through an engine loop stepped by hand and checks what they
 * leave on materials, shader globals, keywords, meshes, textures and static fields. Helpers build
 * a tagged main camera, a 10-unit quad, a renderer with a fresh Standard material, a lit battle
 * camera, a time-of-day rig and a two-heightmap battle terrain. Each test builds its objects,
 * inside EngineLoop.Build when they depend on one another, then calls Step, Run, RunUntil or, in
 * edit mode, EditStep. It asserts the results before and after moving the camera, changing a flag
 * or holding a key for one frame. Most tests end by requiring that no exception was logged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HorizonBasedAmbientOcclusion;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Rendering;
using Xunit;

// World rendering: LOD switching, instancing, lighting, time of day, terrain. The renderer is plain,
// so the tests read what the scripts hand it: materials, globals, keywords, meshes, textures.
public class WorldTests : TestBase
{
    /// <summary>
    /// Holds the message text of every exception logged while this test object lives; tests that
    /// end with Assert.Empty(errors) fail on any such exception, even one the script catches and
    /// logs.
    /// </summary>
    readonly List<string> errors = new List<string>();

    /// <summary>
    /// Runs after TestBase's constructor, so the subscription starts once the loop is reset and the
    /// temp data folder is set.
    /// </summary>
    public WorldTests()
    {
        // Only LogType.Exception is kept here; errors and warnings logged through other log types
        // never reach this list.
        Application.logMessageReceived += (t, s, type) =>
        {
            if (type == LogType.Exception)
            {
                errors.Add(t);
            }
        };
    }

    static Camera MainCam(Vector3 pos)
    {
        // The MainCamera tag is what lets Camera.main, which LitCamera and
        // ScreenAoPublishesItsGiSwitch read, return this camera.
        var go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = pos;
        return go.AddComponent<Camera>();
    }

    // A 10 x 10 quad in the xy plane facing -z.
    static Mesh Quad()
    {
        var m = new Mesh();
        m.vertices = new[] { new Vector3(-5, -5, 0), new Vector3(5, -5, 0), new Vector3(-5, 5, 0), new Vector3(5, 5, 0) };
        m.normals = Enumerable.Repeat(Vector3.back, 4).ToArray();
        m.uv = new Vector2[4];
        // Winding 0-2-1 and 2-3-1 faces -z, matching the normals; the mesh has 4 vertices and 2
        // triangles, which is where the later counts of 4, 8 and 12 vertices come from.
        m.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        return m;
    }

    /// <summary>
    /// Compares vectors within 1e-4 in length, for results that come out of float math on
    /// directions and positions.
    /// </summary>
    static void Near(Vector3 a, Vector3 b) => Assert.True((a - b).magnitude < 1e-4f, a + " != " + b);

    /// <summary>
    /// A new instance per call, so Assert.Same and Assert.NotSame checks can tell any two materials
    /// apart by reference.
    /// </summary>
    static Material Mat() => new Material(Shader.Find("Standard"));

    static MeshRenderer Part(string name, Transform parent, Mesh mesh = null)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the child at the parent's local origin, so parts sit
        // wherever their parent is placed.
        go.transform.SetParent(parent, false);
        // Falls back to a new quad when no mesh is given; passing one lets a test compare
        // references against the mesh it supplied.
        go.AddComponent<MeshFilter>().sharedMesh = mesh ?? Quad();
        var r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = Mat();
        return r;
    }

    [Fact]
    public void FarPropSwapsToItsCubeImpostorAndBack()
    {
        var cam = MainCam(Vector3.zero);
        // The objects are declared outside the Build block so the assertions can reach what the
        // block creates.
        CubeLod2 cube = null;
        LodObject prop = null;
        MeshRenderer full = null, high = null;
        EngineLoop.Build(() =>
        {
            // Threading is switched off so LOD decisions are made on the frames the test steps,
            // not on a worker thread.
            new GameObject("Lods").AddComponent<LodManager>().DisableThreading = true;
            cube = new GameObject("Rocks").AddComponent<CubeLod2>();
            high = Part("High", cube.transform);
            cube.HighLodModel = high.gameObject;
            cube.GeneratedMesh = Quad();
            cube.LodMat = Mat();
            prop = new GameObject("Rock").AddComponent<LodObject>();
            prop.transform.position = new Vector3(200, 0, 0);
            full = prop.gameObject.AddComponent<MeshRenderer>();
            // The prop shares the cube's high-LOD material, so the later Assert.Same checks that
            // the cube kept using that same material rather than swapping in a copy.
            full.sharedMaterial = high.sharedMaterial;
            prop.AllRenderers = new Renderer[] { full };
            prop.CubeLod = cube;
        });

        // The prop is 200 units from the camera at the origin, so after these frames it should be
        // drawn as a cube impostor with its own renderer off.
        EngineLoop.Run(12);

        Assert.Same(high.sharedMaterial, full.sharedMaterial);
        Assert.Equal(50f, full.sharedMaterial.GetFloat("fdst"));
        Assert.True(prop.RenderingCube);
        Assert.False(full.enabled);
        // In an indirect-args buffer, index 1 is the instance count: one impostor, for the one
        // prop.
        Assert.Equal(1u, cube.args[1]);
        Assert.True(cube.LodMat.enableInstancing);
        var m = new Matrix4x4[1];
        cube.MatBuff.GetData(m);
        // Column 3 of a TRS matrix is the translation, so the instance matrix must place the
        // impostor at the prop's position.
        Assert.Equal(new Vector3(200, 0, 0), (Vector3)m[0].GetColumn(3));
        Assert.Equal(15f, Shader.GetGlobalFloat("bgfadedistance"));
        // Moving to x 195 leaves the prop 5 units away, close enough that the cube must release it
        // and its full renderer comes back on.
        cam.transform.position = new Vector3(195, 0, 0);
        EngineLoop.Run(2);
        Assert.False(prop.RenderingCube);
        Assert.Empty(cube.AllRenders);
        Assert.True(full.enabled);
        Assert.Empty(errors);
    }

    [Fact]
    public void DetailBandsSwitchByDistanceWithoutACube()
    {
        // The camera starts 100 units from the tree, inside the 30 to 1000 band, so only the far
        // renderer should end up enabled.
        var cam = MainCam(new Vector3(100, 0, 0));
        LodObject prop = null;
        MeshRenderer near = null, far = null;
        EngineLoop.Build(() =>
        {
            new GameObject("Lods").AddComponent<LodManager>().DisableThreading = true;
            prop = new GameObject("Tree").AddComponent<LodObject>();
            near = Part("Near", prop.transform);
            far = Part("Far", prop.transform);
            // Both start disabled so the enabled states asserted later can only come from the LOD
            // switching.
            near.enabled = far.enabled = false;
            prop.Lods = new[]
            {
                new LodObject.Lod { Renderers = new Renderer[] { near }, MinDistance = 0, MaxDistance = 30 },
                new LodObject.Lod { Renderers = new Renderer[] { far }, MinDistance = 30, MaxDistance = 1000 }
            };
        });

        EngineLoop.Run(12);
        Assert.Equal((false, true), (near.enabled, far.enabled));
        // At 10 units the camera falls in the 0 to 30 band and the bands must swap.
        cam.transform.position = new Vector3(10, 0, 0);
        EngineLoop.Run(2);
        Assert.Equal((true, false), (near.enabled, far.enabled));
    }

    [Fact]
    public void CubeBakeBuildsAtlasAndLowMeshInEditMode()
    {
        // Edit mode with EditStep exercises the bake that runs outside play mode.
        EngineLoop.EditMode = true;
        var cube = new GameObject("Rocks").AddComponent<CubeLod2>();
        cube.Resolution = 8;
        cube.transform.position = new Vector3(10, 0, 0);
        cube.BackGroundCol = new Color(0.2f, 0.4f, 0.6f, 1f);
        var high = Part("High", cube.transform);
        var low = new GameObject("Low").transform;
        low.SetParent(cube.transform, false);
        var quad = Quad();
        var part = Part("Part", low, quad);
        cube.HighLodModel = high.gameObject;
        cube.LowLodModel = low;
        // EditLow set shows the low model and hides the high one; clearing it later reverses that.
        cube.EditLow = true;

        EngineLoop.EditStep();

        // Resolution 8 gives an atlas 8 wide and 6 x 8 = 48 high, one 8 x 8 tile per cube face.
        Assert.Equal((8, 48), (cube.tex.width, cube.tex.height));
        // Pixel (3, 20) is asserted to carry the background green of 0.4, since the quad does not
        // cover that texel.
        Assert.Equal(0.4f, cube.tex.GetPixel(3, 20).g, 2);
        Assert.Same(cube.tex, cube.LodMat.mainTexture);
        Assert.Same(cube.spec, cube.LodMat.GetTexture("_SpecMap"));
        // The quad has 2 triangles in both models, and the generated low mesh keeps its 4
        // vertices.
        Assert.Equal((2, 2, 4), (cube.HighTriangleCount, cube.LowTriangleCount, cube.GeneratedMesh.vertexCount));
        var props = part.GetComponent<ModelProps>();
        Assert.Same(quad, props.OriginalMesh);
        // The original quad is kept in ModelProps while the filter gets an edited copy, so the
        // source mesh is left untouched.
        Assert.NotSame(quad, part.GetComponent<MeshFilter>().sharedMesh);
        Assert.Same(cube.LodMat, part.sharedMaterial);
        // Vertex 3 is the quad's top-right corner; a v of 1/6 = 8/48 puts it at the top edge of
        // the first face tile in the 48-high atlas.
        Assert.Equal(new Vector2(1, 1f / 6), props.EditedMesh.uv[3]);
        Assert.False(high.gameObject.activeSelf);
        cube.EditLow = false;
        EngineLoop.EditStep();
        Assert.True(high.gameObject.activeSelf);
        Assert.False(low.gameObject.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void IndirectInstancingBatchesPerMaterialAndDrawsFewCopiesOneByOne()
    {
        MainCam(new Vector3(0, 5, 0));
        var mgr = new GameObject("Instancer").AddComponent<InstanceIndirectManage>();
        // One step before any draw call lets the manager set itself up first.
        EngineLoop.Step();
        var mesh = Quad();
        Material a = Mat(), b = Mat();

        // Material a with 10 matrices is the first batch, so FoundMeshId reads 0; b then starts
        // batch 1.
        InstanceIndirectManage.RenderInstanceIndirect(mesh, new Matrix4x4[10], a, ShadowCastingMode.Off, 10);
        Assert.Equal(0, InstanceIndirectManage.FoundMeshId);
        InstanceIndirectManage.RenderInstanceIndirect(mesh, new Matrix4x4[12], b, ShadowCastingMode.Off, 12);
        Assert.Equal(1, InstanceIndirectManage.FoundMeshId);
        // The same mesh and material with shadows On does not join batch 0; FoundMeshId -1 shows
        // no existing batch matched, and 3 copies are few enough to be drawn one by one.
        InstanceIndirectManage.RenderInstanceIndirect(mesh, new Matrix4x4[3], a, ShadowCastingMode.On, 3);
        Assert.Equal(-1, InstanceIndirectManage.FoundMeshId);
        EngineLoop.Step();

        // Expected: 2 indirect draws and 2 buffer sets for the batches of a and b, 10 + 12 = 22
        // models and matrices, and 3 single mesh draws for the shadowed copies.
        Assert.Equal((2, 22, 22, 2, 3), (mgr.drawCalls, mgr.modelCount, mgr.matrixCount, mgr.bufferSets, mgr.drawMeshCalls));
        Assert.Equal(new Vector3(0, 6, 0), InstanceIndirectManage.bnd.center);

        // A material first drawn from the caller's own buffer is drawn from the manager's a frame later, and the manager then goes cleanly.
        Material c = Mat();
        // With ManualBuffer on, the first draw of c reads from the 10-matrix, 64-byte-stride
        // buffer given here; the second draw a frame later must come from the manager's own
        // buffer.
        InstanceIndirectManage.ManualBuffer = true;
        InstanceIndirectManage.BufferOverRide = new ComputeBuffer(10, 64);
        InstanceIndirectManage.RenderInstanceIndirect(mesh, new Matrix4x4[10], c, ShadowCastingMode.Off, 10);
        EngineLoop.Step();
        InstanceIndirectManage.RenderInstanceIndirect(mesh, new Matrix4x4[10], c, ShadowCastingMode.Off, 10);
        EngineLoop.Step();
        // Destroying the manager after both frames checks that its buffers are released without an
        // exception.
        Object.Destroy(mgr);
        EngineLoop.Step();
        Assert.Empty(errors);
    }

    [Fact]
    public void InstancingTestDrawsEachMaterialWithItsOwnLayout()
    {
        MainCam(Vector3.zero);
        var src = Part("Source", null);
        // Two materials on the source renderer should give two material entries, each drawn with
        // its own layout.
        src.sharedMaterials = new[] { Mat(), Mat() };
        var mgr = new GameObject("Instancer").AddComponent<InstanceIndirectManage>();
        mgr.TestMesh1 = src;
        mgr.TestInstancing = true;
        mgr.ArrayMesh = new[] { Quad(), Quad() };
        // 10 instances for each of the 2 materials gives the expected 20 models and matrices in 2
        // draws and 2 buffer sets.
        mgr.instanceCount = 10;
        mgr.instanceCount2 = 1;

        EngineLoop.Step();

        Assert.Equal(2, mgr.AllMatss.Count);
        Assert.Equal((2, 20, 20, 2), (mgr.drawCalls, mgr.modelCount, mgr.matrixCount, mgr.bufferSets));
    }

    [Fact]
    public void ManualInstancingCombinesQueuedCopiesIntoOneMesh()
    {
        var src = Part("Source", null);
        var inst = src.gameObject.AddComponent<MeshManualInstance>();
        inst.TestRender = src;
        inst.TestCount = 3;
        // RegisterRender returns the slot index; RenderMesh queues copies under it until the next
        // frame combines them.
        int id = MeshManualInstance.RegisterRender(Mat());
        MeshManualInstance.RenderMesh(id, Quad(), new Vector3(100, 0, 0), Quaternion.identity, 0);
        MeshManualInstance.RenderMesh(id, Quad(), new Vector3(100, 0, 20), Quaternion.identity, 0);

        EngineLoop.Step();

        var mine = MeshManualInstance.AllRenders[id];
        // The queue is emptied once combined, while the generated mesh keeps the result.
        Assert.Equal(0, mine.RenderCount);
        // Two queued quads give 2 x 4 = 8 vertices, and with both placed at x 100 and the quad
        // spanning ±5, every x lies in 95..105.
        Assert.Equal(8, mine.GeneratedMesh.vertexCount);
        Assert.All(mine.GeneratedMesh.vertices, v => Assert.InRange(v.x, 95f, 105f));
        // The test instance registered itself after this slot; TestCount 3 gives 3 x 4 = 12
        // vertices.
        Assert.Equal(12, MeshManualInstance.AllRenders[id + 1].GeneratedMesh.vertexCount);
    }

    // The main camera as the battle scene carries it: lighting, post stack, HBAO, a sun.
    static UEBSTwoLighting LitCamera(Vector3 pos, Vector3 sunForward)
    {
        var sun = new GameObject("Sun").AddComponent<BGUEBSLight>();
        sun.transform.forward = sunForward;
        // Colour (1, 0.5, 0.25, 1) at intensity 2 is what later shows up as SunCol (2, 1, 0.5, 2).
        sun.color = new Color(1, 0.5f, 0.25f, 1);
        sun.Intensity = 2;
        UEBSTwoLighting fx = null;
        EngineLoop.Build(() =>
        {
            var cam = MainCam(pos);
            cam.gameObject.AddComponent<PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            cam.gameObject.AddComponent<HBAO>();
            fx = cam.gameObject.AddComponent<UEBSTwoLighting>();
            fx.Sun = sun;
            fx.SkyMat = Mat();
            fx.ApplyLight = Mat();
            fx.ShadowCam = new GameObject("ShadowCam").AddComponent<Camera>();
            fx.MainProb = new GameObject("Probe").AddComponent<ReflectionProbe>();
            // Everything the lighting script reads is wired inside Build, so all of it is in place
            // before the script first runs.
            fx.BounceProcess = new ComputeShader();
        });
        return fx;
    }

    [Fact]
    public void LightingAppliesSavedQualityAndFeedsItsPasses()
    {
        // Saved quality levels read at start; the first assertions check the settings they select.
        PlayerPrefs.SetInt("shadowsgraphics", 2);
        PlayerPrefs.SetInt("postgraphics", 3);
        // A 100 x 1 x 100 cube gives the lighting a ground below the camera at height 10.5.
        GameObject.CreatePrimitive(PrimitiveType.Cube).transform.localScale = new Vector3(100, 1, 100);
        var fwd = new Vector3(0, -1, 1).normalized;
        var fx = LitCamera(new Vector3(0, 10.5f, 0), fwd);
        var post = fx.GetComponent<PostProcessingBehaviour>().profile;

        EngineLoop.Step();

        Assert.Equal((true, 1024, 0.4f, false), (fx.ScreenSpaceShadows, fx.ShadowRes, fx.SSSampleScale, fx.ExtraPostSoften));
        Assert.Equal((2, true), (UEBSTwoLighting.LightQuality, UEBSTwoLighting.Active));
        Assert.Equal(AntialiasingModel.FxaaPreset.Performance, post.antialiasing.settings.fxaaSettings.preset);
        Assert.Equal((true, false, HBAO.Quality.Low), (post.bloom.enabled, post.vignette.enabled, fx.GetComponent<HBAO>().quality));
        Assert.Equal((11f, 0.75f), (UEBSTwoLighting.CamHeight, Camera.main.nearClipPlane));
        // Bit 11 of the shadow layer mask must be set.
        Assert.NotEqual(0, fx.ShadowLayers.value & (1 << 11));
        Near(fx.ShadowCam.transform.position, fx.ApplyLight.GetVector("topCamPos"));
        Near(fwd, Shader.GetGlobalVector("bgsundir"));
        Assert.Equal(2f, fx.ShadowSoftness);
        // Yawing the camera 90 degrees and shrinking the screen to 64 x 32 checks that per-frame
        // values follow the view and that WorldPos is resized to the screen.
        fx.transform.eulerAngles = new Vector3(0, 90, 0);
        Screen.width = 64;
        Screen.height = 32;
        EngineLoop.Step();
        Assert.Equal(new Color(2, 1, 0.5f, 2), fx.ApplyLight.GetColor("SunCol"));
        Near(-fwd, Shader.GetGlobalVector("SunDir"));
        Assert.Equal(1, fx.ApplyLight.GetInt("SSS"));
        Vector2 dir = fx.ApplyLight.GetVector("sscdr");
        // Only x is checked, to 3 places, against 0.7071, which is cos 45°.
        Assert.Equal(0.7071f, dir.x, 3);
        Assert.Equal((64, 32), (fx.WorldPos.width, fx.WorldPos.height));
        Assert.Equal(1f, fx.FinalizeLight.GetFloat("postsoft"));
        Assert.Empty(errors);
    }

    [Fact]
    public void LightingStartsOffWithTheDefaultLightPreferenceBeforeItsTexturesExist()
    {
        // With the default-light preference set, lighting must turn itself off cleanly before its
        // textures exist, without logging an exception.
        PlayerPrefs.SetInt("unitydefaultlight2", 1);
        var fx = LitCamera(new Vector3(0, 10.5f, 0), Vector3.down);
        EngineLoop.Run(2);
        Assert.True(fx.DisableAllLighting);
        Assert.Empty(errors);
    }

    [Fact]
    public void GiUploadsPointLightsAndSunToShaders()
    {
        MainCam(Vector3.zero);
        var lights = new BgPointLight[2];
        for (int i = 0; i < 2; i++)
        {
            lights[i] = new GameObject("Point" + i).AddComponent<BgPointLight>();
            lights[i].Color = Color.red;
            lights[i].Intensity = 2;
            // The lights sit at x 0 and x 3, so light 1's uploaded position is (3, 0, 0).
            lights[i].transform.position = new Vector3(3 * i, 0, 0);
        }
        var sun = new GameObject("Sun").AddComponent<Light>();
        sun.intensity = 1.5f;
        var gi = new GameObject("GI").AddComponent<BGGISettings>();
        gi.TopCam = new GameObject("Top").AddComponent<Camera>();
        gi.WriteVolume = new ComputeShader();
        gi.CamRes = 64;
        gi.SunLight = sun;

        EngineLoop.Step();

        Assert.Equal(2, Shader.GetGlobalInt("BgLightCount"));
        // Each light's colour is uploaded premultiplied by intensity: red x 2.
        Assert.Equal((Vector4)(Color.red * 2), gi.PointLightStruct[0].Col);
        Assert.Equal(new Vector3(3, 0, 0), gi.PointLightStruct[1].Pos);
        Assert.Equal(1, Shader.GetGlobalInt("BgSunEnable"));
        Assert.Equal(Color.white * 1.5f, Shader.GetGlobalColor("BgSunCol"));
        Assert.False(gi.TopCam.enabled);
        Assert.NotNull(Shader.GetGlobalTexture("TopGi"));
        // Disabling one light must drop the uploaded count to 1; the G key is held for a single
        // frame and then released.
        lights[1].enabled = false;
        Input.SetKey(KeyCode.G, true);
        EngineLoop.Step();
        Input.SetKey(KeyCode.G, false);
        EngineLoop.Step();
        Assert.Equal(1, Shader.GetGlobalInt("BgLightCount"));
        // After the G-key frame RayRange reads 0.
        Assert.Equal(0f, Shader.GetGlobalFloat("RayRange"));
    }

    [Fact]
    public void AoBakeSamplesEveryTexelOfTheTerrain()
    {
        var t = new GameObject("Terrain").AddComponent<Terrain>();
        // A 100-unit terrain with Res 4 gives texels 100 / 4 = 25 units wide.
        t.terrainData = new TerrainData { size = new Vector3(100, 50, 100) };
        var bake = t.gameObject.AddComponent<AOBake>();
        bake.Res = 4;
        bake.SampleRes = 4;
        // SampleRes 4 gives 4 x 4 = 16 iterations; at 8 per frame the bake needs 2 frames, within
        // the 3 that RunUntil allows.
        bake.IterationsPerFrame = 8;
        bake.BakeNow = true;

        EngineLoop.Step();
        Assert.True(AOBake.IsBaking);
        Assert.True(EngineLoop.RunUntil(() => !bake.BakeNow, 3));

        Assert.Equal((4, 16, 25f, 0.01f), (bake.AoBaked.width, bake.CurrentIteration, bake.PixelSize, bake.AoScale));
        var px = bake.AoBaked.GetPixel(3, 3);
        // Texel (3, 3) of the flat terrain is expected to read r 1, b 0.6 and an alpha of 5.1.
        Assert.Equal((1f, 0.6f), (px.r, px.b));
        Assert.Equal(5.1f, px.a, 3);
        // The bake camera must be gone once the bake finishes.
        Assert.Null(GameObject.Find("bakecam"));
        // IsBaking stays true for one more frame after BakeNow clears and only then drops.
        EngineLoop.Step();
        Assert.False(AOBake.IsBaking);
    }

    [Fact]
    public void EditModeLightHelpersPublishSunAndLightBuffers()
    {
        EngineLoop.EditMode = true;
        MainCam(Vector3.zero);
        var sun = new GameObject("Sun").transform;
        sun.forward = Vector3.down;
        // Stencil and PostBgLighting are edit-mode helpers; EditStep runs their updates without
        // play mode.
        var st = Part("Shadowed", null).gameObject.AddComponent<Stencil>();
        st.Sun = sun;
        var pbl = new GameObject("PostLight").AddComponent<PostBgLighting>();
        pbl.mat = Mat();

        EngineLoop.EditStep();

        Near(Vector3.down, Shader.GetGlobalVector("BgSundir"));
        Assert.Same(pbl.rt2, Shader.GetGlobalTexture("BgPostLight"));
        Assert.NotNull(pbl.mat.mainTexture);
        Assert.False(pbl.cam.enabled);
    }

    [Fact]
    public void SunCopiesAUnityLightAndSpotLightsRegisterWithTheGrid()
    {
        var go = new GameObject("Sun");
        var unity = go.AddComponent<Light>();
        unity.color = Color.yellow;
        unity.intensity = 2;
        var sun = go.AddComponent<BGUEBSLight>();
        sun.ImmitateUnityLight = true;
        UEBSTwoLighting.Active = true;
        // A fresh list, so the torch registered in this frame is the only entry.
        NavGrid.PointLights = new List<PointLightTwoD>();
        var torch = new GameObject("Torch").AddComponent<PointLightTwoD>();
        torch.transform.position = new Vector3(4, 0, 9);
        var flicker = new GameObject("Flicker").AddComponent<BGUEBSLight>();
        flicker.RandomizeSoftnessOverTime = true;

        EngineLoop.Step();

        // The sun copies the Unity light's yellow, and its intensity reads 2.2 against the Unity
        // light's 2.
        Assert.Equal((Color.yellow, 2.2f), (sun.color, sun.Intensity));
        Assert.Same(torch, Assert.Single(NavGrid.PointLights));
        Assert.Equal(new Vector3(4, 0, 9), torch.Settings.Position);
        // 300 frames are run before sampling begins; lo starts above and hi below any expected
        // softness, so the first sample sets both.
        EngineLoop.Run(300);
        float lo = 20, hi = 0;
        for (int i = 0; i < 300; i++)
        {
            EngineLoop.Step();
            (lo, hi) = (Mathf.Min(lo, flicker.Softness), Mathf.Max(hi, flicker.Softness));
        }
        // Softness must wander over more than 1 across the sampled frames.
        Assert.True(hi - lo > 1);
    }

    [Fact]
    public void ScreenAoPublishesItsGiSwitch()
    {
        MainCam(Vector3.zero);
        Screen.width = 32;
        Screen.height = 16;
        var ao = Camera.main.gameObject.AddComponent<AllPost>();
        ao.PostGi = true;
        EngineLoop.Step();

        Assert.Equal(1, Shader.GetGlobalInt("BGPostGi"));
        Assert.Equal((32, 16), (ao.Ao.width, ao.Ao.height));
        Assert.Equal(32f, ao.material3.GetFloat("AoSamps"));
        // The AO script is expected to leave the camera's depth texture mode at None.
        Assert.Equal(DepthTextureMode.None, Camera.main.depthTextureMode);
    }

    /// <summary>
    /// One colour fills every field of a look, so the tests can tell Day (white), Sunset (red) and
    /// Night (blue) apart by colour alone.
    /// </summary>
    static TimeOfDayUEBStwo.WeatherOne Look(Color c, float rain) => new TimeOfDayUEBStwo.WeatherOne
    {
        SkyMat = Mat(), SunColor = c, SkyTop = c, FogColor = c, CubeTint = c, RainAmount = rain, RainFloodMult = 3
    };

    static TimeOfDayUEBStwo Sky(float time, float rain)
    {
        var fx = LitCamera(Vector3.zero, Vector3.forward);
        // The lighting script is disabled and its probe removed, leaving only what time of day
        // writes to it.
        fx.MainProb = null;
        fx.enabled = false;
        var w = new TimeOfDayUEBStwo.Weather { Day = Look(Color.white, rain), Sunset = Look(Color.red, rain), Night = Look(Color.blue, rain) };
        // Only the Day sky material has a _Tex, so a copied texture proves the day material was
        // the one used.
        w.Day.SkyMat.SetTexture("_Tex", new Texture2D(2, 2));
        var tod = new GameObject("TimeOfDay").AddComponent<TimeOfDayUEBStwo>();
        // SetAllWeather 0 picks this single weather.
        tod.AllWeathers = new[] { w };
        tod.SkyMat = Mat();
        tod.Rain = new GameObject("Rain").AddComponent<ParticleSystem>();
        tod.SetAllWeather = 0;
        tod.CurrentTime = time;
        tod.LightEngine = fx;
        return tod;
    }

    [Fact]
    public void DaytimeSetsSkySunAndAmbientFromTheHourWeather()
    {
        var tod = Sky(10, 0);

        EngineLoop.Run(2);

        var w = tod.AllWeathers[0];
        var sky = RenderSettings.skybox;
        // The skybox must be a separate material, not the time-of-day's own SkyMat.
        Assert.NotSame(tod.SkyMat, sky);
        Assert.Same(w.Day.SkyMat.GetTexture("_Tex"), sky.GetTexture("_Tex"));
        // At hour 10 this is (1 - 10/24) x 360 + 180 = 390 degrees, computed from the slightly
        // advanced current time.
        Assert.Equal((1f - tod.CurrentTime / 24f) * 360f + 180f, sky.GetFloat("_Rotation"), 3);
        // Time moves forward a little over the two frames, by less than 0.01 of an hour.
        Assert.InRange(tod.CurrentTime, 10.0001f, 10.01f);
        var sun = tod.LightEngine.Sun;
        Assert.Equal((Color.white, 1f), (sun.color, sun.Intensity));
        Assert.True(sun.transform.forward.y < -0.5f);
        Assert.Equal(Color.white, RenderSettings.ambientSkyColor);
        Assert.Equal(0f, tod.Rain.emissionRate);
        // With RainAmount 0, no particles are emitted and the grid is not flooded.
        Assert.Equal(0, NavGrid.rainAmount);
        Assert.Empty(errors);
    }

    [Fact]
    public void RainyHourFloodsTheGridAndThickensFog()
    {
        var tod = Sky(10, 1);
        // Time is frozen so the hour stays at 10 while rain is checked.
        tod.FreezeTime = true;

        EngineLoop.Step();

        Assert.Equal(10000f, tod.Rain.emissionRate);
        // RainAmount 1 times the look's RainFloodMult of 3 gives a grid rain amount of 3.
        Assert.Equal((3, true), (NavGrid.rainAmount, NavGrid.RainControl));
        Assert.Equal(1.4f, tod.LightEngine.FogMult);
    }

    [Fact]
    public void MidnightAtTwentyFourWrapsAndMapSunOverrides()
    {
        var tod = Sky(24, 0);
        tod.FreezeTime = true;
        var mapSun = new GameObject("MapSun").AddComponent<Light>();
        mapSun.color = Color.green;
        mapSun.intensity = 0.5f;
        // A map sun set as SunOverride replaces the weather's sun colour and intensity and is then
        // switched off itself.
        TimeOfDayUEBStwo.SunOverride = mapSun;

        EngineLoop.Step();

        // Hour 24 wraps to 0 even with time frozen, selecting the night look and its cube texture.
        Assert.Equal(0f, tod.CurrentTime);
        Assert.Same(tod.AllWeathers[0].Night.CubeM, RenderSettings.skybox.GetTexture("_Tex"));
        Assert.Equal((Color.green, 0.5f), (tod.LightEngine.Sun.color, tod.LightEngine.Sun.Intensity));
        Assert.False(mapSun.enabled);
        Assert.Empty(errors);
    }

    // A battle terrain with two height maps, far-tree sprites and its material.
    static TerrainSettings BattleTerrain()
    {
        TerrainSettings ts = null;
        EngineLoop.Build(() =>
        {
            var t = new GameObject("Terrain").AddComponent<Terrain>();
            t.terrainData = new TerrainData
            {
                size = new Vector3(1000, 100, 1000),
                treeInstances = new[]
                {
                    new TreeInstance { position = new Vector3(0.25f, 0, 0.5f), widthScale = 1, heightScale = 2 },
                    new TreeInstance { position = new Vector3(0.5f, 0, 0.5f), widthScale = 1, heightScale = 1, prototypeIndex = 1 }
                }
            };
            t.materialTemplate = Mat();
            t.treeBillboardDistance = 300;
            ts = t.gameObject.AddComponent<TerrainSettings>();
            ts.TerrainMat = Mat();
            ts.sprites = new[] { new TerrainSettings.BGTreeSprite { TMesh = Quad(), Mat = Mat() } };
            ts.WindBlowdirection = new Vector2(1, 0);
            ts.Heights = new Texture2D[2];
            for (int i = 0; i < 2; i++)
            {
                ts.Heights[i] = new Texture2D(256, 256, TextureFormat.ARGB32, false);
                // Pixel (1, 0) gets red 0.2 in map 0 and 0.4 in map 1, which HeightSummed is
                // expected to pack into r and g.
                ts.Heights[i].SetPixel(1, 0, new Color(0.2f * (i + 1), 0, 0));
            }
        });
        return ts;
    }

    [Fact]
    public void TerrainBuildsFarTreesHeightBlendWindAndQuality()
    {
        PlayerPrefs.SetInt("environmentgraphics", 4);
        var ts = BattleTerrain();
        var t = ts.GetComponent<Terrain>();

        EngineLoop.Run(2);

        var trees = ts.sprites[0].Combined;
        // Only prototype 0 has a sprite, so one quad of 4 vertices is combined.
        Assert.Equal(4, trees.vertexCount);
        // Quad corner (5, 5, 0) with y doubled by heightScale 2 and moved to (250, 0, 500) gives
        // (255, 10, 500).
        Assert.Equal(new Vector3(255, 10, 500), trees.vertices[3]);
        var px = ts.HeightSummed.GetPixel(1, 0);
        Assert.Equal((0.2f, 0.4f, 1f, 1f), (Mathf.Round(px.r * 100) / 100, Mathf.Round(px.g * 100) / 100, px.b, px.a));
        Assert.Same(ts.HeightSummed, ts.TerrainMat.GetTexture("HeightMaps"));
        Assert.Same(ts.HeightSummed, t.materialTemplate.GetTexture("HeightMaps"));
        Assert.True(t.materialTemplate.IsKeywordEnabled("FANCY_STUFF_ON"));
        // maxclip is expected at 290, 10 below the terrain's treeBillboardDistance of 300.
        Assert.Equal(290f, Shader.GetGlobalFloat("maxclip"));
        // With environment quality 4 the expected distance is 80 x (5/5.5 x 0.8 + 0.2) ≈ 74.18.
        Assert.Equal(80f * (5f / 5.5f * 0.8f + 0.2f), t.detailObjectDistance, 3);
        Assert.Equal(6f, t.heightmapPixelError);
        Assert.True(ts.TerrainMat.GetVector("windblowoffset").x > 0);
        // The loop counts how often the frame-to-frame change of dust intensity flips sign; step
        // keeps the last non-zero change so flat frames don't count as turns.
        float last = ts.TerrainMat.GetFloat("WindDustIntensity"), step = 0;
        int turns = 0;
        for (int i = 0; i < 120; i++)
        {
            EngineLoop.Step();
            float now = ts.TerrainMat.GetFloat("WindDustIntensity");
            turns += (now - last) * step < 0 ? 1 : 0;
            (step, last) = (now != last ? now - last : step, now);
        }
        // At most 4 turns in 120 frames requires a slow swell rather than per-frame noise.
        Assert.InRange(turns, 0, 4);
        // Holding G for one frame must switch the FANCY_STUFF_ON keyword off.
        Input.SetKey(KeyCode.G, true);
        EngineLoop.Step();
        Assert.False(t.materialTemplate.IsKeywordEnabled("FANCY_STUFF_ON"));
        Assert.Empty(errors);
    }

    [Fact]
    public void EditorMapImageIsListedOnceAndCanBeDeleted()
    {
        EngineLoop.EditMode = true;
        MainCam(Vector3.zero);
        var ts = BattleTerrain();
        // The terrain corner at (-500, 0, -500) is what the map entry records as its grid corner.
        ts.transform.position = new Vector3(-500, 0, -500);
        var list = new GameObject("Maps").AddComponent<MapListing>();
        float bias = QualitySettings.lodBias;
        ts.MapSetup = new TerrainSettings.MapCreate { MapName = "Vale", MapList = list, MapResolution = 8 };

        ts.MapSetup.UpdateMapImage = true;
        EngineLoop.EditStep();
        // A second update under the same name must replace the entry, not add another.
        ts.MapSetup.UpdateMapImage = true;
        EngineLoop.EditStep();

        var map = Assert.Single(list.Maps);
        Assert.Equal((8, new Vector3(-500, 0, -500), 1000f, 1000), (map.MapImage.width, map.GridCorner, map.TerrainSize, map.GridSize));
        // The capture must restore the LOD bias it changed and destroy its map camera.
        Assert.Equal(bias, QualitySettings.lodBias);
        Assert.Null(GameObject.Find("mapcam"));
        ts.DeleteMap.MapToDelete = 0;
        // Deletion needs both DeleteMapNow and Confirm set.
        ts.DeleteMap.DeleteMapNow = ts.DeleteMap.Confirm = true;
        EngineLoop.EditStep();
        Assert.Empty(list.Maps);

        ts.MapSetup.UpdateMapImage = true;
        EngineLoop.EditStep();
        ts.MapSetup.MapName = "Dell";
        ts.MapSetup.UpdateMapImage = true;
        EngineLoop.EditStep();
        // Recreating Vale after the delete and then adding Dell must list them in that order.
        Assert.Equal(new[] { "Vale", "Dell" }, list.Maps.Select(m => m.MapName));
    }

    [Fact]
    public void TerrainWithoutItsMaterialStillRuns()
    {
        var ts = BattleTerrain();
        ts.TerrainMat = null;
        EngineLoop.Run(3);
        Assert.Empty(errors);
    }

    [Fact]
    public void NavGridWithoutItsTerrainStillBuildsAndBecomesTheActiveGrid()
    {
        // The static AI shader and team list are set before the grid is built, so its start finds
        // them.
        Army.AiCompute = new ComputeShader();
        ThreadManager.Teams = new List<ThreadManager.Team>();
        MainCam(Vector3.zero);
        BattleTerrain();
        NavGrid nav = null;
        EngineLoop.Build(() =>
        {
            nav = new GameObject("grid").AddComponent<NavGrid>();
            nav.Size = 64;
            nav.NavGpu = new ComputeShader();
            nav.LiquidPhysics = new ComputeShader();
        });
        EngineLoop.Run(3);
        Assert.Same(nav, NavGrid.ActiveGrid);
        Assert.Empty(errors);
    }

    [Fact]
    public void TreeBillboardsGetTheReplacementShader()
    {
        var t = new GameObject("Terrain").AddComponent<Terrain>();
        t.terrainData = new TerrainData();
        t.materialTemplate = Mat();
        t.materialTemplate.mainTexture = new Texture2D(4, 4);
        MainCam(Vector3.zero);
        var shader = Shader.Find("Universal Render Pipeline/Lit");
        new GameObject("Override").AddComponent<OverrideLegacyTreeShader>().replacementShader = shader;
        var board = new GameObject("Boards").AddComponent<CustomBillboardRenderer>();
        board.terrain = t;
        board.billboardShader = shader;

        EngineLoop.Step();

        // TerrainData keeps its tree billboard material behind a non-public method, so reflection
        // is used to read which shader it ended up with.
        var mat = (Material)typeof(TerrainData).GetMethod("GetTreeBillboardMaterial", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(t.terrainData, null);
        Assert.Same(shader, mat.shader);
        Assert.True(board.enabled);
        Assert.Empty(errors);
    }
}
