/*
 * A crystal target that draws a straight beam from itself toward a goal point, textures its
 * renderers from the card it drops or from a default, and on death can explode, shatters any
 * attached fracture effects and starts fading the beam. Setup fills the beam with evenly spaced
 * points when a boss encounter exists and disables the beam otherwise. LateUpdate then redraws it
 * only when the crystal or the goal has moved more than a small threshold since the last redraw.
 * Die starts the fade coroutine before handing over to the base death.
 */
using System.Collections;
using UnityEngine;

public class BreakableCrystal : Breakable
{
    public LineRenderer beam;
    Material _beamMat;
    const int LINE_POSITION_COUNT = 20;
    const float LINE_MAX_DIST = 50f;
    /// <summary>
    /// Cached shader ID of the height map slot that SetMaterialTexture writes on every crystal
    /// renderer.
    /// </summary>
    int _crystalTexID = Shader.PropertyToID("_HeightMap");

    [SerializeField]public Renderer[] _crystalRenderers;
    public bool isExplosive;
    public const float EXPLOSIVE_FORCE = 1.5f;
    public const float EXPLOSIVE_FORCE_UP_RATIO = 0.6f;

    Transform _crystalLineGoal;
    public Forcefield _forcefield;
    public BreakableFractureFX _additionalBreakable;
    public BreakableFractureFX _additionalBreakable2;
    public Texture2D defaultTexture;
    public Texture2D defaultExplosiveTexture;
    /// <summary>
    /// Chooses the beam end. In a boss encounter with no goal set it returns the boss position.
    /// With a goal set it returns the goal only if it is within 50 units, otherwise the crystal's
    /// own position, which collapses the beam to a point. With neither it returns Vector3.zero.
    /// </summary>
    Vector3 CrystalLineGoal {
        get {
            if(RM.bossEncounter && _crystalLineGoal == null) {
                return RM.bossEncounter.Boss.transform.position;
            }
            if (_crystalLineGoal != null) {
                if(Vector3.Distance(_crystalLineGoal.position, transform.position) < LINE_MAX_DIST) {
                    return _crystalLineGoal.position;
                }
                return transform.position;
                
            }
            return Vector3.zero;
        }
        
    }
    public override void Setup() {
        
        base.Setup();
        

        // Material instance of the beam, kept so FadeBeam can lower its opacity after death.
        _beamMat = beam.material;
        if (RM.bossEncounter) {
            beam.positionCount = LINE_POSITION_COUNT;
            for (int i = 0; i < LINE_POSITION_COUNT; i++) {
                // Points are spaced at i/20, so point 10 sits halfway and the last point sits at
                // 19/20 of the way rather than on the boss itself.
                beam.SetPosition(i, Vector3.Lerp(transform.position, RM.bossEncounter.Boss.transform.position, i / (float)LINE_POSITION_COUNT));
            }
        }
        else {
            beam.enabled = false;
        }


        if (dropsCard != null) {
            // A dropped card's texture takes priority; the explosive flag only picks between the
            // two defaults.
            SetMaterialTexture(dropsCard.crystalTexture);
        }
        else {
            if (isExplosive) {
                SetMaterialTexture(defaultExplosiveTexture);
            }
            else {
                SetMaterialTexture(defaultTexture);
            }
        }
        
    }

    void SetMaterialTexture(Texture2D tex) {
        // With a null texture the renderers keep whatever texture they already had.
        if (tex == null) {
            Debug.LogError("Card does not have crystal texture assigned!");
            return;
        }

        for (int i = 0; i < _crystalRenderers.Length; i++) {
            // Renderer.material hands back a per-renderer instance, so each crystal is retextured
            // without touching the shared asset.
            _crystalRenderers[i].material.SetTexture(_crystalTexID, tex);
        }
    }

    const float BEAM_MOVE_UPDATE_THRESHOLD = 0.01f;
    const float BEAM_FADE_TIME = 0.3f;

    void UpdateBeam() {
        if (RM.bossEncounter) {
            for (int i = 0; i < LINE_POSITION_COUNT; i++) {
                beam.SetPosition(i, Vector3.Lerp(transform.position, CrystalLineGoal, i / (float)LINE_POSITION_COUNT));
            }
        }
        else {
            beam.enabled = false;
        }
        
    }

    Vector3 _lastCrystalLineGoal = Vector3.zero;
    Vector3 _lastPosition = Vector3.zero;

    public void SetLineGoal(Transform goal) {
        _crystalLineGoal = goal;
    }

    /// <summary>
    /// The two checks are independent, so if both the crystal and the goal move in one frame the
    /// beam is rebuilt twice. Both last values start at zero, so the first frame redraws unless the
    /// crystal sits at the origin.
    /// </summary>
    public void LateUpdate() {
        if(Vector3.Distance(_lastPosition, transform.position) > BEAM_MOVE_UPDATE_THRESHOLD) {
            UpdateBeam();
            _lastPosition = transform.position;
        }

        if (Vector3.Distance(_lastCrystalLineGoal, CrystalLineGoal) > BEAM_MOVE_UPDATE_THRESHOLD) {
            UpdateBeam();
            _lastCrystalLineGoal = CrystalLineGoal;
        }
    }

    public override void Die(DamageSource damageSource = DamageSource.Unknown) {

        if (isExplosive) {
            RM.exploder.ExplodeFire(transform.position, 2.5f);
            AudioController.Play("EXPLOSION_SMALL", RM.mechController.playerCamera.transform);
        }

        if(_additionalBreakable != null) {
            _additionalBreakable.Explode(15, transform.position, 10, 1);
        }

        if (_additionalBreakable2 != null) {
            _additionalBreakable2.Explode(15, transform.position, 10, 1);
        }

        StartCoroutine(FadeBeam());
        RM.exploder.SpecialHit(transform.position);
        base.Die(damageSource);
    }

    IEnumerator FadeBeam() {
        float timer = 0;
        while(timer <= BEAM_FADE_TIME) {
            timer += 1 * Time.deltaTime;
            // Opacity falls linearly from 1 to 0 over 0.3 s; the final step can overshoot below
            // zero, so the value is pinned to exactly 0 after the loop.
            _beamMat.SetFloat("_Opacity", 1-(timer/BEAM_FADE_TIME));
            yield return null;
        }

        _beamMat.SetFloat("_Opacity", 0f);
    }
}
