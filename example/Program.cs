// The start: does the engine's part. It registers the main menu scene's builder, loads the first
// scene, runs the message loop and lets the scripts print what they log.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class ExampleProgram
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        SceneManager.RegisterScene("MenuMain", MenuScene.Build);
        SceneManager.LoadScene("MenuMain");
        EngineLoop.Run(frames);
        Console.WriteLine("Ran " + Time.frameCount + " frames; active scene: " + SceneManager.GetActiveScene().name);
        return 0;
    }
}
