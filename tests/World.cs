using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine and data folder for each test.</summary>
public abstract class World : IDisposable
{
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected World()
    {
        Engine.Reset();
        Engine.Fast = true;
        Application.persistentDataPath = dataFolder;
    }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }
}
