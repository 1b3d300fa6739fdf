/*
 * In every late update, sets target's colour to Source's colour multiplied by Source's canvas
 * renderer colour. target defaults to this object's own Graphic.
 */
using UnityEngine;
using UnityEngine.UI;

//Script to copy color to another UI element
[ExecuteInEditMode()]
public class UIColorCopy : MonoBehaviour {

  public Graphic target;
  public Graphic Source;

  void Awake() {
    if (target == null) {
      target = GetComponent<Graphic>();
    }
  }


  void LateUpdate()
  {
    target.color = Source.color * Source.canvasRenderer.GetColor();
  }

  void OnValidate() {
    if (target == null) {
      target = GetComponent<Graphic>();
    }
  }
}
