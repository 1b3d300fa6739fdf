/*
 * Drives the player's heads-up display. Start publishes this HUD through RM.ui and runs Setup,
 * which caches per-renderer material copies and shader property IDs. Each Update then advances the
 * level timer text and turns a queue of pending kills into paced confirm sounds and flashes. It
 * also eases the low-health, boost, forcefield and telefrag overlays, raises the beam-lock
 * warning, and refreshes the money readout and demon counter. Other game code pushes state in
 * through public setters such as SetNewHealth, SetMode, SetUsingBoost and the card methods, which
 * mostly store a target or write a material value that Update eases toward. Cards are mirrored by
 * pooled UICard objects in a dictionary keyed by PlayerCard, while death and damage indicators
 * each run under their own coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour
{
    /// <summary>
    /// Compared against the saved balance in Update, and the money text is rebuilt only when they
    /// differ, so starting at -999 forces a write on the first frame unless the balance is exactly
    /// -999.
    /// </summary>
    int lastMoney = -999;

    /// <summary>
    /// Property IDs are looked up once here so the per-frame SetFloat and SetTexture calls skip the
    /// string lookup; several fields share one property name because each is applied to a different
    /// material.
    /// </summary>
    int portraitTextureMaterialPropID = Shader.PropertyToID("_MainTex");
    int healthBarMaterialPropID = Shader.PropertyToID("_Cutoff");
    int boostBarMaterialPropID = Shader.PropertyToID("_Cutoff");
    int crosshairTextureMaterialPropID = Shader.PropertyToID("_MainTexture");
    int deathOverlayMaterialPropID = Shader.PropertyToID("_Damage");
    int deadOverlayMaterialPropID = Shader.PropertyToID("_Amount");
    int curseOverlayMaterialPropID = Shader.PropertyToID("_Amount");
    public float curseScrollTime = 0.4f;
    int killConfirmMaterialPropID = Shader.PropertyToID("_Amount");
    public float killConfirmScrollTime = 0.4f;
    int shockerOverlayMaterialPropID = Shader.PropertyToID("_Amount");
    /// <summary>
    /// Last value pushed to the shocker material; starting at -1, outside the 0 or 1 targets the
    /// spring is given, makes the first Update write the material, and later frames write only when
    /// the spring moves by more than Mathf.Epsilon.
    /// </summary>
    float shockerCurrentValue = -1f;
    SpringFloat shockerOverlaySpring = new SpringFloat();
    int telefragOverlayMaterialPropID = Shader.PropertyToID("_Amount");
    /// <summary>
    /// Same role as shockerCurrentValue, for the telefrag overlay material.
    /// </summary>
    float telefragCurrentValue = -1f;
    SpringFloat telefragOverlaySpring = new SpringFloat();
    int boostOverlayMaterialPropID = Shader.PropertyToID("_Damage");
    /// <summary>
    /// SetNewHealth shows the low-health warning and raises the death overlay target when health is
    /// at or below this value.
    /// </summary>
    public int warningLowHealthThreshold = 1;
    int weaponReloadMaterialPropID = Shader.PropertyToID("_Cutoff");
    int weaponOverheatMaterialPropID = Shader.PropertyToID("_Cutoff");

    //Kill confirm.
    const string SFX_KILL_CONFIRM = "KILL_CONFIRM";
    const string SFX_KILL_FINAL = "KILL_FINAL";
    /// <summary>
    /// A confirm that fires while the timer set by the previous confirm is still above zero extends
    /// the combo; confirms are spaced at least KILL_CONFIRM_BUFFER (0.11 s) apart, so kills queued
    /// together fit inside this 0.15 s window and confirm at 0, 0.11 and 0.22 s with combos 0, 1
    /// and 2.
    /// </summary>
    const float KILL_COMBO_WINDOW = 0.15f;
    /// <summary>
    /// Pitch rises linearly from 1 at combo 0 to 3 at KILL_COMBO_MAX, for example combo 4 gives 1 +
    /// 2 * 4 / 16 = 1.5; Mathf.Lerp clamps its factor, so combos past 16 stay at 3.
    /// </summary>
    const float KILL_COMBO_PITCH_INITIAL = 1f;
    const float KILL_COMBO_PITCH_ADD = 2f;
    const int KILL_COMBO_MAX = 16;

    /// <summary>
    /// Minimum gap between two kill confirms; Update drains one queued kill each time
    /// _killConfirmTimer runs out, then resets the timer to this value.
    /// </summary>
    const float KILL_CONFIRM_BUFFER = 0.11f;
    /// <summary>
    /// Counts down only while kills are queued, so after the last queued kill it keeps its reset
    /// value and the next kill waits that long before confirming; the very first kill confirms on
    /// the next frame because it starts at 0.
    /// </summary>
    float _killConfirmTimer = 0f;
    float _killComboTimer = 0f;
    int _killCombo = 0;

    /// <summary>
    /// Kills reported by OnGotKill but not yet confirmed; Update converts them into confirms one at
    /// a time and never lets this drop below zero.
    /// </summary>
    int _kills = 0;
    //~Kill confirm

    public bool playKillComboSfx = true;
    public bool playKillConfirmSFX = true;

    public UIAbilityIndicator_Zipline _ziplineIndicator;
    public UIAbilityIndicator _telefragIndicator;
    public UIAbilityIndicator_Fireball _fireballIndicator;

    int _restartIndicatorMaterialPropID = Shader.PropertyToID("_Cutoff");

    public Camera hudCam;

    public GameObject resurrectIndicatorHolder;
    /// <summary>
    /// These four are taken from _playerOverlayUI in Setup and stay null until then.
    /// </summary>
    Image[] restartIndicatorBars;
    Material[] _restartIndicatorMats;
    GameObject restartIndicatorHolder;
    TextMeshProUGUI restartIndicatorText;

    public TextMeshProUGUI redEscaped;
    public TextMeshProUGUI failure;
    public TorvaBexLocalizedText failure_Localized; //Added dynamically

    /// <summary>
    /// Reused by UpdateTimerText every frame; a capacity of 9 fits the eight characters of mm:ss:cc
    /// plus one hundreds-of-minutes digit.
    /// </summary>
    StringBuilder timerBuilder = new StringBuilder(9); //mm:ss:cc
    public GameObject timerHolder;
    public TextMeshPro timerText;
    public TextMesh moneyText;
    public Renderer portraitRenderer;
    /// <summary>
    /// Filled in Setup from materials[0], which in Unity hands back a per-renderer material
    /// instance, so values set here affect only this renderer.
    /// </summary>
    Material portraitMat;
    public bool isHuman;
    bool isUsingBoost = false;

    public Texture2D humanPortrait;
    public Texture2D mechPortrait;
    public PlayerUIPortrait portraitUI;

    public PlayerUICardHUD cardHUDUI;

    public Renderer healthBarRenderer;
    Material healthBarMat;
    public Animation healthFXAnimation;
    public ParticleSystem healthFXParticles;
    public Renderer boostBarRenderer;
    Material boostBarMat;
    public GameObject boostBarHolder;

    public GameObject UIHolder;
    public GameObject UICardHolder;

    public Transform crosshair;
    Vector3 crosshairStartScale;
    Material crosshairMat;
    public Texture2D crosshairHuman;
    public Texture2D crosshairMech;
    public SpringVector3 crosshairSpring;
    /// <summary>
    /// Drives the scale of the overheat ring around the crosshair: SetNewOverheatAmount sets its
    /// target and Update copies its current value to crosshairOverheatIndicator.
    /// </summary>
    public SpringVector3 crosshairOverheatIndicatorSpring;
    Vector3 _crosshairOverheatStartScale;
    public Transform crosshairOverheatIndicator;
    public float crosshairOverheatIndicatorScaleFactor = 1f;

    public GameObject deathOverlay;
    Renderer deathOverlayRenderer;
    Material deathOverlayMat;
    /// <summary>
    /// Update moves deathAmount toward targetDeathAmount with Mathf.Lerp and a factor of 4 * dt,
    /// which at 60 fps closes about 0.067 of the remaining gap per frame.
    /// </summary>
    float deathAmount;
    float targetDeathAmount;

    GameObject deadOverlay;
    /// <summary>
    /// Written directly as assigned, unlike the overlays that take their copy through materials[0].
    /// </summary>
    public Material deadOverlayMat;

    public Renderer curseOverlay;
    Material curseOverlayMat;
    /// <summary>
    /// Seconds since OnCurse; the curse flash ends once this passes curseScrollTime.
    /// </summary>
    float curseTimer;

    public Renderer killConfirmOverlay;
    Material killConfirmOverlayMat;
    /// <summary>
    /// Drives only the kill-confirm flash and is separate from _killConfirmTimer, which paces the
    /// kill sounds.
    /// </summary>
    float killConfirmTimer;

    public Renderer shockerOverlay;
    Material shockerOverlayMat;

    public Renderer telefragOverlay;
    Material telefragOverlayMat;

    public Renderer boostOverlay;
    Material boostOverlayMat;
    /// <summary>
    /// Eased like deathAmount but with a factor of 6 * dt, about 0.1 of the gap per frame at 60
    /// fps.
    /// </summary>
    float boostAmount;
    float targetBoostAmount;
    public ParticleSystem boostParticles;
    /// <summary>
    /// Boost particles play only while boostAmount is above this, so they start near the end of the
    /// overlay fade-in and stop early in the fade-out.
    /// </summary>
    const float BOOST_PARTICLE_THRESHOLD = 0.95f;

    public GameObject warningLowHealth;
    public GameObject warningBeamLock;

    public Renderer weaponReloadBarRenderer;
    Material weaponReloadBarMat;
    public Renderer weaponOverheatBarRenderer;
    Material weaponOverheatBarMat;

    public GameObject demonCounterHolder;
    public SpringVector3 demonCounterSpring;
    public Vector3 demonCounterSpringForce;
    public TextMeshPro demonCounterTitleText;
    public TextMeshPro demonCounterNumberText;
    /// <summary>
    /// Count from the previous UpdateDemonCounter call; it is updated even while the counter is
    /// hidden, so a change made then produces no bounce later.
    /// </summary>
    int _lastDemonCount = -1;

    /// <summary>
    /// Minimum seconds between two portrait shakes while boosting.
    /// </summary>
    float shakePortraitUpdateTime = 0.2f;

    public BossUI bossUI;
    public UIScreenFader screenFader;

    public GameObject[] disabledDuringRecordMode;
    private bool _recordMode = false;

    public PlayerOverlayUI _playerOverlayUI;

    /// <summary>
    /// Number of UICard objects the pool is initialised with in Setup.
    /// </summary>
    const int UICardPoolSize = 7;
    UICardPool _uiCardPool;

    public Camera Cam => hudCam;

    /// <summary>
    /// Runs on every enable, not only the first, so re-enabling the HUD registers its overlay with
    /// RM again.
    /// </summary>
    void OnEnable()
    {
        RM.overlayUI = _playerOverlayUI;
        _playerOverlayUI.SetEnabled(true);
    }

    void OnDisable()
    {
        _playerOverlayUI?.SetEnabled(false);
    }

    /// <summary>
    /// Tears the pool down once and clears the reference, so a later call does nothing.
    /// </summary>
    void OnDestroy()
    {
        if (_uiCardPool != null)
        {
            _uiCardPool.OnDestroy();
            _uiCardPool = null;
        }
    }

    /// <summary>
    /// Publishes this HUD through RM.ui, then enables the overlay and builds all cached state in
    /// Setup.
    /// </summary>
    private void Start()
    {
        RM.ui = this;
        _playerOverlayUI.SetEnabled(true);
        Setup();
    }

    /// <summary>
    /// Order matters here: the portrait and crosshair materials are fetched before SetMode, which
    /// writes textures into them; the restart materials are gathered before
    /// SetRestartIndicatorAmount loops over them; and the card pool is created here, so card
    /// methods cannot run before Setup.
    /// </summary>
    public void Setup()
    {
        portraitMat = portraitRenderer.materials[0];
        healthBarMat = healthBarRenderer.materials[0];
        boostBarMat = boostBarRenderer.materials[0];

        boostBarHolder.gameObject.SetActive(false);

        // Current and target both start at the authored scale, and SetMode below then zeroes the
        // current scale through SetCrosshair, so the crosshair springs up from nothing.
        crosshairSpring.CurrentPos = crosshair.localScale;
        crosshairSpring.TargetValue = crosshair.localScale;
        crosshairStartScale = crosshair.localScale;
        _crosshairOverheatStartScale = crosshairOverheatIndicator.localScale;
        crosshairOverheatIndicatorSpring.ForcePosition(_crosshairOverheatStartScale);
        crosshairMat = crosshair.GetComponent<Renderer>().materials[0];

        // The death overlay starts at zero with its renderer off; Update re-enables it once
        // deathAmount rises above 0.01.
        deathAmount = 0f;
        targetDeathAmount = 0f;
        deathOverlayRenderer = deathOverlay.GetComponent<Renderer>();
        deathOverlayMat = deathOverlayRenderer.materials[0];
        deathOverlayMat.SetFloat(deathOverlayMaterialPropID, deathAmount);
        deathOverlayRenderer.enabled = false;

        SetDeadOverlayAmount(0f);

        curseOverlayMat = curseOverlay.materials[0];
        // The curse and kill-confirm materials rest at 1, the same value Update writes when each
        // flash ends.
        curseOverlayMat.SetFloat(curseOverlayMaterialPropID, 1f);
        curseTimer = 0f;
        curseOverlay.enabled = false;

        killConfirmOverlayMat = killConfirmOverlay.materials[0];
        killConfirmOverlayMat.SetFloat(killConfirmMaterialPropID, 1f);
        killConfirmTimer = 0f;

        boostOverlayMat = boostOverlay.materials[0];
        boostOverlayMat.SetFloat(boostOverlayMaterialPropID, 0f);
        boostAmount = 0f;
        targetBoostAmount = 0f;
        boostOverlay.enabled = false;

        // The shocker spring uses frequency 12 and the telefrag spring 50, so the telefrag overlay
        // reaches its target faster.
        shockerOverlaySpring.AngularFrequency = 12f;
        shockerOverlaySpring.DampingRatio = 1f;
        shockerOverlayMat = shockerOverlay.material;
        shockerOverlay.enabled = false;

        telefragOverlaySpring.AngularFrequency = 50f;
        telefragOverlaySpring.DampingRatio = 1f;
        telefragOverlayMat = telefragOverlay.material;
        telefragOverlay.enabled = false;

        weaponReloadBarMat = weaponReloadBarRenderer.materials[0];
        weaponReloadBarMat.SetFloat(weaponReloadMaterialPropID, 0f);
        weaponOverheatBarMat = weaponOverheatBarRenderer.materials[0];
        weaponOverheatBarMat.SetFloat(weaponOverheatMaterialPropID, 0f);

        SetWarningBeamLock(false);
        SetWarningLowHealth(false);

        // Starts in Human mode, which eases UIHolder away and hides it.
        SetMode(PlayerMode.Human);

        SetupDamageIndicators();

        // The template stays inactive; SetupBeamIndicators briefly activates it to make active
        // copies.
        beamIndicatorTemplate.SetActive(false);

        // Current and target are both the authored position, which is where each demon-count bump
        // springs back to.
        demonCounterSpring.CurrentPos = demonCounterHolder.transform.localPosition;
        demonCounterSpring.TargetValue = demonCounterHolder.transform.localPosition;

        // These references come from the overlay object rather than the inspector, overwriting any
        // values assigned to the public fields.
        restartIndicatorBars = _playerOverlayUI.restartIndicatorBars;
        restartIndicatorHolder = _playerOverlayUI.restartIndicatorHolder;
        restartIndicatorText = _playerOverlayUI.restartIndicatorText;
        redEscaped = _playerOverlayUI.redEscaped;
        failure = _playerOverlayUI.failure;
        failure_Localized = _playerOverlayUI.failure_Localized;

        _restartIndicatorMats = new Material[restartIndicatorBars.Length];
        for (int i = 0; i < restartIndicatorBars.Length; ++i)
        {
            _restartIndicatorMats[i] = restartIndicatorBars[i].material;
        }
        SetRestartIndicatorAmount(0f);

        boostParticles.Stop();

        // The timer is shown when the archive is unlocked for the current level or during a level
        // rush, and hidden otherwise.
        if (!Singleton<Game>.Instance.GetGameData().IsArchiveUnlockedForCurrentLevel()
            && !LevelRush.IsLevelRush())
        {
            ShowTimerText(false);
        }
        else
        {
            ShowTimerText(true);
        }

        // The pool must exist before SetupUICards or AddUICard request cards from it.
        _uiCardPool = new UICardPool();
        _uiCardPool.Initialise(uiCardPrefab, transform, UICardPoolSize);

        cardHUDUI.Setup();
        // The card HUD stays hidden until UpdateCardAmmo first activates it.
        cardHUDUI.gameObject.SetActive(false);

        SetRecordMode(GS.recordMode);
    }

    /// <summary>
    /// Each listed object ends up active exactly when record is false.
    /// </summary>
    public void SetRecordMode(bool record)
    {
        _recordMode = record;
        if (disabledDuringRecordMode != null && disabledDuringRecordMode.Length > 0)
        {
            for (int i = 0; i < disabledDuringRecordMode.Length; ++i)
            {
                disabledDuringRecordMode[i].SetActive(!record);
            }
        }
    }

    /// <summary>
    /// Does nothing while the mech controller reports Alive, so this only shows or hides the dead
    /// overlay and restart bars after death.
    /// </summary>
    public void ToggleDeadOverlay(bool active)
    {
        if (RM.mechController.Alive)
        {
            return;
        }
        SetDeadOverlayAmount(active ? 1f : 0f);
        SetRestartIndicatorAmount(active ? 1f : 0f);
    }

    /// <summary>
    /// Any amount above 0 shows the holder, every bar gets the same cutoff, and the restart prompt
    /// text appears only once the bars are nearly full (above 0.98).
    /// </summary>
    void SetRestartIndicatorAmount(float amount)
    {
        restartIndicatorHolder.SetActive(amount > 0f);
        for (int i = 0; i < _restartIndicatorMats.Length; ++i)
        {
            _restartIndicatorMats[i].SetFloat(_restartIndicatorMaterialPropID, amount);
        }

        restartIndicatorText.gameObject.SetActive(amount > 0.98f);
    }

    void SetDeadOverlayAmount(float amount)
    {
        deadOverlayMat.SetFloat(deadOverlayMaterialPropID, amount);
    }

    public void SetResurrectIndicator(bool on)
    {
        resurrectIndicatorHolder.SetActive(on);
    }

    void SetWarningBeamLock(bool on)
    {
        warningBeamLock.SetActive(on);
    }

    void SetWarningLowHealth(bool on)
    {
        warningLowHealth.SetActive(on);
    }

    /// <summary>
    /// Splits the level's centisecond count into fields, for example 12345 gives minutes 2, seconds
    /// 123 % 60 = 3 and centiseconds 12345 - 12000 - 300 = 45, shown as 02:03:45.
    /// </summary>
    void UpdateTimerText()
    {
        long time = Singleton<Game>.Instance.GetCurrentLevelTimerCentiseconds();
        int minutes = (int)(time / (60 * 100));
        int seconds = ((int)(time / 100)) % 60;
        int centiseconds = (int)(time - ((minutes * 60 * 100) + (seconds * 100)));
        timerBuilder.Clear();
        // From 100 minutes up, a hundreds digit is written ahead of the usual two minute
        // characters.
        if (minutes > 99)
        {
            // Adding a single digit value to '0' gives that digit's character, so the text is
            // built without number formatting.
            timerBuilder.Append((char)((char)'0' + (minutes / 100)));
        }
        timerBuilder.Append((char)((char)'0' + (minutes / 10)));
        timerBuilder.Append((char)((char)'0' + (minutes % 10)));
        timerBuilder.Append(':');
        timerBuilder.Append((char)((char)'0' + (seconds / 10)));
        timerBuilder.Append((char)((char)'0' + (seconds % 10)));
        timerBuilder.Append(':');
        timerBuilder.Append((char)((char)'0' + (centiseconds / 10)));
        timerBuilder.Append((char)((char)'0' + (centiseconds % 10)));
        timerText.text = timerBuilder.ToString();
    }

    public void ShowTimerText(bool show)
    {
        timerHolder.gameObject.SetActive(show);
    }

    /// <summary>
    /// The counter is visible only for a positive count, and never on sidequest or book-of-life
    /// levels.
    /// </summary>
    public void UpdateDemonCounter(int count)
    {
        demonCounterHolder.SetActive(count > 0);
        if (Singleton<Game>.Instance.GetCurrentLevel().isSidequest || Singleton<Game>.Instance.GetCurrentLevel().useBookOfLifeLevelGoal)
        {
            demonCounterHolder.SetActive(false);
        }
        if (demonCounterHolder.activeInHierarchy)
        {
            if (_lastDemonCount != count)
            {
                // A change bumps the spring's current position by demonCounterSpringForce; Update
                // lets it spring back to the resting position stored in Setup.
                demonCounterSpring.CurrentPos += demonCounterSpringForce;
            }
            demonCounterNumberText.text = count.ToString();
        }
        _lastDemonCount = count;
    }

    /// <summary>
    /// Only queues the kill; Update confirms it once the confirm buffer allows.
    /// </summary>
    public void OnGotKill()
    {
        _kills++;
    }

    /// <summary>
    /// Update calls this after _killCombo is set for this confirm and before _kills is decremented,
    /// so _kills &lt;= 1 means no other kill is still waiting.
    /// </summary>
    public void OnKillConfirmed()
    {
        if (playKillConfirmSFX && !GS.recordMode)
        {
            // The final-kill sound plays when no demon counter is showing, this is the last queued
            // kill, there is no boss encounter, and the level is neither a sidequest nor
            // book-of-life.
            if (!demonCounterHolder.activeInHierarchy
                && _kills <= 1
                && RM.bossEncounter == null
                && !Singleton<Game>.Instance.GetCurrentLevel().isSidequest
                && !Singleton<Game>.Instance.GetCurrentLevel().useBookOfLifeLevelGoal)
            {
                AudioController.Play(SFX_KILL_FINAL);
            }
            else
            {
                var cur = AudioController.Play(SFX_KILL_CONFIRM);
                if (cur && playKillComboSfx)
                {
                    // Raises the pitch with the current combo using the constants above.
                    cur.pitch = UnityEngine.Mathf.Lerp(KILL_COMBO_PITCH_INITIAL, KILL_COMBO_PITCH_INITIAL + KILL_COMBO_PITCH_ADD, _killCombo / (float)KILL_COMBO_MAX);
                }
            }
        }
        // Starts the kill-confirm flash that Update runs over killConfirmScrollTime, restarting it
        // if one is already playing.
        _killConfirmed = true;
        killConfirmTimer = 0f;
    }

    /// <summary>
    /// These three pass straight through to the indicator components, which own the visuals.
    /// </summary>
    public void SetZiplineUI(bool active, bool targetAvailable, float amount, float amount2 = 0, float dist = 0, Vector3 position = default)
    {
        _ziplineIndicator.SetIndicatorUI(active, targetAvailable, amount, amount2, dist, position);
    }

    public void SetTelefragUI(bool active, bool targetAvailable, float amount)
    {
        _telefragIndicator.SetIndicatorUI(active, targetAvailable, amount);
    }

    public void SetFireballUI(bool active)
    {
        _fireballIndicator.SetIndicatorUI(active);
    }

    bool _killConfirmed = false;
    bool _lastShockerState = false;

    /// <summary>
    /// The enter and exit sounds play only when the state changes, while the spring target is set
    /// on every call so Update can ease toward it.
    /// </summary>
    void SetShockerOverlay(bool on)
    {
        if (_lastShockerState != on)
        {
            if (on)
            {
                AudioController.Play("FORCEFIELD_ENTER");
            }
            else
            {
                AudioController.Play("FORCEFIELD_EXIT");
            }
            _lastShockerState = on;
        }

        shockerOverlaySpring.TargetValue = on ? 1f : 0f;
    }

    void SetTelefragOverlay(bool on)
    {
        telefragOverlaySpring.TargetValue = on ? 1f : 0f;
    }

    /// <summary>
    /// Holds the telefrag state seen last frame, so Update changes the overlay only on a change.
    /// </summary>
    private bool wasTelefragging = false;

    bool _cursed = false;

    Coroutine _dieRoutine;

    /// <summary>
    /// Stops any running death routine first so only one routine writes the restart bars and
    /// overlay.
    /// </summary>
    public void OnPlayerDie()
    {
        if (_dieRoutine != null)
            StopCoroutine(_dieRoutine);
        _dieRoutine = StartCoroutine(DieRoutine());
    }

    /// <summary>
    /// Plays the death sound, fades the screen red over 0.2 s and shows the dead overlay, sets the
    /// failure text, waits 0.2 s, then fills the restart bars; in hell rush it then waits 2.2 s and
    /// opens the failed menu.
    /// </summary>
    IEnumerator DieRoutine()
    {
        AudioController.Play("PLAYER_DIE");
        screenFader.FadeScreen(UIScreenFader.FadeType.FadeIn, Color.red, 0.2f, TorvaBexEasing.EaseType.Linear);
        float timer = 0f;
        float maxTime = 0.1f;
        SetDeadOverlayAmount(1f);

        if (!LevelRush.IsHellRush())
        {
            // The restart key's current binding, fetched at the failure text's font size, is
            // substituted for the [{Restart}] placeholder in the localized prompt.
            string restartKeyString = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.Restart, failure_Localized.GetFontSize());
            failure_Localized.SetKey("Interface/PLAYERUI_RESTART", new TorvaBexReplacementPair("[{Restart}]", restartKeyString, restartKeyString.Contains("Interface")));
        }
        else
        {
            // In hell rush the music stops at once and the failure text is cleared, since the run
            // ends instead of offering a restart.
            Singleton<Audio>.Instance.StopMusic(0f);
            failure_Localized.SetKey("");
        }

        yield return new WaitForSeconds(0.2f);
        maxTime = 0.333f;
        timer = 0f;
        // Fills the bars from 0 toward 1 over 0.333 s; the loop exits once the timer passes
        // maxTime, and the next line snaps the bars to exactly 1.
        while (timer <= maxTime)
        {
            SetRestartIndicatorAmount(timer / maxTime);
            timer += 1f * Time.deltaTime;
            yield return null;
        }
        SetRestartIndicatorAmount(1f);

        // The bars are cleared before switching the main menu to the failed level-rush state.
        if (LevelRush.IsHellRush())
        {
            yield return new WaitForSeconds(2.2f);
            SetRestartIndicatorAmount(0f);
            MainMenu.Instance().SetState(MainMenu.State.LevelRushCompleteFailed, true, true, false, false);
        }
    }

    void Update()
    {
        UpdateTimerText();
        float dt = Time.deltaTime;
        // The combo window decays every frame, even with no kills queued, and is clamped at 0.
        _killComboTimer -= dt;
        _killComboTimer = Mathf.Max(0, _killComboTimer);
        if (_kills > 0)
        {
            _killConfirmTimer -= dt;
            if (_killConfirmTimer <= 0)
            {
                // Still inside the window from the previous confirm extends the combo; otherwise
                // the combo restarts at 0.
                if (_killComboTimer > 0)
                {
                    _killCombo++;
                }
                else
                {
                    _killCombo = 0;
                }
                // Each confirm opens a fresh combo window and re-arms the confirm buffer.
                _killComboTimer = KILL_COMBO_WINDOW;
                OnKillConfirmed();
                _killConfirmTimer = KILL_CONFIRM_BUFFER;
                _kills--;
                _kills = Mathf.Max(0, _kills);
            }
        }

        // While boosting the portrait shakes at most once per shakePortraitUpdateTime and the
        // boost overlay eases toward full.
        if (isUsingBoost)
        {
            ShakePortraitUpdate(0.025f);
            targetBoostAmount = 1f;
        }
        else
        {
            targetBoostAmount = 0f;
        }

        // Both crosshair springs advance here and their current values become the transforms'
        // scales.
        crosshairSpring.Update();
        crosshair.localScale = crosshairSpring.CurrentPos;
        crosshairOverheatIndicatorSpring.Update();
        crosshairOverheatIndicator.localScale = crosshairOverheatIndicatorSpring.CurrentPos;

        // Handle death overlay properties.
        if (Mathf.Abs(targetDeathAmount - deathAmount) > Mathf.Epsilon)
        {
            // Skipped once the value is within Mathf.Epsilon of the target; the renderer is turned
            // off below 0.01 so a nearly invisible overlay is not drawn.
            deathAmount = Mathf.Lerp(deathAmount, targetDeathAmount, 4f * dt);
            deathOverlayMat.SetFloat(deathOverlayMaterialPropID, deathAmount);

            deathOverlayRenderer.enabled = deathAmount > 0.01f;
        }

        // Handle boost overlay properties.
        if (Mathf.Abs(targetBoostAmount - boostAmount) > Mathf.Epsilon)
        {
            // Same scheme as the death overlay, at a faster rate of 6 * dt.
            boostAmount = Mathf.Lerp(boostAmount, targetBoostAmount, 6f * dt);
            boostOverlayMat.SetFloat(boostOverlayMaterialPropID, boostAmount);

            boostOverlay.enabled = boostAmount > 0.01f;
        }

        // The isPlaying checks keep Play and Stop from being called again on every frame.
        if (boostAmount > BOOST_PARTICLE_THRESHOLD)
        {
            if (!boostParticles.isPlaying)
            {
                boostParticles.Play();
            }
        }
        else
        {
            if (boostParticles.isPlaying)
            {
                boostParticles.Stop();
            }
        }

        // Skipped until SetupShockerIndicators has filled shockWeapons.
        if (shockWeapons != null && shockWeapons.Length > 0)
        {
            bool shockerOverlayTarget = false;

            for (int i = 0; i < shockWeapons.Length; i++)
            {
                // The overlay turns on if any forcefield weapon is active in the hierarchy, has
                // the player in range and has started its attack.
                if (shockWeapons[i] != null && shockWeapons[i].gameObject != null && shockWeapons[i].gameObject.activeInHierarchy && shockWeapons[i].GetIsPlayerInRange() && shockWeapons[i].StartedAttack)
                {
                    shockerOverlayTarget = true;
                }
            }

            SetShockerOverlay(shockerOverlayTarget);
        }

        // The material is written only when the spring has moved, and the renderer is shown only
        // above 0.01.
        shockerOverlaySpring.Update();
        if (Mathf.Abs(shockerOverlaySpring.CurrentValue - shockerCurrentValue) > Mathf.Epsilon)
        {
            shockerOverlayMat.SetFloat(shockerOverlayMaterialPropID, shockerOverlaySpring.CurrentValue);
            shockerCurrentValue = shockerOverlaySpring.CurrentValue;

            shockerOverlay.enabled = shockerCurrentValue > 0.01f;
        }

        // Reacts only to changes in the drifter's telefrag state, driving the overlay spring
        // target to 1 on start and 0 on end.
        if (wasTelefragging && !RM.drifter.GetIsTelefragging())
        {
            wasTelefragging = false;
            SetTelefragOverlay(false);
        }
        else if (!wasTelefragging && RM.drifter.GetIsTelefragging())
        {
            wasTelefragging = true;
            SetTelefragOverlay(true);
        }

        telefragOverlaySpring.Update();
        if (Mathf.Abs(telefragOverlaySpring.CurrentValue - telefragCurrentValue) > Mathf.Epsilon)
        {
            telefragOverlayMat.SetFloat(telefragOverlayMaterialPropID, telefragOverlaySpring.CurrentValue);
            telefragCurrentValue = telefragOverlaySpring.CurrentValue;

            telefragOverlay.enabled = telefragCurrentValue > 0.01f;
        }

        // Each indicator's Update reports whether its beam is locked on; any single lock turns on
        // the warning.
        if (beamIndicators != null && beamIndicators.Length > 0)
        {
            bool targetWarningBeamLock = false;

            for (int i = 0; i < beamIndicators.Length; ++i)
            {
                if (beamIndicators[i].Update())
                {
                    targetWarningBeamLock = true;
                }
            }

            SetWarningBeamLock(targetWarningBeamLock);
        }

        // The string is rebuilt only when the balance changes.
        if (lastMoney != GameDataManager.saveData.GetMoney())
        {
            moneyText.text = "$" + GameDataManager.saveData.GetMoney().ToString();
            lastMoney = GameDataManager.saveData.GetMoney();
        }

        demonCounterSpring.Update();
        // Vector3.Equals compares exactly, so the holder keeps its position only on frames where
        // the spring sits at exactly zero.
        if (!Vector3.zero.Equals(demonCounterSpring.CurrentPos))
        {
            demonCounterHolder.transform.localPosition = demonCounterSpring.CurrentPos;
        }

        // Handle curse flash.
        if (_cursed)
        {
            // Eases the curse material from 0 to 1 over curseScrollTime, for example t = 0.25 at
            // 0.1 s with the default 0.4 s, then resets it to 1 and hides the overlay.
            curseTimer += dt;
            if (curseTimer > curseScrollTime)
            {
                curseTimer = 0;
                curseOverlayMat.SetFloat(curseOverlayMaterialPropID, 1f);
                _cursed = false;
                curseOverlay.enabled = false;
            }
            else
            {
                float t = curseTimer / curseScrollTime;
                float mod = TorvaBexEasing.EaseOutQuad(0, 1f, t);
                curseOverlayMat.SetFloat(curseOverlayMaterialPropID, mod);
                curseOverlay.enabled = true;
            }
        }

        // Handle kill confirm flash.
        if (_killConfirmed)
        {
            // Same timing scheme as the curse flash but with a circular ease, and the renderer is
            // left enabled throughout.
            killConfirmTimer += dt;
            if (killConfirmTimer > killConfirmScrollTime)
            {
                killConfirmTimer = 0;
                killConfirmOverlayMat.SetFloat(killConfirmMaterialPropID, 1f);
                _killConfirmed = false;
            }
            else
            {
                float t = killConfirmTimer / killConfirmScrollTime;
                float mod = TorvaBexEasing.EaseOutCirc(0, 1f, t);
                killConfirmOverlayMat.SetFloat(killConfirmMaterialPropID, mod);
            }
        }
    }

    /// <summary>
    /// Restarts the curse flash from the beginning, even if one is already running.
    /// </summary>
    public void OnCurse()
    {
        _cursed = true;
        curseTimer = 0;
    }

    /// <summary>
    /// Sets only the current scale, for example amount 1.5 starts it at 1.5 times the authored
    /// scale, and the spring then pulls it back to its target.
    /// </summary>
    public void ShakeCrosshair(float amount)
    {
        crosshairSpring.CurrentPos = crosshairStartScale * amount;
    }

    float shakePortraitUpdateTimer;

    /// <summary>
    /// Throttled: the shake fires only when the countdown runs out, then waits
    /// shakePortraitUpdateTime (0.2 s) before the next.
    /// </summary>
    public void ShakePortraitUpdate(float amount)
    {
        shakePortraitUpdateTimer -= 1 * Time.deltaTime;

        if (shakePortraitUpdateTimer <= 0f)
        {
            shakePortraitUpdateTimer = shakePortraitUpdateTime;
            portraitUI.ShakePortrait(UnityEngine.Random.onUnitSphere, amount);
        }
    }

    Coroutine uiEase;

    /// <summary>
    /// Human mode tips UIHolder to -90 degrees on X in 0.065 s and then deactivates it; any other
    /// mode reactivates it and bounces it back upright over 0.4 s.
    /// </summary>
    public void SetMode(PlayerMode mode)
    {
        // Stopping the previous ease keeps an unfinished one, including the Human ease whose
        // completion hides the holder, from running against the new mode.
        if (uiEase != null)
            UIHolder.transform.StopEase(uiEase);

        if (mode == PlayerMode.Human)
        {
            isHuman = true;
            uiEase = UIHolder.transform.EaseLocalRotationTo(Quaternion.Euler(new Vector3(-90, 0, 0)), 0.065f, TorvaBexEasing.EaseType.EaseOutExpo, () => UIHolder.SetActive(false));
        }
        else
        {
            isHuman = false;
            UIHolder.SetActive(true);
            // The ease only starts if the holder is active in the hierarchy, since a parent may
            // still be inactive.
            if (UIHolder.activeInHierarchy)
                uiEase = UIHolder.transform.EaseLocalRotationTo(Quaternion.Euler(Vector3.zero), 0.4f, TorvaBexEasing.EaseType.EaseOutBounce);
        }
        SetPortrait();
        SetCrosshair();
    }

    /// <summary>
    /// Chooses the portrait from isHuman, so SetMode must update isHuman before calling this.
    /// </summary>
    public void SetPortrait()
    {
        Texture2D tex = humanPortrait;
        if (!isHuman)
            tex = mechPortrait;

        portraitMat.SetTexture(portraitTextureMaterialPropID, tex);
    }

    /// <summary>
    /// Zeroing the current scale makes the crosshair spring grow back from nothing with each
    /// texture change.
    /// </summary>
    public void SetCrosshair()
    {
        Texture2D tex = crosshairHuman;
        if (!isHuman)
            tex = crosshairMech;

        crosshairMat.SetTexture(crosshairTextureMaterialPropID, tex);
        crosshairSpring.CurrentPos = Vector3.zero;
    }

    /// <summary>
    /// Health is cast to float before dividing, for example 3 of 4 gives a cutoff of 0.75; a
    /// maxHealth of 0 gives infinity or NaN rather than an exception.
    /// </summary>
    public void SetNewHealth(int health, int maxHealth)
    {
        healthBarMat.SetFloat(healthBarMaterialPropID, (float)health / (float)maxHealth);

        // The warning shows only at low but positive health, while the death overlay target rises
        // for any health at or below the threshold, zero included.
        SetWarningLowHealth(health <= warningLowHealthThreshold && health > 0);

        // Above the threshold the overlay is cleared only in Mech mode; in Human mode the previous
        // target is kept.
        if (health <= warningLowHealthThreshold)
        {
            targetDeathAmount = 1f;
        }
        else if (RM.mechController.currentMode == PlayerMode.Mech)
        {
            targetDeathAmount = 0f;
        }
    }

    public void OnHealthUp()
    {
        if (healthFXAnimation != null)
            healthFXAnimation.Play();

        if (healthFXParticles != null)
            healthFXParticles.Play();
    }

    public void SetNewHumanHealth(int health, int maxHumanHealth)
    {
    }

    /// <summary>
    /// Maps each player card to its pooled UICard; the per-card methods below index it directly and
    /// throw KeyNotFoundException for a card that was never added.
    /// </summary>
    private Dictionary<PlayerCard, UICard> uiCards = new Dictionary<PlayerCard, UICard>();

    /// <summary>
    /// Vertical spacing between stacked cards in the deck pile.
    /// </summary>
    public float uiCardDeckElementHeight = 0.1f;

    public void OnFireCard(PlayerCard card)
    {
        uiCards[card].OnFire();
    }

    public void OnCollectAmmo(PlayerCard card)
    {
        uiCards[card].OnCollectAmmo();
    }

    public void OnDiscardAbility(PlayerCard card)
    {
        uiCards[card].OnDiscardAbility(OnCardDiscardAbilityComplete);
    }

    /// <summary>
    /// Releases the card to the pool only when the discard came from the hero ability.
    /// </summary>
    void OnCardDiscardAbilityComplete(UICard uiCard)
    {
        if (uiCard.HeroDidDiscardAbility)
        {
            _uiCardPool.ReleaseCard(uiCard, true);
        }
    }

    /// <summary>
    /// Float division, so a maxReload of 0 yields infinity or NaN rather than an exception.
    /// </summary>
    public void SetNewReloadAmount(float currentReload, float maxReload)
    {
        weaponReloadBarMat.SetFloat(weaponReloadMaterialPropID, currentReload / maxReload);
    }

    /// <summary>
    /// With card data, the overheat ring's target scale is interpolated across that card's
    /// crosshairOverheatScaleRange by the overheat amount and multiplied by
    /// crosshairOverheatIndicatorScaleFactor; with none, it shrinks to zero.
    /// </summary>
    public void SetNewOverheatAmount(float currentOverheat, PlayerCardData data = null)
    {
        weaponOverheatBarMat.SetFloat(weaponOverheatMaterialPropID, currentOverheat);
        if (data)
        {
            crosshairOverheatIndicatorSpring.TargetValue = Vector3.one * data.crosshairOverheatScaleRange.Lerp(currentOverheat) * crosshairOverheatIndicatorScaleFactor;
        }
        else
        {
            crosshairOverheatIndicatorSpring.TargetValue = Vector3.zero;
        }
    }

    public void SetNewCardForCrosshair(PlayerCardData data)
    {
        // Stores the smallest scale of the card's range, times the scale factor, as the overheat
        // ring's start scale.
        _crosshairOverheatStartScale = Vector3.one * data.crosshairOverheatScaleRange.x * crosshairOverheatIndicatorScaleFactor;
    }

    public void SetUsingBoost(bool usingBoost)
    {
        isUsingBoost = usingBoost;
    }

    /// <summary>
    /// Writes the boost fraction to the bar material and leaves the bar holder inactive on every
    /// call.
    /// </summary>
    public void SetNewBoost(float boost, float maxBoost)
    {
        boostBarMat.SetFloat(boostBarMaterialPropID, boost / maxBoost);
        boostBarHolder.SetActive(false);
    }

    public GameObject beamIndicatorTemplate;
    UIBeamIndicator[] beamIndicators;
    ForcefieldWeapon[] shockWeapons;

    /// <summary>
    /// Creates one indicator per BeamWeapon found in the scene at call time; the template is active
    /// only while it is copied, so the clones start active and the template ends inactive.
    /// </summary>
    public void SetupBeamIndicators()
    {
        beamIndicatorTemplate.SetActive(true);

        BeamWeapon[] weapons = FindObjectsOfType<BeamWeapon>();

        beamIndicators = new UIBeamIndicator[weapons.Length];

        for (int i = 0; i < beamIndicators.Length; ++i)
        {
            beamIndicators[i] = new UIBeamIndicator();
            beamIndicators[i]._go = Instantiate(beamIndicatorTemplate, beamIndicatorTemplate.transform.parent);
            beamIndicators[i]._weapon = weapons[i];
            beamIndicators[i].Setup();
        }

        beamIndicatorTemplate.SetActive(false);
    }

    /// <summary>
    /// Captures the forcefield weapons present now; ones spawned later are not tracked until this
    /// is called again.
    /// </summary>
    public void SetupShockerIndicators()
    {
        shockWeapons = FindObjectsOfType<ForcefieldWeapon>();
    }

    public GameObject damageIndicatorTemplate;
    GameObject[] damageIndicators;
    Coroutine[] damageIndicatorRoutines;
    Material[] damageIndicatorMats;
    /// <summary>
    /// Index of the slot used most recently; requests cycle through the slots in turn.
    /// </summary>
    int lastDamageIndicatorIndex = 0;
    const int NUM_DAMAGE_INDICATORS = 6;
    const float DAMAGE_INDICATOR_ACTIVE_TIME = 2f;
    int damageIndicatorMaterialPropID = Shader.PropertyToID("_Opacity");

    /// <summary>
    /// Slot 0 is the template itself and slots 1 to 5 are clones under the same parent, giving six
    /// indicators that all start fully transparent.
    /// </summary>
    void SetupDamageIndicators()
    {
        damageIndicators = new GameObject[NUM_DAMAGE_INDICATORS];
        damageIndicatorRoutines = new Coroutine[NUM_DAMAGE_INDICATORS];
        damageIndicatorMats = new Material[NUM_DAMAGE_INDICATORS];

        for (int i = 0; i < damageIndicators.Length; ++i)
        {
            if (i > 0)
            {
                damageIndicators[i] = Instantiate(damageIndicatorTemplate, damageIndicatorTemplate.transform.parent);
            }
            else
            {
                damageIndicators[i] = damageIndicatorTemplate;
            }
            damageIndicatorMats[i] = damageIndicators[i].GetComponent<Renderer>().materials[0];
            damageIndicatorMats[i].SetFloat(damageIndicatorMaterialPropID, 0f);
        }
    }

    /// <summary>
    /// The index is advanced before use, so the first request after Setup uses slot 1, and after
    /// slot 5 it wraps to 0; reusing a slot stops its previous fade.
    /// </summary>
    public void RequestDamageIndicator(Vector3 hitSourceWorldPos, float hitIntensity)
    {
        hitIntensity = Mathf.Clamp01(hitIntensity);

        ++lastDamageIndicatorIndex;
        if (lastDamageIndicatorIndex >= NUM_DAMAGE_INDICATORS)
        {
            lastDamageIndicatorIndex = 0;
        }

        if (damageIndicatorRoutines[lastDamageIndicatorIndex] != null)
        {
            StopCoroutine(damageIndicatorRoutines[lastDamageIndicatorIndex]);
        }

        damageIndicatorRoutines[lastDamageIndicatorIndex] = StartCoroutine(PlayDamageIndicator(lastDamageIndicatorIndex, hitSourceWorldPos, hitIntensity));
    }

    /// <summary>
    /// The timer counts down from 2 s, so t runs from 1 to 0 and the cubic ease fades the opacity
    /// from full to clear; the indicator is re-aimed every frame so it follows the player's
    /// turning.
    /// </summary>
    IEnumerator PlayDamageIndicator(int indicatorIndex, Vector3 hitSourceWorldPos, float hitIntensity)
    {
        damageIndicatorMats[indicatorIndex].SetFloat(damageIndicatorMaterialPropID, 0f);
        Transform indicator = damageIndicators[indicatorIndex].transform;
        float timer = DAMAGE_INDICATOR_ACTIVE_TIME;
        while (timer >= 0f)
        {
            float t = timer / DAMAGE_INDICATOR_ACTIVE_TIME;

            RotateDamageIndicator(hitSourceWorldPos, ref indicator);

            damageIndicatorMats[indicatorIndex].SetFloat(damageIndicatorMaterialPropID, TorvaBexEasing.EaseInCubic(0f, 1f, t));

            yield return null;
            timer -= 1 * Time.deltaTime;
        }
        damageIndicatorMats[indicatorIndex].SetFloat(damageIndicatorMaterialPropID, 0f);
    }

    /// <summary>
    /// Projects the direction to the hit source and the camera's forward onto the horizontal plane,
    /// takes the unsigned angle between them (0 to 180), and gives it a sign from which side the
    /// source is on.
    /// </summary>
    public static void RotateDamageIndicator(Vector3 hitSourceWorldPos, ref Transform indicator)
    {
        Vector3 toSource = (hitSourceWorldPos - RM.playerPosition).normalized;
        toSource.y = 0f;

        Vector3 forward = RM.mechController.playerCamera.transform.forward;
        forward.y = 0f;

        float angle = Vector3.Angle(forward, toSource);

        // With Unity's axes, a source to the right of forward makes cross.y positive, so a source
        // directly right gives 90 degrees turned into -90, and one directly left keeps +90.
        Vector3 cross = Vector3.Cross(forward, toSource);

        if (cross.y > 0)
        {
            angle *= -1f;
        }

        Vector3 euler = Vector3.zero;
        euler.z = angle;

        indicator.rotation = Quaternion.Euler(euler);
    }

    public Transform[] uiCardHandPositions;
    public Transform uiCardDeckPosition;
    public Transform uiCardDiscardPosition;
    public GameObject uiCardPrefab;

    /// <summary>
    /// Only cards not already mapped get a pooled UICard, so calling this again for the same deck
    /// adds nothing twice.
    /// </summary>
    public void SetupUICards(PlayerCardDeck deck)
    {
        int numCards = deck.GetFixedDeck().Length;
        for (int i = 0; i < numCards; ++i)
        {
            PlayerCard card = deck.GetFixedDeck()[i];
            if (!uiCards.ContainsKey(card))
            {
                UICard cardObj = _uiCardPool.RequestCard(card, UICardHolder.transform);
                cardObj.gameObject.name = $"UICard {i}";
                uiCards.Add(card, cardObj);
            }
        }

        // Removing before adding keeps the handler from being subscribed twice when this runs more
        // than once.
        deck.OnCardRemoved -= OnCardRemovedFromPlayerDeck;
        deck.OnCardRemoved += OnCardRemovedFromPlayerDeck;
    }

    /// <summary>
    /// Cards moved back into the deck keep their UICard; others return to the pool, passing true
    /// only when the card is not ripping.
    /// </summary>
    void OnCardRemovedFromPlayerDeck(PlayerCard card, bool cardMovedToDeck)
    {
        if (!cardMovedToDeck && uiCards.ContainsKey(card))
        {
            _uiCardPool.ReleaseCard(uiCards[card], !uiCards[card].IsRipping());
        }
    }

    /// <summary>
    /// Returns every card to the pool, then starts an empty map.
    /// </summary>
    public void DeleteUICards()
    {
        foreach (var card in uiCards)
        {
            _uiCardPool.ReleaseCard(card.Value, false);
        }
        uiCards = new Dictionary<PlayerCard, UICard>();
    }

    /// <summary>
    /// Dictionary.Add throws if the card is already mapped.
    /// </summary>
    public void AddUICard(PlayerCard playerCard)
    {
        UICard card = _uiCardPool.RequestCard(playerCard, UICardHolder.transform);
        card.gameObject.name = $"UICard";
        uiCards.Add(playerCard, card);
    }

    /// <summary>
    /// Stacks deck cards upward from the deck anchor, for example index 2 with the default spacing
    /// of 0.1 sits 0.2 above it.
    /// </summary>
    void SetUICardDeckPosition(UICard uic, int index)
    {
        uic.SetTargetTransform(uiCardDeckPosition.localPosition + (Vector3.up * uiCardDeckElementHeight * index), uiCardDeckPosition.rotation, uiCardDeckPosition.localScale);
    }

    /// <summary>
    /// The first call activates the card HUD that Setup hid.
    /// </summary>
    public void UpdateCardAmmo(PlayerCard card, bool updateHUD = true)
    {
        uiCards[card].SetCardAmmo(card);

        if (!cardHUDUI.gameObject.activeInHierarchy)
            cardHUDUI.gameObject.SetActive(true);

        if (updateHUD)
            cardHUDUI.UpdateHUD(card);
    }
    /// <summary>
    /// Each card of the fixed deck goes to one of three places: stacked in the draw pile by its
    /// deck index, in the hand slot matching its hand index, or to the discard position.
    /// </summary>
    public void UpdateCardUI(PlayerCardDeck deck, bool onPickup = false, PlayerCardData cardData = null)
    {
        for (int i = 0; i < deck.GetFixedDeck().Length; ++i)
        {
            PlayerCard card = deck.GetFixedDeck()[i];

            if (deck.GetCurrentDeck().Contains(card))
            {
                SetUICardDeckPosition(uiCards[card], deck.GetCurrentDeck().IndexOf(card));
                uiCards[card].SetInHand(false);
                uiCards[card].SetCard(deck.GetFixedDeck()[i], onPickup);
            }
            else if (deck.GetCurrentHand().Contains(card))
            {
                // The hand index must be within uiCardHandPositions; only the card in hand slot 0
                // is shown as the preview.
                uiCards[card].SetTargetTransform(uiCardHandPositions[deck.GetCurrentHand().IndexOf(card)]);
                uiCards[card].SetCard(card, onPickup);

                bool preview = false;
                if (deck.GetCurrentHand().IndexOf(card) == 0)
                    preview = true;

                uiCards[card].SetInHand(preview);
            }
            else if (uiCards[card].HeroDidDiscardAbility == false)
            {
                // Cards whose discard came from the hero ability are skipped, since their discard
                // callback already returns them to the pool.
                uiCards[card].SetTargetTransform(uiCardDiscardPosition);
                uiCards[card].SetInHand(false);
            }
        }
    }

    /// <summary>
    /// Moves the card's spring 0.3 below its target so it springs back up.
    /// </summary>
    public void ShakeUICard(PlayerCard card)
    {
        uiCards[card].positionSpring.CurrentPos = uiCards[card].positionSpring.TargetValue + Vector3.down * 0.3f;
    }
}
