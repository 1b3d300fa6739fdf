/*
 * Animation event receiver: OnFootstep plays the footstep sound through AudioController, and
 * PlaySound plays nothing while dummy is true.
 */
using ClockStone;
using UnityEngine;

public class AudioAnimationEvent : MonoBehaviour
{
    public bool dummy = false;

	public const string ID_FOOTSTEP = "MECH_FOOTSTEP";

	public void OnFootstep()
	{
		PlaySound(ID_FOOTSTEP);
	}
	
	public void PlaySound(string sfxID)
    {
        if(!dummy)
        {
            AudioController.Play(sfxID);
        }
	}
}
