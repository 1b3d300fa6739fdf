/*
 * Explosion effect that detaches from its parent, waits for a delay, then grows itself back to its
 * stored scale and its first child to double size over 0.4 s, and destroys itself just afterwards.
 * Every frame the first child is turned toward a point above the player.
 */
using UnityEngine;
using System.Collections;

public class GhostExplosion : MonoBehaviour
{
    public void Explode(float delay)
    {
        transform.SetParent(null);

        gameObject.SetActive(true);
        transform.GetChild(0).gameObject.SetActive(true);

        StartCoroutine(Explode_ROUTINE(delay));
    }

    IEnumerator Explode_ROUTINE(float delay)
    {
        Vector3 scale = transform.localScale;
        // The stored scale is the growth target; the scale is held at one during the delay.
        transform.localScale = Vector3.one;

        yield return new WaitForSeconds(delay);

        TorvaBexEasing.EaseLocalScale(transform, Vector3.one * 0.1f, scale, 0.4f);
        TorvaBexEasing.EaseLocalScaleTo(transform.GetChild(0), Vector3.one * 2f, 0.4f);

        // Destroyed 0.02 s after the 0.4 s ease ends.
        Destroy(gameObject, (0.4f + 0.02f));
    }


    void Update()
    {
        transform.GetChild(0).LookAt(RM.playerPosition + Vector3.up * 1.2f);
        // Turns the child 180° about Y after LookAt, so its forward axis points away from the
        // player.
        transform.GetChild(0).rotation *= Quaternion.Euler(0f, 180f, 0f);
    }
}
