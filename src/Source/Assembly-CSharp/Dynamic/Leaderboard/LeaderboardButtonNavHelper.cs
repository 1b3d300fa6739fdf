/*
 * Keeps a shared button's upward navigation pointing at whichever of the global or friends tabs
 * was not just clicked. Start wires up the two click listeners.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LeaderboardButtonNavHelper : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private Button _globalButton;
    [SerializeField] private Button _friendsButton;

    private void Start()
    {
        _globalButton.onClick.AddListener(OnGlobalButtonClicked);
        _friendsButton.onClick.AddListener(OnFriendsButtonClicked);
    }

    private void OnGlobalButtonClicked()
    {
        // Navigation is a struct, so a copy is edited and assigned back; otherwise the change
        // would be lost.
        var n = _button.navigation;
        n.selectOnUp = _friendsButton;
        _button.navigation = n;
    }

    private void OnFriendsButtonClicked()
    {
        var n = _button.navigation;
        n.selectOnUp = _globalButton;
        _button.navigation = n;
    }
}
