/*
 * Shows the relationship reward archive panel: a progress count, an unread count, and three
 * buttons for sidequests, conversations and memories. SetCount stores which categories exist and
 * which are hidden, and sets the texts. SetVisible then reads those stored flags to show, hide or
 * lock each button and to choose which one gets controller focus. SetCount should therefore be
 * called before SetVisible, or the buttons use the flags from the previous call, which start as
 * false.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MenuCharacterRelationshipRewardArchive : MonoBehaviour
{

    public TextMeshProUGUI countText;
    public TextMeshProUGUI unreadCountText;
    public Animator animator;

    public const string ANIM_ID_VISIBLE = "VISIBLE";
    public MenuButtonLockable buttonSidequest;
    public TorvaBexLocalizedText buttonSidequest_Localized;

    public MenuButtonLockable buttonConversation;
    public TorvaBexLocalizedText buttonConversation_Localized;

    public MenuButtonLockable buttonMemory;
    public TorvaBexLocalizedText buttonMemory_Localized;

    public CanvasGroup canvasGroup;

    /// <summary>
    /// Availability flags written by SetCount and read by SetVisible. An unavailable button stays
    /// shown but is locked.
    /// </summary>
    bool _hasSidequests;
    bool _hasConversations;
    bool _hasMemories;

    /// <summary>
    /// Hide flags written by SetCount. A hidden button's holder is deactivated entirely, whether or
    /// not it is available.
    /// </summary>
    bool _hideSidequests = false;
    bool _hideConversations = false;
    bool _hideMemories = false;

    public void SetCount(int countMax, int countCurrent, int unreadCount, bool hasSidequests, bool hasConversations, bool hasMemories,
        bool hideSidequests, bool hideConversations, bool hideMemories)
    {
        _hasSidequests = hasSidequests;
        _hasConversations = hasConversations;
        _hasMemories = hasMemories;
        _hideSidequests = hideSidequests;
        _hideConversations = hideConversations;
        _hideMemories = hideMemories;


        // For example, countCurrent 3 and countMax 10 give "3 / 10".
        countText.text = countCurrent.ToString() + " / " + countMax.ToString();
        if (unreadCountText != null) unreadCountText.text = unreadCount.ToString();

        // With unread entries the sidequest label uses a separate key and passes the unread count
        // as the replacement for "[{0}]". Otherwise it falls back to the plain key.
        if (unreadCount > 0) buttonSidequest_Localized.SetKey("Interface/RELATIONSHIP_SIDEQUEST_UN", new TorvaBexReplacementPair("[{0}]", unreadCount));
        else buttonSidequest_Localized.SetKey("Interface/RELATIONSHIP_SIDEQUEST");
        buttonConversation_Localized.SetKey("Interface/RELATIONSHIP_CONVERSATION");
        buttonMemory_Localized.SetKey("Interface/RELATIONSHIP_MEMORY");
    }


    public void SetVisible(bool visible, bool animate)
    {
        animator.SetBool(ANIM_ID_VISIBLE, visible);

        // Remembered so that a button that already has focus can keep it when the panel is
        // refreshed.
        GameObject current = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        GameObject firstSelection = null;
        if (buttonSidequest != null)
        {
            GameObject sideQuest = buttonSidequest.ButtonHolder.ButtonRef.gameObject;
            // The sidequest button is the default focus only when it is both shown and available.
            firstSelection = !_hideSidequests && _hasSidequests ? sideQuest : firstSelection;

            buttonSidequest.ButtonHolder.gameObject.SetActive(!_hideSidequests);
            buttonSidequest.ButtonHolder.ForceVisible(null);
            buttonSidequest.SetLocked(!_hasSidequests);
        }
        if (buttonConversation != null)
        {
            GameObject conversation = buttonConversation.ButtonHolder.ButtonRef.gameObject;
            // The conversation button takes focus if nothing was chosen yet, or if it is the
            // current selection, and only when it is shown and available. For example, if
            // sidequests are available but the conversation button is already selected, focus
            // stays on the conversation button.
            firstSelection = (firstSelection == null || conversation == current) && !_hideConversations && _hasConversations ? conversation : firstSelection;

            buttonConversation.ButtonHolder.gameObject.SetActive(!_hideConversations);
            buttonConversation.ButtonHolder.ForceVisible(null);
            buttonConversation.SetLocked(!_hasConversations);
        }
        if (buttonMemory != null)
        {
            GameObject memory = buttonMemory.ButtonHolder.ButtonRef.gameObject;
            // The same rule is applied last for memories, so a currently selected memory button
            // overrides the earlier choices.
            firstSelection = (firstSelection == null || memory == current) && !_hideMemories && _hasMemories ? memory : firstSelection;

            buttonMemory.ButtonHolder.gameObject.SetActive(!_hideMemories);
            buttonMemory.ButtonHolder.ForceVisible(null);
            buttonMemory.SetLocked(!_hasMemories);
        }
        // Without animation the animator jumps straight to its end state instead of transitioning
        // through the VISIBLE bool.
        if (!animate)
        {
            if (visible) animator.Play("IDLE");
            else animator.Play("HIDDEN");
        }

        canvasGroup.interactable = visible;
        // firstSelection stays null when no category is both shown and available, which leaves
        // nothing selected.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(firstSelection);
    }
}
