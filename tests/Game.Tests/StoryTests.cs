/*
 * Drives the game's dialogue, relationship, insight, lore, gift and inventory flows end to end, by
 * booting the game and stepping frames with simulated input actions and button clicks. Most tests
 * boot through GameHarness.Boot or PlayTests.PlayLevel, then call GameHarness.RunUntil to step
 * frames until a condition holds or a frame limit is reached. AdvanceToEnd is the shared helper
 * most dialogue tests use: it presses through a conversation and returns its lines as
 * "speaker|text" strings, with offered choices folded in. Results are read afterwards from static
 * game state such as MainMenu.Instance(), GameDataManager and Singleton<Game>, so a test's
 * assertions depend on the boot and steps that came before them in that test.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class StoryTests
{
    // Presses the advance button every other frame until the dialogue ends, collecting each line shown
    // with its speaker's name, and clicks the given choice's button when choices are offered.
    internal static List<string> AdvanceToEnd(int choice = 0, int maxFrames = 3000)
    {
        // The stage is fetched once, but its CurrentDialogueBox is read inside the loop, so every
        // frame checks whichever box is current at that moment.
        MenuDialogueStage stage = MainMenu.Instance()._screenDialogue._stage;
        List<string> lines = new List<string>();
        InputAction advance = PlayTests.Act(GameInput.GameActions.DialogueAdvance);
        GameHarness.RunUntil(() =>
        {
            MenuDialogueBox box = stage.CurrentDialogueBox;
            // The key joins the actor name and the text, for example "Mikey|You made it. Welcome
            // to Heaven.", which is the form the expected arrays use.
            string line = box._actorNameText.text + "|" + box._dialogueText.text;
            // A line is recorded only once its box reports IsWaiting, so half-typed text is
            // skipped. The Contains check stops a line that is held over several frames from being
            // added again, but it also means an identical speaker and line repeated later in the
            // conversation is recorded only once.
            if (box.IsWaiting && !lines.Contains(line)) lines.Add(line);
            MenuButtonDialogueChoice[] buttons = stage._choicePanel.GetComponentsInChildren<MenuButtonDialogueChoice>();
            // At least two buttons are required, so a panel holding one button is neither recorded
            // nor clicked. The button clicked is buttons[choice], so choice 1 with "Yes. / Not
            // yet." picks "Not yet.", and an index past the end throws.
            if (stage._choicePanel.activeSelf && buttons.Length > 1)
            {
                lines.Add("choices: " + string.Join(" / ", System.Array.ConvertAll(buttons, b => b._text.text)));
                buttons[choice]._button.onClick.Invoke();
            }
            // Pressing and releasing on alternate frames gives the game a fresh press every second
            // frame, rather than one press held down.
            if (advance.IsPressed()) advance.Release(); else advance.Press();
            return !MainMenu.Instance().GetIsPlayingDialogue();
        }, maxFrames);
        // The action is released so it is not left pressed after the helper returns.
        advance.Release();
        return lines;
    }

    // The final level's win plays its conversation, then runs the credits; the player's scene goes with them, the epilogue plays in the
    // dialogue scene at normal time, and the credits hand back to the title.
    [Fact]
    public void TheFinalLevelsCreditsRunThroughTheirEpilogueBackToTheTitle()
    {
        PlayTests.PlayLevel();
        MainMenu menu = MainMenu.Instance();
        // Full forward movement walks the player until the win starts the conversation, within
        // 1500 frames. It is set back to zero before advancing.
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        GameHarness.RunUntil(() => menu.GetIsPlayingDialogue(), 1500);
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);
        Assert.Equal(new[] { "Mikey|The port is clear. That was the last trial." }, AdvanceToEnd());
        // The win conversation comes first. The test then waits up to 600 frames for the Credits
        // state and up to 3000 frames for the epilogue dialogue to begin.
        GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.Credits, 600);
        GameHarness.RunUntil(() => menu.GetIsPlayingDialogue(), 3000);

        Assert.Equal(new[] { "Mikey|It is over. Rest now." }, AdvanceToEnd());
        // After the epilogue, a popup appears. Clicking its Yes button must return the menu to
        // Title, by which point the save marks the game completed.
        GameHarness.RunUntil(() => menu._popup.GetIsPopupActive(), 600);
        menu._popup._buttonYes.GetComponent<Button>().onClick.Invoke();
        GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.Title, 600);
        Assert.True(GameDataManager.saveData.gameCompleted);
    }

    [Fact]
    public void ContinuePlaysTheConversationBeforeTheFirstLevel()
    {
        // The same data folder is booted twice with a save in between, so the second boot starts
        // from an existing save that the title's Continue button can use.
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        GameDataManager.SaveGame();
        GameHarness.Boot(data);
        MainMenu.Instance()._screenTitle.continueGameButton.GetComponent<Button>().onClick.Invoke();
        GameHarness.RunUntil(() => MainMenu.Instance().GetIsPlayingDialogue(), 600);
        MenuDialogueStage stage = MainMenu.Instance()._screenDialogue._stage;
        // Waiting for IsWaiting means the actor slots and the voice clip are checked at the first
        // line's waiting point.
        GameHarness.RunUntil(() => stage.CurrentDialogueBox.IsWaiting, 600);
        // There are four actor slots, with empty strings for the unused ones: MIKEY is in the
        // first slot, RED in the third, and Mikey is the active speaker.
        Assert.Equal(new[] { "MIKEY", "", "RED", "" }, stage.GetActorIDs());
        Assert.Equal("MIKEY", stage.GetActiveActorID());
        Assert.True(ClockStone.AudioController.IsPlaying("VO_M1_INTRO_001"));
        List<string> lines = AdvanceToEnd();
        Assert.Equal(new[] { "Mikey|You made it. Welcome to Heaven.", "Red|Don't get comfortable. Your trial starts now.", "Mikey|Clear the demons and reach the goal. Faster is better." }, lines);
        // Within 10 frames after the conversation, the TUT_MOVEMENT stats must record it as seen,
        // and the menu must have left the Dialogue state.
        GameHarness.RunUntil(() => GameDataManager.GetLevelStats("TUT_MOVEMENT").HasCompletedConversationBefore(), 10);
        Assert.NotEqual(MainMenu.State.Dialogue, MainMenu.Instance().GetCurrentState());
    }

    [Theory]
    [InlineData(0, "Red|Good. Then go.", 0)]
    [InlineData(1, "Red|Then rest, but not for long.", 1)]
    public void AConversationFillsVariablesAndFollowsTheChosenBranch(int choice, string branchLine, int doubts)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        bool ended = false;
        // PlayDialogue returns true when it starts the conversation. The callback sets ended,
        // which is checked only after AdvanceToEnd has run it to the end.
        Assert.True(MainMenu.Instance().PlayDialogue("main.M1_DEBRIEF", () => ended = true));
        List<string> lines = AdvanceToEnd(choice);
        Assert.True(ended);
        Assert.Equal("RED_HAPPY", MainMenu.Instance()._screenDialogue._stage._actorRight._actorImage.sprite.name);
        Assert.Equal(new[] { "Red|You cleared 12 demons.", "Mikey|Ready for the next one?", "choices: Yes. / Not yet.", branchLine, "Mikey|See you at the gate." }, lines);
        // The story variable "doubts" ends at 0 after choice 0 and at 1 after choice 1, matching
        // the InlineData rows.
        Assert.Equal(doubts, (int)MainMenu.Instance()._screenDialogue.CurrentStory.variablesState["doubts"]);
    }

    [Fact]
    public void AGiftGivenInConversationRaisesTheRelationshipUntilItIsMaxed()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        MenuCharacterRelationship screen = MainMenu.Instance()._screenRelationship;
        List<string> log = new List<string>();
        for (int gift = 0; gift < 3; gift++)
        {
            GameDataManager.OnGiftCollect("RED");
            Assert.True(MainMenu.Instance().PlayDialogue("main.RED_GIFT", null));
            Assert.Equal(new[] { "Red|For me?", "Red|Thank you." }, AdvanceToEnd());
            // Each entry reads XP, level, gift count, counter text, bar XP and bar level text. The
            // rows run 1/1/0, then 2/2/0, then 2/2/1: once the relationship is maxed at level 2,
            // XP stops rising and the third gift stays counted instead of being used up.
            log.Add(GameDataManager.GetRelationshipXP("RED") + "/" + GameDataManager.GetRelationshipLevel("RED") + "/" + GameDataManager.GetGiftCount("RED") + "/" + screen.giftCounter.countText.text + "/" + screen.insightBar.GetCurrentXpValue() + "/" + screen.insightBar.level.text);
        }
        // The counter text stays at this zero form in all three rounds, even when the stored gift
        // count is 1.
        string x0 = "<style=\"GIFTX\">x</style>0";
        Assert.Equal(new[] { "1/1/0/" + x0 + "/1/1", "2/2/0/" + x0 + "/2/2", "2/2/1/" + x0 + "/2/2" }, log);
        // All four reward flags are 1 once maxed. Compare
        // RelationshipXpReachesLevelsAndUnlocksTheirRewards, where flags 1 and 3 depend on the
        // level.
        Assert.Equal(new[] { 1, 1, 1, 1 }, Singleton<Game>.Instance.GetDialogueData().GetActor("RED").relationshipData.GetRewardCount("RED"));
        Assert.True(GameDataManager.IsRelationshipMaxed("RED"));
    }

    [Fact]
    public void ALevelWonFillsTheInsightBarAndItsLoreMoneyReachesTheNextUnlock()
    {
        EnemySpawner spawner = null;
        // The level holds a single jock enemy placed 3 units ahead of the start.
        PlayTests.PlayLevel(encounter => spawner = PlayTests.Enemy(encounter, global::Enemy.Type.jock, new Vector3(0f, 0f, 3f)));
        Assert.False(Singleton<Game>.Instance.GetGameData().DoesPlayerHaveEnoughLoreMoneyForNextUnlock());
        // Firing removes the enemy. Moving forward then reaches the goal and the Results state
        // within 300 frames.
        PlayTests.Fire();
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Results, 300);
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);
        EvilEye eye = ((MenuScreenResults)MainMenu.Instance()._screenResults).evilEye;
        // The eye is waited on until it reports done, so the bar is read with its final values.
        GameHarness.RunUntil(() => eye.IsDone(), 3000);
        LevelStats stats = GameDataManager.levelStats["GRID_PORT"];
        // Winning raises GRID_PORT insight from 0 to 16, at level 4. This is the same top row as
        // in InsightRisesByMedalOrByAttemptUpToItsCap.
        Assert.Equal(new[] { 0, 16, 4 }, new[] { stats._insightXpLastValue, stats._insightXp, stats.GetInsightLevel() });
        Assert.Equal(new[] { 16, 4 }, new[] { eye.xpBar.GetCurrentXpValue(), eye.xpBar.GetLevel() });
        Assert.Equal("4", eye.xpBar.level.text);
        // One lore money is earned, which turns the unlock check from false to true. In
        // LoreUnlocksOnlyWithEnoughLoreMoney, 1 is likewise enough.
        Assert.Equal(1, GameDataManager.saveData.GetMoneyLore());
        Assert.True(Singleton<Game>.Instance.GetGameData().DoesPlayerHaveEnoughLoreMoneyForNextUnlock());
    }

    // The story's tags show a mini CG, then an item, then a cut-in of the speaker, then a fullscreen image with an
    // effect, each hidden by the next line's tag.
    [Fact]
    public void AConversationShowsAndHidesAMiniCGAnItemACutInAFullscreenImageAndAnEffectAsItsLinesGo()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        MenuDialogueStage stage = MainMenu.Instance()._screenDialogue._stage;
        List<string> shown = new List<string>();
        Assert.True(MainMenu.Instance().PlayDialogue("main.RED_KEY", null));
        InputAction advance = PlayTests.Act(GameInput.GameActions.DialogueAdvance);
        GameHarness.RunUntil(() =>
        {
            // A field is left empty whenever its element is hidden. The mini CG and the item use
            // the animator bool SHOWN, and the cut-in uses VISIBLE. The item also needs its object
            // canvas group at alpha 1, and the fullscreen image and the effect need their canvas
            // groups at exactly 1, so an element that is still fading reads as empty. The effect's
            // name comes from the first child of the holder, and Unity adds "(Clone)" to
            // instantiated objects.
            string line = stage.CurrentDialogueBox._dialogueText.text + "|"
                + (stage.miniCGPanel.miniCGAnimator.GetBool("SHOWN") ? stage.miniCGPanel.miniCGImage.sprite.name : "") + "|"
                + (stage.shownItemPanel.shownItemAnimator.GetBool("SHOWN") && stage.shownObjectCanvasGroup.alpha == 1f ? stage.shownItemPanel.shownItemImage.sprite.name : "") + "|"
                + (stage.cutInRight.cutInAnimator.GetBool("VISIBLE") ? stage.cutInRight.cutInActorSprite.sprite.name : "") + "|"
                + (stage.fullscreenImageLayoutGroup.alpha == 1f ? stage.fullscreenImage.sprite.name : "") + "|"
                + (stage.dialogueEffectOverlayCanvasGroup.alpha == 1f ? stage.dialogueEffects.effectsHolderTransform.GetChild(0).name : "");
            if (stage.CurrentDialogueBox.IsWaiting && !shown.Contains(line)) shown.Add(line);
            if (advance.IsPressed()) advance.Release(); else advance.Press();
            return !MainMenu.Instance().GetIsPlayingDialogue();
        }, 3000);
        advance.Release();
        // The last line has all five fields empty, so every element is hidden by then. Only the
        // right cut-in is used.
        Assert.Equal(new[] { "That is the gate to your next trial.|CG_HEAVEN_GATE||||", "Take this key.||GATE_KEY|||", "Don't lose it.|||RED_HAPPY||",
            "Go.||||CG_HEAVEN_FULL|FX_PETALS(Clone)", "I'll be waiting.|||||" }, shown);
        Assert.False(stage.cutInLeft.cutInAnimator.GetBool("VISIBLE"));
    }

    [Fact]
    public void HoldingFastForwardRunsTheLinesWithoutAdvancing()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        InputAction fastForward = PlayTests.Act(GameInput.GameActions.DialogueFastForward);
        // Fast forward is held from before the conversation starts, and advance is never pressed.
        // The conversation must still end within 300 frames and leave the dialogue text empty.
        fastForward.Press();
        Assert.True(MainMenu.Instance().PlayDialogue("main.M1_INTRO", null));
        GameHarness.RunUntil(() => !MainMenu.Instance().GetIsPlayingDialogue(), 300);
        fastForward.Release();
        Assert.Equal("", MainMenu.Instance()._screenDialogue._stage.CurrentDialogueBox._dialogueText.text);
    }

    [Theory]
    [InlineData(1, 1, true, false)]
    [InlineData(2, 2, true, true)]
    [InlineData(9, 2, true, true)]
    [InlineData(-3, 0, false, false)]
    public void RelationshipXpReachesLevelsAndUnlocksTheirRewards(int xp, int level, bool levelUp, bool maxed)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // The return value is whether a level was gained. The rows show 1 XP reaching level 1, 2
        // XP reaching level 2 and the max, 9 XP still capped at level 2, and -3 XP giving no
        // level-up at level 0.
        Assert.Equal(levelUp, GameDataManager.ModifyRelationshipXP("RED", xp));
        Assert.Equal(level, GameDataManager.GetRelationshipLevel("RED"));
        Assert.Equal(maxed, GameDataManager.IsRelationshipMaxed("RED"));
        int[] rewards = Singleton<Game>.Instance.GetDialogueData().GetActor("RED").relationshipData.GetRewardCount("RED");
        // Flags 0 and 2 are 1 in every row, while flags 1 and 3 follow level >= 1 and level >= 2.
        // For example, level 1 gives {1, 1, 1, 0}.
        Assert.Equal(new[] { 1, level >= 1 ? 1 : 0, 1, level >= 2 ? 1 : 0 }, rewards);
    }

    [Theory]
    [InlineData(new[] { 0 }, 1, 0)]
    [InlineData(new[] { 0, 0, 0, 0 }, 4, 1)]
    [InlineData(new[] { 2 }, 8, 2)]
    [InlineData(new[] { 1, 0, 3 }, 12, 3)]
    [InlineData(new[] { 4, 0, 0 }, 16, 4)]
    public void InsightRisesByMedalOrByAttemptUpToItsCap(int[] medals, int insightXp, int insightLevel)
    {
        // A bare LevelStats is used without booting the game.
        LevelStats stats = new LevelStats();
        foreach (int medal in medals)
        {
            stats.RewardInsightXp(medal);
        }
        // In every row the level is the XP divided by 4, rounded down. A single 0 medal gives 1 XP
        // at level 0, and four 0 medals give 4 XP at level 1.
        Assert.Equal(new[] { insightXp, insightLevel }, new[] { stats._insightXp, stats.GetInsightLevel() });
    }

    [Theory]
    [InlineData(0, false, 0, 0)]
    [InlineData(1, true, 1, 0)]
    [InlineData(3, true, 1, 2)]
    public void LoreUnlocksOnlyWithEnoughLoreMoney(int money, bool unlocked, int nextIndex, int moneyLeft)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // The rows show that one unlock costs 1. With 0 money nothing unlocks; with 1 or 3, the
        // index moves to 1 and 0 or 2 money is left.
        GameDataManager.saveData.ModifyMoneyLore(money);
        Assert.Equal(unlocked, Singleton<Game>.Instance.GetGameData().DoesPlayerHaveEnoughLoreMoneyForNextUnlock());
        Assert.Equal(unlocked, GameDataManager.saveData.UnlockNextMemory());
        Assert.Equal(new[] { nextIndex, moneyLeft }, new[] { GameDataManager.saveData.nextLoreUnlockIndex, GameDataManager.saveData.GetMoneyLore() });
        // The check is false afterwards in every row, even when 2 money is left after an unlock.
        Assert.False(Singleton<Game>.Instance.GetGameData().DoesPlayerHaveEnoughLoreMoneyForNextUnlock());
    }

    [Fact]
    public void AGiftBoxPickedUpInALevelAddsAGiftForItsCharacter()
    {
        // The one enemy is placed 20 units ahead, beyond the gift at 3 units, so walking forward
        // reaches the gift first.
        PlayTests.PlayLevel(encounter => PlayTests.Enemy(encounter, global::Enemy.Type.jock, new Vector3(0f, 0f, 20f)));
        CardPickup gift = CardPickup.SpawnPickupCollectible(Singleton<Game>.Instance.GetDialogueData().GetActor("RED"), new Vector3(0f, 0f, 3f), Quaternion.identity);
        Assert.Equal("GIFT_RED", gift.GetPlayerCardData().cardID);
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(1f);
        // Picking up the gift raises RED's gift count to exactly 1 and marks GRID_PORT's
        // collectible as found.
        GameHarness.RunUntil(() => GameDataManager.GetGiftCount("RED") > 0, 300);
        PlayTests.Act(GameInput.GameActions.MoveVertical).SetValue(0f);
        Assert.Equal(1, GameDataManager.GetGiftCount("RED"));
        Assert.True(GameDataManager.levelStats["GRID_PORT"].HasCollectibleBeenFound());
    }

    // The inventory lists the sidearms owned; equipping one away from staging asks to restart the level,
    // and the restarted level deals it as the hand's sidearm.
    [Fact]
    public void ASidearmEquippedInTheInventoryIsDealtWhenTheLevelRestarts()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        // The pistol is added before PlayLevel is given the same data folder, so the inventory
        // carries into the level, where KATANA is dealt first.
        GameDataManager.saveData.AddToInventory("PISTOL");
        PlayTests.PlayLevel(dataFolder: data);
        Assert.Equal("KATANA", RM.mechController.GetCurrentHand()[0].data.cardID);
        MainMenu menu = MainMenu.Instance();
        menu._screenStaging.OnPressButtonInventory();
        EngineLoop.Run(30);
        // _itemButtons is non-public, so it is read by reflection. Renaming that field breaks this
        // test when it runs, not when it compiles.
        List<MenuButtonHolder> items = (List<MenuButtonHolder>)typeof(MenuScreenInventory).GetField("_itemButtons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu._screenInventory);
        Assert.Equal(new[] { "FISTS", "KATANA", "PISTOL" }, items.ConvertAll(b => b.GetCardData().cardID));
        // The equip button stays disabled until an item is clicked. Clicking PISTOL, at index 2,
        // enables it.
        Assert.False(menu._screenInspector._equipButton.interactable);
        items[2].ButtonRef.onClick.Invoke();
        Assert.True(menu._screenInspector._equipButton.interactable);
        menu._screenInspector._equipButton.onClick.Invoke();
        // Equipping sets currentSidearm at once, before the restart popup is confirmed.
        Assert.Equal("PISTOL", GameDataManager.saveData.currentSidearm);
        Assert.StartsWith("You must restart the current level", menu._popup.descriptionTextLocalizedText.textMeshProUGUI.text);
        menu._popup._buttonYes.GetComponent<Button>().onClick.Invoke();
        GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.Staging, 600);
        // Start is pressed for a single frame, then released. The test then waits for the None
        // state with RM.acceptInput set before reading the hand.
        PlayTests.Act(GameInput.GameActions.Start).Press();
        EngineLoop.Step();
        PlayTests.Act(GameInput.GameActions.Start).Release();
        GameHarness.RunUntil(() => menu.GetCurrentState() == MainMenu.State.None && RM.acceptInput, 600);
        Assert.Equal("PISTOL", RM.mechController.GetCurrentHand()[0].data.cardID);
    }
}
