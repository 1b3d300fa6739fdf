// The program's start, the story's part: what the dialogue stage, the relationship screen and the results'
// insight display held in the MenuHolder scene.
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class GameStart
{
    static void BuildStory(MainMenu menu)
    {
        BuildDialogueStage(menu._screenDialogue._stage);
        BuildRelationshipScreen(menu._screenRelationship);
        EvilEye eye = ((MenuScreenResults)menu._screenResults).evilEye;
        BuildInsightGems(eye.insightGemManager, eye.xpBar);
    }

    // The dialogue stage: the choice button template under the choice panel, its button leading to the
    // choice; each actor slot on its own canvas (the stage sorts speakers by it), and each
    // dialogue box's typewriter and localized texts on its text and name.
    static void BuildDialogueStage(MenuDialogueStage stage)
    {
        stage._choiceButtonTemplate = new GameObject("ChoiceButtonTemplate");
        stage._choiceButtonTemplate.transform.SetParent(stage._choicePanel.transform, false);
        MenuButtonDialogueChoice choice = (MenuButtonDialogueChoice)Child(stage._choiceButtonTemplate.transform, "Button", typeof(MenuButtonDialogueChoice));
        choice._button = choice.gameObject.AddComponent<Button>();
        UnityEventTools.AddPersistentListener(choice._button.onClick, choice.OnPressButton);
        choice._text = (TextMeshProUGUI)Child(choice.transform, "Text", typeof(TextMeshProUGUI));
        choice._localizedText = Localized(choice._text);
        Wire(stage._choiceButtonTemplate);
        foreach (MenuScreenDialogueActor actor in new[] { stage._actorLeft, stage._actorLeft_Alt, stage._actorRight, stage._actorRight_Alt })
        {
            actor.gameObject.AddComponent<Canvas>();
        }
        foreach (MenuDialogueBox box in stage.dialogueBoxes)
        {
            box._textAnimatorPlayer = box._dialogueText.gameObject.AddComponent<NWTextAnimatorPlayer>();
            box._dialogueText_Localized = Localized(box._dialogueText);
            box._actorNameText_Localized = Localized(box._actorNameText);
        }
    }

    static TorvaBexLocalizedText Localized(TextMeshProUGUI text)
    {
        TorvaBexLocalizedText localized = text.gameObject.AddComponent<TorvaBexLocalizedText>();
        localized.textMeshProUGUI = text;
        return localized;
    }

    // The relationship screen: its reward timeline's fading and elements filled in, each element's localized text on
    // its text; its insight gems; the actors it shows (those with relationship data), the actor's name and each archive
    // button's label localized on their own texts; the archive's buttons and the next and previous actor buttons,
    // each in its button holder and leading to its handler.
    static void BuildRelationshipScreen(MenuCharacterRelationship screen)
    {
        MenuCharacterRelationshipRewardTimeline timeline = screen.rewardDisplay;
        timeline.alphaGradient = new Gradient();
        foreach (MenuCharacterRelationshipRewardTimelineElement element in new[] { timeline.templateNextElement, timeline.templateFollowerElement })
        {
            element.textDisplay = (TextMeshProUGUI)Child(element.transform, "Text", typeof(TextMeshProUGUI));
            element.textDisplay_Localized = Localized(element.textDisplay);
            Wire(element.gameObject);
        }
        BuildInsightGems(screen.insightGems, screen.insightBar);
        screen.actorStatusList = Singleton<Game>.Instance.GetDialogueData().actorData.FindAll(actor => actor.relationshipData != null);
        screen.characterName_localized = Localized(screen.characterName);
        MenuCharacterRelationshipRewardArchive archive = screen.rewardArchive;
        archive.buttonSidequest_Localized = Localized((TextMeshProUGUI)Child(archive.buttonSidequest.transform, "Text", typeof(TextMeshProUGUI)));
        archive.buttonConversation_Localized = Localized((TextMeshProUGUI)Child(archive.buttonConversation.transform, "Text", typeof(TextMeshProUGUI)));
        archive.buttonMemory_Localized = Localized((TextMeshProUGUI)Child(archive.buttonMemory.transform, "Text", typeof(TextMeshProUGUI)));
        (MenuButtonLockable button, UnityAction call)[] buttons =
        {
            (archive.buttonSidequest, screen.OnPressButtonSidequest),
            (archive.buttonConversation, screen.OnPressButtonConversations),
            (archive.buttonMemory, screen.OnPressButtonMemories),
            (screen._actorButtonNext, () => screen.ChangeRelationshipStatusActor(true)),
            (screen._actorButtonPrev, () => screen.ChangeRelationshipStatusActor(false)),
        };
        foreach ((MenuButtonLockable button, UnityAction call) in buttons)
        {
            GameObject holder = new GameObject(button.name + "Holder");
            holder.transform.SetParent(button.transform.parent, false);
            button.transform.SetParent(holder.transform, false);
            button._button = button.gameObject.AddComponent<Button>();
            button.gameObject.AddComponent<MenuButtonBase>();
            MenuButtonHolder held = holder.AddComponent<MenuButtonHolder>();
            Wire(holder);
            held.onClickEvent.AddListener(call);
        }
    }

    // Insight gems flying into their bar: the gem template, an image with its deposit flash, inactive.
    static void BuildInsightGems(InsightXpGems gems, InsightXpBar bar)
    {
        gems.xpBar = bar;
        gems.insightGem.AddComponent<Image>();
        Child(gems.insightGem.transform, "Flash", typeof(Image)).gameObject.SetActive(false);
        gems.insightGem.SetActive(false);
    }
}
