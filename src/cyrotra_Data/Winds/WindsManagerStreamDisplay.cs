using System;
using UnityEngine;

// IWindManager members that the legacy WindsManager lacked
public partial class WindsManager
{
    private WindStreamDisplay m_windStreamDisplay;

    public WindStreamDisplay WindStreamDisplay
    {
        get
        {
            if (m_windStreamDisplay == null)
            {
                var go = GameObject.FindGameObjectWithTag("WindStreamDisplay");
                m_windStreamDisplay = (go != null) ? go.GetComponent<WindStreamDisplay>() : null;
            }

            return m_windStreamDisplay;
        }
    }

    public WindData?[,] GetRawWindData(float deltaHours, float timeHoursOffset, Action<WindData, float, float> callback)
    {
        foreach (var windsLoader in m_windsLoadersLoaded.Values)
        {
            if (windsLoader != null && windsLoader.IsValid)
                return windsLoader.GetRawWindData();
        }

        _LoadWinds(Constants.GetClosestPrevTime(deltaHours + timeHoursOffset), callback, 0f, 0f);
        return null;
    }
}
