/*
 * Builds one campaign button per CampaignData by cloning a template button under the template's
 * own parent. Each clone is locked or unlocked from GameDataManager.campaignStats, and the first
 * clone becomes the screen's first navigation element. ResetButtons destroys the clones and clears
 * _setup, so the next Setup call rebuilds the list and rereads the lock state.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuScreenCampaigns : MenuScreen
{
    public MenuButtonCampaign _campaignButtonTemplate;

    private List<MenuButtonCampaign> _campaignButtons = new List<MenuButtonCampaign>();

    public void Setup(CampaignData[] campaigns)
    {
        // The guard makes repeated calls do nothing until ResetButtons has run.
        if (_setup)
            return;

        // The template is switched on only while cloning, so each copy starts active. It is
        // switched back off after the loop so the template itself never shows.
        _campaignButtonTemplate.gameObject.SetActive(true);

        for (int i = 0; i < campaigns.Length; i++)
        {
            MenuButtonCampaign button = Utils.InstantiateUI(_campaignButtonTemplate.gameObject, "Campaign Button", _campaignButtonTemplate.transform.parent).GetComponent<MenuButtonCampaign>();
            _campaignButtons.Add(button);
            button.SetCampaignData(campaigns[i]);
            // The lookup indexes campaignStats by campaignID, so every campaign passed in needs an
            // entry there.
            button.SetLocked(!GameDataManager.campaignStats[campaigns[i].campaignID].IsCampaignUnlocked());
        }

        if(_campaignButtons.Count > 0)
        {
            _firstNavElement = _campaignButtons[0].gameObject;
        }
        else
        {
            // With an empty campaign array, controller navigation starts on MainMenu's back
            // button.
            _firstNavElement = MainMenu.Instance()._backButton.gameObject;
        }

        _campaignButtonTemplate.gameObject.SetActive(false);
        _setup = true;
    }

    public void ResetButtons()
    {
        for (int i = 0; i < _campaignButtons.Count; i++)
        {
            Destroy(_campaignButtons[i].gameObject);
        }

        _campaignButtons = new List<MenuButtonCampaign>();
        _setup = false;
    }
}
