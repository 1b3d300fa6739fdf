/*
 * Empty behaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class RedDestruction : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
