// The program's start, the menus' part: the button templates that the campaign, mission and level screens
// clone, each in its screen's list and held by its own MenuButtonHolder, with its button wired to its
// handler as the scene wired it; the pause, results and staging screens' buttons, the story cards' own texts,
// the rank-up display's clip events; the mission-complete scene.
using System;
using System.Collections;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;

public static partial class GameStart
{
    static void BuildMenuButtons(MainMenu menu)
    {
        MenuButtonCampaign campaign = menu._screenCampaigns._campaignButtonTemplate;
        UnityEventTools.AddPersistentListener(campaign._button.onClick, campaign.DoPlayCampaign);

        menu._screenMission._missionMenuButtonTemplate = NewHolder(menu._screenMission.transform, "MissionButton");
        MenuButtonMission mission = HeldButton<MenuButtonMission>(menu._screenMission._missionMenuButtonTemplate);
        UnityEventTools.AddPersistentListener(mission.ButtonHolder.onClickEvent, mission.DoPlayMission);

        menu._screenLevel._levelButtonTemplate = NewHolder(menu._screenLevel.transform, "LevelButton");
        MenuButtonLevel level = HeldButton<MenuButtonLevel>(menu._screenLevel._levelButtonTemplate);
        UnityEventTools.AddPersistentListener(level.ButtonHolder.onClickEvent, level.DoPlayLevel);

        MenuScreenPause pause = menu._screenPause;
        pause._buttonRestartLevel.AddComponent<Button>().onClick.AddListener(menu.OnPressButtonResetLevel);
        pause._buttonReturnToHub.AddComponent<Button>().onClick.AddListener(menu.ReturnToHub);
        pause._buttonArchive.AddComponent<Button>().onClick.AddListener(() => Singleton<Game>.Instance.QuitToLastLevelSelected());
        pause._buttonPlayNextLevel.AddComponent<Button>().onClick.AddListener(menu.OnPressButtonNextLevel);
        pause._buttonCompleteMission.AddComponent<Button>().onClick.AddListener(pause.CompleteMission);
        pause._buttonShop.AddComponent<Button>().onClick.AddListener(() => menu.SetState(MainMenu.State.StoreSidequest));
        pause._buttonRestartLevelRush.AddComponent<Button>().onClick.AddListener(menu._screenLevelRushComplete.OnRestartButtonPressed);

        // the results screen's buttons, each in its own holder
        MenuScreenResults results = (MenuScreenResults)menu._screenResults;
        results._buttonFinishMission = WiredHolder(results.transform, "FinishMissionButton", results.OnPressButtonCompleteMission);
        results._buttonContine = WiredHolder(results.transform, "ContinueButton", menu.OnPressButtonNextLevel);
        results._buttonReplay = WiredHolder(results.transform, "ReplayButton", menu.OnPressButtonResetLevel);
        results._buttonReturnToHub = WiredHolder(results.transform, "ReturnToHubButton", menu.ReturnToHub);
        results._buttonReturnToHubTop = WiredHolder(results.transform, "ReturnToHubTopButton", menu.ReturnToHub);
        results._buttonJobArchive = WiredHolder(results.transform, "JobArchiveButton", () => Singleton<Game>.Instance.QuitToLastLevelSelected());
        results._buttonReturnToSidequestShop = WiredHolder(results.transform, "SidequestShopButton", () => menu.SetState(MainMenu.State.StoreSidequest));

        MenuScreenStaging staging = menu._screenStaging;
        staging.completeMissionButton = NewHolder(staging.transform, "CompleteMissionButton");
        UnityEventTools.AddPersistentListener(staging.completeMissionButton.onClickEvent, staging.CompleteMission);
        staging.nextLevelButton = NewHolder(staging.transform, "NextLevelButton");
        UnityEventTools.AddPersistentListener(staging.nextLevelButton.onClickEvent, menu.OnPressButtonNextLevel);
        staging.buttonsToLoad.Add(WiredHolder(staging.transform, "InventoryButton", staging.OnPressButtonInventory));

        MenuScreenTitleCard titleCard = menu._screenTitleCard;
        titleCard.titleText_Localized = LocalizedText(titleCard.transform, "TitleText");
        titleCard.titleTextEcho_Localized = LocalizedText(titleCard.transform, "TitleTextEcho");
        titleCard.neonsRemainingText_Localized = LocalizedText(titleCard.transform, "NeonsRemainingText");
        titleCard.neonsRemainingTextEcho_Localized = LocalizedText(titleCard.transform, "NeonsRemainingTextEcho");

        MenuScreenRankUpDisplay rankUp = ((MenuScreenResults)menu._screenResults).rankDisplay;
        rankUp.textHeader_Localized = LocalizedText(rankUp.transform, "Header");
        rankUp.textDescription_Localized = LocalizedText(rankUp.transform, "Description");
        MenuNeonRankDisplay rank = rankUp.rankDisplay;
        ClipEvents(rankUp.animator, ("RANKUP", rankUp.OnDisplayRevealed), ("OUT", rankUp.OnHidden));
        ClipEvents(rank.animator, ("RANKUP", () => { rank.OnRankNumberChangeEvent(); rank.OnAnimationCompleteEvent(); }));
    }

    // An animator's clips with the events they call, each called as its clip starts.
    static void ClipEvents(Animator animator, params (string clip, Action call)[] events)
    {
        ClipEventCaller caller = ScriptableObject.CreateInstance<ClipEventCaller>();
        caller.events = events;
        animator.runtimeAnimatorController = new RuntimeAnimatorController { behaviours = { caller } };
    }

    public class ClipEventCaller : StateMachineBehaviour
    {
        public (string clip, Action call)[] events;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            foreach ((string clip, Action call) in events)
            {
                if (clip == animator.currentStateName)
                {
                    call();
                }
            }
        }
    }

    // The mission-complete cutscene: the Setup, and the manager with its timeline, whose last clip activates
    // the end marker once the timeline has played through.
    static void BuildMissionComplete()
    {
        Blank<Setup>("Setup");
        MissionCompleteManager manager = new GameObject("MissionCompleteManager").AddComponent<MissionCompleteManager>();
        manager.director = manager.gameObject.AddComponent<PlayableDirector>();
        manager.director.duration = 4.0;
        manager.activationEndMarker = Child(manager.transform, "EndMarker", typeof(RectTransform)).gameObject;
        manager.StartCoroutine(Timeline(manager.director, manager.activationEndMarker));
    }

    static IEnumerator Timeline(PlayableDirector director, GameObject endMarker)
    {
        yield return new WaitUntil(() => director.state == PlayState.Playing);
        yield return new WaitWhile(() => director.state == PlayState.Playing);
        endMarker.SetActive(true);
    }

    // A button template of its own in a list under the screen: the holder with its button child.
    static MenuButtonHolder NewHolder(Transform screen, string name)
    {
        Transform list = Child(screen, name + "List", typeof(RectTransform)).transform;
        Transform holder = Child(list, name + "Holder", typeof(RectTransform)).transform;
        Child(holder, name, typeof(Button)).gameObject.AddComponent<MenuButtonBase>();
        MenuButtonHolder held = holder.gameObject.AddComponent<MenuButtonHolder>();
        Wire(holder.gameObject);
        return held;
    }

    // A button of the screen's own in its holder, its button leading to call.
    static MenuButtonHolder WiredHolder(Transform screen, string name, UnityAction call)
    {
        MenuButtonHolder holder = NewHolder(screen, name);
        holder.onClickEvent.AddListener(call);
        return holder;
    }

    // The button under a holder template, with its own part (mission, level ...) and that part's fields.
    static T HeldButton<T>(MenuButtonHolder holder) where T : MenuButtonLockable
    {
        GameObject button = holder.transform.GetChild(0).gameObject;
        T lockable = button.AddComponent<T>();
        lockable._button = button.GetComponent<Button>();
        Wire(button);
        return lockable;
    }
}
