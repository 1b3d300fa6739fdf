/*
 * Tests the shops, the vendors, the credits, loading and options tips, audio, and scene-dressing
 * components. Each test boots the harness and then either drives menus through their buttons or
 * places components into GRID_PORT. PlayGridPort registers a scene builder for GRID_PORT that adds
 * a Setup object, a large floor and whatever the test's place callback creates. It then plays the
 * level to staging and, unless told otherwise, presses Start until input is accepted. Place and
 * PlaceVendor build components alongside the parts they need, with blank fields filled. StoreItems
 * reads the inventory screen's private item list by reflection, and the store, side-job shop and
 * inventory states are all read through it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ClockStone;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StoreTests
{
    // The second mission's hub pays once; the shop's weapon store sells the pistol with that money.
    [Fact]
    public void StoreListsCardsForSaleAndBuyingSpendsTheMoney()
    {
        HubTests.BootAtMissionTwo();
        MainMenu menu = MainMenu.Instance();
        HubTests.EnterFromMap("LOC_SHOP");
        // Entering the shop in mission two leaves exactly 100 money; buying the pistol later
        // brings it to 0, so 100 is the pistol's full price.
        Assert.Equal(100, GameDataManager.saveData.GetMoney());
        HubTests.PressAction("Interface/HUBACTION_WEAPONSHOP");
        EngineLoop.Run(30);
        List<MenuButtonHolder> items = StoreItems(menu);
        // The weapon store lists the pistol and then the rifle, and preselects the first, which
        // the inspector shows with Buy enabled.
        Assert.Equal(new[] { "PISTOL", "RIFLE" }, items.ConvertAll(b => b.GetCardData().cardID));
        Assert.Equal("PISTOL", menu._screenInspector.GetCard().cardID);
        Assert.True(menu._screenInspector._buyButton.interactable);

        // Buy only opens a confirm popup; the purchase goes through on its Yes.
        menu._screenInspector._buyButton.onClick.Invoke();
        menu._popup._buttonYes.GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(30);
        Assert.Equal(0, GameDataManager.saveData.GetMoney());
        // A bought weapon is equipped right away as the current sidearm.
        Assert.Equal("PISTOL", GameDataManager.saveData.currentSidearm);
        HubTests.EnterFromMap("LOC_SHOP");
        // Entering the shop a second time must not pay the hub reward again.
        Assert.Equal(0, GameDataManager.saveData.GetMoney());

        MenuResourcesDisplay resources = menu._resourcesDisplay;
        // Side-job money is kept apart from ordinary money; after setting it and showing the
        // resources display, its text must read "$150" within 60 frames.
        GameDataManager.saveData.SetMoneySidequest(150);
        resources.SetVisible(true);
        GameHarness.RunUntil(() => resources.textMoney.text == "$150", 60);
    }

    [Theory]
    [InlineData(499, false)]
    [InlineData(500, true)]
    public void StoreRefusesACardThePlayerCannotAfford(int money, bool affordable)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        MainMenu menu = MainMenu.Instance();
        GameDataManager.saveData.SetMoney(money);
        menu.SetState(MainMenu.State.Store);
        EngineLoop.Run(30);
        MenuButtonHolder rifle = StoreItems(menu).Find(b => b.GetCardData().cardID == "RIFLE");
        rifle.ButtonRef.onClick.Invoke();
        Assert.Equal("RIFLE", menu._screenInspector.GetCard().cardID);
        Assert.Equal(affordable, menu._screenInspector._buyButton.interactable);
        Assert.Equal("Buy [$500]", menu._screenInspector._buyButtonText.text);
        // OnPointerClick is called on the button directly, so the click gets through even when the
        // button is not interactable; the popup then opens only when the card is affordable.
        menu._screenInspector._buyButton.OnPointerClick(null);
        Assert.Equal(affordable, menu._popup.GetIsPopupActive());
        if (affordable)
        {
            menu._popup._buttonYes.GetComponent<Button>().onClick.Invoke();
        }
        Assert.Equal(affordable ? money - 500 : money, GameDataManager.saveData.GetMoney());
        // Without a purchase the sidearm stays KATANA, the one a fresh save has.
        Assert.Equal(affordable ? "RIFLE" : "KATANA", GameDataManager.saveData.currentSidearm);
    }

    // The shop's side-job shop sells side quests for side-job money: refused without it; with the money won at a
    // level's results, bought, played at once, won by breaking its goal's lore collectible and taking the card it
    // drops in the giver's insight ball, the results paused again after the giver's word, and back from them to the
    // shop, which no longer lists it.
    [Fact]
    public void TheSideJobShopSellsASideQuestThatIsPlayedAndWonFromIt()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        MainMenu menu = MainMenu.Instance();
        HubTests.EnterFromMap("LOC_SHOP");
        HubTests.PressAction("Interface/HUBACTION_SHOPSIDEQUEST");
        Assert.Equal(MainMenu.State.StoreSidequest, menu.GetCurrentState());
        Assert.Equal(new[] { "SIDEQUEST_RED_1", "SIDEQUEST_RED_2" }, StoreItems(menu).ConvertAll(b => b.GetSidequestData().levelID));
        Assert.Equal("SIDEQUEST_RED_1", menu._screenInspector.GetSidequest().levelID);
        menu._screenInspector._buyButton.OnPointerClick(null);
        // With no side-job money yet, Buy on the first side quest opens no popup at all.
        Assert.False(menu._popup.GetIsPopupActive());

        MenuScreenResults results = (MenuScreenResults)menu._screenResults;
        // A floor with a gate makes TUT_MOVEMENT winnable by walking forward.
        MenusTests.PlaceFloor("TUT_MOVEMENT", gate: true);
        GameDataManager.GetLevelStats("TUT_MOVEMENT").SetHasCompletedConversationBefore(true);
        menu.SelectLevel("TUT_MOVEMENT");
        MenusTests.IntoPlay();
        MenusTests.WinThenWaitFor(results._buttonReturnToHub);
        // Winning TUT_MOVEMENT pays 40 side-job money, enough to buy the side quest afterwards.
        Assert.Equal(40, GameDataManager.saveData.GetMoneySidequest());
        results._buttonReturnToHub.ButtonRef.onClick.Invoke();
        HubTests.EnterFromMap("LOC_SHOP", playHub: false);
        HubTests.PressAction("Interface/HUBACTION_SHOPSIDEQUEST");
        // SIDEQUEST_RED_1 gets its own floor with a goal spawner 4 m ahead and 1 m down.
        MenusTests.PlaceFloor("SIDEQUEST_RED_1", place: () => new GameObject("Spawn_Goal").AddComponent<ObjectSpawner>().transform.position = new Vector3(0f, -1f, 4f));
        menu._screenInspector._buyButton.OnPointerClick(null);
        menu._popup._buttonYes.GetComponent<Button>().onClick.Invoke();
        // The first Yes confirms the purchase and takes 2 of the 40, leaving 38; the second Yes,
        // on the popup that follows, starts the side quest.
        Assert.Equal(38, GameDataManager.saveData.GetMoneySidequest());
        menu._popup._buttonYes.GetComponent<Button>().onClick.Invoke();
        MenusTests.IntoPlay();

        // Firing breaks the goal's collectible; it drops a card pickup whose insight ball is
        // tinted in the quest giver's colour.
        PlayTests.Fire();
        MaterialPropertyBlock ball = new MaterialPropertyBlock();
        UnityEngine.Object.FindObjectOfType<CardPickup>().insightBallFX.renderers[0].GetPropertyBlock(ball);
        Assert.Equal(Singleton<Game>.Instance.GetCurrentLevel().sidequestGiver.insightBallColor, ball.GetColor("_Tint"));
        PlayTests.TakePickup();
        // Taking the dropped card pays 5 lore money.
        Assert.Equal(5, GameDataManager.saveData.GetMoneyLore());
        MenusTests.WinThenWaitFor(results._buttonReturnToSidequestShop);
        GameHarness.RunUntil(() => menu.GetIsPlayingDialogue(), 600);
        Assert.Equal(new[] { "Red|The job is done. You have my thanks." }, StoryTests.AdvanceToEnd());
        Assert.Equal(MainMenu.State.Results, menu.GetCurrentState());
        // After the giver's one closing line the menu stays on Results with time scale 0, so play
        // remains paused until the return button is pressed.
        Assert.Equal(0f, Time.timeScale);
        results._buttonReturnToSidequestShop.ButtonRef.onClick.Invoke();
        EngineLoop.Run(5);
        Assert.Equal(MainMenu.State.StoreSidequest, menu.GetCurrentState());
        // The finished side quest no longer appears in the shop, leaving SIDEQUEST_RED_2.
        Assert.Equal(new[] { "SIDEQUEST_RED_2" }, StoreItems(menu).ConvertAll(b => b.GetSidequestData().levelID));
    }

    // Staging's inventory button opens the inventory; equipping another sidearm there keeps it and returns to staging.
    [Fact]
    public void StagingOpensTheInventoryWhoseEquipReturnsToStaging()
    {
        // With start false the level stops at staging, where the inventory button lives.
        PlayGridPort(start: false);
        MainMenu menu = MainMenu.Instance();
        menu._screenStaging.buttonsToLoad.Single(b => b.name == "InventoryButtonHolder").ButtonRef.onClick.Invoke();
        EngineLoop.Run(5);
        Assert.Equal(MainMenu.State.Inventory, menu.GetCurrentState());
        // Choosing FISTS moves the inspector to that card; Equip is clicked directly, and the menu
        // then returns to staging with FISTS as the sidearm.
        StoreItems(menu).Find(b => b.GetCardData().cardID == "FISTS").ButtonRef.onClick.Invoke();
        Assert.Equal("FISTS", menu._screenInspector.GetCard().cardID);
        menu._screenInspector._equipButton.OnPointerClick(null);
        EngineLoop.Run(5);
        Assert.Equal("FISTS", GameDataManager.saveData.currentSidearm);
        Assert.Equal(MainMenu.State.Staging, menu.GetCurrentState());
    }

    // A vendor as the level designer placed it: 8 m ahead, with its body, trim and the card it shows.
    static void PlaceVendor(Component vendor, out Renderer body, out UICard card)
    {
        vendor.transform.position = new Vector3(0f, 0f, 8f);
        vendor.gameObject.AddComponent<BoxCollider>();
        body = new GameObject("Body").AddComponent<MeshRenderer>();
        body.transform.SetParent(vendor.transform, false);
        body.sharedMaterials = new[] { new Material(), new Material(), new Material() };
        new GameObject("Trim").AddComponent<MeshRenderer>().transform.SetParent(body.transform, false);
        // The body and card come back through out parameters, so callers can pass the vendor's own
        // fields and have them set before Wire runs.
        card = Utils.CreateObjectFromResources("UICard", "VendorCard").GetComponent<UICard>();
    }

    [Fact]
    public void VendorGivesItsCardWhenShotAndCountsTheUse()
    {
        CardVendor vendor = null;
        PlayGridPort(() =>
        {
            vendor = new GameObject("CardVendor").AddComponent<CardVendor>();
            // The vendor's own fields are passed as out arguments, so body and card are set in
            // place; a stock of 2 is shown as "2".
            PlaceVendor(vendor, out vendor._bodyRenderer, out vendor._uiCard);
            vendor._cardData = Singleton<Game>.Instance.GetGameData().GetCard("PISTOL");
            // The spawn offset is relative to the vendor: a vendor at (0, 0, 8) plus (0, 1, -4)
            // puts the card at (0, 1, 4), as asserted below.
            vendor._cardSpawnPosition = new Vector3(0f, 1f, -4f);
            vendor.stock = 2;
            GameStart.Wire(vendor.gameObject);
        });
        Assert.Equal("2", vendor.stockText.text);

        // OnHit returns false and starts the windup sound; no card exists after 150 frames and one
        // does by 190, so the card arrives after a delay.
        Assert.False(vendor.OnHit(vendor.transform.position, 1));
        Assert.True(AudioController.IsPlaying("ITEM_CARDVENDOR_WINDUP"));
        EngineLoop.Run(150);
        Assert.Null(Object.FindObjectOfType<CardPickup>());
        EngineLoop.Run(40);
        CardPickup pickup = Object.FindObjectOfType<CardPickup>();
        Assert.Equal("PISTOL", pickup.GetPlayerCardData().cardID);
        Assert.Equal(new Vector3(0f, 1f, 4f), pickup.transform.position);
        Assert.Equal(1, GameDataManager.saveData.playerAchievementData.vendingMachineUses);
        // One vend lowers the stock to 1 and counts one vending-machine use.
        Assert.Equal("1", vendor.stockText.text);

        vendor.OnHit(vendor.transform.position, 1);
        EngineLoop.Run(200);
        // After a second hit and 200 frames, a single pickup exists and the use count is still 1.
        Assert.Single(Object.FindObjectsOfType<CardPickup>());
        Assert.Equal(1, GameDataManager.saveData.playerAchievementData.vendingMachineUses);
    }

    // The deluxe vendor, shot, takes the player's cards as payment, each shown flying into its slot, and curses the deck.
    [Fact]
    public void DeluxeVendorTakesTheCardsAndCursesTheDeck()
    {
        CardVendorDeluxe vendor = null;
        PlayGridPort(() =>
        {
            vendor = new GameObject("CardVendorDeluxe").AddComponent<CardVendorDeluxe>();
            PlaceVendor(vendor, out vendor._bodyRenderer, out vendor._uiCard);
            vendor.hand = new[] { Singleton<Game>.Instance.GetGameData().GetCard("MACHINEGUN") };
            vendor.slot = new GameObject("Slot");
            vendor.stock = 1;
            GameStart.Wire(vendor.gameObject);
        });
        // Picking up the pistol first gives the player cards to pay with; cards counts the deck
        // and hand together.
        RM.mechController.OnPickupCard(Singleton<Game>.Instance.GetGameData().GetCard("PISTOL"));
        int cards = RM.mechController.GetCurrentDeck().Count + RM.mechController.GetCurrentHand().Count;
        Assert.True(cards > 0);

        vendor.OnHit(vendor.transform.position, 1);
        Assert.True(AudioController.IsPlaying("PLAYER_CURSE"));
        // One UI card whose name starts with VendorPay_ is made for each card taken from deck and
        // hand.
        Assert.Equal(cards, Object.FindObjectsOfType<UICard>().Count(c => c.name.StartsWith("VendorPay_")));
        // The pistol leaves the hand as part of the payment.
        Assert.DoesNotContain(RM.mechController.GetCurrentHand(), c => c.data.cardID == "PISTOL");
    }

    // The deluxe vendor deals its hand and a katana side by side; the cards wait there for the player, who takes
    // them walking in.
    [Fact]
    public void TheDeluxeVendorsCardsWaitForThePlayer()
    {
        PlayGridPort(() =>
        {
            CardVendorDeluxe vendor = new GameObject("CardVendorDeluxe").AddComponent<CardVendorDeluxe>();
            PlaceVendor(vendor, out vendor._bodyRenderer, out vendor._uiCard);
            vendor.hand = new[] { Singleton<Game>.Instance.GetGameData().GetCard("PISTOL") };
            vendor._cardSpawnPosition = new Vector3(0f, -1f, -4f);
            vendor.stock = 1;
            // The offset puts the cards below and behind the vendor, and vendOnStart deals them as
            // the level starts, without a shot.
            vendor.vendOnStart = true;
            GameStart.Wire(vendor.gameObject);
        });
        EngineLoop.Run(30);
        // Two pickups wait in the level, the vendor's one-card hand and the katana, while the
        // player's hand still holds one card.
        Assert.Equal(2, Object.FindObjectsOfType<CardPickup>().Length);
        Assert.Single(RM.mechController.GetCurrentHand());

        // Each pass walks forward for 25 frames to reach the next card, stops, waits, and
        // dismisses the item showcase before the next walk.
        for (int walk = 0; walk < 2; walk++)
        {
            PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
            EngineLoop.Run(25);
            PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);
            EngineLoop.Run(100);
            MainMenu.Instance()._screenItemShowcase.doneButton.onClick.Invoke();
        }
        Assert.Empty(Object.FindObjectsOfType<CardPickup>());
        // Once both cards are taken, the pistol is first in the hand.
        Assert.Equal("PISTOL", RM.mechController.GetCurrentHand()[0].data.cardID);
    }

    [Fact]
    public void CreditsScrollTheirEntriesAndHandBackToTheTitle()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        MainMenu menu = MainMenu.Instance();
        CreditsPlayer player = menu._screenCredits.creditsPlayer;
        menu.GoToCredits();
        EngineLoop.Run(90);
        Assert.True(AudioController.IsPlaying("MUSIC_CREDITS"));
        Assert.True(player.creditsMover.localPosition.y > 0f);
        CreditsItem[] items = player.creditsMover.GetComponentsInChildren<CreditsItem>(true);
        // Inactive items are included in the lookup; the first four are showing and the fifth is
        // left inactive.
        Assert.Equal(new[] { true, true, true, true, false }, System.Array.ConvertAll(items, i => i.gameObject.activeSelf));

        float before = player.creditsMover.localPosition.y;
        // One step with Pause held moves the credits up by 500 × 1/60 ≈ 8.33 units, so holding
        // Pause scrolls them at 500 units a second.
        GameInput.Instance.Controls.FindAction(GameInput.GameActions.Pause.ToString(), true).Press(null);
        EngineLoop.Step();
        Assert.Equal(before + 500f / 60f, player.creditsMover.localPosition.y, 1);
        GameInput.Instance.Controls.FindAction(GameInput.GameActions.Pause.ToString(), true).Release();
        // After release the credits run out and hide the mover; a dialogue and then a popup
        // follow, and beatGame is already set before the popup is answered.
        GameHarness.RunUntil(() => !player.creditsMover.gameObject.activeSelf, 120);
        GameHarness.RunUntil(() => menu.GetIsPlayingDialogue(), 600);
        StoryTests.AdvanceToEnd();
        GameHarness.RunUntil(() => menu._popup.GetIsPopupActive(), 600);
        Assert.True(GameDataManager.saveData.playerAchievementData.beatGame);
        menu._popup._buttonYes.GetComponent<Button>().onClick.Invoke();
        GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.Title, 600);
        // Yes on that popup returns to the title, with gameCompleted set in the save.
        Assert.True(GameDataManager.saveData.gameCompleted);
    }

    [Fact]
    public void LoadingShowsATipWhoseConditionsHold()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        GameDataManager.SaveGame();
        // Saving and rebooting makes Continue available, which leads through the loading screen
        // and its tip.
        GameHarness.Boot(data);
        MainMenu menu = MainMenu.Instance();
        menu._screenTitle.continueGameButton.GetComponent<Button>().onClick.Invoke();
        UITipsWindow window = menu._screenLoading.tipsWindow;
        string shown = window.tipText_Localized.textMeshProUGUI.text;
        // These are the two tips whose conditions hold for this save; the restart tip embeds the
        // Restart key glyph at the tip text's font size, so it is built the same way here.
        string[] expected = { "Press " + GameInput.Instance.GetKey(GameInput.GameActions.Restart, window.tipText_Localized.GetFontSize()) + " to restart instantly.", "Keep moving: the clock never stops." };
        Assert.Contains(shown, expected);
        window.Refresh(true);
        // Refresh(true) is expected to show the other of the two tips, not the one already shown.
        Assert.Equal(expected[0] == shown ? expected[1] : expected[0], window.tipText_Localized.textMeshProUGUI.text);
        EngineLoop.Run(10);
        // Ten frames later the tip text has started fading in.
        Assert.True(window.tipText.alpha > 0f);
    }

    [Fact]
    public void OptionsShowTheTipOfTheSelectedSetting()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        MainMenu menu = MainMenu.Instance();
        menu._screenTitle.transform.Find("OptionsButton").GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(3);
        OptionsMenuTipWindow window = menu._screenOptions.GetComponentInChildren<OptionsMenuTipWindow>(true);
        // The first slider active in the hierarchy is used; its Slider child carries the display
        // that reports pointer hover to the tip window.
        SliderUIPrefab slider = menu._screenOptions.GetComponentsInChildren<SliderUIPrefab>(true).First(s => s.gameObject.activeInHierarchy);
        UISelectableSpriteDisplay display = slider.GetComponentInChildren<Slider>(true).GetComponent<UISelectableSpriteDisplay>();
        Assert.Equal(0f, window.windowCanvas.alpha);

        UnityEngine.EventSystems.PointerEventData pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        display.OnPointerEnter(pointer);
        Assert.Equal(1f, window.windowCanvas.alpha);
        Assert.NotEqual("", window.textWindowTitle.textMeshProUGUI.text);
        Assert.NotEqual("", window.textWindowDescription.textMeshProUGUI.text);
        // Moving the pointer off hides the window and clears its title text.
        display.OnPointerExit(pointer);
        Assert.Equal(0f, window.windowCanvas.alpha);
        Assert.Equal("", window.textWindowTitle.textMeshProUGUI.text);
    }

    [Theory]
    [InlineData(TipCondition.TipConditionType.OnLevelBefore, "GRID_PORT", true)]
    [InlineData(TipCondition.TipConditionType.OnLevelBefore, "TUT_SHOOTINGRANGE", false)]
    [InlineData(TipCondition.TipConditionType.OnLevelAfter, "TUT_MOVEMENT", true)]
    [InlineData(TipCondition.TipConditionType.OnLevelAfter, "GRID_PORT", false)]
    [InlineData(TipCondition.TipConditionType.OnLevel, "TUT_SHOOTINGRANGE", true)]
    [InlineData(TipCondition.TipConditionType.OnLevel, "GRID_PORT", false)]
    [InlineData(TipCondition.TipConditionType.IsMainQuest, "", true)]
    [InlineData(TipCondition.TipConditionType.IsSidequest, "", false)]
    [InlineData(TipCondition.TipConditionType.IsBossFight, "", false)]
    public void TipConditionsHoldOnTheCurrentLevel(TipCondition.TipConditionType type, string levelID, bool holds)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // With TUT_SHOOTINGRANGE as the current level, the cases place it after TUT_MOVEMENT and
        // before GRID_PORT, and treat it as a main-quest level, not a side quest or boss fight.
        Singleton<Game>.Instance.OverrideCurrentLevel(Singleton<Game>.Instance.GetGameData().GetLevelData("TUT_SHOOTINGRANGE"));
        Tip tip = new Tip { tipConditions = new[] { new TipCondition { tipType = type, tipDataString = levelID } } };
        Assert.Equal(holds, tip.Evaluate());
        // Adding an IsSidequest condition, which fails on this level, makes every case false, so
        // all of a tip's conditions must hold.
        tip.tipConditions = new[] { tip.tipConditions[0], new TipCondition { tipType = TipCondition.TipConditionType.IsSidequest } };
        Assert.False(tip.Evaluate());
    }

    [Fact]
    public void LevelMusicPlaysAndTheMixDucksOnPauseAndDeath()
    {
        PlayGridPort();
        AudioMixer mixer = Resources.Load<AudioMixer>("AudioMixer_Master");
        Assert.Equal("MUSIC_GRID_PORT", AudioController.GetCurrentMusic().audioID);
        // Pausing switches the mixer to the Pause snapshot and unpausing switches it back to
        // Default, with the level music still playing.
        MenusTests.Tap(GameInput.GameActions.Pause);
        Assert.Equal(MainMenu.State.Pause, MainMenu.Instance().GetCurrentState());
        Assert.Equal("Pause", mixer.currentSnapshot.name);
        MenusTests.Tap(GameInput.GameActions.Pause);
        Assert.Equal("Default", mixer.currentSnapshot.name);
        Assert.True(AudioController.IsPlaying("MUSIC_GRID_PORT"));

        RM.mechController.Die();
        EngineLoop.Run(30);
        // After death, the mixer is on Killscreen within 30 frames.
        Assert.Equal("Killscreen", mixer.currentSnapshot.name);
    }

    [Fact]
    public void EnteringARegionBringsInItsAmbienceAndFarSoundsSleep()
    {
        AudioRegion region = null;
        AudioObjectAmbience engine = null;
        PlayGridPort(() =>
        {
            // Clearing the level's own ambience means the ambience checked below comes from the
            // region.
            Singleton<Game>.Instance.GetGameData().GetLevelData("GRID_PORT").ambience = "";
            region = new GameObject("AudioRegion").AddComponent<AudioRegion>();
            region.transform.position = new Vector3(0f, 0f, 60f);
            region.gameObject.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
            region.GetComponent<BoxCollider>().isTrigger = true;
            // The region is 60 m ahead with a 10 m trigger box, out of the player's reach, and
            // pauses its ambience when the player leaves.
            region.audioInfo = new[] { new AudioRegion.AudioInfo { _type = AudioRegion.AudioInfo.Type.Ambience, _audioID = "AMB_PORT", _onLeaveRegionBehavior = AudioRegion.AudioInfo.OnLeaveRegionBehavior.Pause } };
            engine = new GameObject("Engine").AddComponent<AudioObjectAmbience>();
            engine._ambientSFX = "SFX_ENGINE";
            engine._ambientSFXRadiusOverride = 10f;
            engine.transform.position = new Vector3(0f, 0f, 60f);
        });
        AudioController.AddAudioItem("SFX_ENGINE", "SFX", 100f, true);
        EngineLoop.Run(5);
        ClockStone.AudioObject ambience = AudioController.GetCurrentAmbienceSound();
        Assert.Equal("AMB_PORT", ambience.audioID);
        Assert.True(ambience.IsPaused());
        // Away from the region, its ambience is already the current one but paused, and the
        // distant engine's audio object is disabled.
        Assert.False(engine.AudioObject.enabled);

        // Moving both onto the player puts the player inside the trigger; the ambience resumes at
        // volume 1, and the engine's object is enabled with its 10 m radius as max distance.
        region.transform.position = RM.drifter.transform.position;
        engine.transform.position = RM.drifter.transform.position;
        EngineLoop.Run(5);
        Assert.False(ambience.IsPaused());
        Assert.Equal(1f, ambience.volume);
        Assert.True(engine.AudioObject.enabled);
        Assert.Equal(10f, engine.AudioObject.primaryAudioSource.maxDistance);
    }

    [Fact]
    public void SoundComponentsPlayAndFollowInTheLevel()
    {
        AudioPlayOneShot chime = null;
        AudioSourceHelper helper = null;
        PlayGridPort(() =>
        {
            chime = new GameObject("Chime").AddComponent<AudioPlayOneShot>();
            chime.audioRef = "SFX_CHIME";
            chime.delay = 0.5f;
            // With playOnEnable off, the chime sounds only after Play, 0.5 s later.
            chime.playOnEnable = false;
            helper = new GameObject("Speaker").AddComponent<AudioSourceHelper>();
            helper.source = helper.GetComponent<AudioSource>();
            helper.audioType = AudioSourceHelper.AudioSourceType.MUSIC;
            // volumeOverride 0.5 scales the MUSIC category volume, so the source ends at half of
            // it.
            helper.volumeOverride = 0.5f;
        });
        AudioController.AddAudioItem("SFX_CHIME", "SFX", 5f, false);
        AudioController.AddAudioItem("HUM", "SFX", 100f, true);
        // One HUM object is prewarmed before the spline mover that plays it is created.
        AudioObjectSplineMover.PrewarmAudioObjects("HUM", 1);
        AudioObjectSplineMover beam = new GameObject("Beam").AddComponent<AudioObjectSplineMover>();
        beam.positionStart = new Vector3(-10f, 0f, 20f);
        beam.positionEnd = new Vector3(10f, 0f, 20f);
        beam.AudioID = "HUM";
        // SendMessage calls OnFootstep as an animation event would, which plays the footstep sound
        // ID.
        new GameObject("Mech").AddComponent<AudioAnimationEvent>().SendMessage("OnFootstep");
        Assert.True(AudioController.IsPlaying(AudioAnimationEvent.ID_FOOTSTEP));

        chime.Play();
        EngineLoop.Run(20);
        // Twenty frames in, the half-second delay has not yet passed; by forty frames the chime is
        // playing.
        Assert.False(AudioController.IsPlaying("SFX_CHIME"));
        EngineLoop.Run(20);
        Assert.True(AudioController.IsPlaying("SFX_CHIME"));
        Assert.Equal(AudioController.GetCategoryVolume("MUSIC") * 0.5f, helper.source.volume, 3);
        // The audio listener sits on the player camera.
        Assert.True(Vector3.Distance(RM.mechController.playerCamera.transform.position, Object.FindObjectOfType<AudioListenerController>().transform.position) < 0.01f);
        ClockStone.AudioObject hum = AudioController.GetPlayingAudioObjects(true).Find(a => a.audioID == "HUM");
        Vector3 head = RM.drifter.headBob.GetWorldPositionUnmodified();
        // The beam runs along x at z 20 from -10 to 10, so the hum is placed on it at the player
        // head's x.
        Assert.True(Vector3.Distance(new Vector3(head.x, 0f, 20f), hum.transform.position) < 0.01f);
        Assert.True(hum.enabled);
    }

    [Theory]
    [InlineData(Audio.AudioMusicPlaybackMode.PlayFromStart, false, 0f)]
    [InlineData(Audio.AudioMusicPlaybackMode.PlayFromLastTimestamp, true, 1f)]
    [InlineData(Audio.AudioMusicPlaybackMode.PlayFromStartIfNotAlreadyPlaying, true, 0f)]
    public void MusicPlaybackModesRestartKeepOrResume(Audio.AudioMusicPlaybackMode mode, bool keepsPlaying, float resumesAt)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        AudioController.AddAudioItem("MUSIC_A", "MUSIC", 100f, true);
        AudioController.AddAudioItem("MUSIC_B", "MUSIC", 100f, true);
        Audio audio = Singleton<Audio>.Instance;
        AudioObject first = audio.PlayMusic("MUSIC_A", mode);
        // Sixty frames, about one second, so A's timestamp is near 1 when B takes over.
        EngineLoop.Run(60);
        Assert.Equal(keepsPlaying, audio.PlayMusic("MUSIC_A", mode) == first);
        audio.PlayMusic("MUSIC_B", Audio.AudioMusicPlaybackMode.PlayFromStart);
        EngineLoop.Run(30);
        AudioObject again = audio.PlayMusic("MUSIC_A", mode);
        Assert.Equal(resumesAt, again.audioTime, 1);
        // Asking for A again stops B, whatever the mode.
        Assert.False(AudioController.IsPlaying("MUSIC_B"));
    }

    [Fact]
    public void VolumesComeFromThePrefsAtStart()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        GameDataManager.prefs.volMaster = 0.5f;
        GameDataManager.prefs.volMusic = 0.8f;
        GameDataManager.prefs.volSFX = 0.6f;
        GameDataManager.SavePrefs();
        GameHarness.Boot(data);
        // Each volume is the master value times the category's own: 0.5 × 0.8 = 0.4 for music and
        // 0.5 × 0.6 = 0.3 for SFX; VO and the UI_TEST sound come out at 0.3 as well.
        Assert.Equal(0.4f, AudioController.GetCategoryVolume("MUSIC"), 3);
        Assert.Equal(0.3f, AudioController.GetCategoryVolume("SFX"), 3);
        Assert.Equal(0.3f, AudioController.GetCategoryVolume("VO"), 3);
        Assert.Equal(0.3f, AudioController.Play("UI_TEST").volumeTotal, 3);
    }

    /// <summary>
    /// Names of MonoBehaviour types found in the game's assembly and placed into the level; a name
    /// that matches no such type makes First throw.
    /// </summary>
    static readonly string[] DrawingComponents =
    {
        "EnvironmentManager", "EnvironmentFX", "EnvironmentLight", "DirectionalLight", "DirectionalLightOverride", "EditorFogHeightManager",
        "PostProcessingAnimator", "ParticleCulling", "ParticlePoolable", "ParticlesFollowPlayer", "ScalePlayerUI", "PlatformSpecificObject",
        "FoliageController", "FoliageItem", "FoliageTrigger", "Billboard", "BillboardHelper", "FollowSpring", "FPSCounter", "AntialiasingHelper",
        "CameraStackPriority", "CameraDistanceCullingSettings", "UIColorCopy", "UICopyImage", "UIUpdateMaterialTime",
        "AttachCRTCamera", "SelfDestruct", "PlayerTeleport", "AxKUIAnchor", "FadeCanvasGroup", "UIAnimatorHelper",
    };

    [Fact]
    public void DrawingComponentsRunTheirMessagesInTheLevel()
    {
        PlayGridPort();
        System.IO.StringWriter log = new System.IO.StringWriter();
        System.IO.TextWriter errors = System.Console.Error;
        // Console.Error is redirected so exceptions logged during the 120 frames can be collected;
        // finally puts the original writer back even if placing a component throws.
        System.Console.SetError(log);
        try
        {
            foreach (string name in DrawingComponents)
            {
                Place(typeof(Game).Assembly.GetTypes().First(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t)), new Vector3(0f, 1f, 5f));
            }
            EngineLoop.Run(120);
        }
        finally
        {
            System.Console.SetError(errors);
        }
        // The log is split at each "Exception: ", and only the pieces that mention " Name." for a
        // listed component, as a stack frame would, are kept; each is cut to 600 characters in the
        // failure message.
        string[] faults = log.ToString().Split("Exception: ").Skip(1).Where(e => DrawingComponents.Any(n => e.Contains(" " + n + "."))).ToArray();
        Assert.True(faults.Length == 0, string.Join("\n----\n", faults.Select(f => f.Length > 600 ? f.Substring(0, 600) : f)));
    }

    [Fact]
    public void SpringAndBillboardsFollowThePlayerCamera()
    {
        PlayGridPort();
        Transform target = new GameObject("Target").transform;
        FollowSpring follower = new GameObject("Follower").AddComponent<FollowSpring>();
        follower.transformToFollow = target;
        Billboard billboard = (Billboard)Place(typeof(Billboard), new Vector3(4f, 2f, 10f));
        BillboardHelper helper = (BillboardHelper)Place(typeof(BillboardHelper), new Vector3(-6f, 0f, 3f));
        EngineLoop.Step();

        target.position = new Vector3(2f, 0f, 0f);
        EngineLoop.Step();
        float x = follower.transform.position.x;
        // One step after a 2 m move the follower sits partway between 0 and 2.
        Assert.InRange(x, 0.001f, 1.999f);
        EngineLoop.Run(120);
        // It settles at 2 within 120 frames, while a 40 m jump is reached in a single step, so a
        // distant target is snapped to rather than followed.
        Assert.Equal(2f, follower.transform.position.x, 2);
        target.position = new Vector3(40f, 0f, 0f);
        EngineLoop.Step();
        Assert.Equal(target.position, follower.transform.position);

        Vector3 camera = RM.mechController.playerCamera.transform.position;
        // A dot product of 1 means each billboard faces straight at the camera it tracks.
        Assert.Equal(1f, Vector3.Dot(billboard.transform.forward, (camera - billboard.transform.position).normalized), 3);
        Assert.Equal(1f, Vector3.Dot(helper.transform.forward, (helper.playerCamera.transform.position - helper.transform.position).normalized), 3);
    }

    [Fact]
    public void FoliageCastsShadowsOnThisPlatformAndRustlesWhenWalkedThrough()
    {
        FoliageController controller = null;
        PlayGridPort(() =>
        {
            controller = new GameObject("Foliage").AddComponent<FoliageController>();
            for (int i = 0; i < 2; i++)
            {
                FoliageItem item = new GameObject("Bush" + i).AddComponent<FoliageItem>();
                item.transform.SetParent(controller.transform);
                new GameObject("Leaves").AddComponent<MeshRenderer>().transform.SetParent(item.transform);
                // Each bush has its own renderer with shadows off, plus a Leaves child;
                // SetPlatformProperties must turn shadows on for every renderer under the
                // controller, inactive ones included.
                item.gameObject.AddComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            FoliageTrigger trigger = new GameObject("Grass").AddComponent<FoliageTrigger>();
            trigger.transform.position = new Vector3(0f, 0f, 20f);
            trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        });
        controller.SetPlatformProperties();
        Assert.All(controller.GetComponentsInChildren<MeshRenderer>(true), r => Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.On, r.shadowCastingMode));

        Assert.False(AudioController.IsPlaying("FOLIAGE_RUSTLE"));
        Object.FindObjectOfType<FoliageTrigger>().transform.position = RM.drifter.transform.position;
        EngineLoop.Run(3);
        // Moving the grass trigger onto the player plays the rustle within three frames.
        Assert.True(AudioController.IsPlaying("FOLIAGE_RUSTLE"));
    }

    [Fact]
    public void MeshMergeGroupsTheConfiguredMeshesByTheBoundsHoldingThem()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        Material merged = new Material(), other = new Material();
        MeshMerge.MeshMergeManager manager = new GameObject("Merger").AddComponent<MeshMerge.MeshMergeManager>();
        GameObject art = new GameObject("Art");
        MeshMerge.MeshMergeConfig config = ScriptableObject.CreateInstance<MeshMerge.MeshMergeConfig>();
        config.Materials = new[] { merged };
        // The manager's art root and config are private fields, so they are set by reflection.
        typeof(MeshMerge.MeshMergeManager).GetField("artRootObject", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, art);
        typeof(MeshMerge.MeshMergeManager).GetField("meshMergeConfig", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, config);
        MeshMerge.MeshMergeBounds west = Bounds(manager, "West", new Vector3(-10f, 0f, 0f));
        MeshMerge.MeshMergeBounds east = Bounds(manager, "East", new Vector3(10f, 0f, 0f));
        // West covers x -13 to -7 and East x 7 to 13. Wall and Crate fall in West and Pier in
        // East; Sign has another material, Tree has an LODGroup, Hidden is disabled and Buoy is in
        // no bounds, and none of these four is grouped.
        MeshRenderer wall = Mesh(art, "Wall", new Vector3(-9f, 0f, 0f), merged);
        Mesh(art, "Crate", new Vector3(-11f, 0f, 1f), merged).gameObject.AddComponent<BoxCollider>();
        Mesh(art, "Sign", new Vector3(-10f, 0f, 0f), other);
        Mesh(art, "Tree", new Vector3(-10f, 0f, 2f), merged).gameObject.AddComponent<LODGroup>();
        Mesh(art, "Hidden", new Vector3(-10f, 0f, -2f), merged).enabled = false;
        Mesh(art, "Pier", new Vector3(11f, 0f, 0f), merged);
        Mesh(art, "Buoy", new Vector3(40f, 0f, 0f), merged);

        List<MeshMerge.MeshMergeGroupData> groups = manager.GetMergeGroups().ToList();
        Assert.Equal(new[] { west, east }, groups.Select(g => g.groupMergeBounds));
        Assert.Equal(new[] { "Wall", "Crate" }, groups[0].meshMergeObjects.Select(o => o.gameObject.name));
        Assert.Equal(new[] { "Pier" }, groups[1].meshMergeObjects.Select(o => o.gameObject.name));
        // The Crate, which has a collider, only gets its renderer disabled after merging, while
        // the Wall, which has none, is tagged EditorOnly.
        Assert.Equal(new[] { MeshMerge.PostMergeAction.TagAsEditorOnly, MeshMerge.PostMergeAction.DisableRenderer }, groups[0].meshMergeObjects.Select(o => o.postMergeAction));

        MeshMerge.MeshMergeManager.HandleMergedObject(groups[0].meshMergeObjects[1]);
        Assert.False(groups[0].meshMergeObjects[1].meshRenderer.enabled);
        MeshMerge.MeshMergeManager.HandleMergedObject(groups[0].meshMergeObjects[0]);
        Assert.Equal("EditorOnly", wall.gameObject.tag);
        // Reverting the wall puts its tag back to Untagged.
        MeshMerge.MeshMergeManager.RevertMergedObject(groups[0].meshMergeObjects[0]);
        Assert.Equal("Untagged", wall.gameObject.tag);
    }

    static MeshMerge.MeshMergeBounds Bounds(MeshMerge.MeshMergeManager manager, string name, Vector3 center)
    {
        MeshMerge.MeshMergeBounds bounds = new GameObject(name).AddComponent<MeshMerge.MeshMergeBounds>();
        bounds.transform.SetParent(manager.transform);
        // Each bounds is a 6 m cube, reaching 3 m on each side of its center.
        bounds.bounds = new Bounds(center, new Vector3(6f, 6f, 6f));
        return bounds;
    }

    static MeshRenderer Mesh(GameObject art, string name, Vector3 position, Material material)
    {
        MeshRenderer renderer = new GameObject(name).AddComponent<MeshRenderer>();
        renderer.transform.SetParent(art.transform);
        renderer.transform.position = position;
        // The single shared material decides whether the config's material list takes this mesh
        // in.
        renderer.sharedMaterials = new[] { material };
        return renderer;
    }

    // Places a component as a level designer would: on its own object with the engine parts it sits beside
    // (a camera, a text, an image), its engine-typed fields blank and its lists empty.
    static Component Place(System.Type type, Vector3 position)
    {
        GameObject go = new GameObject(type.Name);
        go.transform.position = position;
        // The object stays inactive while its parts are added, so the component's Awake and
        // OnEnable run only at SetActive(true), after its fields are filled.
        go.SetActive(false);
        foreach (System.Type sibling in new[] { typeof(Camera), typeof(TMPro.TextMeshProUGUI), typeof(Image), typeof(CanvasGroup) })
        {
            go.AddComponent(sibling);
        }
        Component component = go.AddComponent(type);
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
        {
            if (field.FieldType.IsArray && field.GetValue(component) == null)
            {
                // Array fields that are still null get a zero-length array of their element type,
                // so code that loops over them sees an empty list instead of null.
                field.SetValue(component, System.Array.CreateInstance(field.FieldType.GetElementType(), 0));
            }
        }
        EngineLoop.FillBlanks(go);
        go.SetActive(true);
        return component;
    }

    // Boots and plays GRID_PORT on a floor, as a level designer placed it, until play has begun (or its staging).
    static void PlayGridPort(System.Action place = null, bool start = true)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // The builder runs for GRID_PORT's scene, so place runs there with the Setup object and
        // the floor already made.
        SceneManager.RegisterBuilder("GRID_PORT", scene =>
        {
            EngineLoop.FillBlanks(new GameObject("Setup").AddComponent<Setup>().gameObject);
            GameObject floor = new GameObject("Floor");
            floor.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            // A 200 m square floor, 1 m thick, centered at -1.5 m, so its top is at -1 m under the
            // player.
            floor.transform.position = new Vector3(0f, -1.5f, 0f);
            place?.Invoke();
        });
        Singleton<Game>.Instance.PlayLevel("GRID_PORT", false);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging);
        if (!start)
        {
            return;
        }
        MenusTests.Tap(GameInput.GameActions.Start);
        // Play counts as begun once the menu state is None and input is accepted.
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.None && RM.acceptInput);
    }

    static List<MenuButtonHolder> StoreItems(MainMenu menu)
    {
        // Reads the inventory screen's private _itemButtons; the store, side-job shop and
        // inventory lists in these tests are all read from this field.
        return (List<MenuButtonHolder>)typeof(MenuScreenInventory).GetField("_itemButtons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu._screenInventory);
    }
}
