/*
 * Exit that is always open: each frame the book turns to face the parent of the player camera, and
 * the first Player-tagged contact in its trigger wins the level one time.
 */
using UnityEngine;

public class LevelGateBookOfLife : MonoBehaviour
{
    private bool _playerWon = false;
    public Transform bookOfLifeObject;

    void Update()
    {
        if (RM.mechController != null)
        {
            // Only the mech controller is null-checked here; its playerCamera is used directly.
            bookOfLifeObject.LookAt(RM.mechController.playerCamera.transform.parent, Vector3.up);
        }
    }

    void OnTriggerStay(Collider other)
    {
        // _playerWon stops OnLevelWin from being called again while the player stays inside.
        if (!_playerWon && other.CompareTag("Player"))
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
}
