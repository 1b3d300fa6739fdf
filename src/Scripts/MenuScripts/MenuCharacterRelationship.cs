using ClockStone;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Brief: Holds all UI information for showing character portraits, relationship levels, gift counts, and sidequest completion. Doesn't interact with the player's save files.
/// </summary>
public class MenuCharacterRelationship : MenuScreen
{
    /// <summary>
    /// Selects which reveal and hide sequence SetRelationshipVisible runs. Intro shows only the
    /// portrait and name. Relationship plays the gift and XP reward. Status and StatusChange also
    /// fade in the navigable status group.
    /// </summary>
    public enum ScreenMode
    {
        Intro = 0,
        Relationship = 10,
        Status = 20,
        StatusChange = 30
    }

    [Space]
    public Transform portraitHolder;
    public Image characterPortrait;
    public Image characterPortraitUnmet;
    public Image characterPortraitShine;
    public TextMeshProUGUI characterName;
    public TorvaBexLocalizedText characterName_localized;
    public TextMeshProUGUI characterDescription;
    public Image characterBG;
    public Image BGSlasher;
    public MenuCharacterRelationshipGift giftDisplay;
    public Animator screenAnimator;
    /// <summary>
    /// While true, Update reapplies the current actor's intro position and scale every frame, so
    /// changes to those values show without calling SetActor again.
    /// </summary>
    private bool _updateCharacterPortraitEveryFrame = true;
    private ActorData _currentActor;
    public MenuCharacterRelationshipRewardTimeline rewardDisplay;
    public MenuCharacterRelationshipGiftCounter giftCounter;
    public CanvasGroup statusGroup;
    public MenuButtonRelationshipStatusActor _actorButtonNext;
    public MenuButtonRelationshipStatusActor _actorButtonPrev;
    public Animator statusActorTransitionWipeAnimator;
    public Image[] statusActorTransitionWipeImages;
    public MenuCharacterRelationshipRewardArchive rewardArchive;
    [Tooltip("This list contains who is available to view in the Relationship Status window. Order matters for how they're displayed")]
    public List<ActorData> actorStatusList;
    /// <summary>
    /// Index into actorStatusList. Navigation wraps it so it stays in 0..Count-1.
    /// </summary>
    private int _currentStatusActorIndex;

    //RELATIONSHIP XP REWARD VARIABLES
    private int _initXpAmount;

    public InsightXpGems insightGems;

    public InsightXpBar insightBar;
    public float characterIntroHoldTime = 4f;

    //BUTTON PROMPT VARIABLES
    public TextMeshProUGUI _nextTabButtonPromptText;
    public TextMeshProUGUI _previousTabButtonPromptText;

    // The routine for changing which actor is displayed; we need access to it to stop it 
    // interrupting itself
    private Coroutine _changeRelationshipStatusActorRoutine;
    /// <summary>
    /// "Has" flags mean at least one visible entry (count indexes 1 and 3). "Gives" flags mean the
    /// source has any entries at all (indexes 0 and 2). All are false for an unmet actor. They are
    /// only written when relationshipData exists, and SetupRelationshipStatus reads them right
    /// after SetActor.
    /// </summary>
    private bool _actorHasSidequests;
    private bool _actorHasConversations;
    private bool _actorHasMemories;
    private bool _actorGivesSidequests;
    private bool _actorGivesConversations;
    private bool _actorGivesMemories;
    public bool _isVisible = false;

    private const float DURATION_FADE_IN = 0.5f;
    private const float DURATION_FADE_OUT = 0.5f;

    private const float DELAY_XP_BAR = 1f;
    private const float DELAY_XP_BAR_FILL = 0.75f;
    private const float DELAY_XP_OUTRO = 1f;

    private const float DURATION_STATUS_FADE_IN = 0.35f;
    private const float DURATION_STATUS_FADE_OUT = 0.25f;

    // Unity Event Functions

    private void Awake()
    {
        // Hiding ends by deactivating this GameObject. Keeping the controller state lets the next
        // show continue from the last animator state instead of the default one.
        screenAnimator.keepAnimatorControllerStateOnDisable = true;

        // The status group stays hidden and non-interactable until a Status or StatusChange reveal
        // raises it.
        statusGroup.alpha = 0f;
        statusGroup.interactable = false;
    }

    private void Start()
    {
        // The listener is only added if GameInput exists at Start. Otherwise prompts refresh only
        // when the screen is shown.
        if( Singleton<GameInput>.Instance != null &&
            Singleton<GameInput>.Instance.lastUsedDeviceChangedEvent != null )
        {
            Singleton<GameInput>.Instance.lastUsedDeviceChangedEvent.AddListener( OnInputDeviceChanged );
        }
    }

    private void OnInputDeviceChanged( UnityEngine.InputSystem.InputDevice inputDevice )
    {
        UpdateButtonsPrompt();
    }

    // Main Functions 
    #region Main Functions

    public void SetupRelationshipStatus( ActorData actor )
    {
        if( actor != null )
        {
            // The actor must be in actorStatusList. IndexOf returns -1 otherwise, and the list
            // lookup in SetupRelationshipStatus would then throw. A null actor keeps the previous
            // index.
            _currentStatusActorIndex = actorStatusList.IndexOf( actor );
        }

        SetupRelationshipStatus();
    }

    #region Internal Use (or at least internal-ish)

    // FYI: Each time we go to a new Relationship Status window, we should recalculate the "next"
    // and "prev" characters, in case some characters got unlocked/added for us to see
    public void SetupRelationshipStatus()
    {
        // Reset these since you could potentially zoom left while the actor nibbles are 
        // still animating
        _actorButtonNext.ButtonHolder.LoadButton( 0, true );
        _actorButtonPrev.ButtonHolder.LoadButton( 0, true );

        // Setup the main actor
        SetActor( actorStatusList[ _currentStatusActorIndex ], true );

        // "Next" character actor = current + 1, accounting for wraparound
        int nextIndex = _currentStatusActorIndex + 1;
        // Wraparound example with 6 actors: next of index 5 is 0, and previous of 0 is 5. With one
        // actor, next and previous are both that actor. An empty list throws at the first lookup.
        if( nextIndex >= actorStatusList.Count )
        {
            nextIndex = 0;
        }

        ActorData nextActorData = actorStatusList[ nextIndex ];
        _actorButtonNext.SetActor( nextActorData, GetHasMetActor( nextActorData ) );

        // "Previous" character actor = current - 1, accounting for wraparound
        int prevIndex = _currentStatusActorIndex - 1;
        if( prevIndex < 0 )
        {
            prevIndex = actorStatusList.Count - 1;
        }

        ActorData prevActorData = actorStatusList[ prevIndex ];
        _actorButtonPrev.SetActor( prevActorData, GetHasMetActor( prevActorData ) );

        // Archive
        // Only show if the actor has VISIBLE memories, conversations, and/or sidequests to see
        rewardArchive.SetVisible( _actorHasConversations || _actorHasMemories || _actorHasSidequests, false );
    }

    #endregion

    // Trigger for buttons
    public void ChangeRelationshipStatusActor( bool next )
    {
        // If a status is already being changed, kill the existing coroutine; the state will be 
        // correct and overwriting, will be on the incorrect status
        if( _changeRelationshipStatusActorRoutine != null )
        {
            // Stopping mid-wait keeps the index step already made, so each rapid press still moves
            // one actor. interactable stays false until a later run reaches its end.
            StopCoroutine( _changeRelationshipStatusActorRoutine );
        }

        _changeRelationshipStatusActorRoutine = StartCoroutine( ChangeRelationshipStatusActorRoutine( next ) );

    }

    /// <summary>
    /// Order: lock input, step the index, tint the wipes, start the wipe, then swap content 0.3 s
    /// later and unlock.
    /// </summary>
    private IEnumerator ChangeRelationshipStatusActorRoutine( bool next )
    {
        // Start at 'interatable == false'
        statusGroup.interactable = false;

        // Change the "zoom" state
        if( next )
        {
            _currentStatusActorIndex = _currentStatusActorIndex + 1;

            if( _currentStatusActorIndex >= actorStatusList.Count )
            {
                _currentStatusActorIndex = 0;
            }
        }
        else
        {
            _currentStatusActorIndex = _currentStatusActorIndex - 1;

            if( _currentStatusActorIndex < 0 )
            {
                _currentStatusActorIndex = actorStatusList.Count - 1;
            }
        }

        // Wipes now have color matching the character
        for( int i = 0; i < statusActorTransitionWipeImages.Length; i++ )
        {
            // Color.grey is (0.5, 0.5, 0.5, 1), so RGB is halved and alpha kept. For example, (1,
            // 0.8, 0.2, 1) becomes (0.5, 0.4, 0.1, 1).
            statusActorTransitionWipeImages[ i ].color = actorStatusList[ _currentStatusActorIndex ].displayNameColor * Color.grey;
        }

        // Animation occurs either left or right for the Nibble screenwipe, depending on whether we plan to go next (-> -> right) or 
        // previous (<- <- left)
        Vector3 wipeRotation = new Vector3( 0, 0, 0 );
        if( !next )
        {
            // Rotating the wipe's parent 180 degrees about Z mirrors the same wipe animation so it
            // runs the other way.
            wipeRotation = new Vector3( 0, 0, 180 );
        }

        statusActorTransitionWipeAnimator.transform.parent.rotation = Quaternion.Euler( wipeRotation );

        // Trigger
        statusActorTransitionWipeAnimator.SetTrigger( "WIPE" );
        AudioController.Play( "UI_RELATIONSHIP_STATUS_WIPE" );

        // Wait for delay before actually changing
        yield return new WaitForSeconds( 0.3f );
        SetupRelationshipStatus();

        // Finally, reset 'interatable == true'
        statusGroup.interactable = true;
    }

    /// <summary>
    /// Actors not listed below count as met. Listed ones count as met only when their hub variable
    /// is exactly 1.
    /// </summary>
    public static bool GetHasMetActor( ActorData actor )
    {
        bool hasMetActor = true;

        switch( actor.ID )
        {
            case "MIKEY":
                hasMetActor = GameDataManager.GetHubVariable( "VAR_HAS_MET_MIKEY" ) == 1;
                break;
            case "RAZ":
                hasMetActor = GameDataManager.GetHubVariable( "VAR_HAS_MET_RAZ" ) == 1;
                break;
            case "RED":
                hasMetActor = GameDataManager.GetHubVariable( "VAR_HAS_MET_RED" ) == 1;
                break;
            case "YELLOW":
                hasMetActor = GameDataManager.GetHubVariable( "VAR_HAS_MET_YELLOW" ) == 1;
                break;
            case "VIOLET":
                hasMetActor = GameDataManager.GetHubVariable( "VAR_HAS_MET_VIOLET" ) == 1;
                break;
            case "GREEN":
                hasMetActor = GameDataManager.GetHubVariable( "VAR_HAS_MET_GREEN" ) == 1;
                break;
        }

        return hasMetActor;
    }

    public Color unmetActorColor = Color.grey;
    public string unmetActorNameLoc = "Interface/ACTORNAME_UNKOWN";

    /// <summary>
    /// Passing false for hasMetActorMatters shows the actor fully even if unmet. An unmet actor
    /// gets the overlay portrait, unmetActorColor and the placeholder name key, but keeps the real
    /// description.
    /// </summary>
    public void SetActor( ActorData actor, bool hasMetActorMatters = true )
    {
        bool hasMetActor = hasMetActorMatters ? GetHasMetActor( actor ) : true;

        characterPortraitUnmet.gameObject.SetActive( !hasMetActor );

        characterPortrait.sprite = actor.fullBodyIdlePose;
        characterPortraitUnmet.sprite = actor.fullBodyIdlePose;
        characterPortraitShine.sprite = actor.fullBodyIdlePose;
        BGSlasher.color = hasMetActor ? actor.displayNameColor : unmetActorColor;
        characterBG.color = hasMetActor ? actor.displayNameColor : unmetActorColor;
        characterName_localized.SetKey( hasMetActor ? actor.displayName : unmetActorNameLoc );
        characterName.color = hasMetActor ? actor.displayNameColor : unmetActorColor;
        characterDescription.text = actor.characterDescription;

        _currentActor = actor;

        // Set the portrait x/y/scale
        SetPortraitOffset( actor );

        // Relationship level
        RefreshLevelDisplay( actor.ID );

        //Rewards
        rewardDisplay.SetupDisplay( actor, false, hasMetActor );

        // Returning here leaves the archive flags, the gift count and _currentStatusActorIndex
        // from the previously shown actor.
        if( actor.relationshipData == null )
        {
            return;
        }

        // Archive
        int[] sidequestCount = actor.relationshipData.GetSidequestCount();
        // For both count arrays, index 0 feeds a "gives" flag and index 1 a "has" flag. In
        // convoCount, indexes 2 and 3 are the memory equivalents.
        _actorHasSidequests = hasMetActor ? sidequestCount[ 1 ] > 0 : false;

        int[] convoCount = actor.relationshipData.GetRewardCount( actor.ID );
        _actorHasConversations = hasMetActor ? convoCount[ 1 ] > 0 : false;

        _actorHasMemories = hasMetActor ? convoCount[ 3 ] > 0 : false;

        // Are there any rewards from this source at all?
        _actorGivesSidequests = hasMetActor ? sidequestCount[ 0 ] > 0 : false;
        _actorGivesConversations = hasMetActor ? convoCount[ 0 ] > 0 : false;
        _actorGivesMemories = hasMetActor ? convoCount[ 2 ] > 0 : false;

        // Counts are passed unchanged even for an unmet actor; only the flags are forced false.
        // Example: convoCount {4,2,3,1} and sidequestCount {2,1,n} give a first argument of 9 and
        // a second of 4.
        rewardArchive.SetCount(
            convoCount[ 0 ] + convoCount[ 2 ] + sidequestCount[ 0 ],
            convoCount[ 1 ] + sidequestCount[ 1 ] + convoCount[ 3 ],
            sidequestCount[ 2 ],
            _actorHasSidequests,
            _actorHasConversations,
            _actorHasMemories,
            !_actorGivesSidequests,
            !_actorGivesConversations,
            !_actorGivesMemories );

        // Setting to the actor's ID will pull the current Gift count
        giftCounter.SetGiftCount( actor.ID );

        // Update the internal value if the actor is indeed in the list of ones to interact with
        if( actorStatusList.Contains( actor ) )
        {
            // Keeps navigation in step when SetActor is called from elsewhere. An actor not in the
            // list leaves the index unchanged.
            _currentStatusActorIndex = actorStatusList.IndexOf( actor );
        }
    }

    private void SetPortraitOffset( ActorData actor )
    {
        characterPortrait.transform.localPosition = actor.characterIntroPortraitPosition;
        characterPortraitUnmet.transform.localPosition = actor.characterIntroPortraitPosition;

        // A negative scale mirrors the portrait horizontally at the same size. For example, -1.2
        // gives (-1.2, 1.2, 1.2).
        Vector3 newCharacterScale = Vector3.one * Mathf.Abs( actor.characterIntroPortraitScale );
        if( actor.characterIntroPortraitScale < 0f )
        {
            newCharacterScale.x *= -1;
        }
        characterPortrait.transform.localScale = newCharacterScale;
        characterPortraitUnmet.transform.localScale = newCharacterScale;
    }

    /// <summary>
    /// Update only runs while the object is active, but it reads tab input in every ScreenMode
    /// while it is.
    /// </summary>
    private void Update()
    {
        if( _updateCharacterPortraitEveryFrame )
        {
            if( _currentActor != null )
            {
                SetPortraitOffset( _currentActor );
            }
        }

        // GetButtonUp fires on release, so a held button changes the actor once.
        if( Singleton<GameInput>.Instance.GetButtonUp( GameInput.GameActions.MenuTabRight, GameInput.InputType.Menu ) )
        {
            ChangeRelationshipStatusActor( true );
        }
        else if( Singleton<GameInput>.Instance.GetButtonUp( GameInput.GameActions.MenuTabLeft, GameInput.InputType.Menu ) )
        {
            ChangeRelationshipStatusActor( false );
        }
    }

    /// <summary>
    /// Total on screen is about fade in (0.5 s) + characterIntroHoldTime (4 s by default) + fade
    /// out (0.5 s). The met state is ignored, so the real name and colours show.
    /// </summary>
    public IEnumerator ShowCharacterIntroduction( string characterID )
    {
        AudioController.Play( "UI_CHARACTER_INTRO" );

        // Get data references
        ActorData actorData = Singleton<Game>.Instance.GetDialogueData().GetActor( characterID );

        // Set actor data
        SetActor( actorData, false );

        // (Relationship screen is displayed by coroutine for other mode)

        // Show, animate
        yield return SetRelationshipVisible( true, true, ScreenMode.Intro, false, false );

        // Wait
        yield return new WaitForSeconds( characterIntroHoldTime );

        // Hide, animate
        yield return SetRelationshipVisible( false, true, ScreenMode.Intro, false, false );
    }

    #endregion

    // Level Display
    public void SetupLevelDisplay( int currentXp, ActorData actorData )
    {
        // Base value for the reward: the gems animate from this to one above it. SetActor
        // refreshes it, so SetActor must run before a Relationship reveal.
        _initXpAmount = currentXp;

        insightBar.Init( currentXp, InsightXpBar.InsightXpBarType.Relationship, currentXp, actorData );
    }

    public void RefreshLevelDisplay( string actorID )
    {
        SetupLevelDisplay( GameDataManager.GetRelationshipXP( actorID ), Singleton<Game>.Instance.GetDialogueData().GetActor( actorID ) );
    }

    private void SetActorRevealAmount( float t )
    {
        // t = 0 gives a black silhouette, 1 full colour, and 0.5 a mid-grey tint.
        characterPortrait.color = Color.Lerp( Color.black, Color.white, t );
    }

    #region Button Assignment

    public void OnPressButtonSidequest()
    {
        // Depends on SetActor having set _currentActor.
        MainMenu.Instance().SelectMission( _currentActor.sidequestMissionID, true, true );
    }

    public void OnPressButtonConversations()
    {
        HubAction hubAction = new HubAction();
        hubAction.actionType = HubAction.ActionType.Location;

        // The location ID is built from the actor ID; actor "RED" gives "CONVERSATIONS_RED". The
        // dialogue data needs a location with that exact ID.
        string convoID = $"CONVERSATIONS_{_currentActor.ID}";
        Debug.Log( convoID );
        hubAction.ID = convoID;
        hubAction.locationData = Singleton<Game>.Instance.GetDialogueData().GetLocation( convoID );

        hubAction.GetAction().Invoke();
    }

    public void OnPressButtonMemories()
    {
        HubAction hubAction = new HubAction();
        hubAction.actionType = HubAction.ActionType.Location;

        string convoID = $"MEMORIES_{_currentActor.ID}";
        Debug.Log( convoID );
        hubAction.ID = convoID;
        hubAction.locationData = Singleton<Game>.Instance.GetDialogueData().GetLocation( convoID );

        hubAction.GetAction().Invoke();
    }

    #endregion

    public bool Visible
    {
        get
        {
            return _isVisible;
        }
    }

    /// <summary>
    /// _isVisible changes at once, before any animation. Showing resets every element to hidden and
    /// then reveals by mode. Hiding deactivates the object last, which also stops coroutines
    /// started on this component.
    /// </summary>
    public IEnumerator SetRelationshipVisible( bool visible, bool animate, ScreenMode mode, bool isLevelUp = false, bool isFromSidequest = false )
    {
        _isVisible = visible;

        if( visible )
        {
            // Only want this to show for status (and not character intro), otherwise we get a "flash" of extra gifts that then
            // get de-activated by insight reward gift value
            giftCounter.gameObject.SetActive( mode != ScreenMode.Intro );

            // Enable the meta screen object
            gameObject.SetActive( true );

            // Enable the containing MenuScreen
            SetVisible( true, false, true );

            // Update Prompts
            UpdateButtonsPrompt();

            // Reset starting states for certain status bits
            statusGroup.alpha = 0f;
            statusGroup.interactable = false;

            // The object was activated just above. StartCoroutine cannot start on an inactive
            // object.
            StartCoroutine( insightBar.SetVisible( false, false ) );

            // Hide all UI elements; we'll have them pop in if we're animating anything
            rewardArchive.SetVisible( false, false );

            // Trigger animation either way
            screenAnimator.SetBool( "SHOW", true );

            if( animate )
            {
                AudioController.Play( "UI_RELATIONSHIP_SHOW" );

                // Waits out the show animation before the mode-specific reveal.
                yield return new WaitForSeconds( DURATION_FADE_IN );

                if( mode == ScreenMode.Relationship )
                {
                    // Show the rewards
                    yield return new WaitForSeconds( DELAY_XP_BAR );
                    rewardDisplay.SetupDisplay( _currentActor, isLevelUp, true );
                    rewardDisplay.SetVisible( true, true );
                    yield return insightBar.SetVisible( true, true );

                    // Subtract a Gift if we're not viewing a sidequest, then setup new gifts
                    if( !isFromSidequest )
                    {
                        // Only lowers the displayed count, starting from the value loaded by
                        // SetActor.
                        giftCounter.SpendGift();
                    }

                    // Show the gift animation
                    screenAnimator.keepAnimatorControllerStateOnDisable = true;

                    yield return giftDisplay.PlayGiftRoutine( _currentActor, () => { screenAnimator.Play( "Shine" ); }, isFromSidequest );
                    // Gems then go from _initXpAmount to one above it, for example 3 to 4.
                    yield return new WaitForSeconds( DELAY_XP_BAR_FILL );

                    // XP display fill
                    yield return insightGems.RewardCoroutine( _initXpAmount, _initXpAmount + 1 );
                }
                else if( mode == ScreenMode.Status || mode == ScreenMode.StatusChange )
                {
                    // Show the rewards
                    yield return new WaitForSeconds( DELAY_XP_BAR );
                    rewardDisplay.SetupDisplay( _currentActor, false, true );
                    rewardDisplay.SetVisible( true, true );
                    yield return insightBar.SetVisible( true, true );

                    // We don't want this showing up unless the archive has SOMETHING to see
                    if( _actorHasSidequests || _actorHasConversations || _actorHasMemories )
                    {
                        rewardArchive.SetVisible( true, true );
                    }

                    // Custom ease...
                    float timer = 0f;
                    // Alpha ramps from 0 to 1 over 0.35 s, about 21 frames at 60 fps. This uses
                    // scaled time, so with timeScale 0 the loop never finishes.
                    while( timer <= DURATION_STATUS_FADE_IN )
                    {
                        statusGroup.alpha = timer / DURATION_STATUS_FADE_IN;

                        timer += 1f * Time.deltaTime; // be careful if we convert to game time vs. real time

                        yield return null;
                    }

                    // Enable the ability to shift through actors
                    statusGroup.interactable = true;
                }

            }
            else
            {
                // Start in correct state
                screenAnimator.Play( "IDLE" );

                // Without animation, the end state is set directly, but Relationship mode below
                // still plays the gift and XP routines in full.
                if( mode == ScreenMode.Status || mode == ScreenMode.StatusChange )
                {
                    // Show the rewards
                    rewardDisplay.SetupDisplay( _currentActor, false, true );
                    rewardDisplay.SetVisible( true, false );
                    StartCoroutine( insightBar.SetVisible( true, false ) );

                    // We don't want this showing up unless the archive has SOMETHING to see
                    if( _actorHasSidequests || _actorHasConversations || _actorHasMemories )
                    {
                        rewardArchive.SetVisible( true, false );
                    }

                    statusGroup.alpha = 1f;
                    statusGroup.interactable = true;
                }
                else if( mode == ScreenMode.Relationship )
                {
                    // Show the rewards
                    yield return insightBar.SetVisible( true, false );

                    // Subtract a Gift if we're not viewing a sidequest, then setup new gifts
                    if( !isFromSidequest )
                    {
                        giftCounter.SpendGift();
                    }

                    // Show the gift animation
                    screenAnimator.keepAnimatorControllerStateOnDisable = true;

                    yield return giftDisplay.PlayGiftRoutine( _currentActor, () => { screenAnimator.Play( "Shine" ); }, isFromSidequest );
                    yield return new WaitForSeconds( DELAY_XP_BAR_FILL );

                    // XP display fill
                    yield return insightGems.RewardCoroutine( _initXpAmount, _initXpAmount + 1 );
                }
            }
        }
        else
        {
            // Input is locked first so the actor cannot change during the hide.
            statusGroup.interactable = false;

            if( animate )
            {
                if( mode == ScreenMode.Status )
                {
                    // Custom ease...
                    float timer = 0f;
                    while( timer <= DURATION_STATUS_FADE_IN )
                    {
                        statusGroup.alpha = 1f - ( timer / DURATION_STATUS_FADE_OUT );
                        timer += 1f * Time.deltaTime; // be careful if we convert to game time vs. real time

                        yield return null;
                    }

                    // Status hide order: status group, then archive and reward display, then the
                    // bar, then the screen animator.
                    rewardArchive.SetVisible( false, true );
                    rewardDisplay.SetVisible( false, true );
                    yield return insightBar.SetVisible( false, true );

                    AudioController.Play( "UI_RELATIONSHIP_HIDE" );
                    screenAnimator.SetBool( "SHOW", false );

                    yield return new WaitForSeconds( DURATION_FADE_OUT );
                }
                else if( mode == ScreenMode.Intro )
                {
                    AudioController.Play( "UI_RELATIONSHIP_HIDE" );

                    yield return insightBar.SetVisible( false, false );
                    screenAnimator.SetBool( "SHOW", false );

                    yield return new WaitForSeconds( DURATION_FADE_OUT );
                }
                else if( mode == ScreenMode.Relationship )
                {
                    rewardDisplay.SetVisible( false, true );
                    yield return insightBar.SetVisible( false, true );

                    AudioController.Play( "UI_RELATIONSHIP_HIDE" );
                    screenAnimator.SetBool( "SHOW", false );

                    yield return new WaitForSeconds( DURATION_FADE_OUT );
                }
                else if( mode == ScreenMode.StatusChange )
                {

                }
            }
            else
            {
                // Play("HIDDEN") snaps to the hidden state. Setting SHOW false alone would leave
                // the animator to transition over time.
                screenAnimator.SetBool( "SHOW", false );

                screenAnimator.Play( "HIDDEN" );

                // If we're not animating, there's no need to wait to hide the rewards display and bars (bug fix)
                rewardDisplay.SetVisible( false, false );
                rewardArchive.SetVisible( false, false );
                yield return insightBar.SetVisible( false, false );
            }
            
            // Disable the containing MenuScreen
            SetVisible( false, false, false );

            // Disable the meta screen object
            gameObject.SetActive( false );
        }
    }

    private void UpdateButtonsPrompt()
    {
        if( _nextTabButtonPromptText )
        {
            // Font size is truncated to an int; 36.4 becomes 36. Unassigned prompt texts are
            // skipped.
            _nextTabButtonPromptText.text = Singleton<GameInput>.Instance.GetKey( GameInput.GameActions.MenuTabRight, ( int )_nextTabButtonPromptText.fontSize );
        }
        if( _previousTabButtonPromptText )
        {
            _previousTabButtonPromptText.text = Singleton<GameInput>.Instance.GetKey( GameInput.GameActions.MenuTabLeft, ( int )_previousTabButtonPromptText.fontSize );
        }
    }
}
