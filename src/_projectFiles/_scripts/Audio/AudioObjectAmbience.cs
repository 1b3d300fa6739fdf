/*
 * Spawns an ambient sound at this object through GameplayAudioManager once _ambientSFX is set.
 * While the object is enabled and the sound is not yet spawned, OnUpdate retries the spawn each
 * frame. On success it registers the instance with GameplayAudioManager and stops receiving
 * updates. Disabling unregisters the instance, re-enabling re-registers an already spawned sound,
 * and destroying the object stops the sound.
 */
using UnityEngine;

public class AudioObjectAmbience : MonoBehaviour, IManagedUpdateBehaviour, GameplayAudioManager.IGameplayAudioInstance
{
	public string _ambientSFX = "";
	public float _ambientSFXRadiusOverride = -1;

	ClockStone.AudioObject _ambientAudioObject;
	/// <summary>
	/// Filled by the spawn call through ref and exposed to GameplayAudioManager as TargetVolume.
	/// </summary>
	float _ambientSFXStartVol = 1;

	public ClockStone.AudioObject AudioObject { get { return _ambientAudioObject; } }
	public float TargetVolume { get { return _ambientSFXStartVol; } }

	void OnEnable()
    {
		if (_ambientSFX != "")
        {
			UpdateManager.SubscribeToUpdate(this);

			if (_ambientAudioObject != null)
				GameplayAudioManager.RegisterGameplayAudioInstance(this);
        }
    }

	void OnDisable()
	{
		UpdateManager.UnsubscribeFromUpdate(this);
		GameplayAudioManager.UnregisterGameplayAudioInstance(this);
	}

	public void OnUpdate(float deltaTime)
	{
		if (_ambientAudioObject == null)
        {
			_ambientAudioObject = GameplayAudioManager.SpawnGameplayAudioObject(_ambientSFX, transform, _ambientSFXRadiusOverride,
				ref _ambientSFXStartVol);

			if (_ambientAudioObject != null)
            {
				GameplayAudioManager.RegisterGameplayAudioInstance(this);
				UpdateManager.UnsubscribeFromUpdate(this);
            }
        }
    }

	/// <summary>
	/// A non-positive radius is stored but not pushed to a live source; a positive one also sets
	/// maxDistance on the spawned audio at once.
	/// </summary>
	public void UpdateSFXRadiusOverride(float newRadius)
	{
		_ambientSFXRadiusOverride = newRadius;

		// Force the radius to update now if we've already spawned
		if (_ambientAudioObject != null && _ambientSFXRadiusOverride > 0f)
			_ambientAudioObject.primaryAudioSource.maxDistance = _ambientSFXRadiusOverride;
	}

	void OnDrawGizmosSelected()
	{
		if (_ambientSFXRadiusOverride > 0f)
		{
			Vector3 offset = Vector3.zero;
			Gizmos.DrawWireSphere(transform.position + offset, _ambientSFXRadiusOverride * 0.75f);
		}
	}

	void OnDestroy()
	{
		if (_ambientAudioObject != null)
			_ambientAudioObject.Stop();
	}
}
