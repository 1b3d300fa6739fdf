/*
 * Asset holding an image ID and three layered sprites, a background plus two more; each layer pans
 * and scales from start to end values with an easing type.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu]
public class FullscreenImageData : ScriptableObject
{
    public string imageID;

    [System.Serializable]
    public class CGLayer
    {
        public Sprite imageSprite;

        [Header("Animation")]
        public TorvaBexEasing.EaseType easeType = TorvaBexEasing.EaseType.Linear;
        public Vector2 startPosition = Vector2.zero;
        public Vector2 endPosition = Vector2.zero;
        public float startScale = 1;
        public float endScale = 1;
    }

    public CGLayer layerBG;

    public CGLayer layer1;

    public CGLayer layer2;

    public float animationTime = 3;
    public float fadeTimeOverride = 0;
    public OverlayType overlay = OverlayType.None;

    public enum OverlayType
    {
        None,
        /// <summary>
        /// Waves is set to 10, so the serialized values are 0 or 10 rather than consecutive.
        /// </summary>
        Waves = 10
    }
}
