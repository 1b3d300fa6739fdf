/*
 * Runs the on-screen side of an Ink-driven dialogue scene: four portrait slots, the active
 * dialogue box, choice buttons, voiceover, fullscreen images, fades and small overlays. Script
 * lines enter through SetDialogue, which splits off a speaker prefix, localizes the text, strips
 * inline stage tags, arranges the slots through SetCurrentActor and then hands the text to the
 * dialogue box's reading coroutine. Slot lookups go through GetActorIDs, whose fixed order the
 * actor methods index by position. Awake caches the choice panel components and hides the fade
 * groups, and Start then selects the "DEFAULT" box, which every method touching the current
 * dialogue box relies on. Choice selection is not returned but polled through GetCurrentChoice.
 */
using static TorvaBexEasing;
using ClockStone;
using Ink.Runtime;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuDialogueStage : MonoBehaviour
{
    /// <summary>
    /// Upper-cased ID of the speaker named by the last SetDialogue line, stored by SetCurrentActor
    /// even when no actor data matches it.
    /// </summary>
    private string activeActorID = "";
    public MenuScreenDialogue _screenDialogue;

    public GameObject _choiceButtonTemplate;

    public GameObject _choicePanel;

    public MenuDialogueEffects dialogueEffects;

    public CanvasGroup dialogueEffectOverlayCanvasGroup;

    public Image fullscreenImage, fullscreenImageLayer1, fullscreenImageLayer2;

    public CanvasGroup topLevelFadeGroup;

    public CanvasGroup fullscreenImageLayoutGroup;
    public CanvasGroup fullscreenImageFadeLayoutGroup;
    public CanvasGroup fullscreenImageDialogueFadesLayoutGroup;

    public GameObject fullscreenImageOverlayWaves;

    float fullscreenFadeEaseInTime = 0.25f;
    float fullscreenFadeEaseOutTime = 0.25f;

    float fullscreenImageEaseInTime = 0.25f;

    /// <summary>
    /// Alpha the dialogue dimming group gets when a line is shown over a visible fullscreen image.
    /// </summary>
    float fullscreenImageDialogueFadesAlpha = 0.75f;

    /// <summary>
    /// Set true only once FadeInFullscreenImage finishes, and cleared by FadeOutFullscreenBlack and
    /// ClearFullscreenFades; SetDialogue reads it to decide whether to dim the image.
    /// </summary>
    bool fullscreenImageVisible;

    public MenuScreenDialogueStageMiniCG miniCGPanel;

    public MenuScreenDialogueShownItem shownItemPanel;

    public CanvasGroup shownObjectCanvasGroup;

    /// <summary>
    /// Per-actor emote handed to a slot when SetActors fills the stage from stored data; the flag
    /// tells the slot whether the emotion is shown as a cut-in.
    /// </summary>
    public class EmoteActionData
    {
        public Emotion _emotion;
        public bool _isCutin;
    };

    #region Character things
    public MenuScreenDialogueActor _actorLeft;
    public MenuScreenDialogueActor _actorLeft_Alt; //Party member alt character (if exists)
    public MenuScreenDialogueActor _actorRight;
    public MenuScreenDialogueActor _actorRight_Alt;
    public ParticleSystem _offscreenBarkParticlesLeft;
    public ParticleSystem _offscreenBarkParticlesRight;
    public ParticleSystem _offscreenBarkParticlesRightBottom;
    public ParticleSystem _offscreenBarkParticlesLeftBottom;

    private const string SFX_OFFSCREEN_BARK = "EMOTEFX_OFFSCREEN_BARK";
    #endregion

    #region Dialogue Stuff
    /// <summary>
    /// Handle of the dialogue box reading coroutine, kept so the next line can stop the previous
    /// one before starting its own.
    /// </summary>
    Coroutine _readDialogueRoutine;
    #endregion

    #region choice options
    List<MenuButtonDialogueChoice> _choiceButtons = new List<MenuButtonDialogueChoice>();
    #endregion

    #region Intro transition
    /// <summary>
    /// Stays false from SetChoices until Update sees the choice intro animation end; while false
    /// the choice panel is not interactable.
    /// </summary>
    bool introChoiceAnimationFinished = false;
    string introChoiceAnimationName = "DialogueChoicePanelIntroAnim";

    Animator dialogueChoiceAnimatorRef;
    CanvasGroup dialogueChoiceCanvasGroupRef;
    #endregion

    #region Cut in related
    public MenuScreenDialogueCutIn cutInRight;
    public MenuScreenDialogueCutIn  cutInLeft;
    #endregion

    #region Dialogue box related
    /// <summary>
    /// Boxes selectable by their dialogueBoxID through SetDialogueBox; only the chosen one is left
    /// untouched, all others are cleared and hidden.
    /// </summary>
    public MenuDialogueBox[] dialogueBoxes;
    MenuDialogueBox _currentDialogueBox;
    public MenuDialogueBox CurrentDialogueBox { get { return _currentDialogueBox; } }
    #endregion

    #region var
    /// <summary>
    /// Ink index of the picked choice, or -1 while no choice has been made since the last
    /// SetChoices.
    /// </summary>
    int _currentSelectedChoice = -1;
    #endregion

    #region Consts
    /// <summary>
    /// Inline tag that is removed from a line and makes its speaker sort behind the other portrait
    /// on the same side.
    /// </summary>
    public static string commandSortBehind = "[SORT BEHIND]";

    //Offscreen (Character will not show on the screen, may be accompanied by a emote fx)
    public static string commandOffscreen = "<offscreen>";
    public static string commandOffscreenRight = "<offscreen_right>";
    public static string commandOffscreenLeft = "<offscreen_left>";
    public static string commandOffscreenRightBottom = "<offscreen_right_bottom>";
    public static string commandOffscreenLeftBottom = "<offscreen_left_bottom>";


    //Proper nouns: Some proper nouns(Place names, character names, etc.) should show up in a different color. This is done by the preceding and following marks.
    public static string commandProperNounBracketLeft = "<<";
    public static string commandProperNounBracketRight = ">>";
    #endregion

    #region Voiceover
    AudioObject _voiceoverObject;
    #endregion

    #region Coroutine tasks
    /// <summary>
    /// Completion flags for the four slot coroutines started by SetActors; each is raised at the
    /// start and cleared by its own callback.
    /// </summary>
    bool actorARoutineRunning = false;
    bool actorA2RoutineRunning = false;
    bool actorBRoutineRunning = false;
    bool actorB2RoutineRunning = false;

    /// <summary>
    /// Kept so a new fullscreen image or HideFullscreenImage can stop the running pan and zoom.
    /// </summary>
    Coroutine _animateFullscreenImageRoutine;
    #endregion

    public Image memoryOverlay;

    public MenuDialogueDebugDisplay debugDisplay;

    public GameObject stageHolder;

    public GameObject relationshipHolder;

    public CanvasGroup freeTimeHolder;
    public CanvasGroup heavenlyDelightHolder;
    public CanvasGroup holyHolder;

    // Start is called before the first frame update
    void Start()
    {
        // Hides the choice UI and the effect overlay and turns the memory shader flag off; this
        // runs after Awake, so the cached animator and canvas group already exist.
        _choicePanel.SetActive(false);
        _choiceButtonTemplate.gameObject.SetActive(false);

        SetMemoryOverlay(false);

        dialogueEffectOverlayCanvasGroup.alpha = 0.0f;

        dialogueEffectOverlayCanvasGroup.gameObject.SetActive(false);

        // ClearDialogue, SetDialogue, SetChoices and the other box methods dereference the current
        // box, so this selection must find a box before they run.
        SetDialogueBox("DEFAULT");
    }

    private void Awake()
    {
        // Cached because Update polls this animator every frame and SetChoices toggles the canvas
        // group's interactable flag.
        dialogueChoiceAnimatorRef = _choicePanel.GetComponent<Animator>();
        dialogueChoiceCanvasGroupRef = _choicePanel.GetComponent<CanvasGroup>();

        topLevelFadeGroup.alpha = 0.0f;
        shownObjectCanvasGroup.alpha = 0.0f;

        fullscreenImageLayoutGroup.alpha = 0.0f;
        fullscreenImageFadeLayoutGroup.alpha = 0.0f;
        fullscreenImageDialogueFadesLayoutGroup.alpha = 0.0f;

        miniCGPanel.HideMiniCG(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (!introChoiceAnimationFinished)
        {
            // Compares the current state's normalizedTime with its length and unlocks the buttons
            // once it reaches it. The check runs every frame while the flag is false, including
            // before any choices have been shown.
            if (dialogueChoiceAnimatorRef.GetCurrentAnimatorStateInfo(0).normalizedTime >= dialogueChoiceAnimatorRef.GetCurrentAnimatorStateInfo(0).length)
                OnDialogueChoiceIntroAnimationComplete();
        }
    }

    #region Actors

    /// <summary>
    /// Resets all four portrait slots, main and alt on both sides.
    /// </summary>
    public void ResetActors()
    {
        _actorLeft.ResetActor();
        _actorLeft_Alt.ResetActor();

        _actorRight.ResetActor();
        _actorRight_Alt.ResetActor();
    }
    #endregion

    #region Dialogue

    /// <summary>
    /// Empties and hides the current box and stops any voiceover; animate only affects how the box
    /// hides.
    /// </summary>
    public void ClearDialogue(bool animate = true)
    {
        _currentDialogueBox.ClearActor();

        _currentDialogueBox.ClearDialogue();
        _currentDialogueBox.SetState(MenuDialogueBox.State.Hidden, animate);

        ClearVoiceover();
    }

    /// <summary>
    /// Coroutine that shows one script line. The steps run in this order: split off the speaker,
    /// localize, look up voiceover, fill Ink variables, strip the sort and offscreen tags, wait for
    /// SetCurrentActor to arrange the portraits, then start reading. Callers yield on it, but the
    /// text keeps typing in a separate coroutine after this one ends, and the debug panel is
    /// updated last.
    /// </summary>
    public IEnumerator SetDialogue(string dialogueText, string localizationKey)
    {
        ClearVoiceover();

        //check if actor or no actor
        string actor = "";
        string newDialogueText = dialogueText;

        // Dims a visible fullscreen image under any non-empty line; an empty line leaves the
        // dimming as it was.
        if (dialogueText.Length > 0)
            if (fullscreenImageVisible)
                fullscreenImageDialogueFadesLayoutGroup.alpha = fullscreenImageDialogueFadesAlpha;

        // The speaker is everything before the first colon of the raw Ink line. For "ria: Hello
        // there" the actor becomes "ria" (looked up later as "RIA") and the text becomes "Hello
        // there" once a single leading space is dropped. Any colon counts, so a line with no
        // speaker but a colon in its text is split there too; a line with no colon has no actor.
        if (dialogueText.Contains(":"))
        {
            int index = dialogueText.IndexOf(':');

            actor = dialogueText.Substring(0, index);
            newDialogueText = dialogueText.Substring(index + 1);

            //Remove starting white space if any
            if (newDialogueText.Length > 0 && newDialogueText[0] == ' ')
                newDialogueText = newDialogueText.Substring(1, newDialogueText.Length - 1);
        }

        //Translate spreadsheet text
        string localized = "<color=yellow>No</color>";
        // The localized and voiceover strings only feed the debug display; localizedText is what
        // is shown on screen.
        string voiceover = "No";
        bool hasVoiceover = false;
        string voiceoverKey = "";

        // With an empty key the text after the speaker split is shown untranslated and no
        // voiceover is looked up.
        string localizedText = newDialogueText;
        if (localizationKey != "")
        {
            // The words shown come entirely from the "Dialogue/" term in the localization table,
            // so the text in the Ink line only matters for picking the speaker and the debug
            // display.
            localizedText = I2.Loc.LocalizationManager.GetTranslation("Dialogue/" + localizationKey);

            //Dialogue localized text
            if (localizedText == "")
            {
                localized = "<color=red>Failed. " + localizationKey + " not found in Localization Spreadsheet</color>";
            }
            else
            {
                localized = "<color=green>" + localizationKey + "</color>";
            }

            // Reads the same term again, this time from the column named "Voiceover", to get the
            // audio ID.
            voiceoverKey = I2.Loc.LocalizationManager.GetTranslation("Dialogue/" + localizationKey, true, 0, true, false, null, "Voiceover");

            //If voiceover cell is empty, use the actual text localization key for voiceover
            if (voiceoverKey == "!KEY")
            {
                voiceoverKey = localizationKey;   
            }

            //Voiceover key check
            if (voiceoverKey == null || voiceoverKey == "")
            {
                voiceover = "<color=yellow>N/A</color>";
                hasVoiceover = false;
            }
            else
            {
                voiceover = voiceoverKey;
                // Voice plays only when the key names a known AudioController ID; otherwise the
                // debug text shows the failure and the line is read without voice.
                if (!AudioController.IsValidAudioID(voiceoverKey))
                {
                    voiceover = "<color=red>Failed. " + voiceoverKey + " has no matching AudioID</color>";
                }
                else
                {
                    voiceover = "<color=green>" + voiceoverKey + "</color>";
                    hasVoiceover = true;
                }
            }
        }

        //Multiple variables can be put in the format of {(ink variable)} and will get replaced with associated ink variable 
        localizedText = ProcessVariables(localizedText);
        

        bool sortBehind = false;
        // Only the first occurrence of the tag is removed; the search runs after variable
        // substitution.
        if (localizedText.Contains(commandSortBehind))
        {
            sortBehind = true;
            int index = localizedText.IndexOf(commandSortBehind);
            localizedText = localizedText.Remove(index, commandSortBehind.Length);
        }

        // At most one offscreen tag is handled per line: the first one matched in this else-if
        // chain is removed and any others stay in the text. None of the tags is a substring of
        // another, so the chain's order only matters when a line holds several.
        OffscreenType offscreen = OffscreenType.None;
        if (localizedText.Contains(commandOffscreenLeft))
        {
            offscreen = OffscreenType.OffscreenLeft;
            int offscreenCommandIndex = localizedText.IndexOf(commandOffscreenLeft);
            localizedText = localizedText.Remove(offscreenCommandIndex, commandOffscreenLeft.Length);
        }
        else if (localizedText.Contains(commandOffscreenRight))
        {
            offscreen = OffscreenType.OffscreenRight;
            int offscreenCommandIndex = localizedText.IndexOf(commandOffscreenRight);
            localizedText = localizedText.Remove(offscreenCommandIndex, commandOffscreenRight.Length);
        }
        else if (localizedText.Contains(commandOffscreenLeftBottom))
        {
            offscreen = OffscreenType.OffscreenLeftBottom;
            int offscreenCommandIndex = localizedText.IndexOf(commandOffscreenLeftBottom);
            localizedText = localizedText.Remove(offscreenCommandIndex, commandOffscreenLeftBottom.Length);
        }
        else if (localizedText.Contains(commandOffscreenRightBottom))
        {
            offscreen = OffscreenType.OffscreenRightBottom;
            int offscreenCommandIndex = localizedText.IndexOf(commandOffscreenRightBottom);
            localizedText = localizedText.Remove(offscreenCommandIndex, commandOffscreenRightBottom.Length);
        }
        else if (localizedText.Contains(commandOffscreen))
        {
            offscreen = OffscreenType.Offscreen;
            int offscreenCommandIndex = localizedText.IndexOf(commandOffscreen);
            localizedText = localizedText.Remove(offscreenCommandIndex, commandOffscreen.Length);
        }

        // Directional tags mean the speaker is heard from a screen edge and get the bark delay,
        // sound and particles below; the bare tag only takes the portraits out of focus.
        bool useDirectionalOffscreen = offscreen == OffscreenType.OffscreenLeft || offscreen == OffscreenType.OffscreenRight || offscreen == OffscreenType.OffscreenLeftBottom || offscreen == OffscreenType.OffscreenRightBottom;

        if (useDirectionalOffscreen)
        {
            // The box is hidden and its name cleared before the bark, so the previous speaker's
            // line does not stay up during the wait.
            ClearDialogue(true);
            _currentDialogueBox.ClearActor();
        }

        // Waits for the portrait change; for offscreen lines SetCurrentActor only sets every slot
        // to Ignored without placing the speaker in a slot.
        yield return StartCoroutine(SetCurrentActor(actor.ToUpperInvariant(), sortBehind, offscreen));

        if (offscreen != OffscreenType.None)
        {
            if (useDirectionalOffscreen)
            {
                // Counts down 0.4 seconds of frame time and stops early once fast forward is
                // active, so skipping never waits for the bark.
                float delayTime = 0.4f;
                while (delayTime > 0 && !_screenDialogue.FastForwardActive())
                {
                    delayTime -= Time.deltaTime;

                    yield return null;
                }

                AudioController.Play(SFX_OFFSCREEN_BARK);

                // The bare Offscreen value never reaches this switch because
                // useDirectionalOffscreen excludes it, so there is no case for it.
                switch (offscreen)
                {
                    case OffscreenType.OffscreenRight:
                        _offscreenBarkParticlesRight.Play();
                        break;
                    case OffscreenType.OffscreenRightBottom:
                        _offscreenBarkParticlesRightBottom.Play();
                        break;
                    case OffscreenType.OffscreenLeft:
                        _offscreenBarkParticlesLeft.Play();
                        break;
                    case OffscreenType.OffscreenLeftBottom:
                        _offscreenBarkParticlesLeftBottom.Play();
                        break;
                }
            }

            // SetCurrentActor skips the box for offscreen lines, so the speaker's name is set
            // here; GetActor returns null for IDs without data, which SetCurrentActor also checks
            // for.
            _currentDialogueBox.SetActor(Singleton<Game>.Instance.GetDialogueData().GetActor(actor.ToUpperInvariant()));
        }

        //overwrite last dialogue routine
        if (_readDialogueRoutine != null)
            StopCoroutine(_readDialogueRoutine);

        if (hasVoiceover)
        {
            StartVoiceover(voiceoverKey);
        }

        // The previous reader was stopped just above, so two lines never type into the same box.
        // The voice was started first, and the reader is told whether one is playing.
        _readDialogueRoutine = StartCoroutine(_currentDialogueBox.ReadDialogueRoutine(localizedText, hasVoiceover));

        //Convert to multiline before showing dialogue
        string debugText = "Actor: " + actor + "\n" +
                            "Ink Script: " + dialogueText + "\n" +
                            "Loc: " + localized + "\n\n" +
                            "VO: " + voiceover;

        // The debug panel gets the raw actor, the untouched Ink line and the colored localization
        // and voiceover results.
        debugDisplay.SetDebugDisplayText(debugText);
    }

    /// <summary>
    /// Replaces each {name} token with the integer value of the Ink global variable of that name,
    /// read from the story held by MainMenu's dialogue screen. With gold set to 12, "You have
    /// {gold} coins" becomes "You have 12 coins". Names that are not Ink globals leave their token
    /// in place, and text without "{" comes back unchanged without building a regex.
    /// </summary>
    string ProcessVariables(string localizedText)
    {
        if (localizedText.Contains("{"))
        {
            // The lazy match stops at the first closing brace, so "{a} and {b}" yields the two
            // names a and b rather than one name spanning "a} and {b".
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"{(.*?)}");
            System.Text.RegularExpressions.Match match = regex.Match(localizedText);
            if (match != null && match.Success)
            {
                VariablesState vars = MainMenu.Instance()._screenDialogue.CurrentStory.variablesState;
                while (match.Success)
                {
                    string variable = match.Groups[1].Value;
                    if (vars.GlobalVariableExistsWithName(variable))
                    {
                        int value = (int)vars[variable];
                        // Replace swaps every copy of the token, so a name used twice is filled on
                        // its first match and later matches find nothing left to replace.
                        localizedText = localizedText.Replace("{" + variable + "}", value.ToString());
                    }
                     
                    match = match.NextMatch();
                }
            }
        }
        
        return localizedText;
    }
    #endregion

    /// <summary>
    /// Does nothing while fast forward is active, so skipped lines stay silent. Any voice still
    /// playing is stopped before the new one starts, and the returned AudioObject is kept so
    /// ClearVoiceover can stop it.
    /// </summary>
    public void StartVoiceover(string voiceoverKey)
    {
        if (_screenDialogue.FastForwardActive())
            return;

        if (_voiceoverObject != null)
            ClearVoiceover();

        Debug.Log("Playing voiceover key: " + voiceoverKey);
        _voiceoverObject = AudioController.Play(voiceoverKey);
    }

    public void ClearVoiceover()
    {
        if (_voiceoverObject != null)
        {
            // Stops with a 0.2 second fade and drops the reference, so later calls do nothing
            // until a new voice starts.
            _voiceoverObject.Stop(0.2f);
            _voiceoverObject = null;
        }
    }

    /// <summary>
    /// Shows the overlay group at full alpha together with the effect; HideEffect undoes both.
    /// </summary>
    public void ShowEffect(DialogueEffectData effectData)
    {
        dialogueEffects.ShowEffect(effectData);
        dialogueEffectOverlayCanvasGroup.alpha = 1.0f;
        dialogueEffectOverlayCanvasGroup.gameObject.SetActive(true);
    }

    public void HideEffect()
    {
        dialogueEffects.HideEffect();
        dialogueEffectOverlayCanvasGroup.alpha = 0.0f;
        dialogueEffectOverlayCanvasGroup.gameObject.SetActive(false);
    }

    void ClearActiveEffect()
    {
        dialogueEffects.ClearActiveEffect();
    }

    /// <summary>
    /// Fills all four slots at once. Each slot's SetActor coroutine runs in parallel and reports
    /// back through its own callback, and this coroutine yields every frame until all four flags
    /// are cleared, so a slot whose SetActor never calls its callback keeps the caller waiting.
    /// Stored reactions and emotes are matched by actor ID; an ID without an entry gets an empty
    /// reaction and a null emote. forceSortBehind applies to every slot.
    /// </summary>
    public IEnumerator SetActors(string actorIDLeft, string actorIDLeft2, string actorIDRight, string actorIDRight2, MenuScreenDialogueActor.Mode actorLeftMode, MenuScreenDialogueActor.Mode actorLeft2Mode,  MenuScreenDialogueActor.Mode actorRightMode,  MenuScreenDialogueActor.Mode actorRight2Mode, bool forceSortBehind = false, Dictionary<string, string> storedActorReactions = null, Dictionary<string, EmoteActionData> storedActorEmotes = null)
    {
        //Start spinning
        actorARoutineRunning = true;
        // All flags are raised before any slot coroutine starts, because StartCoroutine runs each
        // SetActor up to its first yield and a slot that finishes in that step clears its flag
        // right away.
        actorA2RoutineRunning = true;
        actorBRoutineRunning = true;
        actorB2RoutineRunning = true;

        string reactionA = "";
        string reactionB = "";
        string reactionC = "";
        string reactionD = "";

        if (storedActorReactions != null)
        {
            if (storedActorReactions.ContainsKey(actorIDLeft))
                reactionA = storedActorReactions[actorIDLeft];
            if (storedActorReactions.ContainsKey(actorIDLeft2))
                reactionB = storedActorReactions[actorIDLeft2];
            if (storedActorReactions.ContainsKey(actorIDRight))
                reactionC = storedActorReactions[actorIDRight];
            if (storedActorReactions.ContainsKey(actorIDRight2))
                reactionD = storedActorReactions[actorIDRight2];
        }

        EmoteActionData emoteA = null;
        EmoteActionData emoteB  = null;
        EmoteActionData emoteC  = null;
        EmoteActionData emoteD  = null;

        if (storedActorEmotes != null)
        {
            if (storedActorEmotes.ContainsKey(actorIDLeft))
                emoteA = storedActorEmotes[actorIDLeft];
            if (storedActorEmotes.ContainsKey(actorIDLeft2))
                emoteB = storedActorEmotes[actorIDLeft2];
            if (storedActorEmotes.ContainsKey(actorIDRight))
                emoteC = storedActorEmotes[actorIDRight];
            if (storedActorEmotes.ContainsKey(actorIDRight2))
                emoteD = storedActorEmotes[actorIDRight2];
        }

        // GetActor can return null here, and the slot's SetActor receives it as is.
        ActorData newActor = Singleton<Game>.Instance.GetDialogueData().GetActor(actorIDLeft);
        StartCoroutine(_actorLeft.SetActor(newActor, actorLeftMode, ActorARoutineFinished, forceSortBehind, reactionA, storedActorEmotes != null ? emoteA : null));
        newActor = Singleton<Game>.Instance.GetDialogueData().GetActor(actorIDLeft2);
        StartCoroutine(_actorLeft_Alt.SetActor(newActor, actorLeft2Mode, ActorA2RoutineFinished, forceSortBehind, reactionB, storedActorEmotes != null ? emoteB : null));

        newActor = Singleton<Game>.Instance.GetDialogueData().GetActor(actorIDRight);
        StartCoroutine(_actorRight.SetActor(newActor, actorRightMode, ActorBRoutineFinished, forceSortBehind, reactionC, storedActorEmotes != null ? emoteC : null));
        newActor = Singleton<Game>.Instance.GetDialogueData().GetActor(actorIDRight2);
        StartCoroutine(_actorRight_Alt.SetActor(newActor, actorRight2Mode, ActorB2RoutineFinished, forceSortBehind, reactionD, storedActorEmotes != null ? emoteD : null));

        while (actorARoutineRunning || actorA2RoutineRunning || actorBRoutineRunning || actorB2RoutineRunning)
        {
            yield return null;
        }
    }

    void ActorARoutineFinished()
    {
        actorARoutineRunning = false;
    }

    void ActorA2RoutineFinished()
    {
        actorA2RoutineRunning = false;
    }

    void ActorBRoutineFinished()
    {
        actorBRoutineRunning = false;
    }

    void ActorB2RoutineFinished()
    {
        actorB2RoutineRunning = false;
    }

    public void ClearCutIns(bool animate)
    {
        cutInRight.Clear(animate);
        cutInLeft.Clear(animate);
    }

    /// <summary>
    /// Changes an on-stage actor's expression. For a cut-in, the left panel serves both left slots
    /// and the right panel both right slots, and the panel is given the matching slot. Otherwise
    /// the slot's portrait is swapped for the emotion's sprite, picked to match whether that slot
    /// is flipped. An actorID held by no slot changes nothing.
    /// </summary>
    public void SetEmotion(Emotion newEmotion, string actorID, bool isCutIn)
    {
        ActorData actor = Singleton<Game>.Instance.GetDialogueData().GetActor(actorID);

        if (isCutIn)
        {
            string[] ids = GetActorIDs();
            if (ids[0] == actorID)
            {
                cutInLeft.SetVisible(actor, newEmotion, _actorLeft);
            }
            else if (ids[1] == actorID)
            {
                cutInLeft.SetVisible(actor, newEmotion, _actorLeft_Alt);
            }
            else if (ids[2] == actorID)
            {
                cutInRight.SetVisible(actor, newEmotion, _actorRight);
            }
            else if (ids[3] == actorID)
            {
                cutInRight.SetVisible(actor, newEmotion, _actorRight_Alt);
            }
        }
        else
        {
            string[] ids = GetActorIDs();
            if (ids[0] == actorID)
			{
                _actorLeft.SwapPortrait(actor.GetSpriteForEmotion(newEmotion, _actorLeft.IsFlipped));
			}

            if (ids[1] == actorID)
			{
                _actorLeft_Alt.SwapPortrait(actor.GetSpriteForEmotion(newEmotion, _actorLeft_Alt.IsFlipped));
			}
            else if (ids[2] == actorID)
			{
                _actorRight.SwapPortrait(actor.GetSpriteForEmotion(newEmotion, _actorRight.IsFlipped));
			}
            else if (ids[3] == actorID)
            {
                _actorRight_Alt.SwapPortrait(actor.GetSpriteForEmotion(newEmotion, _actorRight_Alt.IsFlipped));
            }
        }
    }

    /// <summary>
    /// Compares exact strings, so casing must match the IDs the slots report.
    /// </summary>
    public bool IsActorOnStage(string actorID)
    {
        bool actorExists = false;
        string[] ids = GetActorIDs();
        foreach (string id in ids)
        {
            if (id == actorID)
            {
                actorExists = true;
                break;
            }
        }

        return actorExists;
    }

    /// <summary>
    /// reactionID is upper-cased, so "none" or "None" also stops the slot's animation; any other ID
    /// is played on the first slot whose current ID equals actorID, which is compared as given.
    /// </summary>
    public void PlayReaction(string actorID, string reactionID, bool instantly)
    {
        reactionID = reactionID.ToUpperInvariant();

        string[] ids = GetActorIDs();
        if (ids[0] == actorID)
        {
            if (reactionID == "NONE")
            {
                _actorLeft.StopAnimation();
            }
            else _actorLeft.PlayAnimation(reactionID, instantly);
        }
        else if (ids[1] == actorID)
        {
            if (reactionID == "NONE")
            {
                _actorLeft_Alt.StopAnimation();
            }
            else _actorLeft_Alt.PlayAnimation(reactionID, instantly);
        }
        else if (ids[2] == actorID)
        {
            if (reactionID == "NONE")
            {
                _actorRight.StopAnimation();
            }
            else _actorRight.PlayAnimation(reactionID, instantly);
        }
        else if (ids[3] == actorID)
        {
            if (reactionID == "NONE")
            {
                _actorRight_Alt.StopAnimation();
            }
            else _actorRight_Alt.PlayAnimation(reactionID, instantly);
        }
    }

    /// <summary>
    /// Parses the name case-insensitively into the EmoteFX enum; an unknown name is logged as an
    /// error and nothing plays.
    /// </summary>
    void ActorPlayEmoteFX(MenuScreenDialogueActor actor, string emoteFXID)
    {
        if (System.Enum.TryParse(emoteFXID, true, out MenuScreenActorEmoteFX.EmoteFX parsedFX))
        {
            actor.PlayEmoteFX(parsedFX);
        }
        else
            Debug.LogError("EmoteFX: " + emoteFXID + " Does not exist. Did you type it incorrectly?");
    }

    public void PlayEmoteFX(string actorID, string emoteFX)
    {
        string[] ids = GetActorIDs();
        if (ids[0] == actorID)
        {
            ActorPlayEmoteFX(_actorLeft, emoteFX);
        }
        else if (ids[1] == actorID)
        {
            ActorPlayEmoteFX(_actorLeft_Alt, emoteFX);
        }
        else if (ids[2] == actorID)
        {
            ActorPlayEmoteFX(_actorRight, emoteFX);
        }
        else if (ids[3] == actorID)
        {
            ActorPlayEmoteFX(_actorRight_Alt, emoteFX);
        }
    }

    /// <summary>
    /// Clears the slot's lock before SetMode and applies the requested lock only afterward, so the
    /// mode change is made on an unlocked slot whatever its lock was before.
    /// </summary>
    public void SetActorMode(string actorID, bool locked, MenuScreenDialogueActor.Mode mode)
    {
        string[] ids = GetActorIDs();
        if (ids[0] == actorID)
        {
            _actorLeft.SetModeLocked(false);
            _actorLeft.SetMode(mode);
            _actorLeft.SetModeLocked(locked);
        }
        else if (ids[1] == actorID)
        {
            _actorLeft_Alt.SetModeLocked(false);
            _actorLeft_Alt.SetMode(mode);
            _actorLeft_Alt.SetModeLocked(locked);
        }
        else if (ids[2] == actorID)
        {
            _actorRight.SetModeLocked(false);
            _actorRight.SetMode(mode);
            _actorRight.SetModeLocked(locked);
        }
        else if (ids[3] == actorID)
        {
            _actorRight_Alt.SetModeLocked(false);
            _actorRight_Alt.SetMode(mode);
            _actorRight_Alt.SetModeLocked(locked);
        }
    }

    /// <summary>
    /// The order of this array is what the index checks elsewhere rely on: 0 left, 1 left alt, 2
    /// right, 3 right alt. A new array is built on each call.
    /// </summary>
    public string[] GetActorIDs()
    {
        return new string[] { _actorLeft.GetCurrentActorID(), _actorLeft_Alt.GetCurrentActorID(), _actorRight.GetCurrentActorID(), _actorRight_Alt.GetCurrentActorID() };
    }

    public string GetActiveActorID()
    {
        return activeActorID;
    }

    public enum OffscreenType 
    { 
        None, 
        Offscreen, 
        OffscreenRight, 
        OffscreenRightBottom, 
        OffscreenLeft, 
        OffscreenLeftBottom, 
    }

    /// <summary>
    /// Marks the speaker and arranges the slots. For an offscreen line every slot becomes Ignored
    /// and the canvases get the default sorting 2, 1, 2, 1. Otherwise the slot already holding the
    /// actor becomes the speaker, the other three become listeners, and once its SetActor coroutine
    /// finishes the speaker's canvas gets activeLayer and its same-side partner gets 1. An ID
    /// without actor data clears the box's actor and makes every slot a listener.
    /// </summary>
    public IEnumerator SetCurrentActor(string actorID, bool forceSortBehind = false, OffscreenType offscreen = OffscreenType.None)
    {
        activeActorID = actorID;

        // Main slots normally sort at 2 and alt slots at 1. With sort-behind the speaker takes 0,
        // so its partner at 1 draws over it; without it the speaker at 2 draws over the partner.
        int activeLayer = 2;
        if (forceSortBehind)
        {
            activeLayer = 0; // manually forced active character to be sorted behind other characters
        }

        //have to StartCoroutine to make the code work because SetActor is waiting for the animation
        ActorData newActor = Singleton<Game>.Instance.GetDialogueData().GetActor(actorID);
        if (newActor != null)
        {
            if (offscreen != OffscreenType.None)
            {
                _actorLeft.SetMode(MenuScreenDialogueActor.Mode.Ignored);
                _actorLeft_Alt.SetMode(MenuScreenDialogueActor.Mode.Ignored);
                _actorRight.SetMode(MenuScreenDialogueActor.Mode.Ignored);
                _actorRight_Alt.SetMode(MenuScreenDialogueActor.Mode.Ignored);

                _actorLeft.GetComponent<Canvas>().sortingOrder = 2;
                _actorLeft_Alt.GetComponent<Canvas>().sortingOrder = 1;
                _actorRight.GetComponent<Canvas>().sortingOrder = 2;
                _actorRight_Alt.GetComponent<Canvas>().sortingOrder = 1;
            }
            else
            {
                string[] ids = GetActorIDs();
                if (ids[0] == actorID) //if actorleft exists
                {
                    _actorLeft_Alt.SetMode(MenuScreenDialogueActor.Mode.Listener);
                    _actorRight.SetMode(MenuScreenDialogueActor.Mode.Listener);
                    _actorRight_Alt.SetMode(MenuScreenDialogueActor.Mode.Listener);

                    yield return StartCoroutine(_actorLeft.SetActor(newActor, MenuScreenDialogueActor.Mode.Speaker, null, forceSortBehind));

                    _actorLeft_Alt.GetComponent<Canvas>().sortingOrder = 1;
                    _actorLeft.GetComponent<Canvas>().sortingOrder = activeLayer;
                }
                else if (ids[1] == actorID)
                {
                    _actorLeft.SetMode(MenuScreenDialogueActor.Mode.Listener);
                    _actorRight.SetMode(MenuScreenDialogueActor.Mode.Listener);
                    _actorRight_Alt.SetMode(MenuScreenDialogueActor.Mode.Listener);

                    yield return StartCoroutine(_actorLeft_Alt.SetActor(newActor, MenuScreenDialogueActor.Mode.Speaker, null, forceSortBehind));

                    _actorLeft.GetComponent<Canvas>().sortingOrder = 1;
                    _actorLeft_Alt.GetComponent<Canvas>().sortingOrder = activeLayer;
                }
                else if (ids[3] == actorID)
                {
                    _actorLeft.SetMode(MenuScreenDialogueActor.Mode.Listener);
                    _actorLeft_Alt.SetMode(MenuScreenDialogueActor.Mode.Listener);
                    _actorRight.SetMode(MenuScreenDialogueActor.Mode.Listener);

                    yield return StartCoroutine(_actorRight_Alt.SetActor(newActor, MenuScreenDialogueActor.Mode.Speaker, null, forceSortBehind));
                    _actorRight.GetComponent<Canvas>().sortingOrder = 1;
                    _actorRight_Alt.GetComponent<Canvas>().sortingOrder = activeLayer;
                }
                else
                {
                    // This branch covers both the right slot holding the actor and an actor held
                    // by no slot; in the second case the new actor is loaded into the right slot.
                    _actorLeft.SetMode(MenuScreenDialogueActor.Mode.Listener);
                    _actorLeft_Alt.SetMode(MenuScreenDialogueActor.Mode.Listener);
                    _actorRight_Alt.SetMode(MenuScreenDialogueActor.Mode.Listener);

                    yield return StartCoroutine(_actorRight.SetActor(newActor, MenuScreenDialogueActor.Mode.Speaker, null, forceSortBehind));

                    _actorRight_Alt.GetComponent<Canvas>().sortingOrder = 1;
                    _actorRight.GetComponent<Canvas>().sortingOrder = activeLayer;

                }
                // The box name is set only after the portrait transition has finished.
                _currentDialogueBox.SetActor(newActor);
            }
        }
        else
        {
            _currentDialogueBox.ClearActor();

            _actorLeft.SetMode(MenuScreenDialogueActor.Mode.Listener);
            _actorLeft_Alt.SetMode(MenuScreenDialogueActor.Mode.Listener);
            _actorRight.SetMode(MenuScreenDialogueActor.Mode.Listener);
            _actorRight_Alt.SetMode(MenuScreenDialogueActor.Mode.Listener);

            _actorLeft.GetComponent<Canvas>().sortingOrder = 2;
            _actorLeft_Alt.GetComponent<Canvas>().sortingOrder = 1;
            _actorRight.GetComponent<Canvas>().sortingOrder = 2;
            _actorRight_Alt.GetComponent<Canvas>().sortingOrder = 1;
        }
    }

    /// <summary>
    /// Returns whether commandCheck starts one character after index. The length check needs text
    /// to run past index + commandCheck.Length: for "a&lt;x&gt;" with index 0 and command
    /// "&lt;x&gt;", 4 &gt; 3 holds and Substring(1, 3) equals "&lt;x&gt;".
    /// </summary>
    bool CheckCommand(string text, string commandCheck, int index)
    {
        if (text.Length > index + commandCheck.Length)
        {
            if (text.Substring(index + 1, commandCheck.Length) == commandCheck)
            {
                return true;
            }
        }
        return false;
    }

    public void OnPressButtonContinue()
    {
        _currentDialogueBox.OnPressContinue();
    }

    /// <summary>
    /// Fades the top black cover from 0 to 1. A positive overrideFadeTime replaces the default 0.25
    /// seconds; zero or negative keeps the default. The timer advances after each wait, so the
    /// first frame is drawn at alpha 0, and the cover is set to exactly 1 when the loop ends.
    /// </summary>
    public IEnumerator FadeInFullscreenBlack(EaseType easeType, float overrideFadeTime = 0.0f)
    {
        float easeInTime = fullscreenFadeEaseInTime;
        if (overrideFadeTime > 0.0f)
        {
            easeInTime = overrideFadeTime;
        }

        topLevelFadeGroup.alpha = 0.0f;
        var easeFunc = TorvaBexEasing.GetEasingFunction(easeType);
        float timer = 0.0f;
        WaitForEndOfFrame frameWait = new WaitForEndOfFrame();
        while (timer < easeInTime)
        {
            topLevelFadeGroup.alpha = easeFunc(0.0f, 1.0f, timer / easeInTime);
            yield return frameWait;
            timer += Time.deltaTime;
        }

        topLevelFadeGroup.alpha = 1.0f;
    }

    public void ShowFullscreenBlack()
    {
        topLevelFadeGroup.alpha = 1.0f;
    }

    /// <summary>
    /// The image groups are hidden at once under the full cover, then the cover fades out over
    /// fullscreenFadeEaseOutTime, with no override. At the end the image is marked not visible, so
    /// later lines stop dimming it.
    /// </summary>
    public IEnumerator FadeOutFullscreenBlack(EaseType easeType)
    {
        topLevelFadeGroup.alpha = 1.0f;
        fullscreenImageLayoutGroup.alpha = 0.0f;
        fullscreenImageFadeLayoutGroup.alpha = 0.0f;
        fullscreenImageDialogueFadesLayoutGroup.alpha = 0.0f;

        var easeFunc = TorvaBexEasing.GetEasingFunction(easeType);
        float timer = 0.0f;
        WaitForEndOfFrame frameWait = new WaitForEndOfFrame();
        while (timer < fullscreenFadeEaseOutTime)
        {
            topLevelFadeGroup.alpha = easeFunc(1.0f, 0.0f, timer / fullscreenFadeEaseOutTime);
            yield return frameWait;
            timer += Time.deltaTime;
        }

        topLevelFadeGroup.alpha = 0.0f;
        fullscreenImageVisible = false;
    }

    public void ClearFullscreenFades()
    {
        topLevelFadeGroup.alpha = 0.0f;
        fullscreenImageFadeLayoutGroup.alpha = 0.0f;
        fullscreenImageDialogueFadesLayoutGroup.alpha = 0.0f;
        fullscreenImageVisible = false;
    }

    /// <summary>
    /// Shows the black fade layer while clearing the top cover and hiding the image, giving a plain
    /// black screen with no transition.
    /// </summary>
    public void SwitchToBlackScreen()
    {
        topLevelFadeGroup.alpha = 0.0f;
        fullscreenImageLayoutGroup.alpha = 0.0f;
        fullscreenImageFadeLayoutGroup.alpha = 1.0f;
    }

    /// <summary>
    /// Puts the black cover, image and black fade layers at full alpha, starts the layer animation,
    /// then fades the cover from 1 to 0 to reveal the image. The duration adds the image's
    /// fadeTimeOverride to the 0.25 second base, so an override of 0.5 gives 0.75 seconds. Any
    /// earlier image animation is stopped first, so only one routine drives the layers.
    /// </summary>
    public IEnumerator FadeInFullscreenImage(EaseType easeType, FullscreenImageData imageData)
    {
        topLevelFadeGroup.alpha = 1.0f;
        fullscreenImageLayoutGroup.alpha = 1.0f;
        fullscreenImageFadeLayoutGroup.alpha = 1.0f;

        if (_animateFullscreenImageRoutine != null)
        {
            StopCoroutine(_animateFullscreenImageRoutine);
        }

        _animateFullscreenImageRoutine = StartCoroutine(AnimateFullscreenImage(imageData));

        float maxTime = fullscreenImageEaseInTime + imageData.fadeTimeOverride;
        var easeFunc = TorvaBexEasing.GetEasingFunction(easeType);
        float timer = 0.0f;
        WaitForEndOfFrame frameWait = new WaitForEndOfFrame();
        while (timer < maxTime)
        {
            topLevelFadeGroup.alpha = easeFunc(1.0f, 0.0f, timer / maxTime);
            yield return frameWait;
            timer += Time.deltaTime;
        }

        // Set only after the reveal, so lines shown during the fade are not dimmed.
        fullscreenImageVisible = true;
        fullscreenImageLayoutGroup.alpha = 1.0f;
    }

    /// <summary>
    /// Moves and scales the three layers from start to end values over animationTime seconds, with
    /// t = timer / animationTime. The loop's last t can fall short of 1, so a final pass at exactly
    /// 1 puts each layer on its end values.
    /// </summary>
    IEnumerator AnimateFullscreenImage(FullscreenImageData imageData)
    {
        SetFullscreenImageOverlay(imageData);

        for (float timer = 0; timer <= imageData.animationTime; timer += 1 * Time.deltaTime)
        {
            UpdateFullscreenImageLayer(fullscreenImage, imageData.layerBG, timer / imageData.animationTime);
            UpdateFullscreenImageLayer(fullscreenImageLayer1, imageData.layer1, timer / imageData.animationTime);
            UpdateFullscreenImageLayer(fullscreenImageLayer2, imageData.layer2, timer / imageData.animationTime);

            yield return null;
        }

        //Finish
        UpdateFullscreenImageLayer(fullscreenImage, imageData.layerBG, 1f);
        UpdateFullscreenImageLayer(fullscreenImageLayer1, imageData.layer1, 1f);
        UpdateFullscreenImageLayer(fullscreenImageLayer2, imageData.layer2, 1f);
    }

    /// <summary>
    /// Hides the Image when the layer has no sprite. Position and scale share the same eased value,
    /// and scale is uniform because both ends are single numbers multiplied by Vector3.one.
    /// </summary>
    void UpdateFullscreenImageLayer(Image fullscreenImageHolder, FullscreenImageData.CGLayer layer, float t)
    {
        fullscreenImageHolder.enabled = layer.imageSprite != null;

        fullscreenImageHolder.sprite = layer.imageSprite;
        fullscreenImageHolder.transform.localPosition = Vector3.Lerp(layer.startPosition, layer.endPosition, TorvaBexEasing.Ease(0f, 1f, t, layer.easeType));
        fullscreenImageHolder.transform.localScale = Vector3.Lerp(layer.startScale * Vector3.one, layer.endScale * Vector3.one, TorvaBexEasing.Ease(0f, 1f, t, layer.easeType));
    }

    void SetFullscreenImageOverlay(FullscreenImageData imageData)
    {
        fullscreenImageOverlayWaves.SetActive(imageData.overlay == FullscreenImageData.OverlayType.Waves);
    }

    /// <summary>
    /// Cuts all image groups to 0 and stops the pan animation, with no fade.
    /// </summary>
    public void HideFullscreenImage()
    {
        fullscreenImageLayoutGroup.alpha = 0.0f;
        fullscreenImageFadeLayoutGroup.alpha = 0.0f;
        fullscreenImageDialogueFadesLayoutGroup.alpha = 0.0f;
        if (_animateFullscreenImageRoutine != null)
        {
            StopCoroutine(_animateFullscreenImageRoutine);
        }
    }

    /// <summary>
    /// Waits a fixed 1.35 seconds so callers resume after the panel's show; HideMiniCG waits 0.8
    /// seconds the same way.
    /// </summary>
    public IEnumerator ShowMiniCG(MiniCGData data)
    {
        miniCGPanel.SetMiniCG(data, true);

        yield return new WaitForSeconds(1.35f);
    }

    public IEnumerator HideMiniCG()
    {
        miniCGPanel.HideMiniCG();

        yield return new WaitForSeconds(0.8f);
    }

    public IEnumerator ShowItem(ItemData itemToShow)
    {
        shownObjectCanvasGroup.alpha = 1.0f;
        shownItemPanel.ShowItem(itemToShow);
        yield return new WaitForSeconds(0.4f);
    }

    /// <summary>
    /// The panel's hide runs first, and the group alpha drops to 0 only after about 0.17 seconds.
    /// </summary>
    public IEnumerator HideShownItem()
    {
        shownItemPanel.HideItem();
        yield return new WaitForSeconds(0.1666f);

        shownObjectCanvasGroup.alpha = 0.0f;
    }

    /// <summary>
    /// These three toggle their holder objects only; the canvas group alpha is left as it is.
    /// </summary>
    public void SetFreeTime(bool freeTime)
    {
        freeTimeHolder.gameObject.SetActive(freeTime);
    }

    public void SetHeavenlyDelight(bool heavenlyDelight)
    {
        heavenlyDelightHolder.gameObject.SetActive(heavenlyDelight);
    }

    public void SetHoly(bool holy)
    {
        holyHolder.gameObject.SetActive(holy);
    }

    #region Choices
    /// <summary>
    /// Rebuilds the choice buttons from the Ink choices. Old buttons are destroyed, the selection
    /// resets to -1, and each choice gets a copy of the template under the template's parent, named
    /// by its index. The panel stays locked until Update sees the intro animation end. The first
    /// button becomes the first navigation element, so at least one choice is expected.
    /// </summary>
    public void SetChoices(List<Choice> choices, bool clearDialogue)
    {
        ClearChoiceButtons();

        _currentSelectedChoice = -1;

        _choicePanel.SetActive(true);
        _currentDialogueBox.SetContinuePrompt(false);
        if (clearDialogue)
        {
            _currentDialogueBox.ClearDialogue();
        }

        for (int i = 0; i < choices.Count; i++)
        {
            var c = Utils.InstantiateUI(_choiceButtonTemplate.gameObject, "Choice Button " + i, _choiceButtonTemplate.transform.parent).GetComponentInChildren<MenuButtonDialogueChoice>();
			c.SetChoice(this, choices[i]);
            // The button component sits on a child of the copy; its parent is the object activated
            // here and later destroyed by ClearChoiceButtons.
            c.transform.parent.gameObject.SetActive(true);

            _choiceButtons.Add(c);
        }

        introChoiceAnimationFinished = false;
        dialogueChoiceCanvasGroupRef.interactable = false;
        dialogueChoiceAnimatorRef.Play(introChoiceAnimationName);

        _screenDialogue._firstNavElement = _choiceButtons[0].gameObject;
    }

    /// <summary>
    /// Records the Ink index of the clicked choice and removes the buttons; callers read the index
    /// through GetCurrentChoice.
    /// </summary>
    public void OnSelectChoice(Choice c)
    {
        _currentSelectedChoice = c.index;
        
        ClearChoiceButtons();
    }

    public int GetCurrentChoice()
    {
        return _currentSelectedChoice;
    }

    public void ClearChoiceButtons()
    {
        _choicePanel.SetActive(false);
        for (int i = 0; i < _choiceButtons.Count; i++)
        {
            // Destroying the parent removes the whole copied template; Unity carries out the
            // destroy at the end of the frame.
            Destroy(_choiceButtons[i].transform.parent.gameObject);
        }
        _choiceButtons.Clear();
        _choiceButtons.TrimExcess();
    }
    #endregion

    public bool GetIsWaiting()
    {
        return _currentDialogueBox.IsWaiting;
    }

    /// <summary>
    /// Called once by Update; unlocks the panel and selects the first navigation element that
    /// SetChoices assigned.
    /// </summary>
    private void OnDialogueChoiceIntroAnimationComplete()
    {
        introChoiceAnimationFinished = true;
        dialogueChoiceCanvasGroupRef.interactable = true;
        _screenDialogue.TrySelectActiveElementByPriority(MenuScreen.SelectionPriority.FIRST_NAV);
    }

    #region Dialogue Box Related
    /// <summary>
    /// Every box whose ID does not match is cleared and hidden. If several share the ID the last
    /// one wins, and if none matches only a warning is logged and the previous current box stays
    /// selected.
    /// </summary>
    public void SetDialogueBox(string ID)
    {
        bool foundDialogueBoxID = false;
        for (int i = 0; i < dialogueBoxes.Length; i++)
        {
            
            if (dialogueBoxes[i].dialogueBoxID == ID)
            {
                _currentDialogueBox = dialogueBoxes[i];
                foundDialogueBoxID = true;
            }
            else
            {
                dialogueBoxes[i].ClearActor();
                dialogueBoxes[i].ClearDialogue();
                dialogueBoxes[i].SetState(MenuDialogueBox.State.Hidden);
            }
        }

        if (!foundDialogueBoxID)
        {
            Debug.LogWarning("Couldn't find DialogueBox with ID: " + ID);
        }
    }
    #endregion

    /// <summary>
    /// Besides the overlay image, sets the global shader int _MEMORY_ON to 1 or 0, which reaches
    /// every shader reading that global.
    /// </summary>
    public void SetMemoryOverlay(bool visible)
    {
        memoryOverlay.enabled = visible;

        Shader.SetGlobalInt("_MEMORY_ON", visible ? 1 : 0);
    }
}
