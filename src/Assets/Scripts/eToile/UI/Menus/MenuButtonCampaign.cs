/*
 * Button that shows a campaign's display name and, when played, clears the UI selection and asks
 * MainMenu to select that campaign by its ID; SetCampaignData must run first.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class MenuButtonCampaign : MenuButtonLockable
{
    public TextMeshProUGUI _textCampaignName;
    private CampaignData _campaignData;

    public void SetCampaignData(CampaignData d)
    {
        _textCampaignName.text = d.campaignDisplayName;
        _campaignData = d;
    }

    public void DoPlayCampaign()
    {
        EventSystem.current.SetSelectedGameObject(null);
        MainMenu.Instance().SelectCampaign(_campaignData.campaignID);
    }
}
