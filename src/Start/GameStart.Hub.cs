// The program's start, the hub's part: the location screen's own action button templates, big and small,
// each holder's button holding the hub action part that the screen sets up on its clones; the map's location
// buttons; the boss prefab's trail, shield and platform; the HUD's chase marker, which finds its chaser in
// the level.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    static void BuildLocationButtons(MainMenu menu)
    {
        MenuScreenLocation location = menu._screenLocation;
        Transform list = Child(location.transform, "ActionButtonList", typeof(RectTransform)).transform;
        location._menuButtonActionTemplateBig = LocationButton(list, "ActionButtonBig");
        location._menuButtonActionTemplateSmall = LocationButton(list, "ActionButtonSmall");

        // the map's button for each location of the missions' hub content, entering it
        MenuScreenMap map = menu._screenMap;
        List<MenuButtonMap> mapButtons = new List<MenuButtonMap>();
        foreach (CampaignData campaign in Singleton<Game>.Instance.GetGameData().campaigns)
        {
            foreach (HubContentLocationData entry in campaign.missionData.SelectMany(mission => mission.hubContentData.locationData))
            {
                if (mapButtons.Exists(b => b.locationData.locationID == entry.location.locationID))
                {
                    continue;
                }
                MenuButtonHolder holder = NewHolder(map.transform, entry.location.locationID);
                holder.gameObject.SetActive(false); // hidden until the map shows the locations of the current hub content
                holder.mapButtonLocation = entry.location;
                MenuButtonMap button = HeldButton<MenuButtonMap>(holder);
                button.locationData = entry.location;
                holder.onClickEvent.AddListener(button.OnPressButton);
                mapButtons.Add(button);
            }
        }
        map._mapButtons = mapButtons.ToArray();
    }

    static MenuButtonHolder LocationButton(Transform list, string name)
    {
        Transform holder = Child(list, name, typeof(RectTransform)).transform;
        Button button = (Button)Child(holder, "Button", typeof(Button));
        button.gameObject.AddComponent<MenuButtonBase>();
        button.gameObject.AddComponent<MenuButtonHubAction>()._button = button;
        MenuButtonHolder menuButtonHolder = holder.gameObject.AddComponent<MenuButtonHolder>();
        Wire(holder.gameObject);
        return menuButtonHolder;
    }

    static void PlaceBoss(EnemyBoss boss)
    {
        boss.bossTrail = new EnemyBossTrail
        {
            _trail = (TrailRenderer)Child(boss.transform, "Trail", typeof(TrailRenderer)),
            _particles = (ParticleSystem)Child(boss.transform, "TrailParticles", typeof(ParticleSystem)),
        };
        boss.shieldHolder = Child(boss.transform, "Shield", typeof(SphereCollider)).gameObject;
        boss.platformHolder = Child(boss.transform, "Platform", typeof(BoxCollider)).gameObject;
    }

    static void PlaceChaseUI(PlayerUI ui)
    {
        ChaseUI chase = (ChaseUI)Child(ui.transform, "ChaseUI", typeof(ChaseUI));
        chase.chaseUI = Child(chase.transform, "Marker", typeof(MeshRenderer)).transform;
        chase.chaseUIRenderer = chase.chaseUI.GetComponent<MeshRenderer>();
        chase.waitUIRenderer = (MeshRenderer)Child(chase.chaseUI, "WaitMarker", typeof(MeshRenderer));
    }
}
