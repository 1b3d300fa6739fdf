/*
 * Holds static references to shared scene objects so any script can reach them without its own
 * lookups. Fields stay null until some code assigns them. Pointer instead finds its UIPointer
 * lazily and caches it. Three input flags each block player input on their own, and GetAcceptInput
 * combines them into one answer.
 */
using UnityEngine;

public static class RM
{
  public static PlayerUI ui;
  public static PlayerOverlayUI overlayUI;
  public static FirstPersonDrifter drifter;
  public static MechController mechController;
  public static Vector3 playerPosition;
  public static Quaternion playerRotation;
  public static Exploder exploder;
  public static AudioManager audioManager;
  public static ScannerEffect scannerEffect;
  public static PlayerUIAlertManager alertManager;
  public static GhostRecorder ghostRecorder;
  private static UIPointer _pointer;
  public static UIPointer Pointer
  {
    get
    {
      // FindObjectOfType returns null when no UIPointer exists, so a null result is cached and
      // every later access searches the scene again.
      if (_pointer != null)
      {
        return _pointer;
      }
      _pointer = Object.FindObjectOfType<UIPointer>();
      return _pointer;
    }
  }
  public static EnvironmentFX environmentFX;
  public static TimeManager time;
  public static EnemyEncounter enemyEncounter;
  public static EnemyManager enemyManager;

  private static bool AcceptInput = true;
  public static bool acceptInput
  {
    get { return AcceptInput; }
    set { AcceptInput = value; }
  }

  private static bool AcceptInputConsole = true;
  public static bool acceptInputConsole
  {
    get { return AcceptInputConsole; }
    set { AcceptInputConsole = value; }
  }

  private static bool AcceptInputPauseMenu = true;
  public static bool acceptInputPauseMenu
  {
    get { return AcceptInputPauseMenu; }
    set { AcceptInputPauseMenu = value; }
  }

  public static bool GetAcceptInput()
  {
    // Input counts as accepted only while all three flags are true, and each starts true, so
    // clearing any one of them blocks it.
    return acceptInput && acceptInputConsole && acceptInputPauseMenu;
  }

  public static BossEncounter bossEncounter;
}
