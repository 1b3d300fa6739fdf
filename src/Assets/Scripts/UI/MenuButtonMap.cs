/*
 * A map button for one location, or for an actor's relationship conversation once SetActor is
 * called. At Start it registers with the localized text system and fills an info panel with a
 * bulleted, translated list of the location's action descriptions. The panel is visible only while
 * the button is hovered or selected. On new-content checks it builds one MenuActorDisplay per
 * distinct actor with an enabled conversation at the location. Pressing enters the location or,
 * when an actor is set, plays that actor's unplayed conversation.
 */
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
public class MenuButtonMap : MenuButtonLockable, TorvaBexLocalizedTextObject_Interface, ISelectHandler, IEventSystemHandler, IDeselectHandler
{
    public TextMeshProUGUI text;

    public LocationData locationData;

    [Header("Info Panel")]
    public CanvasGroup infoPanel;
    public TextMeshProUGUI infoPanelText;
    public TorvaBexLocalizedText localizedText;
        /// <summary>
        /// Stays at -1 until Localize looks up the base font id once from the panel's current font.
        /// </summary>
        [SerializeField] private int m_fontIndex = -1;
        const string INFO_PANEL_BULLET = "... ";

        [Header("Relationship Button")]
        public Image actorSprite;
        ActorData _currentActor;

    public UnityEvent<GameObject> onSubmitPressed;

    [Header("Hub Action Indicators")]
    public MenuActorDisplay actorDisplayTemplate;
    public GameObject showWhenHubActorsPresent;
    List<MenuActorDisplay> _actorDisplays = new List<MenuActorDisplay>();

    #region TorvaBexLocalizedTextObject_Interface Implementation

    /// <summary>
    /// Rebuilds the panel text: each description is translated and prefixed with the bullet, and
    /// entries are joined by &lt;br&gt;. For example, two descriptions give "... A&lt;br&gt;... B".
    /// The replacement font is applied afterwards.
    /// </summary>
    public void Localize()
    {
        if (m_fontIndex < 0)
            m_fontIndex = TorvaBexLocalizedTextLord.GetInstance().fontLib.GetBaseId(infoPanelText.font);

        infoPanelText.text = "";

        for (int i = 0; i < locationData.actionDescriptions.Length; i++)
        {
            if(i > 0)
            {
                infoPanelText.text += "<br>";
            }
            infoPanelText.text += INFO_PANEL_BULLET + LocalizationManager.GetTranslation(locationData.actionDescriptions[i]);
        }



        ChangeFont();
    }

    public void SetKey(string key)
    {
    }

    /// <summary>
    /// Does nothing until Localize has resolved a font index.
    /// </summary>
    public void ChangeFont()
    {
        if (m_fontIndex < 0)
            return;
        infoPanelText.font = TorvaBexLocalizedTextLord.GetInstance().fontLib.GetReplacement_TMP_FONT(m_fontIndex);
    }


    #endregion

    // Start is called before the first frame update
    public override void Start()
    {
        base.Start();
        TorvaBexLocalizedTextLord.GetInstance().AddText(this);
        // A location assigned in the inspector is applied at start.
        if (locationData != null)
            SetLocation(locationData);

        // The panel starts hidden and appears on hover or selection.
        infoPanel.alpha = 0;
    }

    public void SetLocation(LocationData ld)
    {
        // Sets the name key on localizedText, then rebuilds the panel text for the new location.
        localizedText.SetKey(ld.locationName);
        locationData = ld;

        Localize();
    }

    public void OnPressButton()
    {
        // With an actor set, the button never enters the location. The conversation plays only if
        // its ID is non-empty and its hub variable is 0 or below. Once it ends, the variable is
        // set and the map is shown again.
        if (_currentActor != null)
        {
            if (_currentActor.relationshipConversationID != "" && GameDataManager.GetHubVariable(_currentActor.relationshipConversationID) <= 0)
            {
                MainMenu.Instance().PlayDialogue(_currentActor.relationshipConversationID, () =>
                {
                    GameDataManager.SetHubVariable(_currentActor.relationshipConversationID);
                    MainMenu.Instance().GoToMap();
                }
                );
            }
            return;
        }

        // onSubmitPressed is invoked with this game object after EnterLocation.
        MainMenu.Instance().EnterLocation(locationData);
        if (onSubmitPressed != null)
            onSubmitPressed.Invoke(gameObject);
    }

    #region NewContentStatuses
    protected override void _CheckNewContent()
    {
        // The base call ensures the icon exists and is hidden. Then this location is checked,
        // filling _hubActorData, and the actor displays are rebuilt from that list.
        base._CheckNewContent();
        CheckNewContent(locationData);
        SetupActorDisplays();
    }

    protected void SetupActorDisplays()
    {
        // The indicator stays hidden unless at least one actor display is created.
        showWhenHubActorsPresent.SetActive(false);
        if (actorDisplayTemplate == null)
            return;

        // Displays from the previous check are destroyed on every rebuild.
        for (int i = 0; i < _actorDisplays.Count; i++)
        {
            Destroy(_actorDisplays[i].gameObject);
        }

        _actorDisplays.Clear();
        _actorDisplays.TrimExcess();

        if (_hubActorData != null)
        {
            for (int i = 0; i < _hubActorData.Count; i++)
            {
                // Clones are made from the template into the template's parent; the template
                // itself is hidden at the end.
                GameObject newActorDisplay = Utils.InstantiateUI(actorDisplayTemplate.gameObject, "ActorDisplay", actorDisplayTemplate.transform.parent);
                MenuActorDisplay newActorDisplayScript = newActorDisplay.GetComponent<MenuActorDisplay>();
                newActorDisplayScript.SetHubActorData(_hubActorData[i]);
                _actorDisplays.Add(newActorDisplayScript);
                newActorDisplay.SetActive(true);
            }
            if (_hubActorData.Count > 0)
            {
                showWhenHubActorsPresent.SetActive(true);
            }
        }
        actorDisplayTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Counts only enabled Conversation actions whose display actor is non-null and whose ID is not
    /// "NONE". Each actor appears once, and its first action decides hasNewContent. For example,
    /// two conversations with the same actor, the first unseen (variable 0), give one entry with
    /// hasNewContent true.
    /// </summary>
    protected override List<HubActorData> GetHubActorData(List<HubAction> hubActions)
    {
        List<HubActorData> actorDatas = new();
        List<ActorData> actorDatasOnly = new();
        for (int i = 0; i < hubActions.Count; i++)
        {
            if (hubActions[i].GetActionState() == HubAction.ActionState.Enabled)
            {
                if (hubActions[i].actionType == HubAction.ActionType.Conversation)
                {
                    if (!actorDatasOnly.Contains(hubActions[i].conversationDisplayActor) && hubActions[i].conversationDisplayActor != null && hubActions[i].conversationDisplayActor.ID != "NONE")
                    {
                        HubActorData newData = new HubActorData(hubActions[i].conversationDisplayActor);
                        newData.hasNewContent = GameDataManager.GetHubVariable(hubActions[i].ID) == 0;
                        actorDatas.Add(newData);
                        actorDatasOnly.Add(hubActions[i].conversationDisplayActor);
                    }
                }
            }
        }
        return actorDatas;
    }


    #endregion

    #region MouseEvents

    /// <summary>
    /// Hovering and selection both toggle the same panel alpha.
    /// </summary>
    public override void OnPointerEnter(PointerEventData pointerEventData)
    {
        infoPanel.alpha = 1;
    }

    public override void OnPointerExit(PointerEventData pointerEventData)
    {
        infoPanel.alpha = 0;
    }

    public void OnSelect(BaseEventData eventData)
    {
        infoPanel.alpha = 1;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        infoPanel.alpha = 0;
    }

    #endregion

    #region Relations
    public void SetActor(ActorData actor)
    {
        // Without an actorSprite, the actor is not stored and the button keeps its location
        // behavior.
        if(actorSprite != null)
        {
            _currentActor = actor;
            UpdateActorSprite();
            // Replaces the location list with a line naming the actor.
            infoPanelText.text = GetRelationshipButtonInfoText(_currentActor);
        }
    }

    string GetRelationshipButtonInfoText(ActorData actor)
    {
        return INFO_PANEL_BULLET + actor.displayName + " wants to talk to you.";
    }

    void UpdateActorSprite()
    {
        if(_currentActor != null && actorSprite != null)
        {
            actorSprite.sprite = _currentActor.relationshipPortrait;
            actorSprite.transform.localPosition = _currentActor .relationshipPortraitPosition;
            actorSprite.transform.localScale = Vector3.one * _currentActor.relationshipPortraitScale;
        }
    }

    /// <summary>
    /// While running in the editor, the portrait is re-applied from the actor data every frame.
    /// </summary>
    private void Update()
    {
        if (Application.isEditor)
        {
            UpdateActorSprite();
        }
    }

    #endregion
}
