/*
 * Copies the colour of a source Image to this object's Image and TextMeshPro text in every late
 * update, also in the editor. OnValidate finds the source Image on the parent. The source is
 * disabled at Start, so only its colour is used.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[ExecuteInEditMode()]

//Script to copy color from one image to another
public class UICopyImage : MonoBehaviour {
    public Image imageSource;
    public Image imageDestination;
    public TextMeshProUGUI textDestination;

    void Start() {
        imageSource.enabled = false;
    }

    void LateUpdate() {
        CopyTextAndImageColor();
    }

    public void CopyTextAndImageColor() {
        if (imageSource != null) {
            if (textDestination != null) {
                textDestination.color = imageSource.color;
            }
            if (imageDestination != null) {
                imageDestination.color = imageSource.color;
            }            
        }        
    }

    void OnValidate() {
        imageSource = transform.parent.GetComponent<Image>();
        imageDestination = GetComponent<Image>();
        textDestination = GetComponent<TextMeshProUGUI>();
    }
}
