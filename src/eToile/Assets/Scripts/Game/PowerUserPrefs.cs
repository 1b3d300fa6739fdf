/*
 * Serializable set of advanced display, dialogue and debug toggles, plus an integer seed for level
 * rush level order that defaults to -1.
 */
using System;

[Serializable]
public class PowerUserPrefs
{
    public bool fpsCounter;
    public bool totalTimeCounter;
    public bool dontSwitchCardsOnPickup;
    public bool autoFastForwardDialogue;

    public bool DMG_dontUploadToLeaderboards;
    public bool DMG_saveUnencrypted;
    public bool DMG_useNonEncryptedSave;
    public bool DMG_displaySettings;
    public bool DMG_enableTrainer;

    public int seedForLevelRushLevelOrder_NegativeValuesMeansRandomizeSeed = -1; 
}
