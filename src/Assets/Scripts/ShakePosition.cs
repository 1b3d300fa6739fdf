// The game's position shaker: jitters its transform around its resting local position.
using UnityEngine;

public class ShakePosition : MonoBehaviour
{
    public float amount = 0.05f;
    public float speed = 1f;

    private Vector3 _restPosition;

    private void Awake()
    {
        _restPosition = transform.localPosition;
    }

    private void Update()
    {
        float t = Time.time * speed;
        Vector3 offset = new Vector3(Mathf.PerlinNoise(t, 0f) - 0.5f, Mathf.PerlinNoise(0f, t) - 0.5f, 0f) * 2f * amount;
        transform.localPosition = _restPosition + offset;
    }
}
