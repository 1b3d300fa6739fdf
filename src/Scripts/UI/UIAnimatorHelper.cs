/*
 * Connects an Animator to code. Play fires the PLAY trigger, and animation events call
 * OnAnimationEvent with an index into the action list set by SetAnimationEvents.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIAnimatorHelper : MonoBehaviour
{
    public Animator _animator;
    private List<System.Action> _animationEvents = new List<System.Action>();
    private const string ANIMATOR_TRIGGER = "PLAY";

    private void Start()
    {
        ResetAnimation();
    }

    public void Play()
    {
        Debug.Log("Play!");
        _animator.SetTrigger(ANIMATOR_TRIGGER);
    }

    public void SetAnimationEvents(List<System.Action> animEvents)
    {
        _animationEvents = animEvents;
    }

    public void ResetAnimation()
    {
        _animator.ResetTrigger(ANIMATOR_TRIGGER);
    }

    public void OnAnimationEvent(int index)
    {
        // Indices past the end of the list and null entries are ignored, and a null list from
        // SetAnimationEvents is tolerated.
        if (_animationEvents != null && index < _animationEvents.Count && _animationEvents[index] != null)
        {
            _animationEvents[index]();
        }
    }

    /// <summary>
    /// OnValidate runs in the editor, so the animator reference is re-read from this object on
    /// every validation.
    /// </summary>
    private void OnValidate()
    {
        _animator = GetComponent<Animator>();
    }
}
