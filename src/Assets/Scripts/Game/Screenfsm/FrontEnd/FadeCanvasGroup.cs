/*
 * Shows or hides a CanvasGroup, either at once or by ramping its alpha over 0.66 unscaled seconds
 * in Update.
 */
using UnityEngine;

public class FadeCanvasGroup : MonoBehaviour
{
   public CanvasGroup canvasGroup;
   private float m_endVisibility;
   private float m_startVisiblity;
   private float easeTime = 0.66f;
   private bool m_animating;
   private float m_timer;

   public void SetAlpha(float alpha)
   {
      canvasGroup.alpha = alpha;
   }

   public void Update()
   {

      if (m_animating == true)
      {
         m_timer += Time.unscaledDeltaTime;
         // The ramp starts from the opposite alpha, not the current one, so SetVisible(true, true)
         // first drops alpha to 0 and then rises to 1.
         canvasGroup.alpha = Mathf.Lerp(1 - m_endVisibility, m_endVisibility, m_timer / easeTime);

         if (m_timer >= easeTime)
         {
            m_animating = false;
            canvasGroup.alpha = m_endVisibility;
         }
      }
   }

   public void SetVisible(bool visible, bool animate)
   {
      m_endVisibility = visible ? 1f : 0;
      m_startVisiblity = canvasGroup.alpha;

      m_animating = true;
      m_timer = 0;

      // Without animation the alpha is set at once and Update does nothing.
      if (animate == false)
      {
         m_animating = false;
         SetAlpha(m_endVisibility);
      }
   }
}
