/*
 * Drives the loading screen shown between scenes and a mission progress strip on it.
 * SetLoadingType picks one of three looks, and LoadScene reads that mode: CharacterTravel plays a
 * fixed 3.5 second fade sequence and then falls back to Normal, while Title skips the minimum
 * wait. On single-mode loads LoadScene deactivates the old scenes' root objects, resets time
 * scale, starts the async load and yields until both the load and any minimum time are done.
 * SetUpMissionProgressBar clones template dots, lines and crosshairs for a mission's levels, and
 * Update lays them out and animates them each frame while levelProgressHolder is active, sharing
 * m_timer and m_levelIndex.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.SceneManagement;
using UnityEngine.Rendering.PostProcessing;
using System.Collections;

using UnityEngine.Rendering;

public class MenuScreenLoading : MenuScreen
{
    public Image background;
    public PostProcessVolume postProcessVol;
    public Volume newPostProcessVol;
    public GameObject characterTravelHolder;

    private LoadingType _currentLoadingType;

    /// <summary>
    /// Length in seconds of LoadScene's travel sequence and the cap on m_timer in Update, so the
    /// bar fill and the current dot pop-in end together.
    /// </summary>
    private const float LOAD_TIME_CHARACTER = 3.5f;
    private const float LOAD_TIME_CHARACTER_FADE_IN = 0.2f;
    private const float LOAD_TIME_CHARACTER_FADE_OUT = 0.45f;

    /// <summary>
    /// Seconds the normal path keeps the screen up even when the scene loads sooner; also the
    /// length of a frontloaded wait.
    /// </summary>
    private float minimumLoadingTime = 1f;
    public float minNewPostProcessWeight = 0.1f;

    public UITipsWindow tipsWindow;

    public GameObject currentMissionIdicator;

    public GameObject crossHair;

    public GameObject progressDot;

    public GameObject progressBar;

    public GameObject levelProgressHolder;

    public GameObject mikeyIndicator;

    /// <summary>
    /// Clones of the templates, rebuilt by each SetUpMissionProgressBar call: one dot per level,
    /// one line fewer, and crosshairs only for levels before the current one.
    /// </summary>
    private RectTransform[] m_dots;

    private Vector3[] m_dotsStartPositions;

    private RectTransform[] m_lines;

    private RectTransform[] m_crossHairs;

    private RectTransform m_progressBar;

    private RectTransform m_progressDot;

    /// <summary>
    /// Seconds since setup, starting at 0.15 and clamped to LOAD_TIME_CHARACTER in Update.
    /// </summary>
    private float m_timer;

    private int m_levelIndex;

    private const string SCENE_DO_NOT_DESTROY = "DontDestroyOnLoad";

    public enum LoadingType
    {
        Normal,
        CharacterTravel,
        Title
    }

    void Start()
    {
        characterTravelHolder.SetActive(false);
        SetLoadingType(LoadingType.Normal);

        // These three objects serve as templates for clones, so the originals stay hidden.
        progressBar.SetActive(false);
        progressDot.SetActive(false);
        currentMissionIdicator.SetActive(false);
    }

    public void SetUpMissionProgressBar(LevelData levelData, MissionData missionData)
    {
        if (m_dots != null)
        {
            for (int i = 0; i < m_dots.Length; i++)
            {
                Object.Destroy(m_dots[i].gameObject);
            }
            m_dots = null;
        }

        if (m_lines != null)
        {
            for (int j = 0; j < m_lines.Length; j++)
            {
                Object.Destroy(m_lines[j].gameObject);
            }
            m_lines = null;
        }

        if (m_crossHairs != null)
        {
            for (int k = 0; k < m_crossHairs.Length; k++)
            {
                Object.Destroy(m_crossHairs[k].gameObject);
            }
            m_crossHairs = null;
        }

        if (m_progressBar != null)
        {
            Object.Destroy(m_progressBar.gameObject);
            m_progressBar = null;
        }

        if (m_progressDot != null)
        {
            Object.Destroy(m_progressDot.gameObject);
            m_progressDot = null;
        }

        currentMissionIdicator.SetActive(false);
        // After cleanup, null input leaves m_dots null, so Update skips the strip.
        if (levelData == null || missionData == null)
        {
            return;
        }

        // Search by reference; if levelData is absent the index ends at the count, so every level
        // shows as finished.
        m_levelIndex = 0;
        while (m_levelIndex < missionData.levels.Count)
        {
            if (missionData.levels[m_levelIndex] == levelData)
            {
                break;
            }
            m_levelIndex++;
        }

        m_timer = 0.15f;
        m_dots = new RectTransform[missionData.levels.Count];
        m_lines = new RectTransform[missionData.levels.Count - 1];
        m_crossHairs = new RectTransform[m_levelIndex];
        m_dotsStartPositions = new Vector3[m_dots.Length];

        Color colorInActive = new Color(0.35f, 0.35f, 0.35f);
        Color colorActive = new Color(0.95f, 0.95f, 0.95f);

        for (int l = 0; l < m_lines.Length; l++)
        {
            m_lines[l] = Object.Instantiate(progressBar).GetComponent<RectTransform>();
            m_lines[l].gameObject.SetActive(true);
            m_lines[l].SetParent(progressBar.transform.parent, false);
            m_lines[l].GetComponent<Image>().color = ((l >= m_levelIndex - 1) ? colorInActive : colorActive);
        }

        if (m_progressBar == null)
        {
            m_progressBar = Object.Instantiate(progressBar).GetComponent<RectTransform>();
            m_progressBar.gameObject.SetActive(true);
            m_progressBar.SetParent(progressBar.transform.parent, false);
            m_progressBar.GetComponent<Image>().color = colorActive;

            // At index 0 no line leads into the current level, so there is nothing to fill.
            if (m_levelIndex == 0)
            {
                m_progressBar.gameObject.SetActive(false);
            }
        }

        m_progressBar.SetAsLastSibling();

        for (int m = 0; m < m_dots.Length; m++)
        {
            m_dots[m] = Object.Instantiate(progressDot).GetComponent<RectTransform>();
            m_dots[m].SetParent(progressDot.transform.parent, false);
            m_dots[m].gameObject.SetActive(true);
            m_dots[m].GetComponent<Image>().color = ((m >= m_levelIndex) ? colorInActive : colorActive);

            // Crosshairs mark finished levels, each tilted at random up to 30 degrees either way;
            // scale is reset because SetParent here keeps world scale.
            if (m < m_levelIndex)
            {
                m_crossHairs[m] = Object.Instantiate(crossHair).GetComponent<RectTransform>();
                m_crossHairs[m].SetParent(levelProgressHolder.transform);
                m_crossHairs[m].localEulerAngles = Vector3.forward * Random.Range(-30f, 30f);
                m_crossHairs[m].gameObject.SetActive(true);
                m_crossHairs[m].localScale = Vector3.one;

                // Only the last finished level's crosshair bounces in, from twice its size over
                // 0.9 seconds.
                if (m == m_levelIndex - 1 && m_crossHairs[m].gameObject.activeInHierarchy)
                {
                    TorvaBexEasing.EaseLocalScaleFrom(m_crossHairs[m], m_crossHairs[m].localScale * 2f, 0.9f, TorvaBexEasing.EaseType.EaseOutBounce, null);
                }
            }
        }

        if (m_progressDot == null)
        {
            m_progressDot = Object.Instantiate(progressDot).GetComponent<RectTransform>();
            m_progressDot.SetParent(progressDot.transform.parent, false);
            m_progressDot.gameObject.SetActive(true);
            m_progressDot.GetComponent<Image>().color = colorActive;
        }

        m_progressDot.SetAsLastSibling();
        currentMissionIdicator.transform.SetAsLastSibling();
        currentMissionIdicator.SetActive(true);
    }

    public void Update()
    {
        // Layout assumes a fixed 900 unit height: dots 81 apart and 36 across, with noise offsets
        // up to 27 wide and 67.5 high after the factor of 3.
        if (m_dots != null && m_dots.Length != 0 && levelProgressHolder.activeSelf)
        {
            int screenHeight = 900;
            float dotSpacing = screenHeight * 0.09f;
            float wobbleHeight = screenHeight * 0.025f;
            float wobbleWidth = screenHeight * 0.01f;

            for (int i = 0; i < m_dots.Length; i++)
            {
                // Dots are centred on x 0, so three dots sit at -81, 0 and 81, all at y -200.
                m_dotsStartPositions[i] = new Vector3((m_dots.Length - 1) * (-dotSpacing) * 0.5f + i * dotSpacing, -200f, 0f);
                m_dots[i].localPosition = m_dotsStartPositions[i] + new Vector3(Mathf.PerlinNoise(Time.time * 0.5f, i * 2) * wobbleWidth, Mathf.PerlinNoise(Time.time * 0.5f + 10f, i * 2) * wobbleHeight, 0f) * 3f;
                m_dots[i].sizeDelta = new Vector2(screenHeight / 25f, screenHeight / 25f);

                if (i == m_levelIndex)
                {
                    currentMissionIdicator.GetComponent<RectTransform>().localPosition = m_dots[i].localPosition + Vector3.up * (m_dots[i].sizeDelta.y + 2f);
                    m_progressDot.localPosition = m_dots[i].localPosition;
                    m_progressDot.sizeDelta = new Vector2(screenHeight / 25f, screenHeight / 25f);
                    // Scale stays 0 until m_timer passes 3.15 s (0.9 of 3.5) and reaches 1 at 3.5
                    // s, so the current dot pops in at the end.
                    m_progressDot.localScale = Vector3.one * Mathf.Clamp01(m_timer / LOAD_TIME_CHARACTER - 0.9f) * 10f;
                }
            }

            for (int j = 0; j < m_crossHairs.Length; j++)
            {
                m_crossHairs[j].localPosition = m_dots[j].localPosition;
                m_crossHairs[j].sizeDelta = new Vector2(screenHeight / 20f, screenHeight / 20f);
            }

            m_timer += Time.deltaTime;
            m_timer = Mathf.Clamp(m_timer, 0f, LOAD_TIME_CHARACTER);

            for (int k = 0; k < m_lines.Length; k++)
            {
                // Each line sits on its start dot and turns toward the next one (atan2 in radians
                // times 180/pi gives degrees). With a width of 1, it is scaled in x by the gap so
                // that it reaches the next dot.
                m_lines[k].localPosition = m_dots[k].localPosition + Vector3.forward * 4f;
                Vector3 lineDirection = Vector3.Normalize(m_dots[k + 1].localPosition - m_dots[k].localPosition);
                float lineLength = Vector3.Distance(m_dots[k].localPosition, m_dots[k + 1].localPosition);
                m_lines[k].eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(lineDirection.y, lineDirection.x) * 57.29578f);
                m_lines[k].localScale = new Vector3(lineLength, 1f, 1f);
                m_lines[k].sizeDelta = new Vector2(1f, screenHeight / 100f);

                if (k == m_levelIndex - 1)
                {
                    // The fill runs from the start dot's edge to a quarter of the next dot's width
                    // before its centre. For an 81 unit line and 36 unit dots that is about 0.22
                    // to 0.89, and the 1.1 factor carries the final fill to about 0.96.
                    Vector2 progressRange = new Vector2(Mathf.InverseLerp(0f, lineLength, m_dots[k].sizeDelta.x * 0.5f), Mathf.InverseLerp(0f, lineLength, lineLength - m_dots[k + 1].sizeDelta.x * 0.25f));
                    float progressFill = Remap(Mathf.Clamp01(m_timer / LOAD_TIME_CHARACTER) * 1.1f, 0f, 1f, progressRange.x, progressRange.y);
                    m_progressBar.localPosition = m_dots[k].localPosition + Vector3.forward * 2f;
                    m_progressBar.eulerAngles = m_lines[k].eulerAngles;
                    m_progressBar.sizeDelta = new Vector2(1f, screenHeight / 100f);
                    m_progressBar.localScale = Vector3.Scale(m_lines[k].localScale, new Vector3(progressFill, 1f, 1f));
                }
            }
        }
    }

    /// <summary>
    /// Linear map between ranges, for example Remap(0.5, 0, 1, 0.2, 0.9) gives 0.55; from1 and to1
    /// must differ.
    /// </summary>
    public float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    /// <summary>
    /// Deactivates rather than unloads: each root object of every loaded scene not named sceneName
    /// is switched off.
    /// </summary>
    private void UnloadAllScenesExcept(string sceneName)
    {
        int sceneCount = SceneManager.sceneCount;
        for (int i = 0; i < sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (scene.name != sceneName)
            {
                for (int j = 0; j < scene.GetRootGameObjects().Length; j++)
                {
                    scene.GetRootGameObjects()[j].SetActive(false);
                }
            }
        }
    }

	public IEnumerator LoadScene(string sceneName, LoadSceneMode sceneMode, bool enforceMinimumTime, bool frontloadWait = false, float accumulatedLoadTime = 0f)
    {
        if (sceneMode == LoadSceneMode.Single)
        {
            UnloadAllScenesExcept("DontDestroyOnLoad");
        }

        if (_currentLoadingType == LoadingType.Title)
        {
            enforceMinimumTime = false;
        }

        // Time scale is set to 1 because the waits below count Time.deltaTime, which a paused
        // scale would stall.
        if (RM.time != null)
        {
            RM.time.SetTargetTimescale(1f, true);
        }
        else
        {
            Time.timeScale = 1f;
        }

        if (RM.Pointer != null)
        {
            RM.Pointer.Visible = false;
        }

        // Minimum time left after time already spent: 0.3 s spent leaves 0.7 s, and 1.2 s leaves
        // 0.
        float timer = Mathf.Max(minimumLoadingTime - accumulatedLoadTime, 0f);
        if (!enforceMinimumTime)
        {
            timer = 0f;
        }

        WaitForEndOfFrame frameWait = new WaitForEndOfFrame();
        float loadTime = minimumLoadingTime;
        // Travel replaces the minimum wait. Over 3.5 s the fade value drops from 1 to 0 in the
        // first 0.2 s, stays at 0, then climbs back to 1 from 3.05 s. The old volume weight and
        // background alpha follow it, and the new volume moves between 0.1 and 1.
        if (_currentLoadingType == LoadingType.CharacterTravel)
        {
            Singleton<Audio>.Instance.StopAll(LOAD_TIME_CHARACTER_FADE_IN);
            float characterTimer = 0f;
            timer = 0f;
            while (characterTimer <= LOAD_TIME_CHARACTER)
            {
                float fadeAmount = 0f;
                if (characterTimer <= LOAD_TIME_CHARACTER_FADE_IN)
                {
                    fadeAmount = Mathf.InverseLerp(LOAD_TIME_CHARACTER_FADE_IN, 0f, characterTimer);
                    postProcessVol.weight = fadeAmount;
                    newPostProcessVol.weight = Mathf.Lerp(minNewPostProcessWeight, 1, fadeAmount);
                    background.SetAlpha(fadeAmount);
                }
                else if (characterTimer >= LOAD_TIME_CHARACTER - LOAD_TIME_CHARACTER_FADE_OUT)
                {
                    fadeAmount = Mathf.InverseLerp(LOAD_TIME_CHARACTER - LOAD_TIME_CHARACTER_FADE_OUT, LOAD_TIME_CHARACTER, characterTimer);
                    postProcessVol.weight = fadeAmount;
                    newPostProcessVol.weight = Mathf.Lerp(minNewPostProcessWeight, 1, fadeAmount);
                    background.SetAlpha(fadeAmount);
                }
                else
                {
                    postProcessVol.weight = fadeAmount;
                    newPostProcessVol.weight = Mathf.Lerp(minNewPostProcessWeight, 1, fadeAmount);
                    background.SetAlpha(fadeAmount);
                }
                yield return null;
                characterTimer += 1f * Time.deltaTime;
            }
            // Travel plays once; later loads use the normal look unless SetLoadingType is called
            // again.
            SetLoadingType(LoadingType.Normal);
        }

        // A frontloaded wait spends the minimum time before the load starts instead of alongside
        // it.
        if (frontloadWait)
        {
            timer = 0f;
            yield return new WaitForSeconds(loadTime);
        }

        AsyncOperation loadOp = SceneManager.LoadSceneAsync(sceneName, sceneMode);

        // Yields at each frame end until the minimum time is used up and the load reports done.
        while (timer > 0f || !loadOp.isDone)
        {
            yield return frameWait;
            timer -= Time.deltaTime;
        }

        if (RM.Pointer != null)
        {
            RM.Pointer.Visible = true;
        }
    }

    public override void SetVisible(bool vis, bool animate, bool interactable = true)
    {
        base.SetVisible(vis, animate, interactable);
    }

    /// <summary>
    /// Always passes false, so the screen hides without animation.
    /// </summary>
    public override void OnSetInvisible(bool animate)
    {
        base.OnSetInvisible(false);
    }

    /// <summary>
    /// All modes make the background opaque. Only CharacterTravel shows levelProgressHolder, which
    /// Update requires, and refreshes the tips; Title also hides mikeyIndicator.
    /// </summary>
    public void SetLoadingType(LoadingType newType)
    {
        _currentLoadingType = newType;

        switch (newType)
        {
            case LoadingType.Normal:
                background.SetAlpha(1f);
                characterTravelHolder.SetActive(false);
                levelProgressHolder.SetActive(false);
                mikeyIndicator.SetActive(true);
                break;
            case LoadingType.CharacterTravel:
                background.SetAlpha(1f);
                characterTravelHolder.SetActive(true);
                levelProgressHolder.SetActive(true);
                mikeyIndicator.SetActive(true);
                tipsWindow.SetupTips();
                tipsWindow.Refresh(true);
                break;
            case LoadingType.Title:
                background.SetAlpha(1f);
                characterTravelHolder.SetActive(false);
                levelProgressHolder.SetActive(false);
                mikeyIndicator.SetActive(false);
                break;
        }
    }
}
