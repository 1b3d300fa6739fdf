/*
 * Asset pairing an image ID with a single sprite.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu]
public class MiniCGData : ScriptableObject
{
    public string imageID;
    public Sprite imageSprite;
}
