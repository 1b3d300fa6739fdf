/*
 * Holds the shared list of every GhostPlayback that has run Awake, reached through the static i.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostPlaybackLord : MonoBehaviour
{
    public List<GhostPlayback> ghostPlaybacks = new List<GhostPlayback>();
    public static GhostPlaybackLord i;

    void Start()
    {

    }

    void Update()
    {

    }
}
