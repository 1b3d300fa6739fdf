using UnityEngine;

public class Floater : MonoBehaviour
{
    private Vector3 posOffset;
    private Vector3 tempPos;

    // Start is called before the first frame update
    void Start()
    {
        // The start position is the fixed centre of the bob, so y is rebuilt from it each frame
        // and never drifts.
        posOffset = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(new Vector3(0f, Time.deltaTime * degreesPerSecond, 0f), Space.World);
        tempPos = posOffset;
        // With frequency 1 this completes one full cycle every 2 seconds, moving between
        // ±amplitude.
        tempPos.y += Mathf.Sin(Time.fixedTime * Mathf.PI * frequency) * amplitude;

        transform.position = tempPos;
    }

    public float degreesPerSecond = 15f;
    public float amplitude = 0.5f;
    public float frequency = 1f;
}
