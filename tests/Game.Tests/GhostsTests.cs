using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class GhostsTests
{
    // A fresh program holds no level rush: the statics are set back as at its start.
    public GhostsTests()
    {
        typeof(LevelRush).GetField("m_currentLevelRush", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new LevelRushStats());
    }

    // The personal ghost file of the level, as GhostUtils places it for the signed-in user.
    static string GhostFile(string level = "GRID_PORT")
    {
        string path = "";
        GhostUtils.GetPath(level, GhostUtils.GhostType.PersonalGhost, ref path);
        return Path.Combine(path, "0.phant");
    }

    static float Seconds()
    {
        return Singleton<Game>.Instance.GetCurrentLevelTimerMicroseconds() / 1000000f;
    }

    // Runs to the gate with known input (forward, a jump, a short strafe), sampling the level timer and the
    // player's feet each frame, until the results are up.
    static List<(float time, Vector3 feet)> RunToTheGate()
    {
        List<(float, Vector3)> samples = new List<(float, Vector3)>();
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        for (int frame = 0; MainMenu.Instance().GetCurrentState() != MainMenu.State.Results; frame++)
        {
            Assert.True(frame < 300);
            if (frame == 20) PlayTests.Act(GameInput.GameActions.Jump).Press();
            if (frame == 25) PlayTests.Act(GameInput.GameActions.Jump).Release();
            PlayTests.Act(GameInput.GameActions.MoveHorizontal).SetValue(frame >= 30 && frame < 35 ? 0.5f : 0f);
            EngineLoop.Step();
            samples.Add((Seconds(), RM.drifter.GetFeetPosition()));
        }
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);
        return samples;
    }

    // The level again from its start, through staging, until play has begun.
    static void Replay()
    {
        Singleton<Game>.Instance.PlayLevel(Singleton<Game>.Instance.GetCurrentLevel(), false, true);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging);
        Singleton<Game>.Instance.SetWaitForStaging(false);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.None && RM.acceptInput);
    }

    static GhostPlayback Playback()
    {
        return GhostPlaybackLord.i.ghostPlaybacks.Single(p => p && p.ghostType == GhostUtils.GhostType.PersonalGhost);
    }

    static Vector3 At(List<(float time, Vector3 feet)> samples, float time)
    {
        int i = samples.FindIndex(s => s.time >= time);
        float t = Mathf.InverseLerp(samples[i - 1].time, samples[i].time, time);
        return Vector3.Lerp(samples[i - 1].feet, samples[i].feet, t);
    }

    [Fact]
    public void AWonRunIsWrittenAsTheLevelsGhostFile()
    {
        PlayTests.PlayLevel();
        RunToTheGate();

        string file = GhostFile();
        Assert.StartsWith(Path.Combine(Application.persistentDataPath, Steamworks.SteamUser.GetSteamID().ToString(), "Ghosts", "GRID_PORT"), file);
        string[] header = File.ReadAllText(file).Split('$')[0].Split('/');
        Assert.Equal(new[] { "2", "0", "GRID_PORT" }, header.Take(3));
        long last = GameDataManager.levelStats["GRID_PORT"].GetTimeLastMicroseconds();
        Assert.Equal(last / 1000000f, float.Parse(header[3], System.Globalization.CultureInfo.InvariantCulture), 3);
        string[] frames = File.ReadAllText(file).Split('$')[1].Split('|');
        Assert.InRange(frames.Length, (int)(last / 1000000f * 30f) - 2, (int)(last / 1000000f * 30f) + 5);
        Assert.Contains(frames, f => f.EndsWith("e1g"));
        Assert.Contains(frames, f => f.EndsWith("e3"));
    }

    [Fact]
    public void TheNextRunPlaysTheGhostAlongTheRecordedFramesWithTheTimer()
    {
        PlayTests.PlayLevel();
        List<(float time, Vector3 feet)> recorded = RunToTheGate();
        Replay();
        GhostActor ghost = Playback().GetGhostActor();
        Assert.False(GhostPlayback.IsLoadingData);
        Assert.True(ghost.gameObject.activeInHierarchy);

        // The jump is recorded in the middle of the frame that takes off, before that frame's move: the
        // ghost's path cuts that corner, so the few frames around it are left out.
        float jump = recorded[20].time;
        float farthest = 0f;
        for (int frame = 0; frame < 60; frame++)
        {
            EngineLoop.Step();
            if (Seconds() > 0.1f && Mathf.Abs(Seconds() - jump) > 0.05f)
            {
                farthest = Mathf.Max(farthest, (ghost.transform.position - At(recorded, Seconds())).magnitude);
            }
        }
        Assert.InRange(farthest, 0f, 0.02f);
        Assert.True(ghost.animator.GetBool("Jump"));
        Assert.True(ghost.animator.GetBool("Land"));
    }

    // Frames moving by the given step each 1/30 s, written compressed and read back: each axis keeps the
    // three decimals the deltas are rounded to, the error adding up at most half a thousandth a frame.
    [Theory]
    [InlineData(0.4f, -0.02f, 1.5f)]
    [InlineData(0.9996f, -0.9996f, 0.00003f)]
    public void CompressionKeepsPositionsToTheRoundedDecimals(float x, float y, float z)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        Singleton<Game>.Instance.OverrideCurrentLevel(Singleton<Game>.Instance.GetGameData().GetLevelData("GRID_PORT"));
        GhostFrame[] frames = new GhostFrame[40];
        for (int i = 0; i < frames.Length; i++)
        {
            frames[i] = new GhostFrame { time = i / 30f, pos = new Vector3(1.23456f, -0.5f, 7f) + new Vector3(x, y, z) * i, grounded = true };
        }
        string folder = Path.GetDirectoryName(GhostFile());
        GhostRecorder.SaveCompressed(frames, frames.Length, folder, 5);
        GhostSave save = null;
        GhostUtils.LoadLevelDataCompressed(ref save, GhostUtils.GhostType.PersonalGhost, 5, null);

        Assert.Equal(frames.Length, save.frames.Length);
        for (int i = 0; i < frames.Length; i++)
        {
            Vector3 error = save.frames[i].pos - frames[i].pos;
            float allowed = 0.0001f + 0.0005f * i;
            Assert.True(Mathf.Abs(error.x) <= allowed && Mathf.Abs(error.y) <= allowed && Mathf.Abs(error.z) <= allowed, "frame " + i + " off by " + error.ToString("F5"));
            Assert.Equal(frames[i].time, save.frames[i].time, 3);
        }
    }

    // Walks into the open gate with the level timer held at the given time, as a run of that length ends.
    internal static void WinAt(float seconds)
    {
        LevelPlaythrough playthrough = (LevelPlaythrough)typeof(Game).GetField("_currentPlaythrough", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Singleton<Game>.Instance);
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        GameHarness.RunUntil(() =>
        {
            playthrough.OverrideLevelTimerMicroseconds(Utils.ConvertSeconds_FloatToMicroseconds(seconds));
            return MainMenu.Instance().GetCurrentState() == MainMenu.State.Results;
        }, 300);
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);
    }

    static float FileTime()
    {
        return float.Parse(File.ReadAllText(GhostFile()).Split('/')[3], System.Globalization.CultureInfo.InvariantCulture);
    }

    // A run replaces the kept ghost only when it is faster, and is kept only under twice the silver time.
    [Theory]
    [InlineData(40f, 30f)]
    [InlineData(20f, 20f)]
    [InlineData(100.5f, 30f)]
    public void OnlyAFasterRunUnderTwiceTheSilverTimeReplacesTheGhost(float seconds, float kept)
    {
        PlayTests.PlayLevel();
        WinAt(30f);
        Assert.Equal(30f, FileTime(), 3);
        Replay();
        WinAt(seconds);
        Assert.Equal(kept, FileTime(), 3);
    }

    // The ghost shows with the ghost setting on and the level's insight at two or more.
    [Theory]
    [InlineData(true, 2, true)]
    [InlineData(false, 4, false)]
    [InlineData(true, 1, false)]
    public void TheGhostShowsOnlyWithTheSettingOnAndInsightTwo(bool seeGhosts, int insight, bool shown)
    {
        PlayTests.PlayLevel();
        RunToTheGate();
        GameDataManager.saveData._seeGhosts = seeGhosts;
        GameDataManager.levelStats["GRID_PORT"]._insightXp = insight * LevelStats.TRYS_PERLEVEL;
        Replay();
        EngineLoop.Run(10);
        Assert.Equal(shown, Playback().gameObject.activeSelf);
        Assert.Equal(shown, Playback().GetGhostActor().gameObject.activeSelf);
    }

    // A missing or empty ghost file plays no ghost, and the level starts.
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    public void AMissingOrEmptyFilePlaysNoGhost(string contents)
    {
        PlayTests.PlayLevel();
        RunToTheGate();
        File.Delete(GhostFile());
        if (contents != null)
        {
            File.WriteAllText(GhostFile(), contents);
        }
        Replay();
        EngineLoop.Run(10);
        Assert.Null(Playback().GetSave());
        Assert.False(Playback().GetGhostActor().gameObject.activeSelf);
    }

    // Turning the ghost toggle off on the staging screen saves the setting and hides the ghost's playback.
    [Fact]
    public void TheStagingScreensGhostToggleHidesTheGhost()
    {
        PlayTests.PlayLevel();
        RunToTheGate();
        Singleton<Game>.Instance.PlayLevel(Singleton<Game>.Instance.GetCurrentLevel(), false, true);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging);
        EngineLoop.Run(5);
        Toggle toggle = MainMenu.Instance()._screenStaging._leaderboardsAndLevelInfoRef.insightInfoRef.personalGhostToggle;
        Assert.True(toggle.isOn && toggle.interactable && Playback().gameObject.activeSelf);

        toggle.isOn = false;
        Assert.False(GameDataManager.saveData._seeGhosts);
        Assert.False(Playback().gameObject.activeSelf);
    }

    // A ghost of the given kind placed in the level as a designer would, over a stretch of its shipped recording.
    static Action<Transform> Place(GhostUtils.GhostType type, GhostPlayback.Actor actor, Vector2 timeRange)
    {
        return level =>
        {
            GhostPlayback playback = new GameObject(type + "Ghost").AddComponent<GhostPlayback>();
            playback.ghostType = type;
            playback.actor = actor;
            playback.timeRange = timeRange;
            playback.ghostActorTriggerTime = timeRange.x;
        };
    }

    static GhostPlayback Placed(GhostUtils.GhostType type)
    {
        return GhostPlaybackLord.i.ghostPlaybacks.Single(p => p && p.ghostType == type);
    }

    static GhostHintOriginVFX Origin(GhostPlayback hint)
    {
        return (GhostHintOriginVFX)typeof(GhostPlayback).GetField("m_ghostHintOriginVFX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hint);
    }

    // Ships the recorded run as the level's file of the given kind (hint or actor), as the game's data holds it.
    static string Ship(GhostUtils.GhostType type)
    {
        string path = "";
        GhostUtils.GetPath("GRID_PORT", type, ref path);
        Directory.CreateDirectory(path);
        File.Copy(GhostFile(), Path.Combine(path, "0.phant"), true);
        return Path.Combine(path, "0.phant");
    }

    // Holds the ghost against the recorded feet at its playback time for some frames, returning the farthest gap.
    static float Follow(GhostPlayback playback, List<(float time, Vector3 feet)> recorded, int frames)
    {
        float farthest = 0f;
        for (int frame = 0; frame < frames; frame++)
        {
            EngineLoop.Step();
            farthest = Mathf.Max(farthest, (playback.GetGhostActor().transform.position - At(recorded, playback.GetPlaybackTime())).magnitude);
        }
        return farthest;
    }

    // The hint ghost runs hidden from the start of its stretch; walking into its origin shows it from that start, and
    // after the cycles it plays once the player has left the origin it hides again.
    [Fact]
    public void WalkingIntoTheHintOriginShowsTheHintGhostRunningTheShippedFile()
    {
        PlayTests.PlayLevel(Place(GhostUtils.GhostType.LevelHint, GhostPlayback.Actor.White, new Vector2(1.1f, 1.6f)));
        List<(float time, Vector3 feet)> recorded = RunToTheGate();
        string shipped = Ship(GhostUtils.GhostType.LevelHint);
        try
        {
            GameDataManager.saveData._seeHints = true;
            GameDataManager.levelStats["GRID_PORT"]._insightXp = 3 * LevelStats.TRYS_PERLEVEL;
            Replay();
            GhostPlayback hint = Placed(GhostUtils.GhostType.LevelHint);
            Transform eye = hint.GetGhostActor().GetComponent<GhostHintVFX>().eyeScalerTransform;
            Vector3 origin = Origin(hint).transform.position;
            Assert.InRange((origin - At(recorded, 1.1f)).magnitude, 0f, 0.02f);
            EngineLoop.Run(5);
            Assert.Equal(Vector3.zero, eye.localScale);

            PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
            GameHarness.RunUntil(() => eye.localScale == Vector3.one, 150);
            Assert.InRange(hint.GetPlaybackTime(), 1.1f, 1.13f);
            Assert.InRange(Follow(hint, recorded, 20), 0f, 0.02f);
            PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);

            // back in the origin while the hint shows, the cycles wait for the player to leave again
            Vector3 left = RM.mechController.transform.position;
            RM.mechController.transform.position = new Vector3(origin.x, left.y, origin.z);
            EngineLoop.Run(300);
            Assert.Equal(Vector3.one, eye.localScale);
            RM.mechController.transform.position = left;

            GameHarness.RunUntil(() => eye.localScale == Vector3.zero, 400);
            Assert.Equal(1.6f, hint.GetPlaybackTime(), 3);
        }
        finally
        {
            File.Delete(shipped);
        }
    }

    // The first level's hint ghost plays the recording the game ships for it, its origin where the stretch starts.
    [Fact]
    public void TheFirstLevelsHintGhostPlaysItsShippedRecording()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        GameDataManager.GetLevelStats("TUT_MOVEMENT").SetHasCompletedConversationBefore(true);
        GameDataManager.GetLevelStats("TUT_MOVEMENT")._insightXp = 3 * LevelStats.TRYS_PERLEVEL;
        GameDataManager.saveData._seeHints = true;
        GameDataManager.SaveGame();
        PlayTests.PlayLevel(Place(GhostUtils.GhostType.LevelHint, GhostPlayback.Actor.White, new Vector2(1f, 2f)), "TUT_MOVEMENT", data);
        GhostPlayback hint = Placed(GhostUtils.GhostType.LevelHint);
        EngineLoop.Run(5);
        Assert.True(hint.gameObject.activeSelf);
        Assert.Equal(2f, hint.GetSave().frames[^1].time, 3);
        Assert.InRange((Origin(hint).transform.position - new Vector3(0f, 0f, 7.5f)).magnitude, 0f, 0.01f);
    }

    // An actor ghost waits at the start of its stretch until the player passes it, then runs its recording and vanishes.
    [Theory]
    [InlineData(GhostPlayback.Actor.Green)]
    [InlineData(GhostPlayback.Actor.Mikey)]
    public void AnActorGhostWaitsForThePlayerThenRunsItsRecordingAndVanishes(GhostPlayback.Actor who)
    {
        PlayTests.PlayLevel(Place(GhostUtils.GhostType.Actor, who, new Vector2(0.5f, 1.5f)));
        List<(float time, Vector3 feet)> recorded = RunToTheGate();
        string shipped = Ship(GhostUtils.GhostType.Actor);
        try
        {
            GameDataManager.levelStats["GRID_PORT"]._insightXp = 0;
            Replay();
            GhostPlayback actor = Placed(GhostUtils.GhostType.Actor);
            GhostActor ghost = actor.GetGhostActor();
            Assert.IsType(who == GhostPlayback.Actor.Green ? typeof(Green_GhostActor) : typeof(Mikey_GhostActor), ghost);
            EngineLoop.Run(10);
            Assert.Equal(0.5f, actor.GetPlaybackTime());
            Assert.InRange((ghost.transform.position - At(recorded, 0.5f)).magnitude, 0f, 0.02f);

            PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
            GameHarness.RunUntil(() => actor.GetPlaybackTime() > 0.5f, 60);
            Assert.True(RM.drifter.GetFeetPosition().z > At(recorded, 0.5f).z);
            Assert.Equal(who == GhostPlayback.Actor.Mikey, ghost.animator.GetBool("StartRunning"));
            Assert.InRange(Follow(actor, recorded, 20), 0f, 0.02f);

            GameHarness.RunUntil(() => !ghost.enabled, 120);
            PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);
            Assert.False(ghost.meshRenderer.enabled);
            Assert.True(ghost.teleportParticles.isPlaying);
        }
        finally
        {
            File.Delete(shipped);
        }
    }

    // Hints show with the hint setting on at insight three; actors only on a level not yet seen through (insight 0).
    [Theory]
    [InlineData(GhostUtils.GhostType.LevelHint, true, 3, true)]
    [InlineData(GhostUtils.GhostType.LevelHint, false, 3, false)]
    [InlineData(GhostUtils.GhostType.LevelHint, true, 2, false)]
    [InlineData(GhostUtils.GhostType.Actor, false, 0, true)]
    [InlineData(GhostUtils.GhostType.Actor, true, 1, false)]
    public void HintsAndActorsShowAsTheSettingAndInsightSay(GhostUtils.GhostType type, bool seeHints, int insight, bool shown)
    {
        PlayTests.PlayLevel(Place(type, GhostPlayback.Actor.Red, new Vector2(0f, 1f)));
        GameDataManager.saveData._seeHints = seeHints;
        GameDataManager.levelStats["GRID_PORT"]._insightXp = insight * LevelStats.TRYS_PERLEVEL;
        Replay();
        EngineLoop.Run(5);
        Assert.Equal(shown, Placed(type).gameObject.activeSelf);
        if (type == GhostUtils.GhostType.LevelHint)
        {
            Assert.Equal(shown, Origin(Placed(type)).gameObject.activeSelf);
        }
    }
}
