// The store's, credits' and tips' part of the menu scene: the inventory screen's item list with its button
// templates, each held by a MenuButtonHolder as the scene held them, the inspector's buy, play and equip
// buttons in their own holders, the showcase card, the buy, equip and popup buttons wired to their handlers;
// the credits scroll with its entries; the tip database and the options items' selection displays.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    static void BuildStore(MainMenu menu)
    {
        MenuScreenInventory inventory = menu._screenInventory;
        GameObject list = new GameObject("ItemList");
        list.transform.SetParent(inventory.transform, false);
        foreach (MenuButtonInventoryItem template in new[] { inventory._itemButtonTemplate, inventory._itemButtonSidequestTemplate })
        {
            GameObject holder = new GameObject(template.name + "Holder");
            holder.transform.SetParent(list.transform, false);
            template.transform.SetParent(holder.transform, false);
            template.gameObject.AddComponent<Button>();
            template.gameObject.AddComponent<MenuButtonBase>();
            holder.AddComponent<MenuButtonHolder>();
            Wire(holder);
        }

        // the inspector's buy and equip buttons are the screen's, each shown and hidden with its holder
        MenuPanelInventoryItem inspector = menu._screenInspector;
        foreach (Button button in new[] { inspector._buyButton, inspector._playButton, inspector._equipButton })
        {
            GameObject holder = new GameObject(button.name + "Holder");
            holder.transform.SetParent(inspector.transform, false);
            button.transform.SetParent(holder.transform, false);
        }
        inventory._buyButton = inspector._buyButton.transform.parent.gameObject;
        inventory._equipButton = inspector._equipButton.transform.parent.gameObject;
        inspector._buyButton.onClick.AddListener(inventory.OnPressBuyButton);
        inspector._equipButton.onClick.AddListener(inventory.OnPressButtonEquip);

        UICard cardUI = menu._screenItemShowcase.cardUI;
        if (cardUI.UICards.Length == 0)
        {
            UICardAesthetics card = (UICardAesthetics)Child(cardUI.transform, "Card", typeof(UICardAesthetics));
            Wire(card.gameObject);
            card.cardRenderer.sharedMaterials = new[] { new Material(), new Material() };
            cardUI.UICards = new[] { card };
        }

        MenuScreenPopup popup = menu._popup;
        if (popup._buttonYes.GetComponent<Button>() == null)
        {
            popup._buttonYes.AddComponent<Button>().onClick.AddListener(popup.OnPressButtonYes);
            popup._buttonNo.AddComponent<Button>().onClick.AddListener(popup.OnPressButtonNo);
            popup._buttonCancel.AddComponent<Button>().onClick.AddListener(popup.OnPressButtonCancel);
        }
    }

    // The credits screen's scroll: the mover with its entries (a role, a name, a spacer, an entry only the
    // Switch shows) and the end token below them, the scroll speeds and the credits music.
    static void BuildCredits(MainMenu menu)
    {
        CreditsPlayer player = menu._screenCredits.creditsPlayer;
        player.musicID = "MUSIC_CREDITS";
        player.scrollSpeed = 100f;
        player.scrollSpeedFastForward = 500f;
        (string text, CreditsItem.CreditsItemType type, CreditsItem.CreditsItemPlatform platform)[] entries =
        {
            ("Credits", CreditsItem.CreditsItemType.Role, CreditsItem.CreditsItemPlatform.All),
            ("The Team", CreditsItem.CreditsItemType.Name, CreditsItem.CreditsItemPlatform.All),
            ("", CreditsItem.CreditsItemType.Spacer, CreditsItem.CreditsItemPlatform.All),
            ("Steam", CreditsItem.CreditsItemType.Name, CreditsItem.CreditsItemPlatform.SteamOnly),
            ("Switch", CreditsItem.CreditsItemType.Name, CreditsItem.CreditsItemPlatform.SwitchOnly),
        };
        for (int i = 0; i < entries.Length; i++)
        {
            CreditsItem item = (CreditsItem)Child(player.creditsMover, "Entry" + i, typeof(CreditsItem));
            item.transform.localPosition = new Vector3(0f, -60f * i, 0f);
            item.itemType = entries[i].type;
            item.itemPlatform = entries[i].platform;
            Wire(item.gameObject);
            item.tmp.text = entries[i].text;
        }
        player.creditsEndToken.SetParent(player.creditsMover, false);
        player.creditsEndToken.localPosition = new Vector3(0f, -60f * entries.Length - 100f, 0f);
        player.creditsMover.gameObject.SetActive(false);
    }

    // The loading screen's tips window reads the tip database asset.
    static void BuildTips(MainMenu menu)
    {
        menu._screenLoading.tipsWindow.tipsManager.data = new[] { Resources.Load<TipDatabase>("TipDatabase") };

        // The options items' sprite displays sit on their selectables, which report selection and pointer
        // to them and through them show the options tip window.
        Transform prefabs = menu._screenOptions.transform.Find("OptionsPrefabs");
        foreach (MonoBehaviour item in prefabs.GetComponentsInChildren<MonoBehaviour>(true))
        {
            FieldInfo displayField = item.GetType().GetField("_selectableSpriteDisplay", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo selectableField = item.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(f => typeof(Selectable).IsAssignableFrom(f.FieldType));
            if (displayField != null && selectableField != null && selectableField.GetValue(item) is Selectable selectable && selectable.GetComponent<UISelectableSpriteDisplay>() == null)
            {
                UISelectableSpriteDisplay display = selectable.gameObject.AddComponent<UISelectableSpriteDisplay>();
                EngineLoop.FillBlanks(display.gameObject);
                displayField.SetValue(item, display);
            }
        }
    }
}
