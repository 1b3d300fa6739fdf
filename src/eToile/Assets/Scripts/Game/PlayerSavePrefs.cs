/*
 * Serializable player settings for input, gyro, audio volumes, display and graphics, holding the
 * defaults a new settings object starts from.
 */
using System;

[Serializable]
public class PlayerSavePrefs
{
    public float mouseSensitivity = 1f;
    public bool invertY;
    public float joystickSensitivityX = 2f;
    public float joystickSensitivityY = 1.6f;
    public float joystickCursorSpeed = 1f;
    public float aimAssist = 0.5f;
    public int joystickResponseCurve = 2;
    public float fieldOfView = 78f;

    public float gyroSensitivityX = 2.6f;
    public float gyroSensitivityY = 2f;
    public bool mouseSmoothing;
    public bool gyroEnabled;
    public int gyroAxis = 1;
    public int gyroDetachedAxis = 0;
    public float gyroDetachedSensitivityX = 4f;
    public float gyroDetachedSensitivityY = 4f;
    public int gyroJoyCon = 1;

    /// <summary>
    /// Volumes default to full master, with effects and music at 0.6.
    /// </summary>
    public float volMaster = 1f;
    public float volSFX = 0.6f;
    public float volMusic = 0.6f;

    public int fullscreen;
    public bool vSync = true;
    public bool aa = true;
    public int aa2 = 3;
    public bool ao = true;
    public bool mainCameraAA = true;
    public bool crt = true;
    public bool potato;
    public int frameRateCap = -1;
    /// <summary>
    /// Stores the UnityEngine.ShadowQuality enum as its int value, defaulting to All.
    /// </summary>
    public int shadowQuality = (int)UnityEngine.ShadowQuality.All;

    public int resWidth;
    public int resHeight;

    /// <summary>
    /// Control overrides are kept as a single JSON string.
    /// </summary>
    public string controlOverrideJson;

    public bool lockOnEnabled;
    public bool secretSauce;
}
