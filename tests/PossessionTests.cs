using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using KinematicCharacterController;
using KinematicCharacterController.Examples;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PossessionTests : TestBase, System.IDisposable
{
    ExamplePlayer player;
    Army army;

    void System.IDisposable.Dispose()
    {
        ThirdPersoncam.AiPossesed = false;
        ThirdPersoncam.AiId = -1;
        ExamplePlayer.Character = null;
        ThreadManager.PlayerKillsTotal = ThreadManager.PlayerDamageTotal = 0;
        Dispose();
    }

    static Text HudText(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<Text>();
    }

    // The battle's pieces that possession reads: ground, THREADMANAGE, the unit's army and the Player.
    void Battle(int health = 80)
    {
        var ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.transform.localScale = new Vector3(200, 1, 200);

        EngineLoop.Build(() =>
        {
            var tm = new GameObject("THREADMANAGE").AddComponent<ThreadManager>();
            tm.srcetest = new GameObject("src").AddComponent<AudioSource>();
            tm.enabled = false;
        });
        ThreadManager.RayQue = new List<ThreadManager.GpuRay>();
        ThreadManager.LocalPlayerCollision = new GameObject("Local collision").transform;
        ThreadManager.LocalPlayerCollision.gameObject.AddComponent<TestGridToCpu>();

        var unit = EngineLoop.NewPrefab("Unit");
        var setup = unit.AddComponent<CharacterSetup3>();
        var render = unit.AddComponent<CharacterRenderer3>();
        var avatar = EngineLoop.NewPrefab("Avatar");
        avatar.AddComponent<Animator>();
        render.EmptyPlayerAvatar = avatar;
        army = EngineLoop.NewPrefab("Army").AddComponent<Army>();
        army.CharacterMesh = render;
        setup.MeshData = new CharacterSetup3.CharacterMesh { Animations = new CharacterSetup3.AnimationData[6] };
        setup.PlayerCameraSettings = new CharacterSetup3.FpsStuff();
        for (int i = 0; i < 6; i++)
        {
            var clip = new AnimationClip { name = "clip" + i };
            clip.SetCurve("", typeof(Transform), "x", AnimationCurve.Linear(0, 0, 1, 1));
            setup.MeshData.Animations[i] = new CharacterSetup3.AnimationData { Clip = clip, KeyFrames = 10, OtherOffsets = new CharacterSetup3.OffSets[0] };
        }
        army.Animations = new Army.AnimationList { Idle = new[] { 0 }, Attacks = new[] { 4 }, ChargeAttacks = new[] { 4 }, Deaths = new[] { 5 } };
        Army.AiCompute = Resources.Load<ComputeShader>("AiCompute");
        army.MaxHealth = 100;
        ThreadManager.AllArmies = new List<Army> { army };

        var character = EngineLoop.NewPrefab("Character");
        character.AddComponent<KinematicCharacterMotor>();
        var ecc = character.AddComponent<ExampleCharacterController>();
        character.AddComponent<CombatController>();
        character.AddComponent<CharacterAnimator>();
        ecc.CameraFollowPoint = new GameObject("Follow").transform;
        ecc.CameraFollowPoint.SetParent(character.transform);
        ecc.CameraFollowPoint.localPosition = new Vector3(0, 1.6f, 0);
        ecc.MeshRoot = new GameObject("Mesh").transform;
        ecc.MeshRoot.SetParent(character.transform);
        var cam = new GameObject("Camera");
        cam.transform.SetParent(character.transform);
        cam.AddComponent<Camera>();
        cam.AddComponent<ExampleCharacterCamera>();

        var hud = EngineLoop.NewPrefab("HUD");
        hud.AddComponent<Canvas>();
        var hp = HudText(hud.transform, "Health");
        new GameObject("FillBar").AddComponent<Image>().transform.SetParent(hp.transform);
        HudText(hud.transform, "Kills");
        HudText(hud.transform, "WeaponName");
        HudText(hud.transform, "AmmoCount");
        new GameObject("ForwardDamageIndicator").AddComponent<Image>().transform.SetParent(hud.transform);

        EngineLoop.Build(() =>
        {
            player = new GameObject("Player").AddComponent<ExamplePlayer>();
            player.characterPrefab = character;
            player.damagePrefab = EngineLoop.NewPrefab("Damage").AddComponent<Text>();
            player.menuCanvas = EngineLoop.NewPrefab("Menu");
            Object.Instantiate(hud).transform.SetParent(player.transform);
        });
        InputManager.ForcedStart();

        ThirdPersoncam.ControledAi = new Army.GPUAi { Health = health, Army = 0 };
        ThirdPersoncam.PossesedAiStartPosition = new Vector3(5, 0, 5);
        ThirdPersoncam.AiId = 3;
        ThirdPersoncam.AiPossesed = true;
    }

    void NoErrors()
    {
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    float Speed(KeyCode key, int frames = 30)
    {
        Input.SetKey(KeyCode.W, true);
        Input.SetKey(key, true);
        EngineLoop.Run(frames);
        var p = ExamplePlayer.Character.transform.position;
        EngineLoop.Run(30);
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(key, false);
        return (ExamplePlayer.Character.transform.position - p).magnitude * 2;
    }

    [Fact]
    public void PossessingAUnitSpawnsItsCharacterAndReleasingItReturnsToTheFreeCamera()
    {
        Battle();
        EngineLoop.Run(3);
        var c = ExamplePlayer.Character;
        var cam = player.CharacterCamera;
        Assert.Equal(new Vector3(5, 0, 5), c.transform.position);
        Assert.True(cam.Camera.enabled);
        Assert.Same(c.transform, ThreadManager.LocalPlayerCollision.GetComponent<TestGridToCpu>().ObjectFollow);
        Assert.True(c.GetComponentInChildren<BGAnimator>() != null);
        new GameObject("Main").AddComponent<Camera>().tag = "MainCamera";
        ThirdPersoncam.AiPossesed = false;
        EngineLoop.Run(2);
        Assert.True(c == null);
        Assert.Null(ExamplePlayer.Character);
        Assert.False(cam.Camera.enabled);
        NoErrors();
    }

    [Fact]
    public void ScrollingInTakesTheCameraFromThirdToFirstPerson()
    {
        Battle();
        EngineLoop.Run(3);
        var cam = player.CharacterCamera.transform;
        var head = ExamplePlayer.Character.CameraFollowPoint;
        Assert.InRange((cam.position - head.position).magnitude, 1.5f, 3f);
        Input.SetAxis("Mouse ScrollWheel", 0.1f);
        EngineLoop.Run(60);
        Assert.True((cam.position - head.position).magnitude < 0.01f);
        Input.SetAxis("Mouse ScrollWheel", 0);
        Input.SetAxis("Mouse X", 90);
        EngineLoop.Run(1);
        Assert.InRange(cam.eulerAngles.y, 89f, 91f);
        NoErrors();
    }

    [Fact]
    public void TheCharacterWalksJogsAndSprintsAtTheUnitsSpeeds()
    {
        Battle();
        EngineLoop.Run(3);
        var c = ExamplePlayer.Character;
        Assert.InRange(Speed(KeyCode.None), 3.4f, 3.8f);
        Assert.InRange(Speed(KeyCode.LeftShift), 5.8f, 6.2f);
        Assert.True(c.transform.position.z > 7);
        Assert.Equal(0f, c.transform.position.y, 2);
        Input.SetKey(KeyCode.LeftControl, true);
        EngineLoop.Run(1);
        Assert.Equal(0.5f, c.MeshRoot.localScale.y);
        Assert.InRange(Speed(KeyCode.LeftControl), 1.6f, 2f);
        Input.SetKey(KeyCode.LeftControl, false);
        EngineLoop.Run(2);
        Assert.Equal(1f, c.MeshRoot.localScale.y);
        NoErrors();
    }

    [Fact]
    public void AJumpLiftsTheCharacterAndGravityBringsItBack()
    {
        Battle();
        EngineLoop.Run(3);
        var c = ExamplePlayer.Character;
        var inputs = new PlayerCharacterInputs { JumpDown = true, CameraRotation = Quaternion.identity };
        c.SetInputs(ref inputs);
        EngineLoop.Run(10);
        Assert.True(c.transform.position.y > 1);
        EngineLoop.Run(60);
        Assert.Equal(0f, c.transform.position.y, 2);
        NoErrors();
    }

    [Fact]
    public void TheHudShowsHealthKillsAndRisingDamageNumbers()
    {
        Battle(80);
        EngineLoop.Run(3);
        var hud = player.GetComponentInChildren<Canvas>();
        Assert.NotNull(hud);
        var hp = hud.transform.Find("Health");
        Assert.Equal("80 / 100", hp.GetComponent<Text>().text);
        Assert.Equal(0.8f, hp.Find("FillBar").GetComponent<Image>().fillAmount, 3);
        ThreadManager.PlayerKillsTotal = 4;
        ThreadManager.PlayerDamageTotal += 30;
        ThirdPersoncam.ControledAi.Health = 50;
        EngineLoop.Run(31);
        Assert.Equal("Kills: 4", hud.transform.Find("Kills").GetComponent<Text>().text);
        Assert.Equal("50 / 100", hp.GetComponent<Text>().text);
        var number = hud.GetComponentsInChildren<Text>().Single(t => t.text == "30");
        float y = number.rectTransform.anchoredPosition.y;
        Assert.InRange(y, 100.5f, 131f);
        Assert.True(hud.transform.Find("ForwardDamageIndicator").GetComponent<Image>().color.a > 0);
        EngineLoop.Run(90);
        Assert.True(number == null);
        NoErrors();
    }

    [Fact]
    public void AMeleeSwingCastsADamageRayAlongTheView()
    {
        Battle();
        army.Damage = 25;
        EngineLoop.Run(3);
        Input.SetMouseButton(0, true);
        EngineLoop.Run(1);
        Input.SetMouseButton(0, false);
        Assert.Equal(CharacterState.Attack, ExamplePlayer.Character.CurrentCharacterState);
        EngineLoop.Run(100);
        Assert.Equal(25, ThreadManager.RayQue.Single().Damage);
        Assert.Equal(CharacterState.Default, ExamplePlayer.Character.CurrentCharacterState);
        NoErrors();
    }

    static WeaponHandler Handler(WeaponType type)
    {
        var h = EngineLoop.NewPrefab(type.ToString()).AddComponent<WeaponHandler>();
        h.weaponType = type;
        h.muzzleFlash = new Renderer[0];
        return h;
    }

    [Fact]
    public void TheGunFiresReloadsTakesAPickupAndSwitchesToAnUnlockedWeapon()
    {
        Battle();
        var proj = EngineLoop.NewPrefab("Bullet").AddComponent<ProjectileSettings>();
        proj.ProjRun = Resources.Load<ComputeShader>("ProjRun");
        army.Projectile = proj;
        var rifle = new SimpleWeapon((SimpleWeapon)FormatterServices.GetUninitializedObject(typeof(SimpleWeapon))) { equipTime = 0.3f, reloadSounds = new AudioClip[0], name = "Rifle", ranged = true, useAmmo = true, handlerPrefab = Handler(WeaponType.Gun_Rifle),
            attackDuration = 0.1f, reloadDuration = 0.5f, magazineCapacity = 5, currentMagazine = 5, fireAmount = 1, ammo = new AmmunitionVariant((AmmoType)0, 12) { maxAmmo = 15 } };
        var sword = new SimpleWeapon(rifle) { name = "Sword", useAmmo = false, projectile = null, handlerPrefab = Handler(WeaponType.Melee_One_Handed) };
        var lib = army.gameObject.AddComponent<ItemLibrary>();
        lib.AllSimpleWeapons = new[] { rifle, sword };
        lib.AllAmmo = new[] { new AmmunitionType() };
        var anims = army.CharacterMesh.EmptyPlayerAvatar.AddComponent<AnimationManager>();
        anims.weaponAttach = anims.transform;
        anims.weaponObjects = new GameObject[0];
        anims.animationSets = new AnimationManager.CharacterAnimations[0];
        EngineLoop.Run(3);
        var hud = player.GetComponentInChildren<Canvas>().transform;
        Assert.Equal("Rifle", hud.Find("WeaponName").GetComponent<Text>().text);
        Assert.Equal("5 / 12", hud.Find("AmmoCount").GetComponent<Text>().text);
        Input.SetMouseButton(0, true);
        EngineLoop.Run(1);
        Input.SetMouseButton(0, false);
        EngineLoop.Run(20);
        Assert.Equal("4 / 11", hud.Find("AmmoCount").GetComponent<Text>().text);
        Input.SetKey(KeyCode.R, true);
        EngineLoop.Run(40);
        Input.SetKey(KeyCode.R, false);
        Assert.Equal("5 / 11", hud.Find("AmmoCount").GetComponent<Text>().text);
        var pickup = new GameObject("Ammo").AddComponent<GiveAmmo>();
        pickup.transform.position = ExamplePlayer.Character.transform.position;
        pickup.AmmoTypes = new[] { (AmmoType)0 };
        pickup.AmmoAdd = new[] { 10 };
        pickup.UnlockGun = 1;
        EngineLoop.Run(2);
        Assert.True(pickup == null);
        EngineLoop.Run(40);
        Assert.Equal("Sword", hud.Find("WeaponName").GetComponent<Text>().text);
        Assert.False(hud.Find("AmmoCount").GetComponent<Text>().enabled);
        Input.SetKey(KeyCode.Alpha1, true);
        EngineLoop.Run(40);
        Assert.Equal("5 / 15", hud.Find("AmmoCount").GetComponent<Text>().text);
        NoErrors();
    }

    [Fact]
    public void AFourLeggedUnitDrivesAsAVehicleWhoseTurretFollowsTheView()
    {
        Battle();
        var render = army.CharacterMesh;
        render.FourLegs = true;
        render.MeshData.HeadBone = new GameObject("Turret").transform;
        new GameObject("Turret").transform.SetParent(render.EmptyPlayerAvatar.transform);
        EngineLoop.Run(3);
        var c = ExamplePlayer.Character;
        var turret = c.GetComponentsInChildren<Transform>().Single(t => t.name == "Turret");
        Input.SetAxis("Mouse X", 90);
        EngineLoop.Run(1);
        Input.SetAxis("Mouse X", 0);
        Input.SetKey(KeyCode.W, true);
        EngineLoop.Run(60);
        Assert.True(c.transform.position.z > 6);
        Assert.Equal(5f, c.transform.position.x, 1);
        Assert.True(Vector3.Angle(turret.forward, Vector3.right) < 5);
        Input.SetKey(KeyCode.D, true);
        EngineLoop.Run(60);
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.D, false);
        Assert.True(c.transform.forward.x > 0.1f);
        NoErrors();
    }
}
