/*
 * Adjusts the fullscreen resolution from a smoothed frame rate. Each frame it re-checks the
 * screen's aspect ratio and updates the average. After a 400-frame settling period it steps
 * through a fixed list of heights, down when slow and up when fast, and restarts the settling
 * period after each change that is applied.
 */
using UnityEngine;

public class PerformancesManager : MonoBehaviour
{

    [SerializeField]
    float m_currentFrameRate = 30f;
    public float Framerate
    {
        get
        {
            return m_currentFrameRate;
        }
    }

    /// <summary>
    /// Ordered tallest first, so index 0 is the highest resolution.
    /// </summary>
    int[]       m_resHeights = { 1536, 1080, 900, 800, 750, 720, 640, 576, 480 };

    int         m_currentResolutionIndex;

    public bool     IsAuto = true;
    int             m_numIterationsCheck = 0;
    float           m_refRatio; //i.e 16/9, 16/10...

    void Update()
    {

        _Reset();

        // Exponential average that gives each new frame a 10% weight: from 30 fps, a 1/60 s frame
        // gives (60 + 270) × 0.1 = 33.
        m_currentFrameRate = (1f / Time.deltaTime + m_currentFrameRate * 9) * 0.1f;

        if (m_numIterationsCheck < 4 * 100)
        {
            m_numIterationsCheck++;
            return;
        }

        if (!IsAuto)
        {
            return;
        }

        if (m_currentFrameRate < 18f)
        {
            if (_DowngradeResolution())
            {
                m_numIterationsCheck = 0;
            }
        }

        else if (m_currentFrameRate > 30f)
        {
            if (_UpgradeResolution())
            {
                m_numIterationsCheck = 0;
            }
        }

    }

    void _Reset()
    {

        float ratio = Constants.GetClosetScreenRatio(Screen.currentResolution);
        if (ratio == m_refRatio)
        {
            return;
        }

        m_refRatio = ratio;
        // A new aspect ratio, including on the first frame when m_refRatio is still 0, restarts at
        // the tallest height.
        m_currentResolutionIndex = 0;
        _UpdateResolution();
    }

    bool _DowngradeResolution()
    {

        if (!Screen.fullScreen)
        {
            return false;
        }

        if (m_currentResolutionIndex == m_resHeights.Length - 1)
        {
            return false;
        }

        m_currentResolutionIndex++;

        return _UpdateResolution();

    }

    bool _UpgradeResolution()
    {

        if (!Screen.fullScreen)
        {
            return false;
        }

        if (m_currentResolutionIndex == 0)
        {
            return false;
        }

        m_currentResolutionIndex--;

        return _UpdateResolution();

    }

    bool _UpdateResolution()
    {

        if (!Screen.fullScreen)
        {
            return false;
        }

        int height = m_resHeights[m_currentResolutionIndex];
        // Width follows the stored ratio, e.g. 1080 × 16/9 = 1920.
        int width = Mathf.RoundToInt(height * m_refRatio);

        Debug.Log("Setting resolution to " + width + "x" + height);

        Screen.SetResolution(width, height, true);
        Canvas.ForceUpdateCanvases();

        return true;
    }

}
