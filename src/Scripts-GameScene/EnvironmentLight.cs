/*
 * On Awake, sets a light's enabled state by priority: Critical lights are switched on and Optional
 * lights off. Both local flags are fixed at false, so both cases also turn shadows off.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class EnvironmentLight : MonoBehaviour
{
	public EnvironmentLightPriority priority = EnvironmentLightPriority.Optional;
	[HideInInspector]
	public Light m_light = null;
	/// <summary>
	/// Caches the Light on first access; RequireComponent ensures the object has one.
	/// </summary>
	public Light LightComponent
	{
		get
		{
			if(m_light != null)
				return m_light;

			m_light = GetComponent<Light>();
			return m_light;
		}
	}

    private void Awake()
    {
		bool visibleInHD = false;
		bool shadows = false; //shadows are off for HD

		//If option, only show it in HD.
		switch (priority)
		{
			case EnvironmentLightPriority.Critical:
				LightComponent.enabled = true;
				if (!shadows)
					LightComponent.shadows = LightShadows.None;
				break;
			case EnvironmentLightPriority.Optional:
				LightComponent.enabled = visibleInHD;
				if (!shadows)
					LightComponent.shadows = LightShadows.None;
				break;
		}
    }

    private void OnValidate()
    {
        if(m_light != null)
        {
			m_light = GetComponent<Light>();
        }
    }

    public enum EnvironmentLightPriority
	{
		Critical = 0,
		Optional = 10,
	}

}
