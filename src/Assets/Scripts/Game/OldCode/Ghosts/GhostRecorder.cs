/*
 * Samples the player's feet position, yaw, camera pitch, grounded state and zipline state into a
 * fixed array about 30 times a second while no menu is open. Extra frames are inserted when jump,
 * land, fire, discard or bullet-hit events arrive, each tagged with a trigger code. On the level's
 * win action it appends a final frame and writes the run as a delta-compressed text file. The
 * write happens only if the run is under twice the silver time and faster than the stored personal
 * ghost. The static helpers turn floats into short strings that GhostUtils.UndoFracting reads
 * back, and they also build the save path. Recording is off in boss fights and hell rush, and it
 * stops when the array is nearly full.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class GhostRecorder : MonoBehaviour
{
    private class GhostTriggerSave
    {
        public float time;
        public int triggerEvent;
        public int bulletId;
        public Vector3 bulletHitPos;
    }

    private List<GhostTriggerSave> m_triggers = new List<GhostTriggerSave>();

    /// <summary>
    /// Invariant formatting keeps '.' as the decimal separator, so saved files parse the same on
    /// any locale.
    /// </summary>
    static System.Globalization.CultureInfo Culture = System.Globalization.CultureInfo.InvariantCulture;
    bool m_dontRecord;
    int m_recordingIndex;
    /// <summary>
    /// Array size in frames; at 30 frames per second this holds about 26 minutes of recording.
    /// </summary>
    const int MAXGHOSTFRAMES = 47000;
    /// <summary>
    /// Minimum spacing between regular samples, in seconds. It is also written into the file
    /// header, where the loader adds it for frames that carry no time field.
    /// </summary>
    const float TIMESTEP = 1 / 30f;
    float m_recordingTicker;
    GhostFrame[] m_recordingFrames;
    float m_timeOffset;
    /// <summary>
    /// Set on the first recording LateUpdate, which allocates the array and subscribes the win,
    /// discard and jump handlers.
    /// </summary>
    bool m_init;

    void Start()
    {
        RM.ghostRecorder = this;
        // In these modes LateUpdate returns before its set-up, so no array is allocated and no
        // handlers are attached.
        if (Singleton<Game>.Instance.GetCurrentLevel().isBossFight || LevelRush.IsHellRush())
        {
            m_dontRecord = true;
        }
    }

    void OnDestroy()
    {
        if (m_dontRecord)
            return;

        if (Singleton<Game>.Instance != null)
        {
            Singleton<Game>.Instance.winAction -= SaveLevelData;
        }
        if (RM.mechController != null)
        {
            RM.mechController.discardAction -= RecordDiscardAbility;
        }
    }

    void LateUpdate()
    {
        if (m_dontRecord)
            return;

        // Recording stops a few slots before the end. This leaves room for the frame this call may
        // still add and for the final frame from SaveLevelData, which does not check m_dontRecord.
        if (m_recordingIndex > MAXGHOSTFRAMES - 10)
        {
            m_dontRecord = true;
        }

        // Lazy set-up on the first recorded update, so the game, mech controller and drifter are
        // only touched once recording begins.
        if (!m_init)
        {
            m_recordingFrames = new GhostFrame[MAXGHOSTFRAMES];
            Singleton<Game>.Instance.winAction += SaveLevelData;
            m_init = true;

            RM.mechController.discardAction += RecordDiscardAbility;

            RM.drifter.jumpAction += RecordJumpAbility;
        }

        // Frames are sampled only in these two menu states; time spent in any other state adds no
        // regular samples.
        MainMenu.State state = MainMenu.Instance().GetCurrentState();
        if (state == MainMenu.State.None || state == MainMenu.State.None_NoPause)
        {
            // The ticker is reset to 0 rather than reduced by TIMESTEP, so a sample falls on the
            // first update at or past 1/30 s. At 144 fps that is every fifth update (5 × 0.0069 ≈
            // 0.035 s).
            m_recordingTicker += Time.deltaTime;
            if (m_recordingTicker >= TIMESTEP)
            {
                m_recordingFrames[m_recordingIndex] = new GhostFrame();
                CreateBaseFrame();
            }
        }
    }

    /// <summary>
    /// Fills the frame the caller has already allocated at m_recordingIndex, so any trigger fields
    /// set before this call stay on it. It also resets the sampling ticker and advances the index.
    /// Time is the level timer in seconds minus m_timeOffset.
    /// </summary>
    private void CreateBaseFrame()
    {
        m_recordingTicker = 0;
        m_recordingFrames[m_recordingIndex].time = (Singleton<Game>.Instance.GetCurrentLevelTimerMicroseconds() / 1000000f) - m_timeOffset;
        m_recordingFrames[m_recordingIndex].pos = RM.drifter.GetFeetPosition();
        m_recordingFrames[m_recordingIndex].angle = RM.drifter.m_cameraHolder.eulerAngles.y;
        m_recordingFrames[m_recordingIndex].grounded = RM.drifter.GetIsGrounded();
        m_recordingFrames[m_recordingIndex].cameraPitch = RM.drifter.m_cameraHolder.eulerAngles.x;
        m_recordingFrames[m_recordingIndex].zipLining = RM.drifter._zipline.GetIsActive();
        m_recordingIndex++;
    }

    public void RecordDiscardAbility()
    {
        if (m_dontRecord)
            return;

        m_recordingFrames[m_recordingIndex] = new GhostFrame();
        // Discard events are coded as 1000 plus the ability value; fire uses 10 plus the bullet
        // type, jump 1, land 3 and bullet hit 2000.
        m_recordingFrames[m_recordingIndex].triggerEvent = ((int)RM.mechController.GetLastDiscardAbility() + 1000);
        CreateBaseFrame();
    }

    public void RecordFireAbility(GhostBullet.GhostBulletType bulletType, int bulletId, bool shootAnim = false)
    {
        if (m_dontRecord)
            return;

        m_recordingFrames[m_recordingIndex] = new GhostFrame();
        m_recordingFrames[m_recordingIndex].triggerEvent = ((int)bulletType + 10);
        m_recordingFrames[m_recordingIndex].bulletId = bulletId;
        m_recordingFrames[m_recordingIndex].playShotAnimation = shootAnim;
        CreateBaseFrame();
    }

    public void RecordJumpAbility()
    {
        if (m_dontRecord)
            return;

        m_recordingFrames[m_recordingIndex] = new GhostFrame();
        m_recordingFrames[m_recordingIndex].triggerEvent = 1;
        CreateBaseFrame();
        // CreateBaseFrame has already advanced the index, so index - 1 is the jump frame. It is
        // marked airborne even if the drifter still reports ground contact on this update.
        m_recordingFrames[m_recordingIndex - 1].grounded = false;
    }

    public void RecordLand()
    {
        // Landings are not recorded until at least four frames exist.
        if (m_dontRecord || m_recordingIndex < 4)
            return;

        m_recordingFrames[m_recordingIndex] = new GhostFrame();
        m_recordingFrames[m_recordingIndex].triggerEvent = 3;
        CreateBaseFrame();
        // Forced to grounded, so the land frame reads as on the ground whatever the drifter
        // reports at this moment.
        m_recordingFrames[m_recordingIndex - 1].grounded = true;

    }

    public void RecordBulletHit(int bulletId, Vector3 bulletHitPos)
    {
        if (m_dontRecord)
            return;

        m_recordingFrames[m_recordingIndex] = new GhostFrame();
        m_recordingFrames[m_recordingIndex].triggerEvent = 2000;
        m_recordingFrames[m_recordingIndex].bulletId = bulletId;
        m_recordingFrames[m_recordingIndex].bulletHitPos = bulletHitPos;
        CreateBaseFrame();
    }

    public void SaveLevelData()
    {
        // No ghost is written during a level rush.
        if (LevelRush.IsLevelRush())
            return;

        // This extra frame at the win moment makes the last frame's time the run total that
        // SaveCompressed reads.
        m_recordingFrames[m_recordingIndex] = new GhostFrame();
        CreateBaseFrame();

        SaveCompressed();
    }

    /// <summary>
    /// Joins the components with commas. Components of magnitude 1 or more use format pre and keep
    /// a decimal point; smaller ones use GetFract's point-less digits, which may be empty. Example
    /// with F3 and 3: (2.5, 0, 0.05) gives "2.500,,05". Because the two commas are always present,
    /// the result is never empty.
    /// </summary>
    public static string VectorToString(Vector3 vector, string pre, int preInt)
    {
        return (Mathf.Abs(vector.x) >= 1f ? vector.x.ToString(pre, Culture.NumberFormat) : GetFract(vector.x, preInt))
                + "," +
                (Mathf.Abs(vector.y) >= 1f ? vector.y.ToString(pre, Culture.NumberFormat) : GetFract(vector.y, preInt))
                + "," +
                (Mathf.Abs(vector.z) >= 1f ? vector.z.ToString(pre, Culture.NumberFormat) : GetFract(vector.z, preInt));
    }

    /// <summary>
    /// Encodes a value below 1 in magnitude as only the digits after the decimal point, rounded to
    /// digits places, with trailing zeros dropped and a leading '-' for negatives. UndoFracting
    /// restores it by inserting "0.". Example: 0.05 with 3 digits formats as "0.0500", takes "050"
    /// and trims it to "05"; -0.5 gives "-5". Values below 0.00001 in magnitude, or that round to
    /// zero, give an empty string.
    /// </summary>
    public static string GetFract(float f, int digits)
    {
        if (Mathf.Abs(f) < 0.00001f)
            return string.Empty;

        // Rounding can push a value to 1 or more, for example 0.9996 with 3 digits. Such values
        // are written in full with F3 and a decimal point instead.
        if (Mathf.Abs(CoolTruncate(f, digits)) >= 1f)
            return f.ToString("F3", Culture.NumberFormat);

        bool isNegative = f < 0;
        f = Mathf.Abs(f);

        f = CoolTruncate(f, digits);

        if (f == 0)
            return string.Empty;

        // After taking the absolute value and rounding, the F4 text starts with "0.", so skipping
        // two characters leaves the fractional digits. This only works with digits of 4 or fewer.
        string gotStr = f.ToString("F4", Culture.NumberFormat).Substring(2, digits);

        int skipped = 0;
        for (int i = gotStr.Length - 1; i >= 0 && gotStr[i] == '0'; i--)
        {
            skipped++;
        }

        if (skipped > 0)
            gotStr = gotStr.Substring(0, gotStr.Length - skipped);

        if (isNegative)
            gotStr = gotStr.Insert(0, "-");

        return gotStr;
    }

    /// <summary>
    /// Rounds to the nearest multiple of 10 to the power of minus digits; for example, 0.12345 with
    /// 3 digits gives 0.123.
    /// </summary>
    public static float CoolTruncate(float value, int digits)
    {
        float mult = Mathf.Pow(10f, (float)digits);
        return Mathf.Round(mult * value) / mult;
    }

    public void SaveCompressed()
    {
        SaveCompressed(m_recordingFrames, m_recordingIndex);
    }

    /// <summary>
    /// Needs index of at least 1, since the last written frame's time is taken as the run total. It
    /// returns without saving unless that total is under twice the level's silver time. If a file
    /// already exists at the save path, the stored total of personal ghost 0 for the current level
    /// is read, and the run is written only when that stored time is greater. That callback runs
    /// synchronously inside GhostUtils.LoadLevelTotalTimeCompressed. With no existing file the run
    /// is always written.
    /// </summary>
    public static void SaveCompressed(GhostFrame[] framesToSave, int index, string forcedPath = "", ulong forcedID = 0U, bool saveToTemp = true)
    {
        float totalTime = framesToSave[index - 1].time;

        if (!(totalTime < Singleton<Game>.Instance.GetCurrentLevel().GetTimeSilver() * 2f))
            return;
        
        string path = GetCompressedSavePath(forcedPath, forcedID);
        bool pathPreExists = File.Exists(path);
        bool saveToTempAndInEditor = false;

        //check if the recording is the personal best
        bool replaceCurrentRecording = true;
        if (pathPreExists)
        {
            GhostUtils.LoadLevelTotalTimeCompressed(GhostUtils.GhostType.PersonalGhost, 0, (result) =>
            {
                Debug.LogError(result + "    " + totalTime);
                replaceCurrentRecording = result > totalTime;
                if (replaceCurrentRecording || saveToTempAndInEditor)
                    SaveCompressedInternal(framesToSave, index, forcedPath, forcedID, saveToTemp, replaceCurrentRecording, totalTime, path, pathPreExists);
            });
        }
        else
            SaveCompressedInternal(framesToSave, index, forcedPath, forcedID, saveToTemp, true, totalTime, path, pathPreExists);
    }

    /// <summary>
    /// Builds the text format: a header "version/saveId/levelID/totalTime/timestep$" with version 2
    /// and saveId 0 unless forcedID is given. One '|'-separated segment follows for each frame. The
    /// first segment holds absolute position, yaw and pitch; every later segment holds deltas from
    /// the previous frame under one-letter tags, which GhostUtils.DeserializeLevelDataCompressed
    /// reads back. The file is written only when saveNormal is true.
    /// </summary>
    private static void SaveCompressedInternal(GhostFrame[] framesToSave, int index, string forcedPath, ulong forcedID, bool saveToTemp, bool saveNormal, float totalTime, string path, bool pathPreExists)
    {
        GhostUtils.MakeSureFoldersExist();

        StringBuilder strb = new StringBuilder("2/");
        if (forcedID > 0)
            strb.Append(forcedID.ToString() + "/");
        else
            strb.Append("0/");
        strb.Append(Singleton<Game>.Instance.GetCurrentLevel().levelID + "/");
        strb.Append(totalTime.ToString("F5", Culture.NumberFormat) + "/");
        strb.Append(TIMESTEP.ToString("F5", Culture.NumberFormat) + "$");

        // The first frame's time is set to zero in the caller's array, and the first segment
        // writes a0, so a loaded ghost starts at time 0.
        framesToSave[0].time = 0;

        string temp;

        for (int i = 0; i < index; i++)
        {
            GhostFrame gf = framesToSave[i];

            // Only the a, b, c and d fields are written for the first frame, so on load it has no
            // trigger, is grounded and is not ziplining.
            if (i == 0)
            {
                //saved as from 0
                //if you will add another fracting, it shouldn't be variable, that's the reason of making 0,0,0 a fraction
                //that variable is guaranteed

                strb.Append("a0b" + VectorToString(gf.pos, "F4", 4)
                                                + "c" + gf.angle.ToString("F4", Culture.NumberFormat) + "d" + gf.cameraPitch.ToString("F4", Culture.NumberFormat));
            }
            else
            {
                GhostFrame loadFrame = framesToSave[i - 1];

                //saved as from accumulated time
                strb.Append("|");

                // v is 2, so this condition holds and a time field is written for every frame.
                int v = 2;
                if (v == 2 || (gf.time - loadFrame.time - TIMESTEP) > 0.002f)
                {
                    if (v == 1)
                    {
                        strb.Append("a" + GetFract(gf.time - loadFrame.time, 3));
                    }
                    else if (v == 2)
                    {
                        // The time gap is truncated to ten-thousandths: a 0.03337 s gap becomes
                        // a333 and is read back as 0.0333. The loader later rescales all times so
                        // these small losses do not shift the final frame.
                        int t = (int)((gf.time - loadFrame.time) * 10000f);
                        strb.Append(string.Format("a{0}", t));
                    }
                }
                        
                // Position deltas keep 3 decimals; because VectorToString always returns at least
                // two commas, every segment gets a b field.
                temp = VectorToString(gf.pos - loadFrame.pos, "F3", 3);
                if (temp != string.Empty)
                {
                    strb.Append("b" + temp);
                }

                // Angle and pitch deltas keep 4 decimals and are left out when they round to zero;
                // the loader then copies the previous value.
                temp = GetFract(gf.angle - loadFrame.angle, 4);
                if (temp != string.Empty)
                {
                    strb.Append("c" + temp);
                }

                temp = GetFract(gf.cameraPitch - loadFrame.cameraPitch, 4);
                if (temp != string.Empty)
                {
                    strb.Append("d" + temp);
                }

                // The flags f, g, h and i carry no value, and the loader only checks whether the
                // letter is present. g is written when airborne, so its absence means grounded.
                if (gf.triggerEvent != 0)
                    strb.Append(string.Format("e{0}", gf.triggerEvent));

                if (gf.playShotAnimation)
                    strb.Append('f');

                if (!gf.grounded)
                    strb.Append('g');

                if (gf.zipLining)
                    strb.Append('h');

                if (gf.stomping)
                    strb.Append('i');

                // Bullet id and hit position follow as j and k; k holds absolute world
                // coordinates, not a delta.
                if (gf.bulletId != 0)
                    strb.Append(string.Format("j{0}", gf.bulletId));

                if (gf.bulletHitPos != null && gf.bulletHitPos != Vector3.zero)
                    strb.Append("k" + VectorToString(gf.bulletHitPos, "F3", 3));
            }
        }

        string save = strb.ToString();
        if (saveNormal)
            File.WriteAllText(path, save);
    }

    /// <summary>
    /// Uses the personal ghost folder of the current level, or forcedPath when one is given, and
    /// creates that folder. The file is 0.phant when forcedID is 0; otherwise it is
    /// &lt;forcedID&gt;.phant placed directly under forcedPath.
    /// </summary>
    static private string GetCompressedSavePath(string forcedPath, ulong forcedID)
    {
        string path = "";
        GhostUtils.GetPath(GhostUtils.GhostType.PersonalGhost, ref path);
        if (forcedPath != "")
        {
            path = forcedPath;
        }
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);
        string s = "0";
        if (forcedID <= 0)
            path += Path.DirectorySeparatorChar + s + ".phant";
        else
            path = forcedPath + Path.DirectorySeparatorChar + forcedID.ToString() + ".phant";
        return path;
    }

    /// <summary>
    /// Uses the same naming for a given level's personal ghost, always 0.phant, and creates the
    /// folder if needed.
    /// </summary>
    static public string GetCompressedSavePathForLevel(LevelData level)
    {
        string path = "";
        GhostUtils.GetPath(level.levelID, GhostUtils.GhostType.PersonalGhost, ref path);
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);
        string s = "0";
        path += Path.DirectorySeparatorChar + s + ".phant";
        return path;
    }
}
