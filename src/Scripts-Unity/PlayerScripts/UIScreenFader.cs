// The game's full-screen colour fader on the player HUD: fades a coloured overlay in or out over time.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIScreenFader : MonoBehaviour
{
    public enum FadeType
    {
        FadeIn,
        FadeOut
    }

    public Image fadeImage;

    /// <summary>
    /// The fade in progress, kept so a new FadeScreen call can stop it; reset to null when a fade
    /// ends.
    /// </summary>
    private Coroutine _fadeRoutine;

    // FadeIn clears the screen from the colour; FadeOut covers the screen with it.
    public void FadeScreen(FadeType fadeType, Color color, float duration, TorvaBexEasing.EaseType easeType = TorvaBexEasing.EaseType.Linear, Action onComplete = null)
    {
        if (fadeImage == null)
        {
            fadeImage = GetComponent<Image>();
        }
        // Stopping the old fade keeps two routines from writing the alpha at once; the stopped
        // fade's onComplete is not called.
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }
        // Example: black at alpha 0.8 fades in from 0.8 down to 0, and fades out from 0 up to 0.8.
        float from = fadeType == FadeType.FadeIn ? color.a : 0f;
        float to = fadeType == FadeType.FadeIn ? 0f : color.a;
        // A coroutine cannot start on an inactive object, so in that case, or with no positive
        // duration, the end alpha is set at once and the callback runs right away.
        if (!gameObject.activeInHierarchy || duration <= 0f)
        {
            SetAlpha(color, to);
            onComplete?.Invoke();
            return;
        }
        _fadeRoutine = StartCoroutine(FadeRoutine(color, from, to, duration, easeType, onComplete));
    }

    private IEnumerator FadeRoutine(Color color, float from, float to, float duration, TorvaBexEasing.EaseType easeType, Action onComplete)
    {
        // Unscaled time keeps the fade moving while Time.timeScale is 0; the SetAlpha after the
        // loop lands exactly on the end value.
        for (float timer = 0f; timer < duration; timer += Time.unscaledDeltaTime)
        {
            SetAlpha(color, TorvaBexEasing.Ease(from, to, timer / duration, easeType));
            yield return null;
        }
        SetAlpha(color, to);
        _fadeRoutine = null;
        onComplete?.Invoke();
    }

    private void SetAlpha(Color color, float alpha)
    {
        if (fadeImage != null)
        {
            color.a = alpha;
            fadeImage.color = color;
        }
    }
}
