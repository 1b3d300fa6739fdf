// The menu's own on-screen pointer (the hardware cursor stays hidden): shown or hidden with Visible.
using UnityEngine;
using UnityEngine.UI;

public class UIPointer : MonoBehaviour
{
    [SerializeField] Image _pointerImage;

    bool _visible = true;

    public bool Visible
    {
        get { return _visible; }
        set
        {
            _visible = value;
            if (_pointerImage != null)
            {
                _pointerImage.enabled = value;
            }
        }
    }
}
