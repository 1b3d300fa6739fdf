/*
 * Passes the string form of the entered animator state to a callback once, then clears the
 * callback so later state entries do nothing until Init is called again.
 */
using System;
using UnityEngine;

public class StateTracker : StateMachineBehaviour
{
    Action<string> _readyCallback;

	public void Init(Action<string> readyCallback)
	{
		_readyCallback = readyCallback;
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		_readyCallback?.Invoke(stateInfo.ToString());
		_readyCallback = null;
	}
}
