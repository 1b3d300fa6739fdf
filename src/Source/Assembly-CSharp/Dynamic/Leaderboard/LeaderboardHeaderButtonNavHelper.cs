/*
 * Clicking either leaderboard tab moves the EventSystem selection to the other tab, so controller
 * focus alternates between them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LeaderboardHeaderButtonNavHelper : MonoBehaviour
{
    [SerializeField] private Button _globalButton;
    [SerializeField] private Button _friendsButton;

    private void Start()
    {
        _globalButton.onClick.AddListener(OnGlobalButtonClicked);
        _friendsButton.onClick.AddListener(OnFriendsButtonClicked);
    }

    private void OnGlobalButtonClicked()
    {
        // Requires EventSystem.current to exist when the click fires.
        EventSystem.current.SetSelectedGameObject(_friendsButton.gameObject);
    }

    private void OnFriendsButtonClicked()
    {
        EventSystem.current.SetSelectedGameObject(_globalButton.gameObject);
    }
}
