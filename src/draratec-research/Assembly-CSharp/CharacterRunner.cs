/*
 * Holds a timeline until gameplay is running, then starts it exactly once. Start plays and stops
 * the director. Update plays it on the first frame the time scale is positive and input is
 * accepted.
 */
using UnityEngine;
using UnityEngine.Playables;

public class CharacterRunner : MonoBehaviour
{
    public PlayableDirector playableDir;
    public float debugRunLineDist = 5;
    private bool _hasPlayed;
    public Color debugRunLineColor;

    void Start()
    {
        playableDir.Play();
        playableDir.Stop();
    }

    void Update()
    {
        if (!_hasPlayed && RM.time != null && RM.time.GetCurrentTimeScale() > 0 && RM.acceptInput)
        {
            playableDir.Play();
            _hasPlayed = true;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = debugRunLineColor;
        Utils.DrawArrowRay(transform.position, transform.forward * debugRunLineDist, 0.25f, 20);
    }
}
