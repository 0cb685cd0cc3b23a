using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a clean scene, with its own persistent-data folder.
public abstract class TestBase : IDisposable
{
    protected readonly string Dir;
    protected readonly List<string> Errors = new List<string>();

    protected TestBase()
    {
        EngineLoop.Reset();
        Dir = Path.Combine(Path.GetTempPath(), "bgtest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        Application.persistentDataPath = Dir;
        Application.logMessageReceived += Log;
    }

    void Log(string text, string stack, LogType type)
    {
        // A network receive thread that the game aborts when its scene goes logs the abort from its
        // own catch, at times only after the next test has begun; that is the game's shutdown, not a fault.
        if ((type == LogType.Exception || type == LogType.Error) && !text.StartsWith("System.Threading.ThreadAbortException"))
        {
            lock (Errors)
            {
                Errors.Add(text + "\n" + stack);
            }
        }
    }

    public void Dispose()
    {
        Application.logMessageReceived -= Log;
        EngineLoop.Reset();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
