/*
 * Keeps its object alive across scene loads and, in Awake, hands its game and dialogue data to the
 * Game singleton.
 */
using ClockStone;
using UnityEngine;
using UnityEngine.SceneManagement;
using Input = GameInput;

public class DataHolder : MonoBehaviour
{
    public GameData gameData;
    public DialogueData dialogueData;

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
        Singleton<Game>.Instance.SetGameData(gameData, dialogueData);
    }
}
