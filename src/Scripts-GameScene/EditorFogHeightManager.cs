using UnityEngine;

//Fixes the heightmap reference thinning that occurs in the editor whenever the application is reloaded, by reassigning the heightmap texture reference.
public class EditorFogHeightManager : MonoBehaviour
{
    void OnEnable()
    {
        if (Application.isEditor)
        {
            // Requires a Setup object in the loaded scenes.
            FindObjectOfType<Setup>().ApplyHeightFogMat();
        }
    }

    /// <summary>
    /// Reapplied after every scene load as well as on enable.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if (Application.isEditor)
        {
            FindObjectOfType<Setup>().ApplyHeightFogMat();
        }
    }
}
