/*
 * Registers itself in RM on Start and caches the AudioRegion objects present at that moment;
 * SetAudioRegions switches audibility on each cached region.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour 
{
    private AudioRegion[] _audioRegions;

	// Use this for initialization
	void Start () 
    {
        RM.audioManager = this;
        _audioRegions = FindObjectsOfType<AudioRegion>();
	}

    public void SetAudioRegions(bool audible)
    {
        for (int i = 0; i < _audioRegions.Length; ++i)
        {
            _audioRegions[i].SetAudible(audible);
        }
    }
}
