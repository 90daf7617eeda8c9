/*
 * Shows the angle, distance and ETA date and time for one waypoint in four UI text fields. Refresh
 * stores a waypoint helper and an index, then marks the view as set. Until that happens,
 * UpdateDisplay blanks every field. Each frame, Update redraws only the date and time, while
 * OnEnable and Refresh also redraw the angle and distance.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using GameSparks.Core;

public class WaypointsInfosController : MonoBehaviour
{
    private WaypointsETAsHelper m_waypointsETAs;

    [SerializeField]
    private Text m_textAngle, m_textDistance, m_textDate, m_textTime;

    int m_currWaypointIndex;
    DateTime? m_currentETADateTime;

    /// <summary>
    /// Time.time of the last display pass, reset by Refresh.
    /// </summary>
    float m_lastUpdateTSSeconds;

    bool m_isSet = false;

    #region MonoBehaviour
    void Update()
    {
        this.UpdateDisplay(true);
    }

    void OnEnable()
    {
        this.UpdateDisplay();
    }
    #endregion
    public void UpdateDisplay(bool shouldUpdateDateOnly = false)
    {
        if(!m_isSet)
        {
            this.m_textDate.text = string.Empty;
            this.m_textTime.text = string.Empty;
            this.m_textDistance.text = string.Empty;
            this.m_textAngle.text = string.Empty;
            return;
        }

        float now = Time.time;
        float deltaSeconds = now - m_lastUpdateTSSeconds;
        m_lastUpdateTSSeconds = now;

        if (!m_currentETADateTime.HasValue)
        {
            m_textDate.text = "-";
            m_textTime.text = "-";
        }
        else
        {
            // The converted value has Local kind, so later frames' ToLocalTime calls leave the
            // stored value unchanged.
            DateTime current = m_currentETADateTime.Value.ToLocalTime();
            m_currentETADateTime = current;

            m_textDate.text = current.ToString("dd-MM-yyyy");
            // Only whole hours are kept, so a +5:30 offset gives 5.
            int timeZone = TimeZone.CurrentTimeZone.GetUtcOffset(current).Hours;
            string timeStr = current.ToShortTimeString();
            // Finds the last digit of the short time and replaces it with 0, so "14:37" shows as
            // "14:30" and "2:37 PM" as "2:30 PM".
            int lastDigit = timeStr.Length - 1;
            while (lastDigit > 0 && !char.IsDigit(timeStr[lastDigit]))
                lastDigit--;
            
            // A positive offset gets an explicit "+", a negative one keeps its own minus sign, and
            // zero gives "GMT0".
            m_textTime.text = timeStr.Substring(0, lastDigit) + "0" + timeStr.Substring(lastDigit + 1) + " GMT" + (timeZone > 0 ? "+" + timeZone : string.Empty + timeZone);
        }

        if (shouldUpdateDateOnly)
            return;

        int idx = m_currWaypointIndex;
        if (idx < 0)
            return;

        // Each array is bounds-checked on its own, because only Dates was checked against the
        // index in Refresh.
        if (idx < m_waypointsETAs.Angles.Length)
            m_textAngle.text = VRStringUtils.FloatToString(m_waypointsETAs.Angles[idx], 0, 3) + "°";
        if(idx < m_waypointsETAs.Distances.Length)
        {
            PlayerPreferences preferences = Game.Instance.Preferences;
            // A missing preferences object falls back to non-metric units.
            bool isMetric = preferences == null ? false : preferences.IsUsingMetric;

            float distance = m_waypointsETAs.Distances[idx];
            // 1.852 converts nautical miles to kilometres.
            if (isMetric)
                distance *= 1.852f;

            m_textDistance.text = VRStringUtils.FloatToString(distance, 0, 2, false, true, false) + " " + Game.Instance.Localizator.GetLoc(isMetric ? "vro.app.general.Km" : "vro.app.general.Mille", string.Empty);
        }
    }

    public void Refresh(WaypointsETAsHelper waypointsETAsHelper, int waypointIndex)
    {
        // Cleared first, so every early return leaves the display blank on its next pass.
        m_isSet = false;
        if(waypointIndex < 0)
        {
            Debug.Log("[WaypointsInfosController][Refresh] The passed waypoint index is wrong (-1)");
            return;
        }

        int count = waypointsETAsHelper.Dates.Length;
        if (waypointIndex > count)
        {
            Debug.Log("[WaypointsInfosController][Refresh] The passed waypoint index is wrong (" + waypointIndex + ")");
            return;
        }

        // An index equal to the count passes the check above and is rejected here without logging.
        if (waypointIndex >= waypointsETAsHelper.Dates.Length)
            return;

        m_currWaypointIndex = waypointIndex;
        m_waypointsETAs = waypointsETAsHelper;
        m_currentETADateTime = waypointsETAsHelper.Dates[waypointIndex];

        this.m_lastUpdateTSSeconds = Time.time;

        m_isSet = true;

        this.UpdateDisplay();
    }
}
