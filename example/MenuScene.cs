// Builds the main menu scene ("MenuMain"): the objects its scripts look up.
using UnityEngine;

public static class MenuScene
{
    public static void Build()
    {
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
    }
}
