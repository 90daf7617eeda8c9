/*
 * Runs a debug overlay that, while its panel object is active, rewrites its text each frame with
 * managed memory, the data manager's degree step, map resolution and zoom, screen resolution and a
 * smoothed frame rate. It also moves the quality dropdown to the quality manager's current preset.
 * Open, Close and TogglePanelVisibility only switch the panel object on or off, and Update does
 * nothing while it is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject m_debugPanelGo = null;
    [SerializeField]
    private Text m_debugPanelText = null;
    [SerializeField]
    private MapDisplayGrid m_grid = null;
    [SerializeField]
    private MapDataManager m_data = null;

    [SerializeField]
    private Dropdown m_qualityLevelDropdown = null;
    [SerializeField]
    private InGameQualityManager m_qualityManager = null;


    /// <summary>
    /// Seeded at 30 so the running average does not start from zero on the first visible frame.
    /// </summary>
    private float m_currentFrameRate = 30f;

    void Update()
    {
        // Checks activeSelf, so the refresh runs whenever the panel object itself is on, whatever
        // its parents' state.
        if (!m_debugPanelGo.activeSelf)
        {
            return;
        }

        int currentPreset = (int)m_qualityManager.CurrentPreset;
        if (currentPreset != m_qualityLevelDropdown.value)
        {
            m_qualityLevelDropdown.value = currentPreset;
        }
        // Moving average: each frame adds 10% of the instant rate to 90% of the previous value,
        // e.g. average 30 and a 60 fps frame give (60 + 270) * 0.1 = 33.
        m_currentFrameRate = (1.0f / Time.deltaTime + m_currentFrameRate * 9f) * 0.1f;
        // Integer division turns bytes into whole millions (labelled Mo). The frame rate is cut to
        // one decimal, e.g. 33.47 * 10 = 334 as int, then 33.4.
        m_debugPanelText.text = "Mem. : " + System.GC.GetTotalMemory(false) / 1000000L + " Mo"
                                + "\nDeg. step : " + m_data.CurrDegStep
                                + "\nMap resolution : " + m_grid.Resolution
                                + "\nZoom : " + m_grid.ZoomPercent + "%"
                                + "\nScreen resolution : " + Screen.currentResolution.ToString()
                                + "\nFramerate : " + ((int)(m_currentFrameRate * 10.0f)) / 10.0f + " fps";
    }

    public void Open()
    {
        if (!m_debugPanelGo.activeSelf)
        {
            m_debugPanelGo.SetActive(true);
        }
    }

    public void Close()
    {
        if (m_debugPanelGo.activeSelf)
        {
            m_debugPanelGo.SetActive(false);
        }
    }

    public void TogglePanelVisibility()
    {
        m_debugPanelGo.SetActive(!m_debugPanelGo.activeSelf);
    }
}
