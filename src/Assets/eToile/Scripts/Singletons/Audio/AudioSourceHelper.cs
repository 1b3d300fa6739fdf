/*
 * Each frame, sets the attached AudioSource volume to a category volume from AudioController,
 * scaled by volumeOverride. MUSIC uses the "MUSIC" category and every other type uses "SFX". For
 * example, a category volume of 0.8 and an override of 0.5 give 0.4.
 */
using ClockStone;
using UnityEngine.Audio;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioSourceHelper : MonoBehaviour
{
	public enum AudioSourceType
	{
		SFX = 0,
		SFX_UI = 5,
		AMBIENCE = 10,
		MUSIC = 20
	}

	public AudioSource source;
	public AudioSourceType audioType;
	[Range(0, 1)]
	public float volumeOverride = 1;


	private void Update()
	{
		if(source != null)
		{
			switch (audioType)
			{
				case AudioSourceType.SFX:
					source.volume = AudioController.GetCategoryVolume("SFX") * volumeOverride;
					break;
				case AudioSourceType.SFX_UI:
					source.volume = AudioController.GetCategoryVolume("SFX") * volumeOverride;
					break;
				case AudioSourceType.AMBIENCE:
					source.volume = AudioController.GetCategoryVolume("SFX") * volumeOverride;
					break;
				case AudioSourceType.MUSIC:
					source.volume = AudioController.GetCategoryVolume("MUSIC") * volumeOverride;
					break;
				default:
					break;
			}
		}
		else
		{
			// Logs every frame while no source is assigned.
			Debug.LogWarning("No audio source on this object!");
		}
	}

	private void OnValidate()
	{
		// Fills the source in the editor from the required AudioSource component.
		source = GetComponent<AudioSource>();
	}
}
