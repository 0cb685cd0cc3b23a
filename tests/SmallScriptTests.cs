/*
 * Runs each small game script inside the test engine loop and checks what it did through logged
 * text, object state or component values. TestBase's constructor runs first and resets the engine.
 * This constructor then hooks OnLog, so every message lands in logs as "Type: text". Tests build
 * GameObjects, set fields, advance frames with EngineLoop.Run or Step, and assert. The explicit
 * IDisposable.Dispose unhooks OnLog, clears the static campaign flag, and then calls
 * TestBase.Dispose, which resets the engine and deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Exploder;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

// Small stand-alone scripts: calculators, probes, per-frame effects.
public class SmallScriptTests : TestBase, IDisposable
{
    /// <summary>
    /// Entries are "LogType: message", for example "Log: Result: ..." for Debug.Log. Several tests
    /// compare whole entries, so this format must stay in step with OnLog.
    /// </summary>
    readonly List<string> logs = new List<string>();

    public SmallScriptTests()
    {
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string text, string stack, LogType type) => logs.Add(type + ": " + text);

    /// <summary>
    /// This re-implements IDisposable so that disposal reaches this class. Unhooking OnLog before
    /// the base reset stops later messages from landing in this finished test's list.
    /// </summary>
    void IDisposable.Dispose()
    {
        Application.logMessageReceived -= OnLog;
        // CampaignActive is static and outlives the test instance.
        // ExplodeDamBlowsUpOnBOutsideCampaigns sets it to true, so it must be cleared here or it
        // would carry into the next test.
        CampaignLevel.CampaignActive = false;
        Dispose();
    }

    [Fact]
    public void CalculatorLogsTheResultOfBigNumbersWithMultiplicationFirst()
    {
        var calc = new GameObject("calc").AddComponent<Calculator>();
        // The first operand is larger than long.MaxValue (about 9.22e18), so the calculator must
        // handle numbers beyond 64 bits. With multiplication first, 1 * 3 = 3 and
        // 99999999999999999999 + 3 - 5 = 99999999999999999997.
        calc.userinput = "99999999999999999999 + 1 * 3 - 5";
        calc.Calculate = true;
        EngineLoop.Run(1);
        Assert.Contains("Log: Result: 99999999999999999997", logs);
        // Calculate is a one-shot trigger that the script clears after it logs the result.
        Assert.False(calc.Calculate);
    }

    [Theory]
    [InlineData("Hello", "Hello there!")]
    [InlineData("hello bot", "I'm sorry, I don't understand what you're trying to say.")]
    public void ChatBotAnswersOnReturn(string said, string reply)
    {
        var bot = new GameObject("bot").AddComponent<CircleOfCubes>();
        bot.userinput = said;
        EngineLoop.Run(1);
        // After one frame only the greeting has been logged. The reply comes once Return is set,
        // and the count of 2 shows the bot answers once even though Return stays set across both
        // frames.
        Assert.StartsWith("Log: Hi there!", logs.Last());
        Input.SetKey(KeyCode.Return, true);
        EngineLoop.Run(2);
        Assert.Equal("Log: " + reply, logs.Last());
        Assert.Equal(2, logs.Count);
    }

    /// <summary>
    /// The class mixes three kinds of field for the clone test: an ordinary serialized list, a
    /// [NonSerialized] list, and a field whose type Owner has no [Serializable].
    /// </summary>
    [Serializable]
    public class Loadout
    {
        public List<int> Ammo = new List<int> { 5 };
        [NonSerialized] public List<int> Cache = new List<int>();
        public Owner Holder = new Owner();
    }

    public class Owner
    {
    }

    [Fact]
    public void ClassClonerCopiesDeepAndSharesWhatCannotBeSerialized()
    {
        var src = new Loadout();
        var copy = ClassCloner.DeepClone(src);
        src.Ammo.Add(9);
        Assert.Equal(new[] { 5 }, copy.Ammo);
        // Fields that cannot be serialized (the NonSerialized list and the Owner reference) come
        // back as the same instances. Ammo is a new list, so adding 9 to the source leaves the
        // copy at {5}.
        Assert.Same(src.Cache, copy.Cache);
        Assert.Same(src.Holder, copy.Holder);
        // A null source gives null rather than an exception.
        Assert.Null(ClassCloner.DeepClone<Loadout>(null));
    }

    [Fact]
    public void BGSerializerFindsItsProbeObjectsLeavesNoneAndSavesJson()
    {
        // No frame is run in this test, so the assertions rely on work the probe does in edit mode
        // as it is added.
        EngineLoop.EditMode = true;
        new GameObject("probe").AddComponent<BGSerializer>();
        Assert.Contains("Log: an array was found, the type is: hehehehe", logs);
        Assert.Contains(logs, l => l.StartsWith("Log: TESTING NEW OBJECT SHIFT ") && !l.Contains("-99999"));
        Assert.DoesNotContain(logs, l => l.Contains("found is -99999") || l.StartsWith("Exception"));
        // The temporary object the probe creates while probing must be gone afterwards.
        Assert.Null(GameObject.Find("yoyoyoyoyoyo"));
        Assert.Contains("\"y\":2", BGSerializer.SaveObject(new Vector3(1, 2, 3)));
        // SerializeClass writes one JSON entry per field, holding its name, value and full type
        // name. A field left unset, such as SceneName here, is still listed.
        string fields = BGSerializer.SerializeClass(new TerrainSettings.MapCreate { MapName = "Isle" });
        Assert.Contains("{\"fieldName\":\"MapName\",\"fieldValue\":\"Isle\",\"fieldType\":\"System.String\"}", fields);
        Assert.Contains("{\"fieldName\":\"SceneName\",\"fieldValue\":\"\",", fields);
    }

    [Fact]
    public void ProbeScriptsLogTheirReflectionFindings()
    {
        var go = new GameObject("probe");
        go.AddComponent<SendMessageTest>();
        go.AddComponent<jifdopsajifodpsa>();
        EngineLoop.Run(1);
        Assert.Contains("Log: Values are15,15,heheheh", logs);
        // The count of 2 matches the two components added to go. Index 1 is the second one added,
        // and its base type is MonoBehaviour.
        Assert.Contains("Log: scripts.length = 2", logs);
        Assert.Contains("Log: mono[1] fullName = jifdopsajifodpsa, name = jifdopsajifodpsa, base type name = UnityEngine.MonoBehaviour", logs);
    }

    [Fact]
    public void PerFrameScriptsTurnPinTweenAndShowBytes()
    {
        // A fixed seed makes any random draws in these scripts repeat from run to run.
        Random.InitState(3);
        var sun = new GameObject("sun").AddComponent<rotatesun>();
        sun.RotateSpeed = 30;
        var pin = new GameObject("pin").AddComponent<Testc>();
        var bytes = new GameObject("bytes").AddComponent<bytechecker>();
        bytes.Check = 1f;
        var target = new GameObject("target").transform;
        target.position = new Vector3(10, 0, 0);
        var frag = new GameObject("frag").AddComponent<TweenFragment>();
        frag.TargetPos = target;
        frag.LerpTime = 0.5f;
        new GameObject("rain").AddComponent<RainGUI>();
        // After three frames the scale is back to 1, so one of these scripts resets it. Sliding
        // the GUI control at (60,44) later sets it to 0.25.
        Time.timeScale = 0.3f;
        EngineLoop.Run(3);
        // After three frames of a 0.5 s lerp toward x = 10, the fragment is only partway there. By
        // the end of the later 57 frames it sits exactly on the target.
        Assert.InRange(frag.transform.position.x, 0.1f, 5f);
        Assert.Equal(1f, Time.timeScale);
        // The pin is moved away from its spot, yet after more frames it is back at Vector3.one, so
        // Testc reasserts its position each frame.
        pin.transform.position = Vector3.zero;
        EngineLoop.Run(57);
        // Over the 60 frames run so far, the sun has turned about 30 degrees, matching RotateSpeed
        // 30 over 60 frames.
        Assert.InRange(sun.transform.eulerAngles.y, 29.5f, 30.5f);
        Assert.Equal(Vector3.one, pin.transform.position);
        // 1f in IEEE-754 is 0x3F800000. Laid out little-endian that is 00 00 80 3F, which is what
        // bytechecker stores for Check = 1.
        Assert.Equal(new byte[] { 0, 0, 0x80, 0x3F }, bytes.bytes);
        Assert.Equal(target.position, frag.transform.position);
        GUI.Slide(new Vector2(60, 44), 0.25f);
        EngineLoop.Run(2);
        Assert.Equal(0.25f, Time.timeScale);
    }

    [Fact]
    public void LightAndMaterialEffectsFlickerShimmerAndTint()
    {
        Random.InitState(5);
        var light = new GameObject("torch").AddComponent<Light>();
        light.intensity = 2;
        light.gameObject.AddComponent<LightFlash>();
        var shimmer = new Material(Shader.Find("Standard"));
        var water = new GameObject("water").AddComponent<MeshRenderer>();
        water.sharedMaterial = shimmer;
        water.gameObject.AddComponent<ShimmerMat>();
        var tint = new Material(Shader.Find("Standard"));
        var flag = new GameObject("flag").AddComponent<MeshRenderer>();
        flag.sharedMaterial = tint;
        var mult = flag.gameObject.AddComponent<MultMatColor>();
        mult.Col = new Color(0.5f, 0.25f, 0, 1);
        mult.ColorMult = 2;
        var seen = new List<float>();
        for (int i = 0; i < 61; i++)
        {
            EngineLoop.Step();
            seen.Add(light.intensity);
        }
        // Intensity stays within 2 ± 0.6. It takes more than five distinct values over 61 steps,
        // and between steps it never moves more than 20/60 ≈ 0.333, plus a small float tolerance.
        Assert.All(seen, v => Assert.InRange(v, 1.4f, 2.6f));
        Assert.True(seen.Distinct().Count() > 5);
        Assert.All(seen.Zip(seen.Skip(1), (a, b) => Math.Abs(a - b)), d => Assert.True(d <= 20f / 60 + 1e-4f));
        Assert.Equal(0.2f, shimmer.GetFloat("shimmer"), 3);
        // Every channel of Col, alpha included, is multiplied by ColorMult: (0.5, 0.25, 0, 1) × 2
        // = (1, 0.5, 0, 2).
        Assert.Equal(new Color(1, 0.5f, 0, 2), tint.color);
    }

    [Fact]
    public void StressAudioSpawnsLoopingSourcesAroundItself()
    {
        var stress = new GameObject("stress").AddComponent<StressAudio>();
        stress.transform.position = new Vector3(100, 0, 0);
        stress.StressCount = 6;
        stress.Audios = new[] { AudioClip.Create("a", 44100, 1, 44100, false), AudioClip.Create("b", 44100, 1, 44100, false) };
        EngineLoop.Run(1);
        // Sources are looked up by the names "Audio 0" to "Audio 5", one for each of the six set
        // in StressCount. Each must be playing in a loop with one of the two clips, within the
        // pitch range, and within 8.7 units of the spawner at x = 100.
        var srcs = Enumerable.Range(0, 6).Select(i => GameObject.Find("Audio " + i).GetComponent<AudioSource>()).ToList();
        Assert.All(srcs, s =>
        {
            Assert.True(s.isPlaying && s.loop);
            Assert.Contains(s.clip, stress.Audios);
            Assert.InRange(s.pitch, 0.4f, 1.2f);
            Assert.InRange((s.transform.position - stress.transform.position).magnitude, 0f, 8.7f);
        });
    }

    [Fact]
    public void UnloadAssetsRidesOnWhicheverCameraIsMain()
    {
        var cam1 = new GameObject("cam1") { tag = "MainCamera" };
        cam1.AddComponent<Camera>();
        var rider = new GameObject("rider").AddComponent<UnloadAssets>();
        rider.transform.position = new Vector3(5, 5, 5);
        EngineLoop.Run(1);
        Assert.Same(cam1.transform, rider.transform.parent);
        Assert.Equal(Vector3.zero, rider.transform.localPosition);
        // Retagging makes cam2 the main camera. After one frame the rider has moved under cam2
        // with zero local position, so its world position equals cam2's (0, 50, 0).
        cam1.tag = "Untagged";
        var cam2 = new GameObject("cam2") { tag = "MainCamera" };
        cam2.AddComponent<Camera>();
        cam2.transform.position = new Vector3(0, 50, 0);
        EngineLoop.Run(1);
        Assert.Same(cam2.transform, rider.transform.parent);
        Assert.Equal(cam2.transform.position, rider.transform.position);
    }

    [Fact]
    public void StreamedPrefabInfoNamesAnUnnamedPrefabAfterItsObject()
    {
        StreamedPrefabInfo blank = null, named = null;
        EngineLoop.Build(() =>
        {
            blank = new GameObject("Tower").AddComponent<StreamedPrefabInfo>();
            blank.PrefabName = "";
            named = new GameObject("Wall").AddComponent<StreamedPrefabInfo>();
            named.PrefabName = "Gate";
        });
        // An empty PrefabName is replaced with the GameObject's name. A name that is already set,
        // such as "Gate", is kept.
        Assert.Equal("Tower", blank.PrefabName);
        Assert.Equal("Gate", named.PrefabName);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ExplodeDamBlowsUpOnBOutsideCampaigns(bool campaign)
    {
        CampaignLevel.CampaignActive = campaign;
        var exob = new GameObject("exploder").AddComponent<ExploderObject>();
        var dam = new GameObject("dam").AddComponent<explodedam>();
        var rubble = new GameObject("rubble") { tag = "Exploder" };
        rubble.transform.position = new Vector3(0, 10, 22);
        var wall = new GameObject("wall");
        dam.exob = exob;
        dam.ObjectsDisable = new[] { wall };
        // B is held for one frame and then released. The second frame lets whatever follows the
        // key press finish before the checks.
        Input.SetKey(KeyCode.B, true);
        EngineLoop.Run(1);
        Input.SetKey(KeyCode.B, false);
        EngineLoop.Run(1);
        Assert.Equal(campaign, wall.activeSelf);
        Assert.Equal(campaign, rubble.activeSelf);
        // In a campaign, B does nothing: the wall and rubble stay active and the exploder stays at
        // the origin.
        Assert.Equal(campaign ? Vector3.zero : new Vector3(0, 10, 20), exob.transform.position);
    }

    [Fact]
    public void QuickStartExplodesItsObjectAtStart()
    {
        var go = new GameObject("crate");
        go.AddComponent<QuickStart>();
        EngineLoop.Run(1);
        // One frame is enough for QuickStart to explode its object, leaving the object inactive.
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void WheelSpinsPastTheDefaultCapAndShowsClampedMotionBlur()
    {
        var wheel = new GameObject("wheel");
        var body = wheel.AddComponent<Rigidbody>();
        var ctl = wheel.AddComponent<ExampleWheelController>();
        ctl.acceleration = 100;
        ctl.motionVectorRenderer = wheel.AddComponent<MeshRenderer>();
        ctl.motionVectorRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
        Input.SetKey(KeyCode.UpArrow, true);
        // Holding UpArrow for 20 frames at acceleration 100 spins the wheel about -x. A speed of
        // 30 to 41 rad/s lies above Unity's default angular velocity cap of 7, so it is only
        // reachable if that cap has been raised.
        EngineLoop.Run(20);
        Assert.InRange(body.angularVelocity.x, -41f, -30f);
        // The motion blur amount is clamped, so at this spin speed it reads exactly 0.25.
        Assert.Equal(0.25f, ctl.motionVectorRenderer.material.GetFloat("_MotionAmount"));
    }

    [Fact]
    public void DisplayIndexNumbersSoundLibrariesByPosition()
    {
        EngineLoop.EditMode = true;
        var go = new GameObject("audio");
        var tm = go.AddComponent<ThreadManager>();
        tm.SoundLibraryRef = tm;
        // Both sections start with the same Index 7. After one edit step each Index equals its
        // position in the array, 0 and 1.
        tm.AllSoundLibraries = new[] { new ThreadManager.SoundSection { Index = 7 }, new ThreadManager.SoundSection { Index = 7 } };
        go.AddComponent<DisplayIndex>();
        EngineLoop.EditStep();
        Assert.Equal(new[] { 0, 1 }, tm.AllSoundLibraries.Select(s => s.Index));
    }
}
