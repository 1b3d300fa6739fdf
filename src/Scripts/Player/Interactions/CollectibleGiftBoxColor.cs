/*
 * Main and emission colours for a gift box and its ribbon; the emission fields are edited as HDR
 * colours without alpha.
 */
using UnityEngine;

[System.Serializable]
public class CollectibleGiftBoxColor {
    public Color                boxMainColor;
    [ColorUsage(false, true)]
    public Color                boxEmissionColor;

    public Color                ribbonMainColor;
    [ColorUsage(false, true)]
    public Color                ribbonEmissionColor;
}
