// The game's dialogue screen: runs a conversation of an Ink story ("storyID.knot") line by line on
// the dialogue stage, offers its choices, and reports when it ends.
using System;
using System.Collections;
using System.Collections.Generic;
using Ink.Runtime;
using UnityEngine;

public class MenuScreenDialogue : MenuScreen
{
    /// <summary>
    /// The stage that shows lines, actors, choices and overlays. Every step of a conversation goes
    /// through it.
    /// </summary>
    public MenuDialogueStage _stage;

    public Story CurrentStory { get; private set; }
    public bool IsPlayingCutscene { get; private set; }

    /// <summary>
    /// Parsed stories keyed by the ID exactly as passed. Asset matching ignores case, but the cache
    /// does not, so "Intro" and "intro" each parse their own Story.
    /// </summary>
    private readonly Dictionary<string, Story> _stories = new Dictionary<string, Story>();
    /// <summary>
    /// The running conversation's coroutine, kept so that a new PlayDialogue can stop it. It is
    /// null once the conversation ends.
    /// </summary>
    private Coroutine _storyRoutine;
    private Action _onComplete;
    private bool _isPlaying;

    public bool GetIsPlaying()
    {
        return _isPlaying;
    }

    /// <summary>
    /// True only while a conversation plays and the fast-forward button is held in menu input.
    /// </summary>
    public bool FastForwardActive()
    {
        return _isPlaying && Singleton<GameInput>.Instance.GetButton(GameInput.GameActions.DialogueFastForward, GameInput.InputType.Menu);
    }

    /// <summary>
    /// For example, "intro.start" plays story "intro" from knot "start", while "intro" alone plays
    /// from a reset state. An empty ID or unknown story returns false and leaves any running
    /// conversation untouched.
    /// </summary>
    public bool PlayDialogue(string conversationID, Action onComplete)
    {
        if (string.IsNullOrEmpty(conversationID))
        {
            return false;
        }
        int dot = conversationID.IndexOf('.');
        string storyID = dot < 0 ? conversationID : conversationID.Substring(0, dot);
        string path = dot < 0 ? "" : conversationID.Substring(dot + 1);
        Story story = GetStory(storyID);
        if (story == null)
        {
            Debug.LogWarning("No dialogue story found for: " + conversationID);
            return false;
        }
        // Stopping the old routine does not run EndDialogue, so the previous onComplete is
        // replaced below without being called.
        if (_storyRoutine != null)
        {
            StopCoroutine(_storyRoutine);
        }
        if (path != "")
        {
            // Jumping to a path keeps the cached story's other state from earlier plays, such as
            // its variables. ResetState clears all of it.
            story.ChoosePathString(path);
        }
        else
        {
            story.ResetState();
        }
        CurrentStory = story;
        _onComplete = onComplete;
        _isPlaying = true;
        IsPlayingCutscene = false;
        _storyRoutine = StartCoroutine(RunStory(story));
        return true;
    }

    private Story GetStory(string storyID)
    {
        if (_stories.TryGetValue(storyID, out Story cached))
        {
            return cached;
        }
        DialogueData data = Singleton<Game>.Instance.GetDialogueData();
        if (data == null || data.storyAssets == null)
        {
            return null;
        }
        for (int i = 0; i < data.storyAssets.Count; i++)
        {
            if (string.Equals(data.storyAssets[i].ID, storyID, StringComparison.OrdinalIgnoreCase) && data.storyAssets[i].inkJSON != null)
            {
                // A story is parsed on first use only and reused after that.
                Story story = new Story(data.storyAssets[i].inkJSON.text);
                _stories[storyID] = story;
                return story;
            }
        }
        return null;
    }

    private IEnumerator RunStory(Story story)
    {
        _stage.ResetActors();
        while (true)
        {
            while (story.canContinue)
            {
                // Continue advances one line. Its tags are then applied before the line is shown.
                string line = story.Continue().Trim();
                string locKey = "";
                foreach (string tag in story.currentTags)
                {
                    // Tags run in order, each finished before the next. The loc key comes back
                    // through a callback because iterator methods cannot take ref or out
                    // parameters.
                    yield return StartCoroutine(ApplyTag(tag.Trim(), value => locKey = value));
                }
                if (line.Length == 0)
                {
                    // A line that is empty after trimming still has its tags applied but shows
                    // nothing.
                    continue;
                }
                // Shows the line, waits one frame, then waits for as long as the stage reports it
                // is waiting.
                yield return StartCoroutine(_stage.SetDialogue(line, locKey));
                yield return null;
                while (_stage.GetIsWaiting())
                {
                    yield return null;
                }
            }
            // The conversation ends when the story can neither continue nor offer a choice.
            if (story.currentChoices.Count == 0)
            {
                break;
            }
            _stage.SetChoices(story.currentChoices, false);
            // A negative value means no choice has been picked yet.
            while (_stage.GetCurrentChoice() < 0)
            {
                yield return null;
            }
            story.ChooseChoiceIndex(_stage.GetCurrentChoice());
        }
        EndDialogue();
    }

    // Tags: "loc: KEY", "actors: L, L2, R, R2", "emotion: ACTOR, EMOTION", "cutin: ACTOR, EMOTION|off", "gift: ACTOR",
    // "minicg: ID|off", "item: ID|off", "fullscreen: ID|off", "effect: ID|off", "box: ID", "memory: on|off", "cutscene: on|off", "fadein", "fadeout".
    private IEnumerator ApplyTag(string tag, Action<string> setLocKey)
    {
        int colon = tag.IndexOf(':');
        // Tag names ignore case, so "Loc: K" sets the key "K". A missing or empty value counts as
        // on, since only "off" in any case turns something off.
        string name = (colon < 0 ? tag : tag.Substring(0, colon)).Trim().ToLowerInvariant();
        string value = colon < 0 ? "" : tag.Substring(colon + 1).Trim();
        bool on = value.ToLowerInvariant() != "off";
        switch (name)
        {
            case "loc":
                setLocKey(value);
                break;
            case "actors":
                // There are always four slots. "A, B" gives A, B, "", "", and anything past the
                // fourth is ignored. Empty slots are hidden.
                string[] ids = new string[4];
                string[] parts = value.Split(',');
                for (int i = 0; i < 4; i++)
                {
                    ids[i] = i < parts.Length ? parts[i].Trim().ToUpperInvariant() : "";
                }
                yield return StartCoroutine(_stage.SetActors(ids[0], ids[1], ids[2], ids[3], ActorMode(ids[0]), ActorMode(ids[1]), ActorMode(ids[2]), ActorMode(ids[3])));
                break;
            // The guarded case is listed first, so "cutin: off" clears cut-ins. Any other cutin
            // value goes to the emotion branch with the cut-in flag set.
            case "cutin" when !on:
                _stage.ClearCutIns(true);
                break;
            case "emotion":
            case "cutin":
                string[] args = value.Split(',');
                // Takes effect only with exactly two comma-separated parts and an Emotion name
                // matched without regard to case. Anything else is ignored.
                if (args.Length == 2 && Enum.TryParse(args[1].Trim(), true, out Emotion emotion))
                {
                    _stage.SetEmotion(emotion, args[0].Trim().ToUpperInvariant(), name == "cutin");
                }
                break;
            case "minicg":
                // With "off" the panel is hidden whatever the value names. With an unknown ID,
                // nothing happens.
                MiniCGData miniCG = Singleton<Game>.Instance.GetDialogueData().GetMiniCG(value);
                if (!on)
                {
                    yield return StartCoroutine(_stage.HideMiniCG());
                }
                else if (miniCG != null)
                {
                    yield return StartCoroutine(_stage.ShowMiniCG(miniCG));
                }
                break;
            case "item":
                ItemData item = Singleton<Game>.Instance.GetDialogueData().GetItem(value);
                if (!on)
                {
                    yield return StartCoroutine(_stage.HideShownItem());
                }
                else if (item != null)
                {
                    yield return StartCoroutine(_stage.ShowItem(item));
                }
                break;
            case "fullscreen":
                FullscreenImageData image = Singleton<Game>.Instance.GetDialogueData().GetFullscreenImage(value);
                // Hiding is immediate, while showing fades in and is awaited.
                if (!on)
                {
                    _stage.HideFullscreenImage();
                }
                else if (image != null)
                {
                    yield return StartCoroutine(_stage.FadeInFullscreenImage(TorvaBexEasing.EaseType.Linear, image));
                }
                break;
            case "effect":
                DialogueEffectData effect = Singleton<Game>.Instance.GetDialogueData().GetEffect(value);
                if (!on)
                {
                    _stage.HideEffect();
                }
                else if (effect != null)
                {
                    _stage.ShowEffect(effect);
                }
                break;
            case "gift":
                // Actor IDs are upper-cased to match the form used by "actors" and "emotion".
                yield return StartCoroutine(GiveGift(value.ToUpperInvariant()));
                break;
            case "box":
                _stage.SetDialogueBox(value);
                break;
            case "memory":
                _stage.SetMemoryOverlay(on);
                break;
            case "cutscene":
                // Only sets the flag that IsPlayingCutscene reports. It is cleared when the
                // conversation ends or a new one starts.
                IsPlayingCutscene = on;
                break;
            case "fadein":
                yield return StartCoroutine(_stage.FadeInFullscreenBlack(TorvaBexEasing.EaseType.Linear));
                break;
            case "fadeout":
                yield return StartCoroutine(_stage.FadeOutFullscreenBlack(TorvaBexEasing.EaseType.Linear));
                break;
        }
    }

    // A gift given to a character in conversation: one gift waiting spent for one relationship XP, shown on
    // the relationship screen; nothing is given without a gift waiting or once the relationship is maxed.
    private IEnumerator GiveGift(string actorID)
    {
        ActorData actor = Singleton<Game>.Instance.GetDialogueData().GetActor(actorID);
        // Gives nothing if the actor is unknown, no gift is waiting or the relationship is maxed.
        if (actor == null || !GameDataManager.GetGiftAvailable(actorID) || GameDataManager.IsRelationshipMaxed(actorID))
        {
            yield break;
        }
        // The relationship screen is activated, shown and then hidden, with each step awaited, so
        // the conversation waits through both.
        MenuCharacterRelationship screen = MainMenu.Instance()._screenRelationship;
        screen.gameObject.SetActive(true);
        screen.SetActor(actor, false);
        // The gift is spent before the XP is added. The level-up result from the XP change decides
        // how the show step plays.
        GameDataManager.OnGiftSpend(actorID);
        bool levelUp = GameDataManager.ModifyRelationshipXP(actorID, 1);
        yield return StartCoroutine(screen.SetRelationshipVisible(true, true, MenuCharacterRelationship.ScreenMode.Relationship, levelUp));
        yield return StartCoroutine(screen.SetRelationshipVisible(false, true, MenuCharacterRelationship.ScreenMode.Relationship));
    }

    private static MenuScreenDialogueActor.Mode ActorMode(string actorID)
    {
        // An empty actor ID hides the slot; any other ID appears as a listener.
        return actorID == "" ? MenuScreenDialogueActor.Mode.Hidden : MenuScreenDialogueActor.Mode.Listener;
    }

    private void EndDialogue()
    {
        // State is cleared before the callback runs, so a callback that starts another
        // conversation finds nothing to stop.
        _storyRoutine = null;
        _isPlaying = false;
        IsPlayingCutscene = false;
        _stage.ClearChoiceButtons();
        _stage.ClearDialogue(false);
        _stage.ClearFullscreenFades();
        _stage.HideFullscreenImage();
        _stage.HideEffect();
        _stage.ClearCutIns(false);
        _stage.miniCGPanel.HideMiniCG(false);
        _stage.shownItemPanel.HideItem(false);
        _stage.shownObjectCanvasGroup.alpha = 0f;
        // The callback is cleared before it is invoked, so a PlayDialogue called from inside it
        // keeps its own onComplete.
        Action onComplete = _onComplete;
        _onComplete = null;
        onComplete?.Invoke();
    }
}
