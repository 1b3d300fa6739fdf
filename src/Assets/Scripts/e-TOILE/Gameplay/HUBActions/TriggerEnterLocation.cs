/*
 * Enters the assigned location whenever a collider tagged Player enters this object's trigger;
 * other colliders are ignored.
 */
using UnityEngine;

public class TriggerEnterLocation : MonoBehaviour
{
    public LocationData _location;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            MainMenu.Instance().EnterLocation(_location, true, true);
        }
    }
}
