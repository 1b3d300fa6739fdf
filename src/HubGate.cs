/*
 * Hub portal whose unlocked state follows whether the current story mission is in progress. While
 * unlocked it spins and shows the unlocked colour. A Player-tagged collider staying in the trigger
 * starts the current level one time.
 */
using UnityEngine;

public class HubGate : MonoBehaviour
{
    bool _unlocked = true;
    public Renderer gateRenderer;
    Material _gateMat;
    public Color lockedColor;
    public Color unlockedColor;
    public float unlockedRotateSpeed = 20.0f;

    private bool _playerWon = false;

    // Start is called before the first frame update
    void Start()
    {
        // Reading Renderer.material gives this renderer its own material instance, so the colour
        // changes below affect only this gate.
        _gateMat = gateRenderer.material;
        // Start and Refresh use the same lookup, so Refresh re-syncs the gate after the mission
        // state changes.
        SetUnlocked(GameDataManager.missionStats[Singleton<Game>.Instance.GetGameData().GetCurrentStoryMission(false)].IsMissionInProgress());
    }

    public void Refresh() 
    {

        SetUnlocked(GameDataManager.missionStats[Singleton<Game>.Instance.GetGameData().GetCurrentStoryMission(false)].IsMissionInProgress());

    }

    public void SetUnlocked(bool u)
    {
        _unlocked = u;
        // Both colours are written to the shader's _Color property.
        _gateMat.SetColor("_Color", u ? unlockedColor : lockedColor);
    }

    void OnTriggerStay(Collider other)
    {

        // _playerWon makes OnWin run once, even though OnTriggerStay keeps firing while the player
        // remains inside.
        if (!_playerWon && other.CompareTag("Player") && _unlocked)
        {
            OnWin();
        }

    }

    public void OnWin()
    {

        _playerWon = true;

        Debug.Log("Entered Hub Gate");

        Singleton<Game>.Instance.PlayCurrentLevel(true);

        // Hides the gate mesh once the level has been started from it.
        gateRenderer.enabled = false;
    }

    void Update()
    {
        if (_unlocked)
        {
            gateRenderer.transform.Rotate(Vector3.up, unlockedRotateSpeed * Time.deltaTime);
        }
    }
}
