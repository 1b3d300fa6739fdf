/*
 * Tints a gift box mesh with the colours of an assigned actor. Awake caches the ribbon (slot 0)
 * and box (slot 1) materials, and SetActor stores the actor and applies its giftBoxColor. In the
 * editor, Update reapplies those colours every frame, so inspector edits show live.
 */
using UnityEngine;

public class CollectibleGiftBox : MonoBehaviour {
    public Renderer                 _renderer;
    private Material                _boxMat;
    private Material                _ribbonMat;

    private ActorData               _currentActor;

    private void Awake() {
        // Reading materials gives this renderer its own material instances, so these tints don't
        // change other objects that share the material.
        _boxMat = _renderer.materials[1];
        _ribbonMat = _renderer.materials[0];
    }

    public void SetActor(ActorData newActor) {
        _currentActor = newActor;
        UpdateVisuals();
    }

    private void Update() {
        if (_currentActor != null && Application.isEditor) {
            UpdateVisuals();
        }
    }

    private void UpdateVisuals() {
        _boxMat.SetColor("_Color", _currentActor.giftBoxColor.boxMainColor);
        _boxMat.SetColor("_EmissionColor", _currentActor.giftBoxColor.boxEmissionColor);
        _ribbonMat.SetColor("_Color", _currentActor.giftBoxColor.ribbonMainColor);
        _ribbonMat.SetColor("_EmissionColor", _currentActor.giftBoxColor.ribbonEmissionColor);
    }
}
