/*
 * Shows at most one dialogue effect at a time. ShowEffect destroys any previous instance, enables
 * the effects panel and camera, and creates a copy of the effect prefab under the holder.
 * HideEffect destroys the instance and disables the panel and camera.
 */
using NaughtyAttributes;
using UnityEngine;

public class MenuDialogueEffects : MonoBehaviour
{

    public GameObject effectsPanel;
    public GameObject effectsCamera;
    public Transform effectsHolderTransform;

    GameObject _activeEffect;

    void Start()
    {
        // The panel and camera start off and are enabled only while an effect is shown.
        effectsPanel.SetActive(false);
        effectsCamera.SetActive(false);
    }

    public void ShowEffect(DialogueEffectData effectData)
    {
        ClearActiveEffect();

        effectsPanel.gameObject.SetActive(true);
        effectsCamera.SetActive(true);

        GameObject effect = GameObject.Instantiate(effectData.effectObject);
        effect.SetActive(true);
        // Passing false keeps the effect's local transform values under the new parent. The next
        // line then centres it on the holder.
        effect.transform.SetParent(effectsHolderTransform, false);
        effect.transform.localPosition = Vector3.zero;

        _activeEffect = effect;
    }

    public void HideEffect()
    {
        ClearActiveEffect();

        effectsPanel.gameObject.SetActive(false);
        effectsCamera.SetActive(false);
    }

    public void ClearActiveEffect()
    {
        // Guards repeat calls. The field is cleared so a later Show or Hide does not destroy the
        // object again.
        if (_activeEffect != null)
        {
            Destroy(_activeEffect);
            _activeEffect = null;
        }
    }

}
