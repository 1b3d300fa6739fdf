/*
 * At Start, deactivates its GameObject when the current platform is not allowed: GS.simulateSwitch
 * selects the Switch flag, and otherwise the PC flag is used. It also offers calls that turn
 * shadow casting off or on for the renderers under its children.
 */
using UnityEngine;

public class PlatformSpecificObject : MonoBehaviour
{

	public bool PC = true;
	public bool Switch = true;

	void Start()
	{
		Initialize();
	}

	public void Initialize()
	{
		if (GS.simulateSwitch)
		{
			SetPlatformSwitch();
		}
		else
		{
			SetPlatformPC();
		}
	}

	void SetPlatformPC()
	{
		if (!PC)
		{
			gameObject.SetActive(false);
		}
	}

	void SetPlatformSwitch()
	{
		if (!Switch)
		{
			gameObject.SetActive(false);
		}
	}

	public void DisableShadowCasting()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			// Only children are searched, so renderers on this object itself are left unchanged.
			Renderer[] rends = transform.GetChild(i).GetComponentsInChildren<Renderer>();
			foreach (Renderer r in rends)
			{
				r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
		}
	}

	public void EnableShadowCasting()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Renderer[] rends = transform.GetChild(i).GetComponentsInChildren<Renderer>();
			foreach (Renderer r in rends)
			{
				r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
			}
		}
	}
}
