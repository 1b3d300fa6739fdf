/*
 * Level-info panel that gates the personal ghost and insight hint toggles by the level's insight
 * level. SetLevel reads the level's stats, computes that level, fills the XP bar, and sets both
 * toggles, their labels and the lock overlays. The toggle handlers store the choice in save data
 * and flip the matching ghost playbacks when GhostPlaybackLord.i exists. Update keeps both toggles
 * disabled for boss fights and the hint toggle disabled for sidequests.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InsightInfo : MonoBehaviour
{

   LevelData m_currentLevel = null;

   public InsightXpBar insightXpBar;

   public Toggle insightToggle;
   public Toggle personalGhostToggle;

   public GameObject locked;

   public TextMeshProUGUI insightText;
   public TorvaBexLocalizedText insightText_Localized;

   public TextMeshProUGUI ghostText;
   public TorvaBexLocalizedText ghostText_Localized;

   public GameObject medalTimesLock;
   public GameObject collectibleLock;

   private bool m_active;

   public void ToggleInsight(bool v)
   {
      // Ignored until SetLevel has run, so no save or ghost change happens before a level is
      // shown.
      if (m_currentLevel == null)
      {
         return;
      }
      
      GameDataManager.saveData._seeHints = insightToggle.isOn;
      GameDataManager.SaveGame();

      if (Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Mouse ||
          Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Keyboard)
      {
         EventSystem.current.SetSelectedGameObject(null);
      }

      if (GhostPlaybackLord.i == null)
      {
         return;
      }

      
      // Calls Toggle on each LevelHint playback rather than setting it from isOn.
      for (int a = 0; a < GhostPlaybackLord.i.ghostPlaybacks.Count; a++)
      {

         if (GhostPlaybackLord.i.ghostPlaybacks[a].ghostType == GhostUtils.GhostType.LevelHint)
         {
            GhostPlaybackLord.i.ghostPlaybacks[a].Toggle();
         }
      }
   }
   
   public void TogglePersonalGhost(bool v)
   {
      if (m_currentLevel == null)
      {
         return;
      }
      
      // Clears the UI selection after mouse or keyboard input; other devices keep the selection
      // for navigation.
      if (Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Mouse ||
          Singleton<GameInput>.Instance.GetLastActiveDeviceClass() == GameInput.InputDeviceClass.Keyboard)
      {
         EventSystem.current.SetSelectedGameObject(null);
      }

      GameDataManager.saveData._seeGhosts = personalGhostToggle.isOn;
      GameDataManager.SaveGame();

      if (GhostPlaybackLord.i == null)
      {
         return;
      }

      for (int a = 0; a < GhostPlaybackLord.i.ghostPlaybacks.Count; a++)
      {
         if (GhostPlaybackLord.i.ghostPlaybacks[a].ghostType == GhostUtils.GhostType.PersonalGhost)
         {
            GhostPlaybackLord.i.ghostPlaybacks[a].Toggle();
         }
      }
   }

   LevelData levelData;
   public void SetLevel(LevelData levelData_Input)
   {
      levelData = levelData_Input;
      LevelStats levelStats = Singleton<Game>.Instance.GetGameData().GetLevelStats(levelData.levelID);
      m_currentLevel = levelData;
      m_active = true;

      // E.g. insight XP worth 2.5 levels floors to 2: ghosts unlock, while hints stay locked until
      // level 3.
      int sparkLevel = Mathf.FloorToInt((float)levelStats._insightXp / (float)LevelStats.TRYS_PERLEVEL);
      
      // Start and target are equal, so the bar shows the stored value without animating.
      insightXpBar.Init(levelStats._insightXp, InsightXpBar.InsightXpBarType.Level, levelStats._insightXp);

      personalGhostToggle.interactable = (sparkLevel >= 2) && (!levelData.isBossFight);
      // SetIsOnWithoutNotify changes the checkmark without raising onValueChanged, so restoring
      // the saved state neither saves again nor toggles ghosts.
      personalGhostToggle.SetIsOnWithoutNotify(GameDataManager.saveData._seeGhosts && sparkLevel >= 2 && !levelData.isBossFight);

      insightToggle.SetIsOnWithoutNotify(GameDataManager.saveData._seeHints && sparkLevel >= 3 && !levelData.isBossFight && !levelData.isSidequest);
      insightToggle.interactable = (sparkLevel >= 3) && (!levelData.isBossFight) && (!levelData.isSidequest);

      if (sparkLevel >= 2)
      {
         ghostText_Localized.SetKey("Interface/INSIGHT_GHOST");
      }
      else
      {
         ghostText_Localized.SetKey("Interface/INSIGHT_INSIGHTWO");
      }

      // Boss fights override the ghost label set above, whatever the level.
      if (levelData.isBossFight)
      {
         ghostText_Localized.SetKey("Interface/INSIGHT_LOCKED");
      }

      if (sparkLevel >= 3)
      {
         insightText_Localized.SetKey("Interface/INSIGHT_HINT");
      }
      else
      {
         insightText_Localized.SetKey("Interface/INSIGHT_INSIGHTHREE");
      }
      
      // Boss fights and sidequests set the hint label last, so this key wins over both level-based
      // keys.
      if(levelData.isBossFight || levelData.isSidequest)
         insightText_Localized.SetKey("Interface/INSIGHT_NO_HINT");
      
      // The ghost lock covers levels 0 and 1; the medal time and collectible locks cover only
      // level 0.
      locked.SetActive(sparkLevel < 2);
      medalTimesLock.SetActive(sparkLevel < 1);
      collectibleLock.SetActive(sparkLevel < 1);
   }

   public void Update()
   {
      // Each frame turns the toggles back off when the current level forbids them, matching the
      // rules SetLevel applied.
      if (levelData != null && insightToggle.interactable == true)
      {
         if (levelData.isBossFight || levelData.isSidequest)
         {
            insightToggle.interactable = false;
         }
      }
      
      if (levelData != null)
      {
         if (personalGhostToggle.interactable == true && levelData.isBossFight)
         {
            personalGhostToggle.interactable = false;
         }
      }
      
   }
}
