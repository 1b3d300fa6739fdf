/*
 * Plays the foliage rustle sound whenever any collider enters this trigger.
 */
using UnityEngine;

public class FoliageTrigger : MonoBehaviour
{
  void OnTriggerEnter(Collider other)
  {
    AudioController.Play("FOLIAGE_RUSTLE");
  }
}
