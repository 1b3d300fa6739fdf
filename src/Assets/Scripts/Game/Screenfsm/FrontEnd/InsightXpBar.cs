/*
 * Animated level bar for insight or relationship XP. Init builds a table of cumulative thresholds
 * per level and scales the thresholds, start and target by a gem multiplier, so one Grow call adds
 * one gem unit rather than one XP point. Update eases the bar toward the fraction of the current
 * level, drawn as x scale from 0 to 0.5, while a level-up holds the bar full for one second; Skip
 * jumps straight to the target and stops the animation. UpdateText and SetMarks keep the level
 * number, eye sprite, MAX label and divider marks in step with the current level.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class InsightXpBar : MonoBehaviour
{
   public enum InsightXpBarType
   {
      None,
      Level,
      Relationship = 20
   }
   private InsightXpBarType m_insightXpBarType;

   [SerializeField]
   private int[] m_xpPerLevel = new int[] { 0, 1, 2, 3, 4, 5, 6, 8, 10, 12, 14, 16, 18 };

   public RectTransform barBounds;
   public RectTransform xpBar;
   public RectTransform xpBarGlow;
   public TextMeshProUGUI level;

   public EvilEye_Icon eyeImage;

   public GameObject marks;
   public GameObject marksBG;
   public GameObject marksDividerTemplate;
   public GameObject marksBGDividerTemplate;
   public GameObject max;

   private List<GameObject> m_marksDividers = new List<GameObject>();
   private List<GameObject> m_marksBGDividers = new List<GameObject>();
   private int m_currentDividers = -1;

   public CanvasGroup levelDisplayCanvasGroup;

   //Values
   public Animator animator;
   private int m_currentXPValue = 0;
   private float m_yScale;
   private float m_zScale;
   /// <summary>
   /// Target in gem units; Update checks it when a level-up hold ends.
   /// </summary>
   private float m_eventualTarget = -1f;
   private bool m_active;

   /// <summary>
   /// Gem units per XP point: 2 for Level and 3 for Relationship, set by Init.
   /// </summary>
   private int m_gemMultipler = 1;

   /// <summary>
   /// Seconds left in the level-up hold; while positive the bar reads as full.
   /// </summary>
   private float m_levelUpPauseTime;

   public int GetGemMultipler()
   {
      return m_gemMultipler;
   }
   void Start()
   {
      // Captured so every later scale write keeps the bar's original height and depth.
      m_yScale = xpBar.localScale.y;
      m_zScale = xpBar.localScale.z;
   }

   public void Init(int startXp, InsightXpBarType barType, float target, ActorData relationshipActor = null)
   {
      m_active = true;

      //The XP is per level, the XP amount you have to get for the next level
      if (barType == InsightXpBarType.Relationship)
      {
         // Without relationship data Init returns with m_active already true and keeps the earlier
         // thresholds, multiplier and XP.
         if(relationshipActor.relationshipData == null)
         {
            return;
         }
         m_xpPerLevel = new int[relationshipActor.relationshipData.relationshipXP.Length];
         for (int i = 0; i < relationshipActor.relationshipData.relationshipXP.Length; i++)
         {
            m_xpPerLevel[i] = relationshipActor.relationshipData.relationshipXP[i];
         }

         m_gemMultipler = 3;
      }
      else
      {
         //The player level is TRYS_PERLEVEL multipled by the current index
         m_xpPerLevel = new int[LevelStats.MAX_INSIGHT_LEVEL + 1];
         for (int i = 0; i < m_xpPerLevel.Length; i++)
         {
            m_xpPerLevel[i] = i * LevelStats.TRYS_PERLEVEL;
         }

         m_gemMultipler = 2;
      }

      // All thresholds move to gem units; e.g. if TRYS_PERLEVEL were 3, level 2 would need 6 XP
      // and so 12 gem units.
      for (int i = 0; i < m_xpPerLevel.Length; i++)
      {
         m_xpPerLevel[i] *= m_gemMultipler;
      }

      m_levelUpPauseTime = 0f;
      m_currentXPValue = startXp * m_gemMultipler;

      m_eventualTarget = target * m_gemMultipler;
      xpBar.localScale = new Vector3((GetPercentToNextLevel() * 0.5f), m_yScale, m_zScale);
      xpBarGlow.localScale = new Vector3((GetPercentToNextLevel() * 0.5f), m_yScale, m_zScale);
      UpdateText();

      // The divider count is the gem gap to the next level; divided by the multiplier it is the XP
      // step, and one less gives the inner marks, e.g. a 3 XP step is 6 gems and 6 / 2 - 1 = 2
      // dividers. At the top level 0 / m - 1 = -1 hides the marks.
      SetMarks(GetDividerCountForCurrentLevel() / m_gemMultipler - 1);
      

   }

   // returns number of dividers needed - include +1 for progress bar above max dividers
   private int GetDividerCountForCurrentLevel()
   {
      int level = GetLevel();
      // At or past the last threshold there is no next level, so there are no dividers.
      if (level >= m_xpPerLevel.Length - 1)
      {
         return 0;
      }
      return (m_xpPerLevel[level + 1] - m_xpPerLevel[level]);
   }

   public int GetCurrentXpValue()
   {
      return m_currentXPValue / m_gemMultipler;
   }

   public int GetLevel()
   {
      return GetLevel(m_currentXPValue);
   }

   public int GetLevel(int xpValue)
   {
      // Scans from the top and returns the highest level whose threshold the value meets; the
      // final return is reached only for values below the first threshold.
      for (int i = m_xpPerLevel.Length- 1; i >= 0; i--)
      {
         if(m_xpPerLevel[i] <= xpValue)
         {
            return i;
         }
      }

      return m_xpPerLevel.Length - 1;
   }
   
   public float GetPercentToNextLevel()
   {
      // During the level-up hold the bar reads full even though the XP already belongs to the new
      // level.
      if(m_levelUpPauseTime > 0f)
      {
         return 1f;
      }

      // E.g. thresholds 6 and 12 with 9 gem units give 0.5, drawn as x scale 0.25.
      int level = GetLevel();

      if(level >= m_xpPerLevel.Length - 1)
      {
         return 1f;
      }

      //Percent to next level
      return Mathf.InverseLerp(m_xpPerLevel[level], m_xpPerLevel[level + 1], m_currentXPValue);
   }

   public int XpThisLevel(int level)
   {
      return m_xpPerLevel[level];
   }

   private void Update()
   {
      if(m_active == false)
      {
         return;
      }

      if(m_levelUpPauseTime > 0f)
      {
         m_levelUpPauseTime -= Time.unscaledDeltaTime;
         
         // When the hold ends with more XP to come, the bar snaps to the new level's fraction
         // instead of easing back down from full.
         if(m_levelUpPauseTime <= 0f)
         {
            if(m_currentXPValue < m_eventualTarget)
            {
               xpBar.localScale = new Vector3((GetPercentToNextLevel() * 0.5f), m_yScale, m_zScale);
            }
         }
      }

      UpdateBar();
   }

   public void UpdateBar()
   {
      // The main bar moves 0.6 scale per second, about 0.83 s across the full 0.5; the glow moves
      // 200 per second and so reaches its target within a frame.
      xpBar.localScale = new Vector3(Mathf.MoveTowards(xpBar.localScale.x, (GetPercentToNextLevel() * 0.5f), Time.unscaledDeltaTime * 0.6f), m_yScale, m_zScale);
      xpBarGlow.localScale = new Vector3(Mathf.MoveTowards(xpBarGlow.localScale.x, (GetPercentToNextLevel() * 0.5f), Time.unscaledDeltaTime * 2.0f * 100.0f), m_yScale, m_zScale);
      UpdateText();
   }

   public void UpdateText()
   {
      level.text = GetLevel().ToString();
      // Levels beyond the sprite array reuse its last sprite.
      eyeImage.eyeImage.sprite = eyeImage.eyeSprites[Mathf.Min(GetLevel(), eyeImage.eyeSprites.Length - 1)];
      // At the top level the MAX label replaces the marks.
      if (GetLevel() >= m_xpPerLevel.Length - 1)
      {
         max.SetActive(true);
         marks.SetActive(false);
         marksBG.SetActive(false);
      }
      else
      {
         max.SetActive(false);
         marks.SetActive(true);
         marksBG.SetActive(true);
      }
   }

   //Return true if the bar stil lneeds to display a level (for animation pauses)
   public bool IsPaused()
   {
      return m_levelUpPauseTime > 0f;
   }

   /// <summary>
   /// Skips XP lerp.
   /// </summary>
   /// <param name="targetXp"> Target exp the bar should be at, not the gem count (will be multiplied automatically)</param>
   public void Skip(int targetXp)
   {
      int initialLevel = GetLevel(m_currentXPValue);

      // Clamped to the top threshold, so XP beyond the maximum level is not shown.
      m_currentXPValue = Mathf.Clamp(targetXp * m_gemMultipler, 0, m_xpPerLevel[m_xpPerLevel.Length - 1]);
      xpBar.localScale = new Vector3((GetPercentToNextLevel() * 0.5f), m_yScale, m_zScale);
      xpBarGlow.localScale = new Vector3((GetPercentToNextLevel() * 0.5f), m_yScale, m_zScale);

      // On a level-up the bar is drawn full with the level-up effect instead of at the new level's
      // fraction.
      if (GetLevel(m_currentXPValue) > initialLevel)
      {
         animator.SetTrigger("PLAY");
         AudioController.Play("UI_INSIGHT_LEVELUP");
         xpBar.localScale = new Vector3(0.5f, m_yScale, m_zScale);
         xpBarGlow.localScale = new Vector3(0.5f, m_yScale, m_zScale);
         UpdateText();
         SetMarks((GetDividerCountForCurrentLevel() / m_gemMultipler) -1);
      }
      else
      {
         UpdateBar();
      }

      // Stops Update, so the bar keeps the scale Skip left until Init runs again.
      m_active = false;
   }

   public void Grow()
   {
      // Starts from where the glow already is, so the main bar catches up before each gem.
      xpBar.localScale = xpBarGlow.localScale;
      int initialLevel = GetLevel(m_currentXPValue);

      // Adds one gem unit, not one XP point, capped at the top threshold.
      m_currentXPValue = Mathf.Clamp(m_currentXPValue + 1, 0, m_xpPerLevel[m_xpPerLevel.Length - 1]);

      int endingLevel = GetLevel(m_currentXPValue);
      

      AudioController.Play("UI_INSIGHT_CONSUME");
      if (endingLevel > initialLevel)
      {
         // One-second hold in which GetPercentToNextLevel reports full; Update counts it down.
         m_levelUpPauseTime = 1.0f;
         animator.SetTrigger("PLAY");
         AudioController.Play("UI_INSIGHT_LEVELUP");

         SetMarks((GetDividerCountForCurrentLevel() / m_gemMultipler) - 1);
      }
   }

   public Vector3 GetGlowEdgePosition(float scale = -1)
   {
      // Only y and z of this value survive; x is replaced on the next line.
      Vector3 result = xpBarGlow.localPosition + (Vector3.right * xpBarGlow.sizeDelta.x * xpBarGlow.localScale.x);
      // x is the glow's position plus its width times the fraction times 0.5, matching the bar's
      // 0.5 full scale; a positive scale argument replaces the current fraction.
      result[0] = xpBarGlow.localPosition.x + (xpBarGlow.sizeDelta.x * (scale > 0 ? scale : GetPercentToNextLevel()) * 0.5f);
      return result;
   }
   
   public void SetAlpha(float alpha)
   {
      levelDisplayCanvasGroup.alpha = alpha;
   }
   
   /// <summary>
   /// Coroutine, so it must run through StartCoroutine; calling it directly only creates the
   /// iterator. It starts at the opposite alpha, ramps over 0.5 unscaled seconds and ends exactly
   /// on the target.
   /// </summary>
   public IEnumerator SetVisible(bool visible, bool animate)
   {
      
      float endVisibility = visible ? 1f : 0f;
      
      SetAlpha( 1 - endVisibility);


      if (animate)
      {
         
         float easeTime = 0.5f;
         float timer = 0;
         while (timer <= easeTime)
         {
            levelDisplayCanvasGroup.alpha = Mathf.Lerp(1 - endVisibility, endVisibility, timer / easeTime);
            yield return null;
            timer += 1.0f * Time.unscaledDeltaTime;
         }
      }
      
      SetAlpha(endVisibility);


   }

   public void SetMarks(int dividers)
   {
      if (dividers == m_currentDividers)
      {
         return;
      }

      // create initial dividers
      if (m_marksDividers.Count <= 0)
      {
         m_marksBGDividers.Add(marksBGDividerTemplate);
         m_marksDividers.Add(marksDividerTemplate);
      }

      // set state of main bar
      marks.SetActive(dividers > 0);
      marksBG.SetActive(dividers > 0);
      // Every pooled divider is hidden first, then exactly the requested number are shown again.
      for (int i = 0; i < m_marksDividers.Count; i++)
      {
         m_marksDividers[i].SetActive(false);
         m_marksBGDividers[i].SetActive(false);
      }

      if (dividers <= 0)
      {
         return;
      }

      // create new dividers
      for (int i = 0; i < dividers; i++)
      {
         // The pool grows with copies of the templates under the same parent and is never shrunk.
         if (m_marksDividers.Count <= i)
         {
            GameObject divider = Utils.InstantiateUI(marksDividerTemplate, marksDividerTemplate.name, marksDividerTemplate.transform.parent);
            m_marksDividers.Add(divider);

            GameObject dividerBackground = Utils.InstantiateUI(marksBGDividerTemplate, marksBGDividerTemplate.name, marksBGDividerTemplate.transform.parent);
            m_marksBGDividers.Add(dividerBackground);
         }

         m_marksDividers[i].SetActive(true);
         m_marksBGDividers[i].SetActive(true);
      }
   }
}
