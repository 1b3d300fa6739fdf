/*
 * Switches the active scene when a collider enters. The screen fades out to screenFadeColor, the
 * scene changes to data.environmentIndex once the fade reports completion, and the screen fades
 * back in. Any zipline or telefrag in progress is cancelled on entry.
 */
using System.Collections;
using UnityEngine;

public class EnvironmentPortalTrigger : MonoBehaviour
{
    [Header("Environment Portal")]
    public EnvironmentPortal.EnvironmentPortalData data;
    public Color screenFadeColor = Color.white;
    public float screenFadeDurationIn = .5f;
    public float screenFadeDurationOut = .5f;

    private Coroutine _ChangeEnvironmentRoutine;

    private void OnTriggerEnter(Collider other)
    {
        RM.drifter.StopZipline(false, 1f, float.MaxValue, false);
        RM.drifter.CancelTelefrag();

        // A new entry stops any unfinished sequence first, so only one fade-and-switch runs at a
        // time.
        if (_ChangeEnvironmentRoutine != null)
        {
            StopCoroutine(_ChangeEnvironmentRoutine);
        }
        _ChangeEnvironmentRoutine = StartCoroutine(ChangeEnvironmentRoutine());
    }

    private IEnumerator ChangeEnvironmentRoutine()
    {
        bool fadeComplete = false;
        RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeOut, screenFadeColor, screenFadeDurationIn, TorvaBexEasing.EaseType.Linear, () => fadeComplete = true);

        while (!fadeComplete)
        {
            yield return null;
        }

        Singleton<Game>.Instance.SetActiveScene(data.environmentIndex);
        RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeIn, screenFadeColor, screenFadeDurationOut, TorvaBexEasing.EaseType.Linear, null);
    }
}
