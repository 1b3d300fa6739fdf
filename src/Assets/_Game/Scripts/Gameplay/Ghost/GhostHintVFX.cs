/*
 * Hint visuals on a ghost. A single visibility amount drives the eye scale, two object lists, the
 * opacity of the orb renderers through a property block, and the volume of an ambience sound.
 * While the hint is visible, two chained springs make two transforms trail the holder, the second
 * following the first. Both springs snap to the holder after a move larger than _distForTeleport.
 * Start sets the initial visibility from the static flag, and callers such as GhostHintOriginVFX
 * change it through SetVisibleAmount.
 */
using ClockStone;
using UnityEngine;

public class GhostHintVFX : MonoBehaviour
{
    public static bool hideHintsUntilActivated = true;

    public Transform holder;

    public Transform suspensionTransform;
    public Transform suspensionTransform2;

    public float _distForTeleport = 2f;

    public SpringVector3 springSuspension = new SpringVector3();
    public SpringVector3 springSuspension2 = new SpringVector3();

    /// <summary>
    /// The cached shader property ID avoids a string lookup on every renderer update.
    /// </summary>
    int _shaderIDOpacity = Shader.PropertyToID("_Opacity");

    Vector3 _lastPosition;
    [Range(0f, 1f)]
    float _visibleAmount;

    public Renderer[] hintOrbRenderers;

    MaterialPropertyBlock _propBlock;

    public GameObject[] enableWhenVisible;
    public GameObject[] disableWhenVisible;

    public Transform eyeScalerTransform;

    private ClockStone.AudioObject _ambience;

    /// <summary>
    /// Starts the ambience on first access, attached to holder, and reuses it afterwards; if Play
    /// returns null, the next access tries again.
    /// </summary>
    ClockStone.AudioObject Ambience
    {
        get
        {
            if (_ambience != null)
            {
                return _ambience;
            }

            _ambience = AudioController.Play("HINT_AMBIENCE", holder);
            return _ambience;
        }
    }

    void Start()
    {
        _lastPosition = transform.position;

        _propBlock = new MaterialPropertyBlock();

        // Forced, so that renderers and object lists get set even when the amount already matches
        // the stored value.
        if (hideHintsUntilActivated)
            SetVisibleAmount(0f, true);
        else
            SetVisibleAmount(1f, true);
    }

    void Update()
    {
        SetVisibleAmount(_visibleAmount, false);

        if (_visibleAmount > 0f)
        {
            // When the holder moves more than _distForTeleport (2 by default) between visible
            // frames, both springs snap to it instead of swinging across the gap.
            if (Vector3.Distance(_lastPosition, holder.position) > _distForTeleport)
            {
                springSuspension.CurrentPos = holder.position;
                springSuspension2.CurrentPos = holder.position;
            }

            springSuspension.TargetValue = holder.position;
            // The second spring targets the first spring's current position, which makes a lagging
            // chain.
            springSuspension2.TargetValue = springSuspension.CurrentPos;

            springSuspension.Update();
            springSuspension2.Update();

            suspensionTransform.position = springSuspension.CurrentPos;
            suspensionTransform2.position = springSuspension2.CurrentPos;

            // This is only updated while visible, so the first visible frame after a hidden
            // stretch can count as a teleport.
            _lastPosition = holder.position;
        }

    }

    public bool SetVisibleAmount(float amount, bool force)
    {
        // Returns false and does nothing when the amount is unchanged and force is off; otherwise
        // it applies the amount and returns true.
        if (Mathf.Approximately(amount, _visibleAmount) && !force)
            return false;

        if (Ambience != null)
            Ambience.volume = amount;

        // The unclamped amount is stored and used for the volume; only the visuals below use the
        // value clamped to 0..1.
        _visibleAmount = amount;

        amount = Mathf.Clamp01(amount);

        eyeScalerTransform.localScale = Vector3.one * amount;
        // Any amount above 0 shows these visuals and anything at or below 0 hides them;
        // disableWhenVisible always gets the opposite state.
        eyeScalerTransform.gameObject.SetActive(amount > 0f);

        for (int i = 0; i < enableWhenVisible.Length; i++)
            enableWhenVisible[i].SetActive(amount > 0f);

        for (int i = 0; i < disableWhenVisible.Length; i++)
            disableWhenVisible[i].SetActive(amount <= 0f);

        for (int i = 0; i < hintOrbRenderers.Length; i++)
        {
            hintOrbRenderers[i].enabled = (amount > 0f);

            // Reads the renderer's existing block first, so its other per-renderer properties
            // survive and only _Opacity is overwritten.
            hintOrbRenderers[i].GetPropertyBlock(_propBlock);
            _propBlock.SetFloat(_shaderIDOpacity, amount);

            hintOrbRenderers[i].SetPropertyBlock(_propBlock);
        }

        return true;
    }
}
