// The game's clock control (RM.time): moves Time.timeScale to a target, instantly or over a short
// unscaled moment, and holds it at zero while paused or during a brief hit stun.
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    public float changeSpeed = 4f;

    float _targetTimescale = 1f;
    float _currentTimescale = 1f;
    float _stunTimer;
    bool _paused;

    void Awake()
    {
        RM.time = this;
    }

    // Once its scene is unloaded the clock runs normal time, with no pause or stun; as with any Unity object,
    // RM.time still takes the calls made after a scene change (a mission's ending sets the timescale back once
    // the dialogue scene is in).
    void OnDestroy()
    {
        _paused = false;
        _stunTimer = 0f;
        _targetTimescale = _currentTimescale = 1f;
        Apply();
    }

    void Update()
    {
        if (_stunTimer > 0f)
        {
            _stunTimer = Mathf.Max(0f, _stunTimer - Time.unscaledDeltaTime);
        }
        _currentTimescale = Mathf.MoveTowards(_currentTimescale, _targetTimescale, changeSpeed * Time.unscaledDeltaTime);
        Apply();
        GameplayAudioManager.UpdateTime();
    }

    public void SetTargetTimescale(float target, bool instant = false)
    {
        _targetTimescale = target;
        if (instant)
        {
            _currentTimescale = target;
        }
        Apply();
    }

    public void SetPause(bool paused)
    {
        _paused = paused;
        Apply();
    }

    public void DoTimeStun(float duration)
    {
        _stunTimer = Mathf.Max(_stunTimer, duration);
        Apply();
    }

    public float GetCurrentTimeScale()
    {
        return Time.timeScale;
    }

    void Apply()
    {
        Time.timeScale = _paused || _stunTimer > 0f ? 0f : _currentTimescale;
    }
}
