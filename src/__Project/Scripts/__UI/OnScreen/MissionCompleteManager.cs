/*
 * Plays a mission-complete timeline after a short delay. Each frame it watches a marker object
 * that the timeline switches on. The first frame the marker is active, the main menu changes to
 * the outro card state once.
 */
using System.Collections;
using UnityEngine;
public class MissionCompleteManager : MonoBehaviour
{

    [Tooltip("When this object is set active by the Timeline, end the cutscene.")]
    public GameObject activationEndMarker;

    public UnityEngine.Playables.PlayableDirector director;

    public float timelineStartDelay = 0.5f;
    bool _isPlaying = true;

    private void Start()
    {
        // The marker is forced inactive at start, so only the timeline can turn it on.
        activationEndMarker.SetActive(false);
        _isPlaying = true;
        StartCoroutine(TimelineRoutine());
    }

    private void Update()
    {
        if (activationEndMarker.activeSelf && _isPlaying)
        {
            // Cleared so the state change happens only once, even though the marker stays active.
            _isPlaying = false;

            MainMenu.Instance().SetState(MainMenu.State.OutroCard, true, true, false, false);
        }
    }

    IEnumerator TimelineRoutine()
    {
        // timelineStartDelay is measured in scaled time before the director starts playing.
        yield return new WaitForSeconds(timelineStartDelay);
        director.Play();
    }
}
