using UnityEngine;

/// <summary>
/// The predicted track's dotted line: each path point has its time (hours from now); when CanShorten,
/// the line stops where the track meets land, and the hours after it are no longer included
/// </summary>
public class PredictionDotLine : SimpleDotLine
{
    public bool CanShorten;

    private float m_lastHour = float.NaN;

    public void EnableAndReset(string arrivalDotPrefabPath, float[] hoursRefs, Vector3[] points, string dotPrefabPath, string collisionDotPrefabPath, float dotY, float scale,
                               bool isRespectLoadScale, Transform container, float spacing, float startOffset = 0f, uint maxDots = 0u, bool isAutoDisable = false,
                               bool isDisableGameObjectWhenHidden = true, params Color[] colors)
    {
        int lastIndex = _Draw(points, dotPrefabPath, collisionDotPrefabPath, dotY, scale, isRespectLoadScale, container, spacing, startOffset, maxDots,
                              isAutoDisable, isDisableGameObjectWhenHidden, CanShorten, colors);
        int hoursCount = hoursRefs != null ? hoursRefs.Length : 0;
        m_lastHour = lastIndex >= 0 && lastIndex < hoursCount ? hoursRefs[lastIndex] : float.NaN;

        // The arrival dot ends the line
        GameObject arrivalPrefab = Resources.Load(arrivalDotPrefabPath) as GameObject;
        if (arrivalPrefab != null && lastIndex > 0)
        {
            GameObject arrivalDot = Object.Instantiate(arrivalPrefab, container);
            Vector3 position = points[lastIndex];
            position.y = dotY;
            arrivalDot.transform.position = position;
            m_dots.Add(arrivalDot);
        }
    }

    /// <summary>
    /// Whether the drawn line reaches this time (hours from now)
    /// </summary>
    public bool IsHourIncluded(float hours)
    {
        return !float.IsNaN(m_lastHour) && hours <= m_lastHour;
    }
}
