/*
 * A Unity asset created from the Alice asset menu, holding an item's id, name, description text
 * and sprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "itemdata.asset", menuName = "Alice/Item Data")]
public class ItemData : ScriptableObject
{
    public string id;
    public string itemName;
    [TextArea]
    public string itemDescription;
    public Sprite itemSprite;
}
