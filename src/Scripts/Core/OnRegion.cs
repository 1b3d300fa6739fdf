/*
 * Enables the listed objects and behaviours once the player, or the ghost actor when ghostPlayback
 * is set, enters an oriented box built from this transform's position, rotation and half its local
 * scale. It then disables itself, so it fires once.
 */
using UnityEngine;

public class OnRegion : MonoBehaviour
{
    public GhostPlayback ghostPlayback;
    public GameObject[] objectsToEnable;
    public MonoBehaviour[] monoBehavioursToEnable;

    private OBB m_obb;

    private void Start()
    {
        // The box is built once, so moving the transform later does not move the region, unlike
        // the gizmo, which is rebuilt on every draw.
        m_obb = new OBB(transform.position, transform.rotation, transform.localScale * 0.5f);
    }

    private void OnDrawGizmos()
    {
        var obb = new OBB(transform.position, transform.rotation, transform.localScale * 0.5f);
        obb.DebugDraw(Color.blue);
    }

    void Update()
    {
        if (ghostPlayback == null && RM.drifter == null)
        {
            return;
        }
        if (ghostPlayback != null && ghostPlayback.GetGhostActor() == null)
        {
            return;
        }

        // The ghost actor's animator position is tested when a playback is set, otherwise
        // RM.playerPosition.
        if (OBB.Contains(ghostPlayback != null ? this.ghostPlayback.GetGhostActor().animator.transform.position : RM.playerPosition, m_obb))
        {
            for (int i = 0; i < objectsToEnable.Length; i++)
            {
                objectsToEnable[i].SetActive(true);
            }

            for (int i = 0; i < monoBehavioursToEnable.Length; i++)
            {
                monoBehavioursToEnable[i].enabled = true;
            }

            this.enabled = false;
        }
    }
}
