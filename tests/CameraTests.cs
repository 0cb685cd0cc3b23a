/*
 * Tests the battle cameras and camera helpers by driving a simulated engine loop and asserting
 * positions, flags and offsets after a counted number of frames. Battle builds the minimal static
 * battle state and a main camera that carries the RTS fly camera and the third-person camera.
 * Frame and Tap feed input into that loop. The constructor clears the campaign, cinematic and menu
 * flags before each test. The orbit-camera tests skip Battle and drive a CameraOffsetManager by
 * hand, calling ExternalLateUpdate after every engine step.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using KinematicCharacterController.Examples;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraTests : TestBase, System.IDisposable
{
    public CameraTests()
    {
        // These flags are static, so a value left by an earlier test would carry into this one.
        CampaignLevel.CampaignActive = false;
        Cinematic.IsPlaying = false;
        // MenuOpen is cleared through reflection, with non-public setters allowed in the lookup,
        // rather than by assignment.
        typeof(MenuManager).GetProperty("MenuOpen").GetSetMethod(true).Invoke(null, new object[] { false });
    }

    // Battle() sets statics that a battle's ThreadManager resets when it ends; there is none here.
    void System.IDisposable.Dispose()
    {
        // Runs the base cleanup before the battle statics below are nulled.
        Dispose();
        ThreadManager.armydata = null;
        ThreadManager.AllArmies = null;
        ThreadManager.Teams = null;
        ThreadManager.ActivePowers = null;
        Army.AllAi = null;
        Army.AiCompute = null;
        Army.KillCountSlot = 0;
    }

    // The battle state the cameras read (ThreadManager, Army and NavGrid set it in a battle) and the main camera.
    static FlyCam Battle()
    {
        // A cube scaled to height 1 and centred at y = -0.5 has its top face at y = 0, so ground
        // level is zero for the height checks below.
        var ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.transform.localScale = new Vector3(2000, 1, 2000);
        Army.AiCompute = new ComputeShader();
        Army.KillCountSlot = 0;
        // Three zeroed units, except that the third sits at GPU position (50, 60) with height 3;
        // the first test expects the opening auto cinematic to look toward a point near it.
        var ai = new Army.GPUAi[3];
        ai[2].Position = new Vector2(50, 60);
        ai[2].Height = 3;
        // The stride comes from Marshal.SizeOf so the buffer layout matches the GPUAi struct
        // passed to SetData.
        Army.AllAi = new ComputeBuffer(3, Marshal.SizeOf(typeof(Army.GPUAi)));
        Army.AllAi.SetData(ai);
        ThreadManager.armydata = new[] { 2, 2, 2 };
        var army = EngineLoop.NewPrefab("army").AddComponent<Army>();
        army.ArmyCount = 3;
        ThreadManager.AllArmies = new List<Army> { army };
        ThreadManager.Teams = new List<ThreadManager.Team> { new ThreadManager.Team() };
        ThreadManager.ActivePowers = new List<ThreadManager.GodPower>();
        ThreadManager.CurrentActivePower = -1;
        ThreadManager.BoundMat = new Material(Shader.Find("Bounds"));
        // All bits are set in the walkable mask.
        NavGrid.walkable = ~0;
        NavGrid.DisableRts = false;
        // The RTS test relies on x = 100 being an edge of these bounds: it expects the camera to
        // stop there.
        NavGrid.PlayableBounds = new Vector4(-100, 100, -100, 100);
        NavGrid.gpos = new Vector3(0, 200, 0);
        new GameObject("Player");
        InputManager.ForcedStart();
        // Assigned inside the Build callback; if that callback has not run by the time Build
        // returns, null is returned.
        FlyCam fly = null;
        EngineLoop.Build(() =>
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioSource>();
            cam.transform.position = new Vector3(0, 10, 0);
            fly = BattleScene.RtsCamera(cam);
            cam.AddComponent<ThirdPersoncam>();
        });
        return fly;
    }

    // ExamplePlayer polls the input actions at the start of each battle frame.
    static void Frame(int n = 1)
    {
        for (int i = 0; i < n; i++)
        {
            InputManager.UpdateAll(Time.deltaTime);
            EngineLoop.Step();
        }
    }

    /// <summary>
    /// Holds the key for one frame and releases it for one, so the press and the release land in
    /// separate frames; each tap costs two frames.
    /// </summary>
    static void Tap(KeyCode key)
    {
        Input.SetKey(key, true);
        Frame();
        Input.SetKey(key, false);
        Frame();
    }

    [Fact]
    public void BattleOpensOnAnAutoCinematicThenAnyKeyGivesAFreeFlyCameraThatBoostsAndKeepsOffTheGround()
    {
        var fly = Battle();
        var t = fly.transform;
        // Two frames let the battle reach its opening auto cinematic.
        Frame(2);
        Assert.True(FlyCam.AutoCinematicMode);
        // From (0, 10, 0) the view must point within 10 degrees of a spot just above the third
        // unit.
        Assert.InRange(Vector3.Angle(t.forward, new Vector3(50, 5, 60) - t.position), 0, 10);
        Tap(KeyCode.Space);
        Assert.False(FlyCam.CinematicMode);
        Assert.False(FlyCam.AutoCinematicMode);

        // Resets the pose to level and facing +z, so W moves only along z.
        t.position = new Vector3(0, 10, 0);
        t.rotation = Quaternion.identity;
        Input.SetKey(KeyCode.W, true);
        Frame(30);
        float walk = t.position.z;
        // Thirty frames of W should cover between 2 and 6 units.
        Assert.InRange(walk, 2, 6);
        Input.SetKey(KeyCode.LeftShift, true);
        Frame(30);
        // With Shift held, the next 30 frames must cover more than twice the unshifted distance.
        Assert.True(t.position.z - walk > 2 * walk);
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.LeftShift, false);
        // Sixty frames after release let the camera settle; the next 5 frames may not change z at
        // one-decimal precision.
        Frame(60);
        float stop = t.position.z;
        Frame(5);
        Assert.Equal(stop, t.position.z, 1);
        Assert.Equal(10, t.position.y, 1);

        // Starts the camera 0.2 above the ground top; after one frame it must sit at least about 1
        // above it.
        t.position = new Vector3(0, 0.2f, 0);
        Frame(1);
        Assert.True(t.position.y >= 0.99f);

        Tap(KeyCode.C);
        Assert.True(FlyCam.CinematicMode);
        // Cinematic mode hides the parent of the order menu.
        Assert.False(fly.OrderMenu.parent.gameObject.activeSelf);
        Tap(KeyCode.C);
        Assert.False(FlyCam.CinematicMode);
        Assert.Empty(Errors);
    }

    [Fact]
    public void RKeyTogglesTheRtsCameraThatHoversAtItsGoalHeightZoomsWithTheWheelAndStaysInBounds()
    {
        var fly = Battle();
        var t = fly.transform;
        Frame(2);
        Tap(KeyCode.Space);
        // Space first leaves the auto cinematic, so the R press is taken as the RTS toggle.
        Tap(KeyCode.R);
        Assert.True(fly.RtsControls);
        Assert.True(Cursor.visible);
        Assert.True(fly.TeamOrderMenu.gameObject.activeSelf);
        Frame(120);
        Assert.True(FlyCam.Rts);
        // After 120 frames the camera should hover at about 34, compared at whole-unit precision.
        Assert.Equal(34, t.position.y, 0);

        // One frame of -0.1 scroll must leave GoalHeight at 37.9.
        Input.SetAxis("Mouse ScrollWheel", -0.1f);
        Frame(1);
        Input.SetAxis("Mouse ScrollWheel", 0);
        Assert.Equal(37.9f, fly.GoalHeight, 3);

        // Starts 5 units inside the x edge, facing +x and pitched 30 degrees down. Holding W must
        // stop the camera at exactly 100 and show the bounds material at alpha 0.4.
        t.position = new Vector3(95, 34, 0);
        t.rotation = Quaternion.Euler(30, 90, 0);
        Input.SetKey(KeyCode.W, true);
        Frame(60);
        Assert.Equal(100, t.position.x, 3);
        Assert.Equal(0.4f, ThreadManager.BoundMat.color.a, 3);
        Input.SetKey(KeyCode.W, false);
        // Placed far above the map, one frame must bring the camera to 220 or lower.
        t.position = new Vector3(0, 400, 0);
        Frame(1);
        Assert.True(t.position.y <= 220);

        Tap(KeyCode.R);
        Assert.False(fly.RtsControls);
        Assert.False(Cursor.visible);
        Assert.Empty(Errors);
    }

    [Fact]
    public void DebugFlyCameraMovesWithWasdAndTheMinimapTurnsAndZoomsWithTheView()
    {
        var cam = new GameObject("view").AddComponent<Camera>();
        cam.transform.eulerAngles = new Vector3(20, 70, 0);
        var fc = new GameObject("debugcam").AddComponent<FlyCameraControl>();
        // With Speed 0.5 and both axes at 1, two frames move the camera to distance 1 from the
        // origin. One more frame with Shift held takes it to 2.5, so the shifted frame adds 1.5.
        fc.Speed = 0.5f;
        var map = new GameObject("minimap").AddComponent<Camera>();
        map.orthographicSize = 100;
        map.gameObject.AddComponent<Minimap>().mainCamera = cam;
        Input.SetAxis("Vertical", 1);
        Input.SetAxis("Horizontal", 1);
        EngineLoop.Run(2);
        Assert.Equal(1, fc.transform.position.magnitude, 3);
        Input.SetKey(KeyCode.LeftShift, true);
        EngineLoop.Run(1);
        Assert.Equal(2.5f, fc.transform.position.magnitude, 3);
        // The minimap camera looks straight down, and its up vector is the view's forward
        // flattened onto the ground plane.
        Assert.Equal(Vector3.down, map.transform.forward, new Vec3Tol());
        Assert.Equal(Vector3.ProjectOnPlane(cam.transform.forward, Vector3.up).normalized, map.transform.up, new Vec3Tol());
        Input.SetAxis("Mouse ScrollWheel", 0.1f);
        EngineLoop.Run(1);
        // A scroll of +0.1 raises the orthographic size from 100 to 120.
        Assert.Equal(120, map.orthographicSize, 3);
    }

    static ExampleCharacterCamera OrbitCamera()
    {
        var cam = new GameObject("cam");
        cam.AddComponent<Camera>();
        var orbit = cam.AddComponent<ExampleCharacterCamera>();
        // The orbit camera follows a bare transform, so its offsets can be read without a
        // character.
        orbit.SetFollowTransform(new GameObject("head").transform, null, 1, null, true, false);
        return orbit;
    }

    [Fact]
    public void RecoilKicksTheViewForItsDurationThenKeepsItsFinalOffset()
    {
        var orbit = OrbitCamera();
        // The linear curve goes from 0 to 1 over one curve unit and drives both X and Y of each
        // kick.
        var mgr = new CameraOffsetManager { curves = new CameraCurves { recoil = AnimationCurve.Linear(0, 0, 1, 1) } };
        mgr.ForceStart(orbit);
        var kick = new Curve3D { curveX = mgr.curves.recoil, curveY = mgr.curves.recoil };
        mgr.AddAddCamOffset(mgr.NewCameraOffset(kick, false, true, 0.1f, new Vector3(4, 2, 0)), true, false);
        EngineLoop.Step();
        mgr.ExternalLateUpdate();
        // One frame into a 0.1 s kick of (4, 2, 0), the offset is one sixth of the full kick,
        // about (0.667, 0.333, 0).
        Assert.Equal(new Vector3(4, 2, 0) / 6, orbit.DynamicOffset, new Vec3Tol());
        var second = mgr.NewCameraOffset(kick, false, true, 0.1f, new Vector3(4, 2, 0));
        mgr.AddAddCamOffset(second, false, true);
        // The same offset is added a second time with the first flag set.
        mgr.AddAddCamOffset(second, true, true);
        EngineLoop.Step();
        mgr.ExternalLateUpdate();
        Assert.Equal(new Vector3(2, 1, 0), orbit.DynamicOffset, new Vec3Tol());
        // Six more frames carry both kicks past their 0.1 s duration, after which the dynamic
        // offset must be exactly zero.
        for (int i = 0; i < 6; i++)
        {
            EngineLoop.Step();
            mgr.ExternalLateUpdate();
        }
        Assert.Equal(Vector3.zero, orbit.DynamicOffset);
        orbit.UpdateWithInput(0, 0, Vector3.zero, Vector3.forward);
        // The kicks' final offsets remain in the view rotation: pitch 352 degrees (read as -8
        // after subtracting 360) and yaw 4.
        Assert.Equal(new Vector3(-8, 4, 0), orbit.transform.eulerAngles - new Vector3(360, 0, 0), new Vec3Tol());
    }

    [Fact]
    public void RunShakeLoopsWhileMovingAndBlendsOutWhenMovementOffsetsStop()
    {
        var orbit = OrbitCamera();
        var mgr = new CameraOffsetManager();
        mgr.ForceStart(orbit);
        // A looping 0.25 s offset whose Y curve is constantly 1, so any drop in Y comes from
        // blending alone.
        var shake = mgr.NewCameraOffset(new Curve3D { curveY = AnimationCurve.Linear(0, 1, 1, 1) }, true, false, 0.25f);
        mgr.AddMovementCamOffset(shake);
        for (int i = 0; i < 30; i++)
        {
            EngineLoop.Step();
            mgr.ExternalLateUpdate();
        }
        Assert.Equal(1, orbit.DynamicOffset.y, 3);
        mgr.EnableMovementOffsets(false, 0.5f);
        for (int i = 0; i < 15; i++)
        {
            EngineLoop.Step();
            mgr.ExternalLateUpdate();
        }
        // The blend runs at 1/30 per frame. Fifteen frames take the weight from 1 to 0.5, and the
        // one re-enabled frame below adds 1/30 back.
        Assert.Equal(0.5f, orbit.DynamicOffset.y, 3);
        mgr.EnableMovementOffsets(true, 0.5f);
        EngineLoop.Step();
        mgr.ExternalLateUpdate();
        Assert.Equal(0.5f + 1 / 30f, orbit.DynamicOffset.y, 3);
        mgr.StopMovementCamOffsets();
        EngineLoop.Step();
        mgr.ExternalLateUpdate();
        // Stopping the movement offsets clears Y in a single frame, with no blend.
        Assert.Equal(0, orbit.DynamicOffset.y, 3);
    }

    /// <summary>
    /// Vectors count as equal within 0.01. The hash is constant because a tolerance can't be hashed
    /// consistently; only Equals matters for the asserts.
    /// </summary>
    class Vec3Tol : IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude < 0.01f;
        public int GetHashCode(Vector3 v) => 0;
    }

    [Fact]
    public void CutsceneFadesInFliesItsWaypointsWithAudioAndSpaceGivesTheCameraBack()
    {
        var fly = Battle();
        Frame(2);
        Tap(KeyCode.Space);
        var cam = fly.transform;
        cam.position = new Vector3(5, 50, 5);
        var cin = new GameObject("intro").AddComponent<Cinematic>();
        // A one-second, single-channel clip at 44100 Hz attached to the first waypoint.
        var clip = AudioClip.Create("horn", 44100, 1, 44100, false);
        cin.Waypoints = new List<Cinematic.Waypoint>
        {
            new Cinematic.Waypoint { Position = new Vector3(0, 20, 0), Rotation = Quaternion.identity, Duration = 1, PlayAudio = clip },
            new Cinematic.Waypoint { Position = new Vector3(0, 20, 10), Rotation = Quaternion.Euler(0, 90, 0), Duration = 1 },
            new Cinematic.Waypoint { Position = new Vector3(10, 20, 10), Rotation = Quaternion.Euler(0, 90, 0) }
        };
        // Each frame is 0.05 s from here on, so the 82 frames below span 4.1 s.
        EngineLoop.FrameStep = 0.05f;
        Frame(1);
        cin.Play = true;
        Frame(82);
        Assert.True(Cinematic.IsPlaying);
        Assert.False(fly.enabled);
        // The waypoint audio plays through an object named cinaudio.
        Assert.True(GameObject.Find("cinaudio").GetComponent<AudioSource>().isPlaying);
        Frame(10);
        // Half a second later the camera is between the first two waypoints: x stays 0, z is
        // strictly between them, and yaw is partway from 0 to 90.
        Assert.Equal(0, cam.position.x, 1);
        Assert.InRange(cam.position.z, 1, 9);
        Assert.InRange(cam.eulerAngles.y, 20, 70);
        Frame(20);
        Assert.Equal(1, cin.CurrentWay);
        Assert.False(fly.enabled);
        Tap(KeyCode.Space);
        Assert.False(Cinematic.IsPlaying);
        Assert.False(cin.Play);
        Assert.True(fly.enabled);
        // Space ends the cutscene and returns the camera to exactly where it was before playing.
        Assert.Equal(new Vector3(5, 50, 5), cam.position);
        Assert.Empty(Errors);
    }

    [Fact]
    public void EditingWaypointsSpawnsHandlesCopiesMovesBackAddsDuplicatesAndRemoves()
    {
        EngineLoop.EditMode = true;
        var cin = new GameObject("intro").AddComponent<Cinematic>();
        cin.transform.position = new Vector3(1, 2, 3);
        cin.Waypoints = new List<Cinematic.Waypoint>();
        cin.EditWaypoints = true;
        // The waypoint is added at the Cinematic's own position, with a handle parented to it.
        cin.AddWaypoint = true;
        EngineLoop.EditStep();
        Assert.Single(cin.Waypoints);
        Assert.Equal(new Vector3(1, 2, 3), cin.Waypoints[0].Position);
        var handle = cin.Waypoints[0].EditWay;
        Assert.Same(cin.transform, handle.parent);
        handle.position = new Vector3(5, 5, 5);
        // Moving the handle changes the waypoint only after the next edit step.
        EngineLoop.EditStep();
        Assert.Equal(new Vector3(5, 5, 5), cin.Waypoints[0].Position);
        // Copying a handle adds a waypoint at once, with no edit step. The copy is 1 unit further
        // along z and is named by its index.
        Object.Instantiate(handle.gameObject);
        Assert.Equal(2, cin.Waypoints.Count);
        Assert.Equal(new Vector3(5, 5, 6), cin.Waypoints[1].EditWay.position);
        Assert.Equal("waypoint 1", cin.Waypoints[1].EditWay.name);
        cin.Waypoints[0].RemoveWaypoint = true;
        EngineLoop.EditStep();
        Assert.Single(cin.Waypoints);
        // The removed waypoint's handle is destroyed; the Unity null comparison detects it.
        Assert.True(handle == null);
        cin.EditWaypoints = false;
        EngineLoop.EditStep();
        // Turning editing off removes every handle under the Cinematic.
        Assert.Equal(0, cin.transform.childCount);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SpacePlaysTheCameraClipAndSongAtTheSetTimeScaleAndPulsesTheTransforms()
    {
        var fly = Battle();
        var go = fly.gameObject;
        var song = go.GetComponent<AudioSource>();
        go.AddComponent<Animation>();
        var p1 = new GameObject("p1").transform;
        var p2 = new GameObject("p2").transform;
        var maker = go.AddComponent<CiniMaker>();
        // A 60 s song, long enough to still be playing after the frames below.
        maker.Song = AudioClip.Create("song", 44100 * 60, 1, 44100, false);
        maker.CamAnimation = new AnimationClip { name = "flyover" };
        // The clip's y goes linearly from 10 to 30 over 10 s, a slope of 2 per second. That is
        // where the 10 + 2 × time check comes from.
        maker.CamAnimation.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0, 10, 10, 30));
        // This scale is expected on both Time.timeScale and the song's pitch.
        maker.TimeScale = 0.5f;
        maker.Pec1 = p1;
        maker.Pec2 = p2;
        // Both pulse transforms move upward; after 115 frames only p2 is expected to have moved.
        maker.PecMove = maker.PecMove2 = Vector3.up;
        Frame(1);
        Tap(KeyCode.Space);
        Assert.False(fly.enabled);
        Assert.True(song.isPlaying);
        Assert.Equal(0.5f, song.pitch);
        Assert.True(go.GetComponent<Animation>()["flyover"].enabled);
        Assert.Equal(0.5f, Time.timeScale);
        Frame(115);
        Assert.Equal(10 + 2 * go.GetComponent<Animation>()["flyover"].time, go.transform.position.y, 3);
        Assert.True(p2.localPosition.y > 0);
        Assert.Equal(0, p1.localPosition.y);
    }
}
