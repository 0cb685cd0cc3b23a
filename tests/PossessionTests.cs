/*
 * Tests possession of a battle unit end to end and then checks the spawned character, its camera,
 * movement, HUD, weapons and vehicle mode. Battle loads the desert map with one four-strong
 * Knights army. Possess and PossessFirstOf aim the main camera at a unit and press F twice,
 * writing between the presses the buffers the GPU would fill. Press, Click and Speed hold input
 * for a fixed number of engine frames, and LastRay reads the newest damage ray back from the GPU
 * buffer. Dispose resets the statics that a battle and a possession leave behind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using KinematicCharacterController;
using KinematicCharacterController.Examples;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class PossessionTests : TestBase, System.IDisposable
{
    /// <summary>
    /// Set once the battle scene has loaded; the HUD and the character camera are reached through
    /// it.
    /// </summary>
    ExamplePlayer player;
    /// <summary>
    /// World position of the possessed unit, written by Possess and checked against the spawned
    /// character.
    /// </summary>
    Vector3 at;

    void System.IDisposable.Dispose()
    {
        ThirdPersoncam.AiPossesed = false;
        ThirdPersoncam.AiId = -1;
        ExamplePlayer.Character = null;
        ThreadManager.PlayerKillsTotal = ThreadManager.PlayerDamageTotal = 0;
        BattleMenu.ArmiesToSpawn = null;
        BattleMenu.DidBattle = NavGrid.EnableRts = NavGrid.DisableRts = NavGrid.FitGridToArmies = FlyCam.PositionToArmy = false;
        // Base cleanup runs after the possession and battle statics are reset.
        Dispose();
    }

    /// <summary>
    /// The key is held for one step, then released for two, so each press takes three frames.
    /// </summary>
    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineLoop.Step();
        Input.SetKey(key, false);
        EngineLoop.Run(2);
    }

    // The battle map as the menu starts it (one army of the unit, default weather); setup gets the army prefab and its
    // character prefab before the battle loads.
    void Battle(System.Action<Army, GameObject> setup = null)
    {
        var prefab = BattleScene.ArmyPrefab("Knights");
        var ch = Resources.Load<GameObject>(prefab.PrefabName);
        // Adds a Head child 1.5 up and 0.3 forward to the Knights character prefab, with a sphere
        // collider, and sets it as the mesh's head bone. Later tests look for this transform by
        // name and expect its collider disabled on the spawned character.
        var head = EngineLoop.NewPrefab("Head", ch.transform).transform;
        head.localPosition = new Vector3(0, 1.5f, 0.3f);
        head.gameObject.AddComponent<SphereCollider>();
        ch.GetComponent<CharacterSetup3>().MeshData.HeadBone = head;
        // Runs after the head is in place and before the scene loads, so the changes reach every
        // spawned unit.
        setup?.Invoke(prefab, ch);
        BattleMenu.ArmiesToSpawn = new List<BattleMenu.ArmySpawnSettings> { new BattleMenu.ArmySpawnSettings { ArmyTospawn = prefab, Amount = 4, Spacing = 2, RankShape = 1, WorldPosition = new Vector3(500, 0, 450) } };
        BattleMenu.weather = 0;
        // The scene must be registered before LoadScene can find it by name.
        SceneManager.RegisterScene("DesertMap", BattleScene.Build);
        SceneManager.LoadScene("DesertMap");
        // Twenty frames give the battle time to build before the player is looked up.
        EngineLoop.Run(20);
        player = Object.FindObjectOfType<ExamplePlayer>();
    }

    // Looks at the first soldier and presses F twice: in between, the GPU's pick along the view (kernel 9's
    // answer to the first press) and its copy of the controlled unit, grounded, are written as the GPU writes them.
    void Possess(int health = 100)
    {
        // Reads back only the first unit.
        var ai = new Army.GPUAi[1];
        Army.AllAi.GetData(ai);
        ai[0].Health = health;
        // Height 0 grounds the unit, so the character should spawn at ground level.
        ai[0].Height = 0;
        var cam = Camera.main.transform;
        // The GPU stores ground position as (x, y); in world space that is (x, height, y).
        at = new Vector3(ai[0].Position.x, ai[0].Height, ai[0].Position.y);
        // Places the camera 10 up and 20 back, looking at the unit, so the unit lies along the
        // view.
        cam.position = at + new Vector3(0, 10, -20);
        cam.LookAt(at);
        Press(KeyCode.F);
        var tpc = cam.GetComponent<ThirdPersoncam>();
        tpc.DebugBuff.SetData(new[] { default, ai[0] });
        // Index 0 is the first unit in AllAi.
        tpc.RememberSelected.SetData(new[] { 0 });
        ThreadManager.LocalAiBuffer.SetData(ai);
        Press(KeyCode.F);
    }

    void NoErrors()
    {
        // On failure, the message lists every logged error on its own line.
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    /// <summary>
    /// Holds W together with the given key; KeyCode.None gives plain walking. The first `frames`
    /// frames let the character reach speed, and the next 30 are measured. Doubling the 30-frame
    /// distance gives units per second when a frame is 1/60 s.
    /// </summary>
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
    public void FOverAUnitSpawnsItsCharacterAndFAgainReturnsToTheFreeCamera()
    {
        Battle();
        Possess();
        EngineLoop.Run(3);
        var c = ExamplePlayer.Character;
        var cam = player.CharacterCamera;
        Assert.Equal(at, c.transform.position);
        Assert.True(cam.Camera.enabled);
        // The local player collision object now follows the spawned character.
        Assert.Same(c.transform, ThreadManager.LocalPlayerCollision.GetComponent<TestGridToCpu>().ObjectFollow);
        Assert.True(c.GetComponentInChildren<BGAnimator>() != null);
        // The head collider is inactive on the possessed character.
        Assert.False(c.GetComponentInChildren<SphereCollider>(true).enabled);
        Press(KeyCode.F);
        // The Unity null comparison shows that the character object was destroyed.
        Assert.True(c == null);
        Assert.Null(ExamplePlayer.Character);
        Assert.False(cam.Camera.enabled);
        NoErrors();
    }

    // F over the first unit of an army: the GPU's pick along the view (kernel 9's answer) and its copy of the unit, as
    // the GPU writes them; the first press of a battle makes the pick's buffers and finds nothing.
    void PossessFirstOf(int army)
    {
        var all = new Army.GPUAi[Army.AllAi.count];
        Army.AllAi.GetData(all);
        // Picks the first living unit of the army, so possession skips dead units.
        int id = System.Array.FindIndex(all, a => a.Army == army && a.Health > 0);
        var ai = all[id];
        ai.Height = 0;
        var cam = Camera.main.transform;
        // Same framing as Possess: 10 up and 20 back from the unit.
        cam.position = new Vector3(ai.Position.x, 10, ai.Position.y - 20);
        cam.LookAt(new Vector3(ai.Position.x, 0, ai.Position.y));
        var tpc = cam.GetComponent<ThirdPersoncam>();
        if (tpc.DebugBuff == null)
        {
            Press(KeyCode.F);
        }
        tpc.DebugBuff.SetData(new[] { default, ai });
        // Unlike Possess, this writes the unit's real index in AllAi.
        tpc.RememberSelected.SetData(new[] { id });
        // The local buffer holds only this one unit.
        ThreadManager.LocalAiBuffer.SetData(new[] { ai });
        Press(KeyCode.F);
    }

    [Fact]
    public void TheSecondPossessionBuildsTheNewUnitAndItsShotKicksTheView()
    {
        LogoCode.played = true;
        SceneManager.RegisterScene("MenuMain", MenuScene.Build);
        SceneManager.RegisterScene("DesertMap", BattleScene.Build);
        SceneManager.LoadScene("MenuMain");
        EngineLoop.Run(2);
        var bm = Object.FindObjectOfType<BattleMenu>();
        // Adds a second army row and sets its category to 1; the test then expects one of the two
        // armies to be Archers.
        bm.AddArmy();
        bm.UnitUiList[1].Category.value = 1;
        bm.StartBattleButton.onClick.Invoke();
        EngineLoop.Run(20);
        player = Object.FindObjectOfType<ExamplePlayer>();
        // With exactly two armies, 1 - archers is the index of the other one.
        var archers = ThreadManager.AllArmies.FindIndex(a => a.BattleUnitSetting.UnitName == "Archer");

        PossessFirstOf(1 - archers);
        Assert.NotNull(ExamplePlayer.Character);
        // Leaves the first unit before possessing an archer, so the second possession has to build
        // a different character.
        Press(KeyCode.F);
        Assert.Null(ExamplePlayer.Character);
        PossessFirstOf(archers);
        EngineLoop.Run(3);
        Assert.Contains(ExamplePlayer.Character.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("ArcherCharacter"));
        Click(0);
        // The shot kicks the view: within 120 frames the camera's dynamic x offset turns negative.
        Assert.True(EngineLoop.RunUntil(() => player.CharacterCamera.DynamicOffset.x < 0, 120));
        NoErrors();
    }

    [Fact]
    public void ScrollingInTakesTheCameraFromThirdToFirstPersonWithTheBodyUnderIt()
    {
        Battle();
        Possess();
        EngineLoop.Run(3);
        var cam = player.CharacterCamera.transform;
        var head = ExamplePlayer.Character.CameraFollowPoint;
        // In third person, the camera starts 1.5 to 3 units from the follow point.
        Assert.InRange((cam.position - head.position).magnitude, 1.5f, 3f);
        Input.SetAxis("Mouse ScrollWheel", 0.1f);
        EngineLoop.Run(60);
        Assert.True((cam.position - head.position).magnitude < 0.01f);
        var headBone = ExamplePlayer.Character.GetComponentsInChildren<Transform>().Single(t => t.name == "Head");
        // In first person, the camera sits on the follow point and within 0.05 of the Head bone
        // added by Battle.
        Assert.True((cam.position - headBone.position).magnitude < 0.05f);
        Input.SetAxis("Mouse ScrollWheel", 0);
        // With the scroll cleared, one frame of 90 on Mouse X turns the view to a yaw of about 90.
        Input.SetAxis("Mouse X", 90);
        EngineLoop.Run(1);
        Assert.InRange(cam.eulerAngles.y, 89f, 91f);
        NoErrors();
    }

    [Fact]
    public void TheCharacterWalksJogsAndSprintsAtTheUnitsSpeeds()
    {
        Battle();
        Possess();
        EngineLoop.Run(3);
        var c = ExamplePlayer.Character;
        // Walking measures about 3.6 per second and sprinting about 6; over both runs the
        // character gets past z = 7 and stays on the ground.
        Assert.InRange(Speed(KeyCode.None), 3.4f, 3.8f);
        Assert.InRange(Speed(KeyCode.LeftShift), 5.8f, 6.2f);
        Assert.True(c.transform.position.z > 7);
        Assert.Equal(0f, c.transform.position.y, 2);
        Input.SetKey(KeyCode.LeftControl, true);
        EngineLoop.Run(1);
        // Holding crouch for one frame halves the mesh root's height scale, and crouched movement
        // is about 1.8 per second.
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
        Possess();
        EngineLoop.Run(3);
        var c = ExamplePlayer.Character;
        // The jump is fed straight to the character, bypassing key input.
        var inputs = new PlayerCharacterInputs { JumpDown = true, CameraRotation = Quaternion.identity };
        c.SetInputs(ref inputs);
        EngineLoop.Run(10);
        Assert.True(c.transform.position.y > 1);
        EngineLoop.Run(60);
        // Seventy frames after the jump, gravity has returned the character to ground height.
        Assert.Equal(0f, c.transform.position.y, 2);
        NoErrors();
    }

    [Fact]
    public void TheHudShowsHealthKillsAndRisingDamageNumbers()
    {
        Battle();
        Possess(80);
        EngineLoop.Run(3);
        var hud = player.GetComponentInChildren<Canvas>();
        Assert.NotNull(hud);
        // The forward damage indicator stays invisible until damage is taken.
        Assert.Equal(0f, hud.transform.Find("ForwardDamageIndicator").GetComponent<Image>().color.a);
        var hp = hud.transform.Find("Health");
        Assert.Equal("80 / 100", hp.GetComponent<Text>().text);
        // Health 80 of 100 shows as the text "80 / 100" and a fill of 0.8.
        Assert.Equal(0.8f, hp.Find("FillBar").GetComponent<Image>().fillAmount, 3);
        var tm = GameObject.Find("THREADMANAGE").GetComponent<ThreadManager>();
        // The kill counter buffer is read in full, and only the player's kill slot and damage slot
        // are changed.
        var counts = new int[500];
        Army.KillCounts.GetData(counts);
        counts[tm.playerKslot] = 4;
        counts[tm.playerDslot] = 30;
        Army.KillCounts.SetData(counts);
        var ai = new Army.GPUAi[1];
        ThreadManager.LocalAiBuffer.GetData(ai);
        ai[0].Health = 50;
        ThreadManager.LocalAiBuffer.SetData(ai);
        // Thirty-one frames let the HUD pick up the new kills, health and damage.
        EngineLoop.Run(31);
        Assert.Equal("Kills: 4", hud.transform.Find("Kills").GetComponent<Text>().text);
        Assert.Equal("50 / 100", hp.GetComponent<Text>().text);
        var number = hud.GetComponentsInChildren<Text>().Single(t => t.text == "30");
        float y = number.rectTransform.anchoredPosition.y;
        // The "30" damage number has risen on the canvas, to between 100.5 and 131.
        Assert.InRange(y, 100.5f, 131f);
        Assert.True(hud.transform.Find("ForwardDamageIndicator").GetComponent<Image>().color.a > 0);
        EngineLoop.Run(90);
        // Ninety frames later the number has been destroyed.
        Assert.True(number == null);
        NoErrors();
    }

    [Fact]
    public void AThirdPersonMeleeSwingCastsADamageRayForwardAlongTheView()
    {
        // The setup gives the army a damage of 25, which the swing's ray should carry.
        Battle((a, ch) => a.Damage = 25);
        Possess();
        EngineLoop.Run(3);
        // Click(0) holds the button for one frame and advances no further, so the attack state is
        // seen right away.
        Click(0);
        Assert.Equal(CharacterState.Attack, ExamplePlayer.Character.CurrentCharacterState);
        EngineLoop.Run(100);
        Assert.Equal(25, LastRay().Damage);
        // A dot product above 0.9 keeps the ray within about 26 degrees of the camera's forward.
        Assert.True(Vector3.Dot(LastRay().Direction, player.CharacterCamera.transform.forward) > 0.9f);
        Assert.Equal(CharacterState.Default, ExamplePlayer.Character.CurrentCharacterState);
        NoErrors();
    }

    // The last damage ray the battle handed to the GPU.
    static ThreadManager.GpuRay LastRay()
    {
        var ray = new ThreadManager.GpuRay[1];
        // Only the first element of GpuRays is read back.
        GameObject.Find("THREADMANAGE").GetComponent<ThreadManager>().GpuRays.GetData(ray);
        return ray[0];
    }

    static void Click(int frames)
    {
        // The button is held for one frame, then `frames` released frames run.
        Input.SetMouseButton(0, true);
        EngineLoop.Run(1);
        Input.SetMouseButton(0, false);
        EngineLoop.Run(frames);
    }

    static WeaponHandler Handler(WeaponType type)
    {
        var h = EngineLoop.NewPrefab(type.ToString()).AddComponent<WeaponHandler>();
        h.weaponType = type;
        // An empty muzzle flash list, so firing has no flash renderers to show.
        h.muzzleFlash = new Renderer[0];
        return h;
    }

    [Fact]
    public void TheGunFiresReloadsTakesAPickupAndSwitchesToAnUnlockedWeapon()
    {
        // The rifle is built by the copy constructor from an uninitialized SimpleWeapon, and the
        // initializer then sets every field the test depends on. It has a magazine of 5 and 12
        // rounds in total, capped at 15.
        var rifle = new SimpleWeapon((SimpleWeapon)FormatterServices.GetUninitializedObject(typeof(SimpleWeapon))) { equipTime = 0.3f, reloadSounds = new AudioClip[0], name = "Rifle", ranged = true, useAmmo = true, handlerPrefab = Handler(WeaponType.Gun_Rifle),
            attackDuration = 0.1f, reloadDuration = 0.5f, magazineCapacity = 5, currentMagazine = 5, fireAmount = 1, ammo = new AmmunitionVariant((AmmoType)0, 12) { maxAmmo = 15 } };
        // A copy of the rifle, changed into a melee weapon with damage 30 and no ammo use.
        var sword = new SimpleWeapon(rifle) { name = "Sword", useAmmo = false, projectile = null, handlerPrefab = Handler(WeaponType.Melee_One_Handed), damage = 30, attackRange = 1 };
        Battle((a, ch) =>
        {
            a.Projectile = a.BloodParticle; // a projectile type as the scene's blood is one
            var lib = a.gameObject.AddComponent<ItemLibrary>();
            // The order here matters: UnlockGun = 1 below is expected to unlock the sword, which
            // is index 1.
            lib.AllSimpleWeapons = new[] { rifle, sword };
            lib.AllAmmo = new[] { new AmmunitionType() };
            var anims = ch.AddComponent<AnimationManager>();
            anims.weaponAttach = anims.transform;
            anims.weaponObjects = new GameObject[0];
            anims.animationSets = new AnimationManager.CharacterAnimations[0];
        });
        Possess();
        EngineLoop.Run(3);
        var hud = player.GetComponentInChildren<Canvas>().transform;
        Assert.Equal("Rifle", hud.Find("WeaponName").GetComponent<Text>().text);
        Assert.Equal("5 / 12", hud.Find("AmmoCount").GetComponent<Text>().text);
        Click(20);
        // One shot lowers both numbers: 5 / 12 becomes 4 / 11, so the second number is total ammo.
        Assert.Equal("4 / 11", hud.Find("AmmoCount").GetComponent<Text>().text);
        Assert.Contains(ExamplePlayer.Character.GetComponentsInChildren<AudioSource>(), s => s.isPlaying);
        Input.SetKey(KeyCode.R, true);
        EngineLoop.Run(40);
        Input.SetKey(KeyCode.R, false);
        // Reloading refills the magazine from 4 to 5 and leaves the total at 11.
        Assert.Equal("5 / 11", hud.Find("AmmoCount").GetComponent<Text>().text);
        var pickup = new GameObject("Ammo").AddComponent<GiveAmmo>();
        pickup.transform.position = ExamplePlayer.Character.transform.position;
        pickup.AmmoTypes = new[] { (AmmoType)0 };
        pickup.AmmoAdd = new[] { 10 };
        // The pickup sits on the character. It should be consumed within 2 frames, add 10 of ammo
        // type 0, and unlock a weapon.
        pickup.UnlockGun = 1;
        EngineLoop.Run(2);
        Assert.True(pickup == null);
        EngineLoop.Run(40);
        Assert.Equal("Sword", hud.Find("WeaponName").GetComponent<Text>().text);
        // With the sword equipped, the ammo text is hidden.
        Assert.False(hud.Find("AmmoCount").GetComponent<Text>().enabled);
        Click(40);
        Assert.Equal(30, LastRay().Damage);
        Input.SetKey(KeyCode.Alpha1, true);
        EngineLoop.Run(40);
        // Switching back to the rifle shows 5 / 15: 11 plus 10 would be 21, so the total is capped
        // at the maximum of 15.
        Assert.Equal("5 / 15", hud.Find("AmmoCount").GetComponent<Text>().text);
        NoErrors();
    }

    [Fact]
    public void AFourLeggedUnitDrivesAsAVehicleWhoseTurretFollowsTheView()
    {
        // Setting FourLegs makes the possessed unit drive as a vehicle.
        Battle((a, ch) => ch.GetComponent<CharacterRenderer3>().FourLegs = true);
        Possess();
        EngineLoop.Run(3);
        var c = ExamplePlayer.Character;
        // The Head transform added by Battle acts as the turret.
        var turret = c.GetComponentsInChildren<Transform>().Single(t => t.name == "Head");
        Input.SetAxis("Mouse X", 90);
        EngineLoop.Run(1);
        Input.SetAxis("Mouse X", 0);
        Input.SetKey(KeyCode.W, true);
        EngineLoop.Run(60);
        Assert.True(c.transform.position.z > at.z + 1);
        Assert.Equal(at.x, c.transform.position.x, 1);
        // The body keeps driving along +z with x unchanged, while the turret follows the view,
        // which was turned 90 degrees to face +x.
        Assert.True(Vector3.Angle(turret.forward, Vector3.right) < 5);
        Input.SetKey(KeyCode.D, true);
        EngineLoop.Run(60);
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.D, false);
        // Holding D with W steers the body, so its forward vector gains a clear +x component.
        Assert.True(c.transform.forward.x > 0.1f);
        NoErrors();
    }
}
