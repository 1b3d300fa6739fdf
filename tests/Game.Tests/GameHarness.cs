// Runs the program as the host does: a fresh engine, persistentDataPath in a temporary folder, the
// program's own start, the first scene, and frames until a condition holds.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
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

    // The game's static Steam state starts over as in a new process: value-type statics cleared, then the type
    // initializer called from IL, as reflection's Invoke runs it only the first time.
    public static void NewProcess()
    {
        foreach (Type type in new[] { typeof(Achievements), typeof(SteamAchievements), typeof(LeaderboardIntegrationSteam) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly && f.FieldType.IsValueType))
            {
                field.SetValue(null, Activator.CreateInstance(field.FieldType));
            }
            DynamicMethod rerun = new DynamicMethod("Rerun" + type.Name, null, Type.EmptyTypes, type.Module, true);
            ILGenerator il = rerun.GetILGenerator();
            il.Emit(OpCodes.Call, type.TypeInitializer);
            il.Emit(OpCodes.Ret);
            rerun.Invoke(null, null);
        }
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
