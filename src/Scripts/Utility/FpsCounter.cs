/*
 * Shows the frame rate, the total play time or both in a TextMeshPro label, as chosen by the power
 * preferences. The frame rate is re-sampled each time a countdown of refresh seconds runs out.
 */
using TMPro;
using UnityEngine;

public class FPSCounter : MonoBehaviour {
	public float refresh = 0.2f;

	public string display = "{0}<size=50%> FPS</size>";
	public string displayFPS = "{0}<size=50%> FPS</size>";
    public string displayPlayTime = "{0}<size=50%> TIME</size>";
    public string displayFPSandPlayTime = "{1}<size=50%> TIME</size>\n{0}<size=50%> FPS</size>";
	private float timer;
	private float avgFramerate;
	private TextMeshProUGUI m_Text;

    bool showCounter;
	void Start() {
		m_Text = GetComponent<TextMeshProUGUI>();
		SetShowCounter(GameDataManager.powerPrefs.fpsCounter || GameDataManager.powerPrefs.totalTimeCounter);
	}

	public void SetShowCounter(bool show) {
		showCounter = show;
		m_Text.enabled = show;
	}

	void Update() {
		if (showCounter) {
			float timelapse = Time.unscaledDeltaTime;
			// A timer at zero or below reloads to refresh; otherwise it counts down by unscaled
			// time. Example: with refresh 0.2 and 0.05 s frames, it goes 0.2, 0.15, 0.1, 0.05,
			// then about 0.
			timer = (timer <= 0) ? refresh : timer -= timelapse;

			if (timer <= 0) {
                // Uses only the current frame's delta, so 0.05 s gives 20.
                avgFramerate = Mathf.Round(1.0f / timelapse);
            }

            // The text is rebuilt every frame. In displayFPSandPlayTime, {0} is the frame rate and
            // {1} is the formatted play time.
            if (GameDataManager.powerPrefs.fpsCounter && GameDataManager.powerPrefs.totalTimeCounter) {
				m_Text.text = string.Format(displayFPSandPlayTime, avgFramerate.ToString(), (GameDataManager.saveData._playTime).LongToTime("#0:00:00.000"));
            } else if (GameDataManager.powerPrefs.totalTimeCounter) {
                m_Text.text = string.Format(displayPlayTime, (GameDataManager.saveData._playTime).LongToTime("#0:00:00.000"));
            } else if (GameDataManager.powerPrefs.fpsCounter) {
                m_Text.text = string.Format(displayFPS, avgFramerate.ToString());
			}
		}
	}
}
