/*
 * Holds the per-level eye sprites and the Image that InsightXpBar.UpdateText sets from them.
 */
using UnityEngine;
using UnityEngine.UI;

public class EvilEye_Icon : MonoBehaviour
{
   public Sprite[] eyeSprites;
   public Image eyeImage;
}
