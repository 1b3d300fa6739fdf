/*
 * Picks a crosshair texture from a card's flash type and emits particle bursts when firing.
 * SetNewCard sets that texture on the crosshair renderer's own material instance, and Fire emits
 * from the particle system that matches the given type, with Focused sharing the Generic system.
 * Start caches the material and turns looping off on three of the systems.
 */
using UnityEngine;

public class MuzzleFlashController : MonoBehaviour
{
	public enum FlashType
	{
		None = 0,
		Generic = 100,
		Focused = 150,
		Sword = 200,
		Blunt = 300,
		Fist = 400
	}

	public Texture2D tNone;

	public ParticleSystem pGeneric;

	public Texture2D tGeneric;

	public Texture2D tFocused;

	public ParticleSystem pSword;

	public Texture2D tSword;

	public ParticleSystem pBlunt;

	public Texture2D tBlunt;

	public ParticleSystem pFist;

	public Texture2D tFist;

	public Renderer crosshairRenderer;

	private Material _crosshairMat;

	private void Start()
	{
		_crosshairMat = crosshairRenderer.material;
		pGeneric.SetLoop(state: false);
		pSword.SetLoop(state: false);
		pFist.SetLoop(state: false);
	}

	public void SetNewCard(PlayerCardData data)
	{
		// tNone is the fallback, so None, or any value not listed below, shows the None texture.
		Texture2D mainTexture = tNone;
		if (data.muzzleFlashType == FlashType.Generic)
		{
			mainTexture = tGeneric;
		}
		else if (data.muzzleFlashType == FlashType.Sword)
		{
			mainTexture = tSword;
		}
		else if (data.muzzleFlashType == FlashType.Blunt)
		{
			mainTexture = tBlunt;
		}
		else if (data.muzzleFlashType == FlashType.Focused)
		{
			mainTexture = tFocused;
		}
		else if (data.muzzleFlashType == FlashType.Fist)
		{
			mainTexture = tFist;
		}
		// Guards a call to SetNewCard that arrives before Start has cached the material;
		// Renderer.material gives this renderer its own instance, so the texture change affects no
		// other object.
		if (!_crosshairMat)
		{
			_crosshairMat = crosshairRenderer.material;
		}
		_crosshairMat.SetTexture("_MainTexture", mainTexture);
	}

	public void Fire(FlashType newType)
	{
		// None, or any value not listed here, emits nothing.
		if (newType == FlashType.Generic || newType == FlashType.Focused)
		{
			// The integer overload of Random.Range excludes its upper bound, so each shot emits 2
			// or 3 particles.
			pGeneric.Emit(Random.Range(2, 4));
		}
		else if (newType == FlashType.Sword)
		{
			pSword.Emit(1);
		}
		else if (newType == FlashType.Blunt)
		{
			pBlunt.Emit(1);
		}
		else if (newType == FlashType.Fist)
		{
			pFist.Emit(1);
		}
	}
}
