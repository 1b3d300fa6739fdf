/*
 * Holds inspector references to five menu screens. Its Start and Update methods are empty.
 */
using UnityEngine;

public class PersistentMenu : MonoBehaviour
{
    public MenuScreen _screenOptions;
    public MenuScreen _screenPause;
    public MenuScreen _screenStaging;
    public MenuScreen _screenResults;
    public MenuScreen _screenCustomization;

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }
}
