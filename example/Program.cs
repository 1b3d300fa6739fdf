// The host's part, playing Unity's role: sets the data folder, loads the program's first scene and runs
// frames until the main menu is up (or for the number of frames given), printing the engine's log.
// Usage: dotnet run --project example [persistentDataPath] [frames]
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        Application.persistentDataPath = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
        int frames = args.Length > 1 ? int.Parse(args[1]) : 0;

        GameStart.Register();
        SceneManager.sceneLoaded += (scene, mode) => Debug.Log("Scene loaded: " + scene.name + " (" + mode + ")");
        SceneManager.LoadScene(GameStart.FirstScene);
        int frame = 0;
        while (!EngineLoop.QuitRequested && (frames > 0 ? frame < frames : !MenuIsUp() && frame < 3600))
        {
            EngineLoop.Step();
            frame++;
        }
        Debug.Log("Frames run: " + frame + ", game initialized: " + Singleton<Game>.Instance.Initialized + ", menu state: " + (MainMenu.Instance() != null ? MainMenu.Instance().GetCurrentState().ToString() : "no menu"));
        return 0;
    }

    static bool MenuIsUp()
    {
        return Singleton<Game>.Instance.Initialized && MainMenu.Instance() != null && MainMenu.Instance().GetCurrentState() == MainMenu.State.Title;
    }
}
