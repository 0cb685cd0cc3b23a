using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a clean scene, with its own persistent-data folder.
public abstract class TestBase : IDisposable
{
    protected readonly string Dir;

    protected TestBase()
    {
        EngineLoop.Reset();
        Dir = Path.Combine(Path.GetTempPath(), "bgtest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        Application.persistentDataPath = Dir;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
