/*
 * Hides its own renderer at start. On every physics step that a Player-tagged object touches or
 * stays inside it, it calls OnHitBooster on that object's MechController, so the boost repeats
 * each step and does not fire just once.
 */
using UnityEngine;

public class BoostTrigger : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Renderer>().enabled = false;
    }

    void OnCollisionStay(Collision c)
    {
        // This logs every colliding object on every step of contact.
        Debug.Log("hit " + c.collider.name);
        if (c.collider.CompareTag("Player"))
        {
            
            c.gameObject.GetComponent<MechController>().OnHitBooster();
        }
    }

    void OnTriggerStay(Collider c)
    {
        if (c.CompareTag("Player"))
        {
            c.gameObject.GetComponent<MechController>().OnHitBooster();
        }
    }
}
