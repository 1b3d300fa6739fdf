/*
 * Locates ghost folders and reads ghost files back. GetPath maps a ghost type and level ID to a
 * folder. Temp ghosts, and level hints and actors in the editor, go next to the project's data
 * folder; level hints and actors in builds go under streaming assets. Personal ghosts go under the
 * persistent data folder, in a subfolder named by Steam ID or NOUSERNAME. Loading reads
 * <saveId>.phant, splits the header from the '|'-separated frames, and rebuilds absolute values by
 * adding each delta to the previous frame, reversing GhostRecorder.SaveCompressedInternal. Both
 * loaders invoke their callback before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class GhostUtils
{
    private static System.Globalization.CultureInfo Culture = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Count is not a folder type; it bounds the loop in MakeSureFoldersExist.
    /// </summary>
    public enum GhostType
    {
        LevelHint, PersonalGhost, Actor, Temp, Count
    }

    //creates the ghost folders if they dont exist
    public static void MakeSureFoldersExist()
    {
        {
            string path = "";
            // Creates each type's folder for the current level, so a current level must exist.
            for (int i = 0; i < (int)GhostType.Count; i++)
            {
                GetPath((GhostType)i, ref path);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
        }
    }

    //deletes all files from your personal ghost folder
    public static void DeletePersonalGhosts()
    {
        string path = "";

        // Falls back to NOUSERNAME when not playing, when Steam is not initialised or when the
        // Steam calls throw, the same rule GetPath uses.
        string userName = "NOUSERNAME";
        if (Application.isPlaying)
        {
            if (SteamManager.Initialized)
            {
                try
                {
                    Steamworks.SteamUser.BLoggedOn();
                    userName = Steamworks.SteamUser.GetSteamID().ToString();
                }
                catch { }
            }
        }

        // Unlike GetPath, this path stops at the Ghosts folder, so every level's ghosts for this
        // user are removed and the empty folder is recreated.
        path = Path.GetFullPath(Application.persistentDataPath) + Path.DirectorySeparatorChar +
            userName + Path.DirectorySeparatorChar + "Ghosts";

        if (FileManagement.DirectoryExists(path, true))
        {
            Debug.LogError(path);
            FileManagement.DeleteDirectory(path, true);
        }
        FileManagement.CreateDirectory(path);
    }

    public static bool GetPath(GhostType ghostType, ref string filePath)
    {
        return GetPath(Singleton<Game>.Instance.GetCurrentLevel().levelID, ghostType, ref filePath);
    }

    /// <summary>
    /// Always returns true. filePath is set by reference and is left unchanged for GhostType.Count,
    /// which has no case.
    /// </summary>
    public static bool GetPath(string levelName, GhostType ghostType, ref string filePath)
    {
        string username;

        switch (ghostType)
        {
            case GhostType.Temp:
                // The parent of dataPath is found by cutting the path at its last separator.
                filePath = Path.GetFullPath(Application.dataPath).Substring(0, Path.GetFullPath(Application.dataPath).LastIndexOf(Path.DirectorySeparatorChar))
                    + Path.DirectorySeparatorChar + "TempGhosts" + Path.DirectorySeparatorChar + levelName;
                break;
            case GhostType.LevelHint:
                if (Application.isEditor)
                    filePath = Path.GetFullPath(Application.dataPath).Substring(0, Path.GetFullPath(Application.dataPath).LastIndexOf(Path.DirectorySeparatorChar))
                    + Path.DirectorySeparatorChar + "Ghosts" + Path.DirectorySeparatorChar + levelName;
                else
                    filePath = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "Ghosts" + Path.DirectorySeparatorChar + levelName;
                break;
            case GhostType.PersonalGhost:
                username = "NOUSERNAME";
                if (Application.isPlaying)
                {
                    if (SteamManager.Initialized)
                    {
                        try
                        {
                            Steamworks.SteamUser.BLoggedOn();
                            username = Steamworks.SteamUser.GetSteamID().ToString();
                        }
                        catch { }
                    }
                }
                filePath = Path.GetFullPath(Application.persistentDataPath) + Path.DirectorySeparatorChar + username 
                    + Path.DirectorySeparatorChar + "Ghosts" +
                    Path.DirectorySeparatorChar + levelName;
                break;

            case GhostType.Actor:
                if (Application.isEditor)
                    filePath = Path.GetFullPath(Application.dataPath).Substring(0, Path.GetFullPath(Application.dataPath).LastIndexOf(Path.DirectorySeparatorChar))
                        + Path.DirectorySeparatorChar + "Actors" + Path.DirectorySeparatorChar + levelName;
                else
                    filePath = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "Actors" + Path.DirectorySeparatorChar + levelName;
                break;
        }

        return true;
    }

    /// <summary>
    /// Created on first use by GetUniqueSaveID.
    /// </summary>
    private static System.Random m_rand;

    public static void LoadLevelData(ref GhostSave ghostSave, GhostType ghostType, Action callback, ulong saveId, string forcedPath = "")
    {
        LoadLevelDataCompressed(ref ghostSave, ghostType, saveId, callback);
    }

    public static void LoadLevelDataCompressed(ref GhostSave ghostSave, GhostType ghostType, ulong saveId, Action callback)
    {
        // When the file is missing, empty contents are passed on; the fresh save keeps its default
        // fields and the callback still runs.
        ghostSave = new GhostSave();

        string path = "";
        if (!GetPath(ghostType, ref path))
            return;
        path += Path.DirectorySeparatorChar + saveId.ToString() + ".phant";
        string fileContents = "";

        if (File.Exists(path))
        {
            fileContents = File.ReadAllText(path);
        }

        DeserializeLevelDataCompressed(ghostSave, fileContents, callback);

    }

    /// <summary>
    /// Header fields before '$' are version, saveId, level name, total time and timestep. In each
    /// segment, a is the time, b the position, c the yaw and d the pitch. These are deltas added to
    /// the previous frame, except in the first segment. A missing b, c or d copies the previous
    /// value, and a missing a adds the header timestep. e and j are integers, k is an absolute hit
    /// position, f, h and i set flags, and a missing g means grounded.
    /// </summary>
    private static void DeserializeLevelDataCompressed(GhostSave ghostSave, string data, Action callback)
    {
        if (!string.IsNullOrEmpty(data))
        {
            List<GhostFrame> tmp = new List<GhostFrame>();
            string[] meta = data.Substring(0, data.IndexOf('$')).Split('/');
            data = data.Substring(data.IndexOf('$') + 1);
            string[] splitData = data.Split('|');

            ghostSave.version = int.Parse(meta[0], Culture.NumberFormat);
            ghostSave.saveId = ulong.Parse(meta[1], Culture.NumberFormat);
            ghostSave.levelName = meta[2];
            ghostSave.totalTime = float.Parse(meta[3], Culture.NumberFormat);
            float timestep = float.Parse(meta[4], Culture.NumberFormat);
            string currentData = "";

            for (int d = 0; d < splitData.Length; d++)
            {
                tmp.Add(new GhostFrame());

                if (GetData(splitData[d], 'a', ref currentData))
                {
                    // Version 1 stores time as GetFract digits and version 2 as ten-thousandths;
                    // with any other version the time stays 0.
                    if (ghostSave.version == 1)
                    {
                        tmp[d].time = UndoFracting(currentData);
                        if (d > 0)
                            tmp[d].time += tmp[d - 1].time;
                    }
                    else if (ghostSave.version == 2)
                    {
                        // Example: a333 after a frame at 1.0000 gives 1.0333.
                        if (d > 0)
                            tmp[d].time = tmp[d - 1].time + int.Parse(currentData, Culture.NumberFormat) / 10000f;
                        else
                            tmp[d].time = 0;
                    }
                }
                else
                    tmp[d].time = tmp[d - 1].time + timestep;

                // The recorder's first segment always has a, b, c and d. A first segment lacking
                // any of them would reach tmp[d - 1] with d at 0 and throw.
                if (GetData(splitData[d], 'b', ref currentData))
                {
                    string[] vectorParse = currentData.Split(',');
                    tmp[d].pos = new Vector3(UndoFracting(vectorParse[0]), UndoFracting(vectorParse[1]), UndoFracting(vectorParse[2]));

                    if (d > 0)
                        tmp[d].pos += tmp[d - 1].pos;
                }
                else
                {
                    tmp[d].pos = tmp[d - 1].pos;
                }

                if (GetData(splitData[d], 'c', ref currentData))
                {
                    tmp[d].angle = UndoFracting(currentData);
                    if (d > 0)
                        tmp[d].angle += tmp[d - 1].angle;
                }
                else
                {
                    tmp[d].angle = tmp[d - 1].angle;
                }

                if (GetData(splitData[d], 'd', ref currentData))
                {
                    tmp[d].cameraPitch = UndoFracting(currentData);
                    if (d > 0)
                        tmp[d].cameraPitch += tmp[d - 1].cameraPitch;
                }
                else
                {
                    tmp[d].cameraPitch = tmp[d - 1].cameraPitch;
                }

                if (GetData(splitData[d], 'e', ref currentData))
                {
                    tmp[d].triggerEvent = int.Parse(currentData, Culture.NumberFormat);
                }

                if (GetData(splitData[d], 'f', ref currentData))
                {
                    tmp[d].playShotAnimation = true;
                }

                if (!GetData(splitData[d], 'g', ref currentData))
                {
                    tmp[d].grounded = true;
                }

                if (GetData(splitData[d], 'h', ref currentData))
                {
                    tmp[d].zipLining = true;
                }

                if (GetData(splitData[d], 'i', ref currentData))
                {
                    tmp[d].stomping = true;
                }

                if (GetData(splitData[d], 'j', ref currentData))
                {
                    tmp[d].bulletId = int.Parse(currentData, Culture.NumberFormat);
                }

                if (GetData(splitData[d], 'k', ref currentData))
                {
                    string[] vectorParse = currentData.Split(',');

                    tmp[d].bulletHitPos = new SerializableVector3(UndoFracting(vectorParse[0]), UndoFracting(vectorParse[1]), UndoFracting(vectorParse[2]));
                }

            }

            // Version 2 times are scaled so the last frame equals the header total. With a summed
            // end time of 10.0 and a total of 10.02, a frame at 5.0 moves to 5.01, which spreads
            // the truncation drift over the run.
            if (ghostSave.version == 2)
            {
                float oldTime = ghostSave.totalTime;
                float newTime = tmp[tmp.Count - 1].time;

                for (int t = 0; t < tmp.Count; t++)
                {
                    tmp[t].time = Remap(tmp[t].time, newTime, oldTime);
                }
            }

            ghostSave.frames = tmp.ToArray();
        }
        if (callback != null)
            callback();
    }

    /// <summary>
    /// With both from values at 0 this is value / to1 * to2, a plain scale mapping 0 to 0 and to1
    /// to to2; a to1 of 0 gives infinity or NaN.
    /// </summary>
    private static float Remap(float value, float to1, float to2)
    {
        float from1 = 0;
        float from2 = 0;

        return (value - from1) / (to1 - from1) * (to2 - from1) + from1;
    }

    public static void LoadLevelTotalTimeCompressed(GhostType ghostType, ulong saveId, Action<float> callback)
    {
        // float.MaxValue stands for no saved run, so any finite new time counts as faster in
        // GhostRecorder.SaveCompressed.
        float time = float.MaxValue;
        string path = "";
        if (GetPath(ghostType, ref path))
        {
            path += Path.DirectorySeparatorChar + saveId.ToString() + ".phant";
            if (File.Exists(path))
            {
                string fileContents = File.ReadAllText(path);
                time = ParseLevelTotalTimeCompressed(fileContents);
            }
        }

        if (callback != null)
            callback(time);
    }

    private static float ParseLevelTotalTimeCompressed(string temp)
    {
        if (!string.IsNullOrEmpty(temp))
        {
            // The fourth '/'-separated header field is the total time.
            return float.Parse(temp.Substring(0, temp.IndexOf('$')).Split('/')[3], Culture.NumberFormat);
        }

        return float.MaxValue;
    }

    /// <summary>
    /// Finds the first occurrence of c and collects the characters after it up to the next letter
    /// or the end. For example, "a333b,,05c12" with 'b' gives ",,05". Returns whether the letter is
    /// present; value-less flags give an empty string. Only letters end a value, so digits, '.',
    /// ',' and '-' stay in it.
    /// </summary>
    public static bool GetData(string s, char c, ref string returnString)
    {
        returnString = string.Empty;

        int tmp = s.IndexOf(c);
        if (tmp < 0)
            return false;

        for (int i = tmp + 1; i < s.Length; i++)
        {
            if (char.IsLetter(s[i]))
                return true;

            returnString += s[i];
        }

        return true;
    }

    /// <summary>
    /// Reverses GetFract and VectorToString: empty text means 0, and text containing '.' is parsed
    /// as it is. Bare digits get "0." inserted after any leading '-', so "05" becomes 0.05 and "-5"
    /// becomes -0.5.
    /// </summary>
    public static float UndoFracting(string f)
    {
        if (f == string.Empty)
            return 0;

        f = f.ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (f.Contains("."))
            return float.Parse(f, Culture.NumberFormat);

        f = f.Insert(f[0] == '-' ? 1 : 0, "0.");

        return float.Parse(f, Culture.NumberFormat);
    }
    
    /// <summary>
    /// Builds a decimal ID by joining three parts. The first is the UTC short date with '/' removed
    /// and the two characters starting four from the end cut out; the second is the seconds since
    /// midnight; the third is either preCaculatedRandom or a random number below 99999999.
    /// ulong.Parse throws OverflowException if the joined digits exceed the ulong range, which a
    /// large preCaculatedRandom can cause.
    /// </summary>
    public static ulong GetUniqueSaveID(int preCaculatedRandom = -1)
    {
        if (m_rand == null)
            m_rand = new System.Random();

        // Take the current date e.g. 09/11/2017 and remove the slashes
        string yearMonthDayHour = System.DateTime.UtcNow.ToString("d", Culture.DateTimeFormat).Replace("/", "").ToString(Culture.NumberFormat);

        // Get the seconds today
        ulong seconds = (ulong)(System.DateTime.UtcNow.Second + System.DateTime.UtcNow.Minute * 60 + System.DateTime.UtcNow.Hour * 3600);

        // Join these together and convert to an unsigned long
        ulong id = ulong.Parse(yearMonthDayHour.Remove(yearMonthDayHour.Length - 4, 2).ToString(Culture.NumberFormat) + seconds.ToString(Culture.NumberFormat) +
            (preCaculatedRandom >= 0 ? preCaculatedRandom.ToString(Culture.NumberFormat) : m_rand.Next(99999999).ToString(Culture.NumberFormat)), Culture.NumberFormat);

        // Finally, use System.Random to generate additional bits of information that we can append onto the identifier.
        // any digits adding after the last digit are beyond the scope of second accurracy and are there are only to help eliminate collisions
        return id;
    }


}
