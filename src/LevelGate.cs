/*
 * Level exit portal. SetCounter locks it while the count is positive or negative and unlocks it at
 * zero. SetUnlocked toggles particles, renderers, shader values, lasers and sounds, and disables
 * _collider while unlocked. A Player-tagged collider staying in the trigger while it is unlocked
 * wins the level one time. Start publishes the gate as the static Instance, which
 * FailStateDetector reads, and OnDestroy clears it.
 */
using UnityEngine;
using TMPro;

public class LevelGate : MonoBehaviour
{
    private bool _unlocked = true;
    /// <summary>
    /// Always false, so Start always begins the gate in the locked state.
    /// </summary>
    private bool startUnlocked = false;
    public TextMeshPro counterText;

    private bool _playerWon = false;
    public ParticleSystem teleportParticles;

    public Renderer portalMeshRenderer;
    private Material _portalMeshMat;
    /// <summary>
    /// Value of _Attack on the portal mesh while unlocked; locked uses 1.
    /// </summary>
    public float portalActiveAttackAmount = 0.275f;
    /// <summary>
    /// Shader property IDs cached so the SetFloat calls avoid string lookups.
    /// </summary>
    int MAT_ID_ATTACK = Shader.PropertyToID("_Attack");
    int MAT_ID_OPACITY = Shader.PropertyToID("_Opacity");

    public Renderer portalMagicRenderer;
    private Material _portalMagicMat;

    public Renderer portalCrystalInteriorRenderer;
    public GameObject[] portalLasers;
    public bool Unlocked { get { return _unlocked; } }

    /// <summary>
    /// Enabled only while the gate is locked.
    /// </summary>
    public Collider _collider;

    // Start is called before the first frame update
    void Start()
    {
        _portalMeshMat = portalMeshRenderer.material;
        _portalMagicMat = portalMagicRenderer.material;
        SetUnlocked(startUnlocked);

        // Instance is set after the initial SetUnlocked, so it is null until this gate's Start has
        // run.
        Instance = this;
    }

    private void OnDestroy()
    {
        // Clears Instance only if it still refers to this gate, so a gate registered later keeps
        // its registration.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public static LevelGate Instance { get; private set; }

    public void SetUnlocked(bool u)
    {
        _unlocked = u;
        _collider.enabled = !u;
        if (u)
        {
            teleportParticles.Play();
            portalMeshRenderer.enabled = true;
            portalMagicRenderer.enabled = true;
            portalCrystalInteriorRenderer.enabled = true;
            _portalMeshMat.SetFloat(MAT_ID_ATTACK, portalActiveAttackAmount);
            _portalMagicMat.SetFloat(MAT_ID_OPACITY, 1);
            // The unlock sound plays only when the main menu is off screen and RM accepts input;
            // the hum plays on every unlock.
            if (MainMenu.Instance().GetCurrentState() == MainMenu.State.OffScreen && RM.acceptInput)
                AudioController.Play("LEVELGATE_UNLOCK", gameObject.transform.position);
            AudioController.Play("LEVELGATE_HUM", gameObject.transform.position);



        }
        else
        {
            teleportParticles.Stop();
            portalMeshRenderer.enabled = false;
            portalMagicRenderer.enabled = false;
            portalCrystalInteriorRenderer.enabled = false;
            _portalMeshMat.SetFloat(MAT_ID_ATTACK, 1);
            _portalMagicMat.SetFloat(MAT_ID_OPACITY, 0);
        }

        for (var i = 0; i < portalLasers.Length; i++)
        {
            portalLasers[i].SetActive(u);
        }

        var currentLevel = Singleton<Game>.Instance.GetCurrentLevel();
        // In a boss-fight level, every child object is deactivated on each call, whether the gate
        // locks or unlocks.
        if (currentLevel != null && currentLevel.isBossFight)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    public void SetCounter(int count, string postText = "")
    {
        // Example: SetCounter(3, " left") shows "3 left" and locks the gate. A negative count
        // hides the text but still locks; zero hides the text and unlocks.
        if (count > 0)
        {
            counterText.text = count.ToString();
            if (postText != "")
            {
                counterText.text += postText;
            }
            SetUnlocked(false);
        }
        else if (count < 0)
        {
            counterText.text = "";
            SetUnlocked(false);
        }
        else
        {
            counterText.text = "";
            SetUnlocked(true);
        }

    }

    void OnTriggerStay(Collider other)
    {

        // _playerWon limits OnWin to a single call while the player stays inside.
        if (!_playerWon && _unlocked && other.CompareTag("Player"))
        {
            OnWin();
        }

    }

    public void OnWin()
    {

        _playerWon = true;

        Debug.Log("Won level");

        Singleton<Game>.Instance.OnLevelWin();
    }

    void Update()
    {
        // While locked, the counter points at the player camera and is then turned 180 degrees
        // about its own up axis, so its face turns toward the camera.
        if (!_unlocked && (RM.mechController != null) && (RM.mechController.playerCamera != null)) {
            counterText.transform.LookAt(RM.mechController.playerCamera.transform);
            counterText.transform.Rotate(Vector3.up * 180, Space.Self);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

}
