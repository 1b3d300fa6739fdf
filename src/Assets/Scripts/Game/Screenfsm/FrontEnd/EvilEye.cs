/*
 * Plays the insight reward sequence shown after a level. Activate turns the starting and ending XP
 * into levels, starts the gem emission and the XP bar, clears lines left from an earlier run and
 * enters MovingMedal. Each Update, once the bar's displayed level reaches the next unlock's level,
 * a localized copy of the unlockText template is stacked below the earlier ones and slid in from
 * the left, at most one per second unless skipped. A menu button press during the animation jumps
 * gems and bar to the target; once everything is shown, FinishedDelay waits two seconds or a press
 * before Finished, which IsDone reports.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class EvilEye : MonoBehaviour
{
   private enum EvilEyeState
   {
      Waiting,
      MovingMedal,
      RewardingEye,
      FinishedDelay,
      Finished
   }

   /// <summary>
   /// Current step of the sequence; Update compares it by enum order, so the order of the enum
   /// members matters.
   /// </summary>
   private EvilEyeState m_state;
   private float m_stateTime;
   private bool m_stateInit;
   public TextMeshProUGUI unlockedTitle;
   public TextMeshProUGUI unlockText;
   /// <summary>
   /// Index into m_unlocksDescriptions of the next line to spawn; Activate starts it at the count
   /// already earned at the starting level.
   /// </summary>
   private byte m_unlockTextIndex;

   private float m_timeScale = 1.0f;
   public AnimationCurve timeScaleCurve;
   public InsightXpBar xpBar;
   public RectTransform gemsEmissionPoint;
   public InsightXpGems insightGemManager;
   private int m_endingLevel;
   private bool m_wasXPBarPausedLastFrame;

   //NOTE -> TMPro replacement characters make it difficult to do this as one string.
   public struct UnlockPair
   {
      public string description;
      public byte level;
      public byte id;

      public UnlockPair(string d, byte l, byte i)
      {
         description = d;
         level = l;
         id = i;
      }
   }
   private UnlockPair[] m_unlocksDescriptions = new UnlockPair[]
   {
      new UnlockPair("Interface/INSIGHT_REWARD_01", 1, 0),
      new UnlockPair("Interface/INSIGHT_REWARD_02", 2, 1),
      new UnlockPair("Interface/INSIGHT_REWARD_03", 3, 2),
      new UnlockPair("Interface/INSIGHT_REWARD_04", 4, 3),
   };

   private int m_startingLevel;
   private float m_targetXpValue;

   /// <summary>
   /// One spawned unlock line and its slide from a start to an end local position.
   /// </summary>
   public class UnlockText
   {
      public byte id;
      public TextMeshProUGUI text;
      private float m_easeInTime;
      private Vector3 m_startPosition;
      private Vector3 m_endPosition;

      public UnlockText(Vector3 startPos, Vector3 endPos)
      {
         m_easeInTime = 0f;
         m_startPosition = startPos;
         m_endPosition = endPos;
      }

      public void Update()
      {
         // Progress rises by 1.1 per unscaled second and clamps at 1, so the slide takes about
         // 0.91 s even with Time.timeScale at 0.
         m_easeInTime = Mathf.Clamp01(m_easeInTime + Time.unscaledDeltaTime * 1.1f);
         text.transform.localPosition = Vector3.Lerp(m_startPosition, m_endPosition, TorvaBexEasing.Ease(0f, 1f, m_easeInTime, TorvaBexEasing.EaseType.EaseOutCubic));
      }
   }
   private List<UnlockText> m_unlockObjects = new List<UnlockText>();
   private float m_textSpawnTimer;
   private bool m_skip;
   /// <summary>
   /// Exclusive end for m_unlockTextIndex: the count earned at the start plus the number of levels
   /// gained.
   /// </summary>
   private int m_unlockUpToIndex;

   private void SetState(EvilEyeState state)
   {
      this.m_state = state;
      m_stateTime = 0f;
      m_stateInit = false;
   }

   public bool IsDone()
   {
      return m_state == EvilEyeState.Finished;
   }

   public void Activate(int startingXp, int endingXp)
   {
      // Integer division, so partial progress toward the next level is dropped.
      m_startingLevel = startingXp / LevelStats.TRYS_PERLEVEL;
      m_endingLevel = endingXp / LevelStats.TRYS_PERLEVEL;
      m_targetXpValue = endingXp;

      Vector3 distance = new Vector3(gemsEmissionPoint.sizeDelta.x, -gemsEmissionPoint.sizeDelta.y, 0f) * 0.75f;
      insightGemManager.Emit(startingXp, endingXp);

      m_unlockTextIndex = 0;
      m_timeScale = 3.5f;
      // Counts the unlocks already earned at the starting level so only newly reached ones spawn;
      // e.g. starting at level 1 and ending at level 3 gives index 1 and an end of 3, so the level
      // 2 and level 3 lines spawn.
      for (int i = 0; i < m_unlocksDescriptions.Length; i++)
      {
         if (m_unlocksDescriptions[i].level <= m_startingLevel)
         {
            m_unlockTextIndex++;
         }
      }

      m_skip = false;

      unlockText.gameObject.SetActive(false);
      SetState(EvilEyeState.MovingMedal);

      gameObject.SetActive(true);

      unlockedTitle.gameObject.SetActive(false);

      
      // Destroys lines left from an earlier Activate so the stacking offset starts from zero
      // again.
      while (m_unlockObjects.Count > 0)
      {
         Destroy(m_unlockObjects[0].text.gameObject);
         m_unlockObjects.RemoveAt(0);
      }
      m_unlockObjects.Clear();

      m_unlockUpToIndex = (int)m_unlockTextIndex + (m_endingLevel - m_startingLevel);

      // The bar takes plain XP and applies its own gem multiplier.
      xpBar.Init(startingXp, InsightXpBar.InsightXpBarType.Level, endingXp);
   }

   private void Awake()
   {
      unlockedTitle.gameObject.SetActive(false);
      unlockText.gameObject.SetActive(false);
   }
   private void Update()
   {
      // Skipping works only in MovingMedal and RewardingEye, the states between Waiting and
      // FinishedDelay, and only once per Activate.
      if(m_skip == false && m_state > EvilEyeState.Waiting && m_state < EvilEyeState.FinishedDelay)
      {
         if(Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.Jump, GameInput.InputType.Menu) ||
            Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.FireCard, GameInput.InputType.Menu) ||
            Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.UISubmit, GameInput.InputType.Menu) ||
            Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.UICancel, GameInput.InputType.Menu))
         {
            m_skip = true;
            insightGemManager.Skip();
            // Skip takes XP, not gems; it jumps the bar to the target and stops the bar's
            // animation.
            xpBar.Skip((int)m_targetXpValue);
         }
      }


      m_stateTime += Time.unscaledDeltaTime;
      m_textSpawnTimer -= Time.unscaledDeltaTime;

      if(m_state == EvilEyeState.RewardingEye || m_state == EvilEyeState.MovingMedal)
      {
         if(m_unlockTextIndex < m_unlockUpToIndex)
         {
            // Waits until the animating bar shows the unlock's level, so each line appears as the
            // bar levels up.
            if(xpBar.GetLevel() >= m_unlocksDescriptions[m_unlockTextIndex].level)
            {
               unlockedTitle.gameObject.SetActive(true);

               if(m_textSpawnTimer <= 0f)
               {
                  // While skipping, the timer is not reset, so the remaining lines spawn on
                  // consecutive frames; the last table entry still sets one second, which delays
                  // the finish check below.
                  if(m_skip == false || m_unlockTextIndex == (m_unlocksDescriptions.Length - 1))
                  {
                     m_textSpawnTimer = 1f;
                  }
                  //add an instance of the text
                  Vector3 targetPosition = (unlockText.rectTransform.localPosition) - (Vector3.up * unlockText.rectTransform.sizeDelta.y * m_unlockObjects.Count);
                  UnlockText newUnlockText = new UnlockText(targetPosition - (Vector3.right * 150f), targetPosition);
                  newUnlockText.text = Instantiate(unlockText).GetComponent<TextMeshProUGUI>();
                  newUnlockText.text.transform.SetParent(unlockText.transform.parent);
                  newUnlockText.text.rectTransform.localScale = Vector3.one;
                  newUnlockText.text.gameObject.SetActive(true);
                  // The line's first Update replaces this position with one lerped from the left
                  // offset.
                  newUnlockText.text.rectTransform.localPosition = unlockText.rectTransform.localPosition - (Vector3.up * unlockText.rectTransform.sizeDelta.y * m_unlockObjects.Count);
                  TorvaBexLocalizedText locText = newUnlockText.text.gameObject.AddComponent<TorvaBexLocalizedText>();
                  locText.textMeshProUGUI = newUnlockText.text;
                  locText.Init();
                  locText.SetKey(m_unlocksDescriptions[m_unlockTextIndex].description, new TorvaBexReplacementPair("[{0}]", "+"));

                  m_unlockObjects.Add(newUnlockText);
                 
                  m_unlockTextIndex++;
               }
            }
         }
         
         // Finishes only when the bar's XP has reached the target, the last spawn interval has run
         // out and every line up to m_unlockUpToIndex exists.
         if(xpBar.GetCurrentXpValue() >= m_targetXpValue && m_textSpawnTimer <= 0f && m_unlockTextIndex == m_unlockUpToIndex)
         {
            SetState(EvilEyeState.FinishedDelay);
         }
      }

      

      // Lines keep sliding in every state, so ones spawned just before the finish complete their
      // motion.
      for(byte i = 0; i < m_unlockObjects.Count; i++)
      {
         m_unlockObjects[i].Update();
      }
      if(m_state == EvilEyeState.FinishedDelay)
      {
         // Ends after two unscaled seconds or on any of the same four menu buttons.
         if(m_stateTime >= 2f || 
            Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.Jump, GameInput.InputType.Menu) ||
            Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.FireCard, GameInput.InputType.Menu) ||
            Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.UISubmit, GameInput.InputType.Menu) ||
            Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.UICancel, GameInput.InputType.Menu)
         )
         {
            SetState(EvilEyeState.Finished);
         }
      }
   }

   /// <summary>
   /// Ends the sequence at once and removes the title and all spawned lines; the template itself
   /// stays.
   /// </summary>
   public void FadeOut()
   {
      SetState(EvilEyeState.Finished);
      unlockedTitle.gameObject.SetActive(false);
      while (m_unlockObjects.Count > 0)
      {
         Destroy(m_unlockObjects[0].text.gameObject);
         m_unlockObjects.RemoveAt(0);
      }
      m_unlockObjects.Clear();
   }
}
