/*
 * Lowers this object at a steady speed through a stack of breakable floors, with a looping
 * mechanism sound running until it stops. Start takes one Breakable from each floors entry, sorts
 * them highest first and caches their positions, so later frames can still read a floor's height
 * after it has been destroyed. Each Update snaps the object down to just above any broken floor it
 * is still higher than, then applies the frame's descent. It stops once it passes endPosition or
 * the player dies.
 */
using System.Collections;
using UnityEngine;

public class DFlattener : MonoBehaviour
{
    public float speed = 5;
    public System.Collections.Generic.List<Transform> floors;
    public Transform endPosition;

    private Breakable[] m_orderedFloors;
    private Vector3[] m_cachedPositions;
    private float m_timer;
    private Vector3 m_startPos;
    private Vector3 m_endPos;
    private bool m_wasPlayerAlive;
    private ClockStone.AudioObject m_loop;
    private bool m_stoppedAudio;

    public static IComparer SortByHeight()
    {
        return new HeightSorter();
    }

    private void Start()
    {
        // floors must hold at least one entry, because the last sorted element is read below.
        m_orderedFloors = new Breakable[floors.Count];

        for (int i = 0; i < m_orderedFloors.Length; i++)
        {
            m_orderedFloors[i] = floors[i].GetComponentInChildren<Breakable>();
        }

        System.Array.Sort(m_orderedFloors, new HeightSorter());

        m_startPos = transform.position;
        m_endPos = m_orderedFloors[m_orderedFloors.Length - 1].transform.position;

        m_cachedPositions = new Vector3[m_orderedFloors.Length];

        for (int i = 0; i < m_orderedFloors.Length; i++)
        {
            m_cachedPositions[i] = m_orderedFloors[i].transform.position;
        }

        m_endPos = endPosition.position;

        AudioController.Play("TRIPWIRE_MECHANISM_ACTIVATE", transform);
        m_loop = AudioController.Play("TRIPWIRE_MECHANISM_LOOP", transform);
    }

    private void Update()
    {
        // Height kept above a broken floor. Example: a broken floor cached at y = 10 with the
        // object at y = 20 snaps the object to 16.5 before this frame's descent.
        float offset = 6.5f;

        // don't break floors the player's already broken
        for (int i = 0; i < m_orderedFloors.Length; i++)
        {
            if (m_orderedFloors[i] == null || !m_orderedFloors[i].GetIsAlive())
            {
                if (m_cachedPositions[i].y + offset < transform.position.y)
                {
                    transform.position = new Vector3(transform.position.x, m_cachedPositions[i].y + offset, transform.position.z);
                }
            }
        }

        transform.position += Vector3.down * speed * Time.deltaTime;

        // With no mechController the object keeps descending without either stop check. The
        // player-death stop only counts after the player has been seen alive at least once.
        if (RM.mechController == null)
        {
            return;
        }

        // stop when we hit the bottom
        if (RM.mechController.GetIsAlive())
        {
            m_wasPlayerAlive = true;
        }

        if (transform.position.y < m_endPos.y || (m_wasPlayerAlive && !RM.mechController.GetIsAlive()))
        {
            // Disabling the component ends Update, so the object stays where it stopped while the
            // loop fades out over 0.2 seconds.
            enabled = false;
            m_loop.Stop(.2f);
            m_stoppedAudio = true;
        }
    }

    public class HeightSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            Breakable a = (Breakable)x;
            Breakable b = (Breakable)y;

            // A higher y sorts first, giving descending world height.
            if (a.transform.position.y < b.transform.position.y)
            {
                return 1;
            }
            else if (a.transform.position.y > b.transform.position.y)
            {
                return -1;
            }

            return 0;
        }
    }
}
