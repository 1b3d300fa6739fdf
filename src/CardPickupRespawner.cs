/*
 * Keeps one card pickup available at a spot. Initialize starts a loop that spawns a pickup above
 * the respawner and waits until that pickup's collect callback fires. It then shows a world
 * progress bar draining over CARD_RESPAWN_DELAY seconds and spawns the next pickup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class CardPickupRespawner : MonoBehaviour {
    public static float CARD_RESPAWN_DELAY = 1.0f;
    public Renderer _renderer;
    public PlayerCardData card;
    /// <summary>
    /// card must be set first, since it tints the renderer and the coroutine reads it.
    /// </summary>
    public void Initialize()
    {
        StartCoroutine(SpawnerRoutine());
        _renderer.material.color = card.cardColor;
    }

    Vector3 GetSpawnPosition()
    {
        return this.transform.position + (Vector3.up * 2.25f);
    }

    IEnumerator SpawnerRoutine()
    {
        GameObject barPrefab = Resources.Load<GameObject>("WorldProgressBar");
        barPrefab = GameObject.Instantiate(barPrefab);
        ProgressBar bar = barPrefab.GetComponent<ProgressBar>();
        bar.SetColor(Color.black);
        bar.SetParent(this.transform);
        bar.SetBarText(card.cardName);
        bar.SetPosition(this.transform.position + Vector3.up);
        bar.SetBarVisibility(false, true);
        bool pickupCollected = false;

        while(true)
        {
            AudioController.Play("ITEM_CARD_PICKUP_SPAWN", GetSpawnPosition(), null);
            CardPickup pickup;
            CardPickup.Spawn(card, GetSpawnPosition(), out pickup, () =>
            {
                pickupCollected = true;
            }, false);
            // Resetting after Spawn is correct because, with autoPickup false, Spawn never runs
            // the callback itself.
            pickupCollected = false;
            
            while (!pickupCollected)
            {
                yield return null;
            }
            float timer = 0.0f;
            bar.SetBarVisibility(true, false);
            while (timer <= CARD_RESPAWN_DELAY)
            {
                // The bar drains from full to empty. With the 1 second delay, at 0.25 s it shows
                // 0.75.
                bar.SetBarValue(1.0f - (timer / CARD_RESPAWN_DELAY), true);
                yield return null;
                timer += 1.0f * Time.deltaTime;
            }
            bar.SetBarValue(0.0f, true);
            bar.SetBarVisibility(false, false);
        }
    }
}
