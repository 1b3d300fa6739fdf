/*
 * Switches a boss hand setup between stages. Each HGState entry lists the objects shown in its
 * stage, plus the hand animation, dissolve value and soul-particle position to apply. SetState
 * hides the objects of every entry for a different stage, then shows the matching entry, sets its
 * dissolve value on the shell renderer and moves the particle holder. Start applies startingState,
 * and each DebugSetState method jumps to one fixed stage.
 */
using System.Collections.Generic;
using UnityEngine;

public class HandofGodController : MonoBehaviour
{
    public enum State
    {
        None = 0,
        A_AnimatedIntro = 1,
        B_Boss_Intro = 2,
        C_Boss_Chase = 3,
        D_Boss_Chase_2 = 4,
        E_Boss_Palm = 5,
    }
    [System.Serializable]
    public class HGState
    {
        public State _state;
        public GameObject[] activeGameObjects;

        //renderers
        public Renderer handShellRenderer; //hand_SHELL replaces all renderers of the hand that get activated/deactivated by this script
        MaterialPropertyBlock _propBlock;
        public string handAnimatorAnimationID = "IDLE";
        public float handDissolveValue = 1f;

        public Animator handAnimator; //this is mostly just for the soul handofGod hand, which is a special hand that holds an arrow.
        public Vector3 soulParticlesPosition;

        bool _setup;
        /// <summary>
        /// The animator is asked to play only when its object is active in the hierarchy after the
        /// toggle.
        /// </summary>
        public void SetActive(bool active)
        {
            for (int i = 0; i < activeGameObjects.Length; i++)
            {
                activeGameObjects[i].SetActive(active);
            }
            if(handAnimator != null && handAnimator.gameObject.activeInHierarchy)
            {
                handAnimator.Play(handAnimatorAnimationID);
            }
        }

        /// <summary>
        /// Creates the property block once, on the first dissolve change, so entries without a
        /// shell renderer never allocate one.
        /// </summary>
        void Setup()
        {
            if(_setup)
            {
                return;
            }
            _setup = true;
            _propBlock = new MaterialPropertyBlock();
        }

        public void SetHandDissolveValue(float value)
        {
            if(handShellRenderer == null)
            {
                return;
            }
            Setup();
            // Reading the renderer's block back keeps its other per-renderer values; only
            // _Dissolve changes.
            handShellRenderer.GetPropertyBlock(_propBlock);
            _propBlock.SetFloat("_Dissolve", value);
            handShellRenderer.SetPropertyBlock(_propBlock);
        }
    }

    public Transform soulParticleHolder;

    public List<HGState> stateData = new List<HGState>();
    bool _setup;

    public State startingState;

    // Start is called before the first frame update
    void Start()
    {
        SetState(startingState);
    }

    public void DebugSetStateA()
    {
        SetState(State.A_AnimatedIntro);
    }
    public void DebugSetStateB()
    {
        SetState(State.B_Boss_Intro);
    }
    public void DebugSetStateC()
    {
        SetState(State.C_Boss_Chase);
    }
    public void DebugSetStateD()
    {
        SetState(State.D_Boss_Chase_2);
    }
    public void DebugSetStateE()
    {
        SetState(State.E_Boss_Palm);
    }

    public void SetState(State newState)
    {
        HGState newStateData = null;
        for (int i = 0; i < stateData.Count; i++)
        {
            // If more than one entry has the requested state, the last one is applied and the
            // earlier ones are left as they were.
            if(stateData[i]._state == newState)
            {
                newStateData = stateData[i];
            }
            else
            {
                // Entries are hidden during the loop, before the new entry is shown, so an object
                // listed in both the old and new entries ends up active.
                stateData[i].SetActive(false);
            }
        }
        // A state with no entry, such as None, just hides every entry.
        if(newStateData != null)
        {
            newStateData.SetActive(true);
            newStateData.SetHandDissolveValue(newStateData.handDissolveValue);
            SetSoulParticlesPosition(newStateData.soulParticlesPosition);
        }
    }

    /// <summary>
    /// The position is local to the holder's parent.
    /// </summary>
    public void SetSoulParticlesPosition(Vector3 localPosition)
    {
        if(soulParticleHolder != null)
        {
            soulParticleHolder.localPosition = localPosition;
        }
    }
}
