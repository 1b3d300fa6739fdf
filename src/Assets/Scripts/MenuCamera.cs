/*
 * Fades in the menu. Start stores each light's intensity and the camera background, then blacks
 * them out; Update waits seven frames and ramps them back with unscaled time, clamped to the
 * stored values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuCamera : MonoBehaviour
{
    private Vector3 m_startPosition;
    public ShakePosition shake;
    public Light[] lights;

    private float[] m_orginalIntensity;
    private float m_time;
    private int m_delayFrames;

    public Camera cam;
    private Color m_startColor;

    // Start is called before the first frame update
    void Start()
    {
        m_orginalIntensity = new float[lights.Length];
        for (int i = 0; i < m_orginalIntensity.Length; i++)
        {
            m_orginalIntensity[i] = lights[i].intensity;
            lights[i].intensity = 0;
        }
        m_startColor = cam.backgroundColor;
        cam.backgroundColor = Color.black;
    }

    private Vector3 m_vel = Vector3.zero;

    // Update is called once per frame

    void Update()
    {
        m_delayFrames++;
        if (m_delayFrames < 7) return;

        // At 0.3 per second the fade reaches full after about 3.3 seconds, even with time scale at
        // zero.
        m_time += Time.unscaledDeltaTime * 0.3f;

        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].intensity = Mathf.Clamp(TorvaBexEasing.Linear(0, m_orginalIntensity[i], m_time), 0f, m_orginalIntensity[i]);
        }
        cam.backgroundColor = Color.Lerp(Color.black, m_startColor, m_time);
    }
}
