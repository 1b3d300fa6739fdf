/*
 * A billboard progress bar whose fill is a shader cutoff value driven by a spring. SetBarValue
 * sets or snaps the spring target. OnUpdate runs through UpdateManager while the bar is enabled:
 * it faces the bar toward the player camera, steps the spring and writes its value to the
 * material. SetBarVisibility either eases the holder's x scale between 0 and 1 or snaps it,
 * deactivating the holder once it is hidden.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour, IManagedUpdateBehaviour
{
    public Transform barHolder;
    public Renderer barRenderer;
    /// <summary>
    /// Filled lazily from the first material of barRenderer, in Start or in SetColor, whichever
    /// runs first.
    /// </summary>
    private Material barMat;
    public TextMesh textMesh;
    public TorvaBexLocalizedText textMesh_Localized;

    private float scaleTime = 0.2f;

    private Coroutine ease;
    /// <summary>
    /// While false, OnUpdate skips both facing and fill. It changes as soon as SetBarVisibility is
    /// called, before any ease finishes.
    /// </summary>
    private bool _isVisible = true;

    public SpringFloat cutoffSpring = new SpringFloat();
    private int _cutoffID = Shader.PropertyToID("_Cutoff");


    // Start is called before the first frame update
    void Start()
    {
        if (barMat == null)
        {
            barMat = barRenderer.materials[0];
        }
    }

    public void SetBarVisibility(bool visible, bool force = false)
    {
        _isVisible = visible;

        Vector3 targetScale;

        if (!force)
        {
            barHolder.gameObject.SetActive(true);
            if (ease != null)
            {
                TorvaBexEasing.StopEase(barHolder, ease);
            }
            targetScale = new Vector3(0f, 1f, 1f);
            if (visible)
            {
                targetScale.x = 1f;
            }
            // Deactivation happens in the completion callback so that the shrink to zero width is
            // seen.
            ease = TorvaBexEasing.EaseLocalScaleToStatically(barHolder, targetScale, scaleTime, TorvaBexEasing.EaseType.EaseOutExpo, () =>
            {
                if (!visible)
                {
                    barHolder.gameObject.SetActive(false);
                }
            });
        }
        else
        {
            if (ease != null)
            {
                // Any running ease is stopped first so that it cannot overwrite the scale set
                // directly below.
                TorvaBexEasing.StopEaseStatically(ease);
                ease = null;
            }
            targetScale = new Vector3(0f, 1f, 1f);
            if (visible)
            {
                targetScale.x = 1f;
            }
            barHolder.localScale = targetScale;
            barHolder.gameObject.SetActive(visible);
        }
    }

    public bool GetVisible()
    {
        return _isVisible;
    }

    public void SetBarValue(float i, bool animate = true)
    {
        cutoffSpring.TargetValue = i;
        if (!animate)
        {
            // Without animation, current and target are set together, so the next OnUpdate shows
            // the new fill at once.
            cutoffSpring.CurrentValue = i;
        }
    }

    public void SetBarText(string newText)
    {
        textMesh_Localized.SetKey(newText);
    }

    public void SetColor(Color c)
    {
        if (barMat == null)
        {
            barMat = barRenderer.materials[0];
        }

        barMat.SetColor("_TopColor", c);
        barMat.SetColor("_BottomColor", c);
    }

    public void SetParent(Transform t)
    {
        transform.SetParent(t);
        transform.localPosition = Vector3.zero;
    }

    public void SetPosition(Vector3 pos)
    {
        transform.position = pos;
    }

    private void OnEnable()
    {
        UpdateManager.SubscribeToUpdate(this);
    }

    private void OnDisable()
    {
        UpdateManager.UnsubscribeFromUpdate(this);

        if (ease != null)
        {
            // The ease is stopped on disable, which leaves the holder at whatever scale it had
            // reached.
            TorvaBexEasing.StopEaseStatically(ease);
            ease = null;
        }
    }

    public void OnUpdate(float deltaTime)
    {
        if (!_isVisible) return;

        if (RM.mechController != null)
        {
            transform.LookAt(RM.mechController.playerCamera.transform);
        }
        
        cutoffSpring.Update();
        barMat.SetFloat(_cutoffID, cutoffSpring.CurrentValue);
    }
}
