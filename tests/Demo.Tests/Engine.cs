using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one world per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: an empty world, a save folder of the test's own, and the Chinese
/// system language the game is made for.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string saveDir = Path.Combine(Path.GetTempPath(), "bath-tests", Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Directory.CreateDirectory(saveDir);
        Application.persistentDataPath = saveDir;
        Application.systemLanguage = SystemLanguage.Chinese;
        Host.Reset();
        UnityEngine.Random.InitState(0);   // each test draws the same numbers on every run
        // A new start of the program: the game's own caches are empty again.
        Utils.prefabsDic.Clear();
        Utils.spriteDic.Clear();
        InstanceCreator.IsHaveUsed = false;
    }

    public virtual void Dispose()
    {
        Host.Reset();
        try { Directory.Delete(saveDir, true); } catch (IOException) { }
    }
}
