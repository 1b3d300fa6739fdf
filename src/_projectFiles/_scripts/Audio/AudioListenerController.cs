/*
 * Adds an AudioListener on Start, then each frame copies the player camera's position and rotation
 * while a mech controller exists, otherwise keeping its last pose.
 */
using UnityEngine;

public class AudioListenerController : MonoBehaviour 
{
    public AudioListener _listener;

	void Start () 
    {
        _listener = gameObject.AddComponent<AudioListener>();
	}
	
	void Update () 
    {
        if(RM.mechController != null)
        {
            transform.position = RM.mechController.playerCamera.transform.position;
            transform.rotation = RM.mechController.playerCamera.transform.rotation;
        }

	}
}
