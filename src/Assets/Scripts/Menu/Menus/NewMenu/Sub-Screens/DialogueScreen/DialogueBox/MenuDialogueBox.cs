/*
 * Runs one line of dialogue in the dialogue box. ReadDialogueRoutine hands the text to the
 * typewriter player and waits for its text-shown event, letting the advance input or fast-forward
 * skip the typing. It then shows the continue prompt and waits for an advance. Start must have run
 * first, because it subscribes to the completion and per-character events that end the typing loop
 * and play typing sounds. Visibility of the box, the actor name and the continue prompt is driven
 * by animator bools. Passing animate false snaps each one to its end state.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Febucci.UI;
using NaughtyAttributes;
using System.Collections;

public class MenuDialogueBox : MonoBehaviour
{
    public string dialogueBoxID;

    public TextAnimator _textAnimator;
    public NWTextAnimatorPlayer _textAnimatorPlayer;
    public TextMeshProUGUI _dialogueText;
    public TorvaBexLocalizedText _dialogueText_Localized;

    public TextMeshProUGUI _actorNameText;
    public TorvaBexLocalizedText _actorNameText_Localized;
    public Animator _actorNameAnimator;
    const string ACTORNAME_BOOL_VISIBLE = "VISIBLE";
    /// <summary>
    /// Always true here. When set, changing actors replays the name's show animation.
    /// </summary>
    bool _actorNameAnimatesEveryTimeActorChanges = true;

    public Animator dialogueBoxAnimator;

    const string ANIM_BOOL_VISIBLE = "VISIBLE";
    const string ANIM_STATE_HIDDEN = "HIDDEN";
    const string ANIM_STATE_VISIBLE = "VISIBLE";

    const string ANIM_TRIGGER_BOUNCE = "BOUNCE";

    const string CONTINUE_BOOL_VISIBLE = "VISIBLE";
    const string CONTINUE_STATE_HIDDEN = "HIDDEN2";

    public Animator continueButtonAnimator;

    State _currentState;

    private static string commandAuto = "AUTO";
    private static string commandWait = "WAIT";
    private static string commandSpeed = "SPEED";
    private static string commandNoName = "NO NAME";

    float sentenceWait = 0.25f;
    float ellipsesSpeed = .1f;
    float emDashWait = 0.25f;

    List<char> terminatorSymbols = new List<char>() { '.', '?', '!' };

    const float FAST_FORWARD_DIALOGUE_END_DELAY = 0.35f;

    /// <summary>
    /// Set by OnPressContinue, for example from an on-screen button. It is cleared when a line
    /// finishes so the press is not carried into the next line.
    /// </summary>
    bool _pressedContinue;
    bool _isWaiting;

    string _textSoundID = "UI_TYPEWRITER";

    /// <summary>
    /// True from when a line starts until the player advances past it.
    /// </summary>
    public bool IsWaiting
    {
        get
        {
            return _isWaiting;
        }
    }

    /// <summary>
    /// Applied to the typewriter's wait times while a voiceover plays, which halves pauses by
    /// default. It is reset to 1 once typing completes.
    /// </summary>
    public float typewriterWaitMultiplierForVoiceover = .5f;

    private void Start()
    {
        ClearActor();
        SetContinuePrompt(false, false);
        // These subscriptions feed _textTypingCompleted and the per-character sound. Without them
        // ReadDialogueRoutine never leaves its typing loop.
        _textAnimatorPlayer.onTextShowed.AddListener(new UnityEngine.Events.UnityAction(OnTextCompleted));
        _textAnimatorPlayer.onCharacterVisible.AddListener(OnCharacterTyped);
    }

    public enum State
    {
        Hidden = 0,
        Visible = 10
    }

    /// <summary>
    /// The bool drives the animated transition. Passing animate false also plays the end state
    /// directly.
    /// </summary>
    public void SetState(State newState, bool animate = true)
    {
        switch (newState)
        {
            case State.Hidden:
                dialogueBoxAnimator.SetBool(ANIM_BOOL_VISIBLE, false);
                if (!animate) dialogueBoxAnimator.Play(ANIM_STATE_HIDDEN);
                break;
            case State.Visible:
                dialogueBoxAnimator.SetBool(ANIM_BOOL_VISIBLE, true);
                if (!animate) dialogueBoxAnimator.Play(ANIM_STATE_VISIBLE);
                break;
        }
        _currentState = newState;
    }

    bool _textTypingCompleted;
    public void OnTextCompleted()
    {
        _textTypingCompleted = true;
    }

    public void OnCharacterTyped(char x)
    {
        // The typewriter sound is suppressed while a voiceover is active so it does not play over
        // the recorded voice.
        if (!_voiceoverActive) AudioController.Play(_textSoundID);
    }

    /// <summary>
    /// Only swaps the name to the unidentified name. Passing false does not restore the real name.
    /// </summary>
    public void ObscureActorName(bool obscure)
    {
        if (obscure && _currentActor != null && _actorNameText != null)
        {
            _actorNameText_Localized.SetKey(_currentActor.unidentifiedName);
        }
    }

    bool _voiceoverActive;
    public IEnumerator ReadDialogueRoutine(string dialogueText, bool voiceover)
    {
        _voiceoverActive = voiceover;
        _textTypingCompleted = false;
        if (_dialogueText_Localized != null) _dialogueText_Localized.ChangeToLocalizedFont();
        if (voiceover) _textAnimatorPlayer.SetWaitTimeMultiplier(typewriterWaitMultiplierForVoiceover);

        _textAnimatorPlayer.ShowText(dialogueText);
        // Empty text is marked complete at once so the typing loop does not wait for a completion
        // event.
        if (dialogueText.Length <= 0) OnTextCompleted();
        _isWaiting = true;

        // Choice buttons from the previous line are removed before the new line shows.
        MainMenu.Instance()._screenDialogue._stage.ClearChoiceButtons();

        SetState(State.Visible, true);

        // Yields before checking input, so a press in the frame the line started does not skip it.
        // In fast-forward, each skip attempt also waits FAST_FORWARD_DIALOGUE_END_DELAY.
        while (_textTypingCompleted == false)
        {
            yield return null;

            if (Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.DialogueAdvance, GameInput.InputType.Menu) ||
                (MainMenu.Instance()._screenDialogue.FastForwardActive()))
            {
                _textAnimatorPlayer.SkipTypewriter();

                if (MainMenu.Instance()._screenDialogue.FastForwardActive())
                {
                    yield return new WaitForSeconds(FAST_FORWARD_DIALOGUE_END_DELAY);
                }
            }
        }

        // The continue prompt appears only once the whole line is shown.
        SetContinuePrompt(true, true);
        _voiceoverActive = false;
        _textAnimatorPlayer.SetWaitTimeMultiplier(1f);

        // Ends on submit, the dialogue advance action, the on-screen continue press, or active
        // fast-forward.
        while (CheckManualAdvance() == false && !(MainMenu.Instance()._screenDialogue.FastForwardActive()))
        {
            yield return null;
        }

        _pressedContinue = false;
        _isWaiting = false;
        SetContinuePrompt(false, true);
    }

    private bool CheckCommand(string text, string commandCheck, int index)
    {
        // True when commandCheck begins one character after index. The length test keeps Substring
        // in range. For example, with text "[WAIT]", index 0 and "WAIT", the length 6 is greater
        // than 4 and Substring(1, 4) equals "WAIT".
        if (text.Length > index + commandCheck.Length && text.Substring(index + 1, commandCheck.Length) == commandCheck)
        {
            return true;
        }
        return false;
    }

    public bool CheckManualAdvance()
    {
        return Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.UISubmit, GameInput.InputType.Menu) || Singleton<GameInput>.Instance.GetButtonDown(GameInput.GameActions.DialogueAdvance, GameInput.InputType.Menu) || _pressedContinue;
    }

    ActorData _currentActor;
    /// <summary>
    /// Without a name text nothing changes, including _currentActor, which ObscureActorName relies
    /// on. A different actor first snaps the name animator to HIDDEN, so setting the bool replays
    /// the show animation.
    /// </summary>
    public void SetActor(ActorData data)
    {
        if (_actorNameText != null)
        {
            if (_actorNameAnimatesEveryTimeActorChanges && _currentActor != data)
            _actorNameAnimator.Play(ANIM_STATE_HIDDEN);
            _actorNameAnimator.SetBool(ACTORNAME_BOOL_VISIBLE, true);
            _actorNameText_Localized.SetKey(data.displayName);
            _actorNameText.color = data.displayNameColor;
            _currentActor = data;
        }
    }

    public void ClearActor()
    {
        if (_actorNameText != null)
        {
            // Empties the name key and hides the name panel. _currentActor is left unchanged.
            _actorNameText_Localized.SetKey("");
            _actorNameAnimator.SetBool(ACTORNAME_BOOL_VISIBLE, false);
        }
    }

    public void ClearDialogue()
    {
        _dialogueText.text = "";
    }

    public void OnPressContinue()
    {
        _pressedContinue = true;
    }

    /// <summary>
    /// Keeps the prompt's animator state when its object is disabled. An immediate hide plays the
    /// HIDDEN2 state directly.
    /// </summary>
    public void SetContinuePrompt(bool visible, bool animate = true)
    {
        continueButtonAnimator.keepAnimatorControllerStateOnDisable = true;
        if (!animate && !visible)
        {
            continueButtonAnimator.Play(CONTINUE_STATE_HIDDEN);
        }
        continueButtonAnimator.SetBool(CONTINUE_BOOL_VISIBLE, visible);
    }

    /// <summary>
    /// Holds a command type with either a float or a string argument. Each constructor sets the
    /// other argument to 0 or "".
    /// </summary>
    struct CommandInfo
    {
        public TextCommandType commandType;
        public float floatArg;
        public string stringArg;

        public CommandInfo(TextCommandType newCommandType, float newArg)
        {
            commandType = newCommandType;
            floatArg = newArg;
            stringArg = "";
        }

        public CommandInfo(TextCommandType newCommandType, string newArg)
        {
            commandType = newCommandType;
            stringArg = newArg;
            floatArg = 0;
        }
    }

    enum TextCommandType
    {
        WAIT = 0,
        SPEED = 1,
        AUTO = 2
    }
}
