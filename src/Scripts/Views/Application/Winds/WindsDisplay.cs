using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The wind particles on the map (WindElement), moved by the wind of the forecast time the winds list selects.
/// Its object carries the "WindsDisplay" tag, where the winds managers find it.
/// </summary>
public class WindsDisplay : MonoBehaviour
{
    [SerializeField] private WindElement m_windElementPrefab;
    [SerializeField] private WindsListController m_windsListController;
    [SerializeField] private float m_speedMultiplier = 2f;
    [SerializeField] private float m_lifeTimeS = 6f;

    // Particles across the map's width (half as many down it)
    private int m_numElementsPerRow = 38;
    private List<WindElement> m_elements = new List<WindElement>();
    private bool m_isStarted;
    private bool m_isActive = true;

    public bool IsStarted
    {
        get { return m_isStarted; }
        set
        {
            m_isStarted = value;
            _SetElementsActive(m_isStarted && m_isActive);
            if (value)
                Refresh();
        }
    }

    public void SetWindDisplayActive(bool value)
    {
        m_isActive = value;
        _SetElementsActive(m_isStarted && m_isActive);
        if (value)
            Refresh();
    }

    public void ChangeWindResolution(int numElementsPerRow)
    {
        if (numElementsPerRow == m_numElementsPerRow && m_elements.Count > 0)
            return;
        m_numElementsPerRow = numElementsPerRow;
        for (int i = 0; i < m_elements.Count; i++)
        {
            if (m_elements[i] != null)
                Destroy(m_elements[i].gameObject);
        }
        m_elements.Clear();
        Refresh();
    }

    /// <summary>
    /// Places the particles again over the map, for the selected forecast time
    /// </summary>
    public void Refresh()
    {
        IWindManager windManager = Game.Instance != null ? Game.Instance.WindsManager : null;
        if (!m_isStarted || !m_isActive || windManager == null || !windManager.IsStarted || m_windsListController == null || m_windElementPrefab == null)
            return;

        _CreateElements();
        float deltaHours = windManager.StartDeltaHours + (int)m_windsListController.PrevisionTimeSelection;
        int numRows = Mathf.Max(1, m_numElementsPerRow / 2);
        float cellWidth = (float)MapDisplayGrid.Width / m_numElementsPerRow;
        float cellHeight = (float)MapDisplayGrid.Height / numRows;
        for (int i = 0; i < m_elements.Count; i++)
        {
            float x = (i % m_numElementsPerRow + Random.value) * cellWidth;
            float y = (i / m_numElementsPerRow + Random.value) * cellHeight;
            m_elements[i].Reset(y, x, deltaHours, m_speedMultiplier);
        }
    }

    /// <summary>
    /// The forecast's start moved (time refreshed)
    /// </summary>
    public void RefreshTime()
    {
        Refresh();
    }

    void Update()
    {
        if (!m_isStarted || !m_isActive)
            return;
        for (int i = 0; i < m_elements.Count; i++)
            m_elements[i].UpdatePosition(false, 1, m_speedMultiplier, m_lifeTimeS);
    }

    private void _CreateElements()
    {
        int count = m_numElementsPerRow * Mathf.Max(1, m_numElementsPerRow / 2);
        while (m_elements.Count < count)
        {
            WindElement element = Instantiate(m_windElementPrefab, transform);
            element.gameObject.SetActive(true);
            m_elements.Add(element);
        }
    }

    private void _SetElementsActive(bool value)
    {
        for (int i = 0; i < m_elements.Count; i++)
        {
            if (m_elements[i] != null)
                m_elements[i].gameObject.SetActive(value);
        }
    }
}
