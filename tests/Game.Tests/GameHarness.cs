// Runs the program as the host does: a fresh engine, persistentDataPath in a temporary folder, the
// program's own start, the first scene, and frames until a condition holds.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameHarness
{
    public static string NewDataFolder()
    {
        string path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public static void Boot(string dataFolder)
    {
        EngineLoop.Reset();
        Steamworks.SteamStandIn.Reset();
        Application.persistentDataPath = dataFolder;
        GameStart.Register();
        SceneManager.LoadScene(GameStart.FirstScene);
        RunUntil(() => Singleton<Game>.Instance.Initialized && MainMenu.Instance().GetCurrentState() == MainMenu.State.Title);
    }

    public static void RunUntil(Func<bool> condition, int maxFrames = 3000)
    {
        for (int frame = 0; !condition(); frame++)
        {
            Assert.True(frame < maxFrames, "condition not reached within " + maxFrames + " frames");
            EngineLoop.Step();
        }
    }
}
