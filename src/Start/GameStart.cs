// The program's start: what Unity's scenes held for the game. It registers with the engine a builder for
// each scene of the game's own that the code loads by name; the host then loads FirstScene and runs frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class GameStart
{
    public const string FirstScene = "Menu";

    public static void Register()
    {
        SceneManager.RegisterBuilder(FirstScene, scene => BuildFirstScene());
        SceneManager.RegisterBuilder("MenuHolder", scene => BuildMenuHolder());
        SceneManager.RegisterBuilder("Audio", scene => BuildAudio());
        SceneManager.RegisterBuilder("Enemies", scene => BuildEnemies());
        SceneManager.RegisterBuilder("Player", scene => BuildPlayer());
        SceneManager.RegisterBuilder("DialogueScene", scene => Blank<Setup>("Setup"));
        SceneManager.RegisterBuilder("MissionCompleteScene", scene => BuildMissionComplete());
        SetLayerCollisions();
        GameData data = Resources.Load<GameData>("GameData");
        foreach (LevelData level in data.GetLevelData().Concat(data.unlistedLevels))
        {
            SceneManager.RegisterBuilder(level.levelScene.SceneName, scene => Blank<Setup>("Setup"));
            SceneManager.RegisterBuilder(level.environmentScene.SceneName, scene => Blank<Setup>("Setup"));
        }
    }

    // The first scene: the DataHolder with the game's data assets, and the menu scene's Setup that brings
    // the main menu to the title screen once the game is initialized.
    static void BuildFirstScene()
    {
        DataHolder holder = new GameObject("DataHolder").AddComponent<DataHolder>();
        holder.gameData = Resources.Load<GameData>("GameData");
        holder.dialogueData = Resources.Load<DialogueData>("DialogueData");
        Blank<Setup>("Setup").menuStartState = MainMenu.State.Title;
    }

    // MainMenu with every screen its fields name and what those screens hold, as the scene held them.
    static void BuildMenuHolder()
    {
        MainMenu menu = new GameObject("MainMenu").AddComponent<MainMenu>();
        menu.gameObject.AddComponent<Canvas>();
        menu.gameObject.AddComponent<RectTransform>();
        Child(menu.transform, "EventSystem", typeof(EventSystem));
        foreach (FieldInfo field in typeof(MainMenu).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.Name == "_screenResults" ? typeof(MenuScreenResults) : field.FieldType;
            if (IsGameBehaviour(type))
            {
                field.SetValue(menu, Child(menu.transform, field.Name, type));
            }
        }
        BuildOptions(menu);
        BuildRebind(menu);
        Wire(menu.gameObject);
        BuildStore(menu);
        BuildCredits(menu);
        BuildTips(menu);
        BuildLeaderboards(menu);
        BuildMenuButtons(menu);
        BuildLocationButtons(menu);

        MenuScreenLoading loading = menu._screenLoading;
        foreach (GameObject element in new[] { loading.progressBar, loading.progressDot, loading.crossHair })
        {
            element.AddComponent<Image>();
        }

        MenuScreenTitle title = menu._screenTitle;
        title.continueGameButton.AddComponent<Button>().onClick.AddListener(() => Singleton<Game>.Instance.PlayCurrentLevelFromContinue());
        title.newGameButton.AddComponent<Button>().onClick.AddListener(() => { GameDataManager.DeleteSaveGameData(); Singleton<Game>.Instance.PlayCurrentLevelFromContinue(); });
        title.quitButton.AddComponent<Button>().onClick.AddListener(Application.Quit);
        title.levelRushButton.AddComponent<Button>().onClick.AddListener(() => MainMenu.Instance().SetState(MainMenu.State.LevelRush));

        BuildStory(menu);
        BuildLevelRush(menu);
        PlaceStaging(menu);
        BuildGhostSettings(menu);
    }

    // The audio controllers, found by name: the master one, kept across scene loads with its parent, and
    // the voice-over ones for everything, the hub and each mission; with the items they held: each level's
    // music and ambience, and the voice-over of the shipped lines.
    static void BuildAudio()
    {
        GameObject controllers = new GameObject("AudioControllers");
        Child(controllers.transform, "AudioController", typeof(AudioController));
        GameData gameData = Singleton<Game>.Instance.GetGameData();
        foreach (LevelData level in gameData.GetLevelData().Concat(gameData.unlistedLevels))
        {
            AudioController.AddAudioItem(level.music, "MUSIC", 120f, true);
            if (level.ambience != "")
            {
                AudioController.AddAudioItem(level.ambience, "AMBIENCE", 120f, true);
            }
        }
        foreach (JToken voiceover in JObject.Parse(Resources.Load<TextAsset>("I2Languages").text)["Voiceover"].Values())
        {
            AudioController.AddAudioItem((string)voiceover, "VO", 3f, false);
        }
        List<string> ids = new List<string> { "Global", "Hub" };
        foreach (CampaignData campaign in gameData.campaigns)
        {
            ids.AddRange(campaign.missionData.ConvertAll(mission => mission.missionID));
        }
        foreach (string id in ids)
        {
            ((AudioController)Child(controllers.transform, "AudioController_Voiceover_" + id, typeof(AudioController))).isAdditionalAudioController = true;
        }
    }

    // The enemy manager with one inactive template an enemy type, which the game clones.
    static void BuildEnemies()
    {
        EnemyManager manager = new GameObject("EnemyManager").AddComponent<EnemyManager>();
        foreach (FieldInfo field in typeof(EnemyManager).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (field.FieldType == typeof(GameObject))
            {
                Component enemy = PlaceEnemy(manager.transform, field.Name);
                enemy.gameObject.SetActive(false);
                field.SetValue(manager, enemy.gameObject);
            }
        }
        Wire(manager.gameObject);
        UnpairEnemies(manager);
    }

    // The player rig: the body with its movement, mech and ghost recorder, the camera, and the HUD.
    static void BuildPlayer()
    {
        GameObject player = new GameObject("Player");
        player.tag = "Player";
        player.AddComponent<Rigidbody>().isKinematic = true;
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
        player.AddComponent<FirstPersonDrifter>();
        player.AddComponent<MechController>();
        player.AddComponent<GhostRecorder>();
        PlaceGhosts();
        // The camera holder sits under the head bob, which stays with the body when a cutscene takes the holder away.
        Camera camera = (Camera)Child(Child(player.transform, "HeadBob", typeof(HeadBob)).transform, "PlayerCamera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.gameObject.AddComponent<PlayerCamera>();
        camera.gameObject.AddComponent<MouseLook>();
        Child(player.transform, "TimeManager", typeof(TimeManager));
        Child(player.transform, "Exploder", typeof(Exploder));
        Child(player.transform, "ScannerEffect", typeof(ScannerEffect));
        PlayerUI ui = (PlayerUI)Child(player.transform, "PlayerUI", typeof(PlayerUI));
        Child(ui.transform, "CardHUD", typeof(PlayerUICardHUD));
        Child(ui.transform, "AlertManager", typeof(PlayerUIAlertManager));
        PlacePlayer(player, ui);
        PlacePlayerAim(player.GetComponent<MechController>());
        Wire(player);
        PlaceChaseUI(ui);
    }

    // Fills the still-null serialized fields of the game's own component types under root: with the
    // component of that type placed under root before, or else a new child holding one, a few levels deep;
    // menu screens get their canvas group; then the engine-typed fields get blanks.
    public static void Wire(GameObject root)
    {
        List<Component> placed = new List<Component>(root.GetComponentsInChildren<MonoBehaviour>(true));
        List<(Component, int)> pending = placed.ConvertAll(c => (c, 0));
        for (int i = 0; i < pending.Count; i++)
        {
            (Component component, int depth) = pending[i];
            if (component is MenuScreen screen && screen._canvasGroup == null)
            {
                screen._canvasGroup = screen.gameObject.AddComponent<CanvasGroup>();
                screen._canvasGroup.alpha = 0f;
                screen._canvasGroup.interactable = false;
            }
            if (component is MenuButtonHolder && component.transform.childCount == 0)
            {
                Child(component.transform, "Button", typeof(Button)).gameObject.AddComponent<MenuButtonBase>();
            }
            if (component is MenuDialogueStage stage && stage.dialogueBoxes == null)
            {
                stage._choicePanel = Child(stage.transform, "ChoicePanel", typeof(Animator)).gameObject;
                stage._choicePanel.AddComponent<CanvasGroup>();
                stage.dialogueBoxes = new[] { (MenuDialogueBox)Child(stage.transform, "DialogueBox", typeof(MenuDialogueBox)) };
                stage.dialogueBoxes[0].dialogueBoxID = "DEFAULT";
                pending.Add((stage.dialogueBoxes[0], depth + 1));
            }
            for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (!serialized || field.IsInitOnly || field.IsNotSerialized || field.GetValue(component) is object value && !(value is UnityEngine.Object o && o == null))
                    {
                        continue;
                    }
                    if (!IsGameBehaviour(field.FieldType))
                    {
                        field.SetValue(component, SerializedDefault(field.FieldType));
                        continue;
                    }
                    Component found = placed.Find(c => field.FieldType.IsInstanceOfType(c));
                    if (found == null && depth < 3)
                    {
                        found = Child(component.transform, field.Name, field.FieldType);
                        pending.Add((found, depth + 1));
                    }
                    field.SetValue(component, found);
                }
            }
        }
        EngineLoop.FillBlanks(root);
    }

    // What Unity's serializer leaves in a field that the scene gave no value: an empty array or list, or
    // a new instance of a serializable class.
    static object SerializedDefault(Type type)
    {
        if (type.IsArray)
        {
            return Array.CreateInstance(type.GetElementType(), 0);
        }
        bool serializableClass = type.IsClass && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null;
        return serializableClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type != typeof(string) ? Activator.CreateInstance(type) : null;
    }

    static bool IsGameBehaviour(Type type)
    {
        return typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract && type.Assembly == typeof(GameStart).Assembly;
    }

    static T Blank<T>(string name) where T : Component
    {
        T component = new GameObject(name).AddComponent<T>();
        EngineLoop.FillBlanks(component.gameObject);
        return component;
    }

    static Component Child(Transform parent, string name, Type type)
    {
        GameObject go = new GameObject(name);
        if (parent is RectTransform)
        {
            go.AddComponent<RectTransform>();
        }
        go.transform.SetParent(parent, false);
        return go.AddComponent(type);
    }
}
