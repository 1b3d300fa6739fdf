/*
 * Calls the assigned platform's OnPlayerMount once, when the object starts.
 */
using UnityEngine;

public class BreakGlass : MonoBehaviour
{
    public BreakablePlatform platform;

    void Start()
    {
        platform.OnPlayerMount();
    }

    void Update()
    {
        
    }
}
