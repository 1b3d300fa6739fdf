/*
 * A plain class, not a component: its owner calls Setup once and then Update each frame. Update
 * uses the weapon's danger level as the opacity target and turns the indicator toward the weapon.
 * It steps the spring and returns whether danger exceeds 0.025.
 */
using UnityEngine;

public class UIBeamIndicator
{
    public GameObject _go;
    private Transform _transform;
    public Material _mat;
    public BeamWeapon _weapon;

    public static int k_shaderIDOpacity = Shader.PropertyToID("_Opacity");
    private SpringFloat _opacitySpring;

    public void Setup()
    {
        _opacitySpring = new SpringFloat();
        _opacitySpring.AngularFrequency = 40f;
        _opacitySpring.DampingRatio = 1f;
        _opacitySpring.CurrentValue = 0f;
        _opacitySpring.TargetValue = 0f;

        _transform = _go.transform;
        _mat = _go.GetComponent<Renderer>().material;
        SetOpacity(0f);
    }

    public bool Update()
    {
        bool visible = false;

        if (_weapon != null)
        {
            float v = _weapon.GetUIBeamIndicatorDangerLevel();
            visible = v > 0.025f;

            _opacitySpring.TargetValue = v;
            // Stepping continues while the current opacity is above zero, so the indicator fades
            // out after the danger level drops to zero.
            if (v > 0f || _opacitySpring.CurrentValue > 0f)
            {
                PlayerUI.RotateDamageIndicator(_weapon.transform.position, ref _transform);
                _opacitySpring.Update();
                SetOpacity(_opacitySpring.CurrentValue);
            }
        }

        return visible;
    }

    private void SetOpacity(float t)
    {
        _mat.SetFloat(k_shaderIDOpacity, Mathf.Clamp01(t));
    }
}
