/*
 * Copies the GameObject's name into its TextMeshPro label once, at Start.
 */
using UnityEngine;
using TMPro;

public class HellvatorFloor : MonoBehaviour
{
    public TextMeshPro text;
    void Start()
    {
        text.text = gameObject.name;
    }
}
