/*
 * Stretches this object's X scale to the screen's aspect ratio whenever the resolution changes;
 * 1920 by 1080 gives an X scale of about 1.78. The stored size starts at 0, so the first Update
 * always applies the scale.
 */
using UnityEngine;

public class ScalePlayerUI : MonoBehaviour
{
    int screenX, screenY;
    public Camera cam; //set from Setup.cs on Awake

    void Update()
    {
        if (screenX != Screen.width || screenY != Screen.height)
        {
            screenX = Screen.width;
            screenY = Screen.height;

            transform.localScale = new Vector3((float)screenX / (float)screenY, 1, 1);
        }
    }
}
