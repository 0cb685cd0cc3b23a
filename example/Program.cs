// The start: does the engine's part. It registers the scenes' builders, loads the first scene (the main menu),
// runs the message loop and lets the scripts print what they log. Then it plays what a player does first:
// opens a custom battle, adds a second army, starts the battle, and prints what the battle holds.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class ExampleProgram
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        SceneManager.RegisterScene("MenuMain", MenuScene.Build);
        SceneManager.RegisterScene("DesertMap", BattleScene.Build);
        SceneManager.RegisterScene("BlankMap", BattleScene.BlankMap);
        SceneManager.LoadScene("MenuMain");
        EngineLoop.Run(200);
        var menu = Object.FindObjectOfType<BattleMenu>();
        Console.WriteLine("== Main menu: intro done " + menu.MainCanv.gameObject.activeSelf + "; maps: " + Names(menu.MapSelect)
            + "; saved battles: " + Names(menu.BattlesList) + "; units: " + string.Join(", ", menu.Armies.Select(a => a.BattleUnitSetting.UnitName)));
        Press("CustomBattle");
        Press("AddArmy");
        EngineLoop.Step();
        Console.WriteLine("== Battle setup: " + menu.ArmyCount.text + " armies, teams " + string.Join("/", menu.UnitUiList.Select(r => r.Team.value + 1))
            + ", start battle enabled " + menu.StartBattleButton.interactable);
        Press("StartBattle");
        EngineLoop.Run(frames);
        Console.WriteLine("== Ran " + Time.frameCount + " frames; active scene: " + SceneManager.GetActiveScene().name + "; armies: "
            + string.Join(", ", Object.FindObjectsOfType<Army>().Select(a => a.BattleUnitSetting.UnitName + " team " + a.Team + " x" + a.ArmyCount)));
        return 0;
    }

    static string Names(Dropdown d) => string.Join(", ", d.options.Select(o => o.text));

    static void Press(string button) => GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
}
