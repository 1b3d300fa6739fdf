/*
 * Drives the zipline aiming display: a fixed crosshair, a second crosshair that shrinks as amount
 * rises, a numeric range readout and a world-space marker at the given position. Start caches
 * instanced materials, the colour property ID and the starting scales that SetIndicatorUI later
 * scales from. The generic indicator holder is hidden on every call. A negative dist selects a
 * double-size pale ring and the -INF text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAbilityIndicator_Zipline : MonoBehaviour
{
    public GameObject indicatorUIHolder;
    public GameObject indicatorUIOn;
    public GameObject indicatorUIOff;
    private SpringFloat _indicatorScaleSpring = new SpringFloat(50f, 1f, 0f, 0f, false);
    private Vector3 _indicatorUIHolderStartScale;

    public TextMesh rangeFinder;
    public GameObject ziplineCrosshair; private Material m_ziplineCrosshairMat; private int m_ziplineColorId;
    public GameObject secondZiplineCrosshair; private Material m_secondZiplineCrosshairMat;
    public GameObject worldPosIndicator;

    private readonly Vector3 _vectorOne = Vector3.one;
    private readonly Color _colorRed = Color.red;
    private readonly Color _colorGreen = Color.green;
    private readonly Color _colorWhite = Color.white;
    private readonly Color _colorGray = Color.gray;
    private readonly string _stringRockOn = "ROCK ON";
    private readonly string _stringNegInf = "-INF";

    /// <summary>
    /// m_startFontSize holds the range text's starting x scale, not a font size.
    /// </summary>
    private float m_startScale; private float m_startFontSize;

    private void Start()
    {
        m_ziplineCrosshairMat = ziplineCrosshair.GetComponent<MeshRenderer>().material;
        m_secondZiplineCrosshairMat = secondZiplineCrosshair.GetComponent<MeshRenderer>().material;
        m_startFontSize = rangeFinder.transform.localScale.x;

        _indicatorUIHolderStartScale = indicatorUIHolder.transform.localScale;
        m_ziplineColorId = Shader.PropertyToID("_Color");
        m_startScale = secondZiplineCrosshair.transform.localScale.x;
    }

    public void SetIndicatorUI(bool active, bool targetAvailable, float amount, float amount2, float dist, Vector3 position)
    {
        if (indicatorUIHolder.gameObject.activeSelf)
        {
            indicatorUIHolder.gameObject.SetActive(false);
        }

        // Only the second crosshair is compared. The fixed crosshair and the range text are
        // toggled along with it, so all three change together.
        if (secondZiplineCrosshair.activeSelf != active)
        {
            secondZiplineCrosshair.SetActive(active);
            ziplineCrosshair.SetActive(active);
            rangeFinder.gameObject.SetActive(active);
        }

        if (worldPosIndicator.activeSelf != targetAvailable)
        {
            worldPosIndicator.SetActive(targetAvailable);
        }

        if (!active)
        {
            return;
        }

        #region visual

        {
            // Rotation Indicator
            if (dist < 0f)
            {
                secondZiplineCrosshair.transform.localScale = _vectorOne * (m_startScale + m_startScale);
                m_secondZiplineCrosshairMat.SetColor(m_ziplineColorId, _colorWhite * 0.4f);
            }
            else
            {
                // Scale goes from twice the start at amount 0 down to the start at amount 1;
                // amount 0.5 gives 1.5 times.
                secondZiplineCrosshair.transform.localScale = _vectorOne * (m_startScale + ((1f - amount) * m_startScale));
                // Pow(amount, 40000) stays near 0 until amount is essentially 1, so the ring stays
                // pale and turns green only at full lock.
                m_secondZiplineCrosshairMat.SetColor(m_ziplineColorId, amount >= 1f ? _colorGreen : Color.Lerp(_colorWhite * 0.8f, _colorGreen, Mathf.Pow(amount, 40000))); // lock in on
            }

            // Text Indicator
            if (amount >= 1f && dist > 0f)
            {
                rangeFinder.text = _stringRockOn;
                rangeFinder.transform.localScale = _vectorOne * m_startFontSize * 0.5f;
            }
            else
            {
                rangeFinder.transform.localScale = _vectorOne * m_startFontSize;
                // Shows 60 minus dist, capped at -0.1: dist 45 gives min(15, -0.1) = -0.1, and
                // dist 70 gives -10.0.
                rangeFinder.text = dist > 0f ? System.Math.Min(60f - dist, -0.1f).ToString("F1") : _stringNegInf;
            }
            rangeFinder.color = amount >= 1f ? _colorWhite : Color.Lerp(_colorRed, _colorWhite, amount);
            // The text follows the second crosshair's first child, so that child has to exist.
            rangeFinder.transform.position = secondZiplineCrosshair.transform.GetChild(0).position;

            if (targetAvailable)
            {
                worldPosIndicator.transform.position = position;
                // amount2 0 gives a marker scale of 2 and amount2 1 gives 16.
                worldPosIndicator.transform.localScale = Vector3.Lerp(_vectorOne * 2f, _vectorOne * 16f, amount2);
                m_ziplineCrosshairMat.SetColor(m_ziplineColorId, _colorGreen);
            }
            else
            {
                m_ziplineCrosshairMat.SetColor(m_ziplineColorId, _colorGray);
            }
        }

        #endregion
    }
}
