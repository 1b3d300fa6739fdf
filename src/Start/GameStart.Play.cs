// The level-play part of the start: the player rig's content that the game's code reads (the body's health,
// invincibility time, weapon masks, movement modes, head, mouse looks and target assist; the resurrection
// portal beside the rig; the HUD's renderers, card template and hand slots), as the Player scene held it,
// and what the staging, results and showcase screens need in play.
using UnityEngine;

public static partial class GameStart
{
    // The staging and results screens' insight bars, each with its eye icon and the icon's sprites, and
    // the results screen's own texts: the title, the medal, the insight and the pity lines; the
    // card showcase's done button, which a card's first pickup brings up during play.
    static void PlaceStaging(MainMenu menu)
    {
        MenuScreenResults results = (MenuScreenResults)menu._screenResults;
        results.levelComplete_Localized = LocalizedText(results.transform, "LevelComplete");
        results._levelCompleteMedalText_Localized = LocalizedText(results.transform, "MedalText");
        results._insightEarned_Localized = LocalizedText(results.transform, "InsightEarned");
        results._pityEarned_Localized = LocalizedText(results.transform, "PityEarned");
        menu._screenItemShowcase.doneButton.onClick.AddListener(menu._screenItemShowcase.OnPressButtonDone);
        foreach (InsightXpBar bar in menu.GetComponentsInChildren<InsightXpBar>(true))
        {
            bar.eyeImage = (EvilEye_Icon)Child(bar.transform, "EyeIcon", typeof(EvilEye_Icon));
            bar.eyeImage.eyeSprites = new[] { new Sprite() };
            Wire(bar.eyeImage.gameObject);
        }
    }

    static void PlacePlayer(GameObject player, PlayerUI ui)
    {
        MechController mech = player.GetComponent<MechController>();
        mech.maxHealth = mech.currentHealth = 1;
        mech.maxHumanHealth = mech.currentHumanHealth = 1;
        mech.invincibilityTime = 1f;
        mech.resurrectionPortal = new GameObject("ResurrectionPortal").AddComponent<ResurrectionPortal>();
        Wire(mech.resurrectionPortal.gameObject);
        mech.telefragLayerMask = Physics.DefaultRaycastLayers;

        FirstPersonDrifter drifter = player.GetComponent<FirstPersonDrifter>();
        Transform head = player.GetComponentInChildren<PlayerCamera>().transform;
        head.parent.localPosition = new Vector3(0f, 0.6f, 0f);
        drifter.Capsule = player.GetComponent<CapsuleCollider>();
        drifter.m_cameraHolder = head;
        drifter.headBob = head.GetComponentInParent<HeadBob>();
        drifter.mouseLookX = player.AddComponent<MouseLook>();
        drifter.mouseLookY = head.GetComponent<MouseLook>();
        drifter.mouseLookY.axes = MouseLook.RotationAxes.MouseY;
        drifter._zipline = (Zipline)Child(player.transform, "Zipline", typeof(Zipline));
        TargetAssist assist = player.AddComponent<TargetAssist>();
        assist.PlayerView = head;
        assist.MouseLookX = drifter.mouseLookX;
        assist.MouseLookY = drifter.mouseLookY;
        drifter.movementModes = new[]
        {
            MovementMode(FirstPersonDrifter.MovementType.Human, 12f, 100f, 35f, 10f),
            MovementMode(FirstPersonDrifter.MovementType.MechWalk, 18f, 150f, 35f, 12f),
            MovementMode(FirstPersonDrifter.MovementType.MechBoost, 27f, 150f, 35f, 12f),
        };

        ui.crosshair = Child(ui.transform, "Crosshair", typeof(MeshRenderer)).transform;
        ui.deathOverlay = Child(ui.transform, "DeathOverlay", typeof(MeshRenderer)).gameObject;
        ui.damageIndicatorTemplate = Child(ui.transform, "DamageIndicator", typeof(MeshRenderer)).gameObject;
        UIAbilityIndicator_Zipline zipline = (UIAbilityIndicator_Zipline)Child(ui.transform, "ZiplineIndicator", typeof(UIAbilityIndicator_Zipline));
        zipline.ziplineCrosshair = Child(zipline.transform, "Crosshair", typeof(MeshRenderer)).gameObject;
        zipline.secondZiplineCrosshair = Child(zipline.transform, "SecondCrosshair", typeof(MeshRenderer)).gameObject;
        ui._ziplineIndicator = zipline;

        UICard card = (UICard)Child(ui.transform, "UICard", typeof(UICard));
        card.gameObject.SetActive(false);
        card.UICards = new UICardAesthetics[3];
        for (int rank = 0; rank < card.UICards.Length; rank++)
        {
            card.UICards[rank] = (UICardAesthetics)Child(card.transform, "Rank" + rank, typeof(UICardAesthetics));
            card.UICards[rank].cardRenderer = card.UICards[rank].gameObject.AddComponent<SkinnedMeshRenderer>();
            card.UICards[rank].cardRenderer.sharedMaterials = new[] { new Material(), new Material() };
        }
        ui.uiCardPrefab = card.gameObject;
        ui.uiCardHandPositions = new Transform[PlayerCardDeck.HAND_SIZE];
        for (int slot = 0; slot < ui.uiCardHandPositions.Length; slot++)
        {
            ui.uiCardHandPositions[slot] = new GameObject("HandPosition" + slot).transform;
            ui.uiCardHandPositions[slot].SetParent(ui.transform, false);
        }
    }

    static TorvaBexLocalizedText LocalizedText(Transform parent, string name)
    {
        TorvaBexLocalizedText text = (TorvaBexLocalizedText)Child(parent, name, typeof(TorvaBexLocalizedText));
        Wire(text.gameObject);
        return text;
    }

    static DrifterMovementMode MovementMode(FirstPersonDrifter.MovementType type, float speed, float acceleration, float gravity, float jump)
    {
        DrifterMovementMode mode = ScriptableObject.CreateInstance<DrifterMovementMode>();
        mode.type = type;
        mode.moveSpeed = speed;
        mode.moveAcceleration = acceleration;
        mode.gravity = gravity;
        mode.jumpSpeed = jump;
        return mode;
    }
}
