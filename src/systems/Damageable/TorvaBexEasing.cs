// The game's easing library: easing curves, and timed eases of transforms run as coroutines.
using System;
using System.Collections;
using UnityEngine;

public static class TorvaBexEasing
{
    /// <summary>
    /// GetEasingFunction maps every member here to its method. A value with no case there,
    /// including Linear itself, falls back to Linear.
    /// </summary>
    public enum EaseType
    {
        Linear,
        EaseInQuad,
        EaseOutQuad,
        EaseInOutQuad,
        EaseInCubic,
        EaseOutCubic,
        EaseOutQuint,
        EaseInOutSine,
        EaseOutSine,
        EaseInExpo,
        EaseOutExpo,
        EaseInOutExpo,
        EaseOutCirc,
        EaseOutBounce,
        EaseOutElastic
    }

    /// <summary>
    /// Value is progress, normally 0 to 1. Most curves return start at 0 and end at 1, but the expo
    /// curves only come within 2^-10 of the distance at their far end.
    /// </summary>
    public delegate float EasingFunction(float start, float end, float value);

    /// <summary>
    /// This is the shared host for the "Statically" eases. GetStaticHost creates it lazily and
    /// creates it again if it was destroyed.
    /// </summary>
    private static TorvaBexEaseHelper _staticHost;

    public static float Linear(float start, float end, float value)
    {
        return Mathf.Lerp(start, end, value);
    }

    public static float EaseInQuad(float start, float end, float value)
    {
        return (end - start) * value * value + start;
    }

    public static float EaseOutQuad(float start, float end, float value)
    {
        // For start 0, end 10 and value 0.5: -10 * 0.5 * (0.5 - 2) = 7.5, already past the halfway
        // point.
        return -(end - start) * value * (value - 2f) + start;
    }

    /// <summary>
    /// The first half runs a quadratic ease-in over half the distance and the second half a
    /// quadratic ease-out. For value 0.75: t = 1.5 becomes 0.5, and -d * 0.5 * (0.5 * -1.5 - 1) =
    /// 0.875d.
    /// </summary>
    public static float EaseInOutQuad(float start, float end, float value)
    {
        float t = value * 2f;
        float d = end - start;
        if (t < 1f)
        {
            return d * 0.5f * t * t + start;
        }
        t -= 1f;
        return -d * 0.5f * (t * (t - 2f) - 1f) + start;
    }

    public static float EaseInCubic(float start, float end, float value)
    {
        return (end - start) * value * value * value + start;
    }

    public static float EaseOutCubic(float start, float end, float value)
    {
        // Shifting to value - 1 makes the cubic end at 1 with zero slope. For value 0.5: t = -0.5,
        // and -0.125 + 1 = 0.875 of the distance.
        float t = value - 1f;
        return (end - start) * (t * t * t + 1f) + start;
    }

    public static float EaseOutQuint(float start, float end, float value)
    {
        float t = value - 1f;
        return (end - start) * (t * t * t * t * t + 1f) + start;
    }

    public static float EaseInOutSine(float start, float end, float value)
    {
        // The half cosine wave gives 0 at value 0, 1 at value 1 and exactly 0.5 at value 0.5,
        // where cos(pi/2) = 0.
        return -(end - start) * 0.5f * (Mathf.Cos(Mathf.PI * value) - 1f) + start;
    }

    public static float EaseOutSine(float start, float end, float value)
    {
        return (end - start) * Mathf.Sin(value * Mathf.PI * 0.5f) + start;
    }

    public static float EaseInExpo(float start, float end, float value)
    {
        // At value 0 this still yields 2^-10 ≈ 0.001 of the distance, so the first frame sits
        // slightly past start.
        return (end - start) * Mathf.Pow(2f, 10f * (value - 1f)) + start;
    }

    public static float EaseOutExpo(float start, float end, float value)
    {
        return (end - start) * (-Mathf.Pow(2f, -10f * value) + 1f) + start;
    }

    public static float EaseInOutExpo(float start, float end, float value)
    {
        // Like EaseInOutQuad, each half covers half the distance. At value 0.5 both branches give
        // exactly 0.5d.
        float t = value * 2f;
        float d = end - start;
        if (t < 1f)
        {
            return d * 0.5f * Mathf.Pow(2f, 10f * (t - 1f)) + start;
        }
        t -= 1f;
        return d * 0.5f * (-Mathf.Pow(2f, -10f * t) + 2f) + start;
    }

    public static float EaseOutCirc(float start, float end, float value)
    {
        float t = value - 1f;
        // The Max keeps Sqrt from a negative argument when value lies below 0 and t*t exceeds 1.
        // Such inputs return start instead of NaN.
        return (end - start) * Mathf.Sqrt(Mathf.Max(0f, 1f - t * t)) + start;
    }

    /// <summary>
    /// The curve is four parabolic arcs, split at value 1/2.75 ≈ 0.364, 2/2.75 ≈ 0.727 and 2.5/2.75
    /// ≈ 0.909. 7.5625 is 2.75², so the first arc reaches the full distance exactly at the first
    /// split. At value 1, t = 0.125/2.75, and 7.5625 * t² + 0.984375 = 1.
    /// </summary>
    public static float EaseOutBounce(float start, float end, float value)
    {
        float d = end - start;
        float t = value;
        if (t < 1f / 2.75f)
        {
            return d * (7.5625f * t * t) + start;
        }
        if (t < 2f / 2.75f)
        {
            t -= 1.5f / 2.75f;
            return d * (7.5625f * t * t + 0.75f) + start;
        }
        if (t < 2.5f / 2.75f)
        {
            t -= 2.25f / 2.75f;
            return d * (7.5625f * t * t + 0.9375f) + start;
        }
        t -= 2.625f / 2.75f;
        return d * (7.5625f * t * t + 0.984375f) + start;
    }

    public static float EaseOutElastic(float start, float end, float value)
    {
        // The ends are pinned to start and end exactly. Between them a decaying sine is added
        // around end, so the result overshoots past end. At value s = 0.075 the sine is 0 and the
        // result equals end.
        if (value <= 0f)
        {
            return start;
        }
        if (value >= 1f)
        {
            return end;
        }
        const float period = 0.3f;
        float s = period / 4f;
        return (end - start) * Mathf.Pow(2f, -10f * value) * Mathf.Sin((value - s) * (2f * Mathf.PI) / period) + end;
    }

    /// <summary>
    /// A new EaseType member needs a case here, or it silently eases linearly.
    /// </summary>
    public static EasingFunction GetEasingFunction(EaseType easeType)
    {
        switch (easeType)
        {
            case EaseType.EaseInQuad: return EaseInQuad;
            case EaseType.EaseOutQuad: return EaseOutQuad;
            case EaseType.EaseInOutQuad: return EaseInOutQuad;
            case EaseType.EaseInCubic: return EaseInCubic;
            case EaseType.EaseOutCubic: return EaseOutCubic;
            case EaseType.EaseOutQuint: return EaseOutQuint;
            case EaseType.EaseInOutSine: return EaseInOutSine;
            case EaseType.EaseOutSine: return EaseOutSine;
            case EaseType.EaseInExpo: return EaseInExpo;
            case EaseType.EaseOutExpo: return EaseOutExpo;
            case EaseType.EaseInOutExpo: return EaseInOutExpo;
            case EaseType.EaseOutCirc: return EaseOutCirc;
            case EaseType.EaseOutBounce: return EaseOutBounce;
            case EaseType.EaseOutElastic: return EaseOutElastic;
            default: return Linear;
        }
    }

    public static float Ease(float start, float end, float value, EaseType easeType)
    {
        return GetEasingFunction(easeType)(start, end, value);
    }

    // Eases started on a transform run on a helper behaviour on its object and stop with it;
    // the "Statically" ones run on one helper that lives across scenes.
    private static MonoBehaviour GetHost(Transform target)
    {
        // All eases on one GameObject share the first helper found on it, so they all stop when
        // that object is disabled or destroyed.
        TorvaBexEaseHelper helper = target.GetComponent<TorvaBexEaseHelper>();
        if (helper == null)
        {
            helper = target.gameObject.AddComponent<TorvaBexEaseHelper>();
        }
        return helper;
    }

    private static MonoBehaviour GetStaticHost()
    {
        // Unity's == reports a destroyed host as null, so a host lost some other way is recreated
        // here.
        if (_staticHost == null)
        {
            GameObject go = new GameObject("TorvaBexEasing");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _staticHost = go.AddComponent<TorvaBexEaseHelper>();
        }
        return _staticHost;
    }

    /// <summary>
    /// Progress is timer / duration, eased from 0 toward 1, and the loop stops once the accumulated
    /// scaled deltaTime reaches duration. The final apply(1) lands exactly on the target even
    /// though frame steps overshoot. With duration 0.5 at 60 fps, about 30 frames are eased. A
    /// duration of 0 or less skips the loop and applies 1 on the first step. A timeScale of 0
    /// freezes the ease.
    /// </summary>
    private static IEnumerator EaseRoutine(float duration, EaseType easeType, Action<float> apply, Action onComplete)
    {
        EasingFunction func = GetEasingFunction(easeType);
        for (float timer = 0f; timer < duration; timer += Time.deltaTime)
        {
            apply(func(0f, 1f, timer / duration));
            yield return null;
        }
        apply(1f);
        onComplete?.Invoke();
    }

    private static IEnumerator ScaleRoutine(Transform target, Vector3 from, Vector3 to, float duration, EaseType easeType, Action onComplete)
    {
        // The target check matters for the static host, which keeps running after the target is
        // destroyed. In that case frames do nothing, but onComplete is still called.
        return EaseRoutine(duration, easeType, t =>
        {
            if (target != null)
            {
                // LerpUnclamped lets overshooting curves such as EaseOutElastic push the scale
                // past the target.
                target.localScale = Vector3.LerpUnclamped(from, to, t);
            }
        }, onComplete);
    }

    public static Coroutine EaseLocalScale(this Transform target, Vector3 from, Vector3 to, float duration, EaseType easeType = EaseType.EaseOutQuad, Action onComplete = null)
    {
        // The start scale is set immediately, so the frame before the coroutine's first step
        // already shows from.
        target.localScale = from;
        return GetHost(target).StartCoroutine(ScaleRoutine(target, from, to, duration, easeType, onComplete));
    }

    public static Coroutine EaseLocalScaleTo(this Transform target, Vector3 to, float duration, EaseType easeType = EaseType.EaseOutQuad, Action onComplete = null)
    {
        // The start is captured now, so other changes to the scale during the ease are overwritten
        // every frame.
        return GetHost(target).StartCoroutine(ScaleRoutine(target, target.localScale, to, duration, easeType, onComplete));
    }

    public static Coroutine EaseLocalScaleFrom(this Transform target, Vector3 from, float duration, EaseType easeType = EaseType.EaseOutQuad, Action onComplete = null)
    {
        // The current scale becomes the end point, and the object jumps to from before easing
        // back.
        Vector3 to = target.localScale;
        target.localScale = from;
        return GetHost(target).StartCoroutine(ScaleRoutine(target, from, to, duration, easeType, onComplete));
    }

    public static Coroutine EaseLocalScaleToStatically(Transform target, Vector3 to, float duration, EaseType easeType = EaseType.EaseOutQuad, Action onComplete = null)
    {
        // The static host keeps this ease running when the target's object is deactivated or the
        // scene changes.
        return GetStaticHost().StartCoroutine(ScaleRoutine(target, target.localScale, to, duration, easeType, onComplete));
    }

    public static Coroutine EaseLocalScaleFromStatically(Transform target, Vector3 from, float duration, EaseType easeType = EaseType.EaseOutQuad, Action onComplete = null)
    {
        Vector3 to = target.localScale;
        target.localScale = from;
        return GetStaticHost().StartCoroutine(ScaleRoutine(target, from, to, duration, easeType, onComplete));
    }

    public static Coroutine EasePositionTo(this Transform target, Vector3 to, float duration, EaseType easeType = EaseType.EaseOutQuad, Action onComplete = null)
    {
        Vector3 from = target.position;
        return GetHost(target).StartCoroutine(EaseRoutine(duration, easeType, t =>
        {
            if (target != null)
            {
                target.position = Vector3.LerpUnclamped(from, to, t);
            }
        }, onComplete));
    }

    public static Coroutine EaseAnchoredPositionTo(this RectTransform target, Vector3 to, float duration, EaseType easeType = EaseType.EaseOutQuad, Action onComplete = null)
    {
        // The to argument is a Vector3, and converting it to Vector2 drops its z.
        Vector2 from = target.anchoredPosition;
        Vector2 end = to;
        return GetHost(target).StartCoroutine(EaseRoutine(duration, easeType, t =>
        {
            if (target != null)
            {
                target.anchoredPosition = Vector2.LerpUnclamped(from, end, t);
            }
        }, onComplete));
    }

    public static Coroutine EaseLocalRotationTo(this Transform target, Quaternion to, float duration, EaseType easeType = EaseType.EaseOutQuad, Action onComplete = null)
    {
        Quaternion from = target.localRotation;
        return GetHost(target).StartCoroutine(EaseRoutine(duration, easeType, t =>
        {
            if (target != null)
            {
                // SlerpUnclamped lets overshooting curves rotate past the target rotation.
                target.localRotation = Quaternion.SlerpUnclamped(from, to, t);
            }
        }, onComplete));
    }

    /// <summary>
    /// A Coroutine handle does not tell which host runs it, so both the object's helper and the
    /// static host are asked to stop it. A stopped ease never reaches its final apply(1) or its
    /// onComplete.
    /// </summary>
    public static void StopEase(this Transform target, Coroutine ease)
    {
        if (ease == null)
        {
            return;
        }
        // A null or destroyed target leaves only the static host to try.
        TorvaBexEaseHelper helper = target != null ? target.GetComponent<TorvaBexEaseHelper>() : null;
        if (helper != null)
        {
            helper.StopCoroutine(ease);
        }
        StopEaseStatically(ease);
    }

    public static void StopEaseStatically(Coroutine ease)
    {
        if (ease != null && _staticHost != null)
        {
            _staticHost.StopCoroutine(ease);
        }
    }
}
