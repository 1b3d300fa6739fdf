/*
 * Deactivates every GameObject listed in gameObjectsToTurnOff once, when Start runs.
 */
using UnityEngine;

public class TurnOffObject : MonoBehaviour
{
    public GameObject[] gameObjectsToTurnOff;

    void Start()
    {
        for (int i = 0; i < gameObjectsToTurnOff.Length; i++)
        {
            gameObjectsToTurnOff[i].SetActive(false);
        }
    }
}
