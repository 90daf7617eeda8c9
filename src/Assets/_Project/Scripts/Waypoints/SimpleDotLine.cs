using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dotted line on the map: dots (prefab instances) every spacing along a path of world points;
/// the dots over land use the collision prefab
/// </summary>
public class SimpleDotLine
{
    // Share of the spacing left before the first dot
    public float FirstIterationPCSkip = 0.5f;

    protected List<GameObject> m_dots = new List<GameObject>();
    private bool m_isDisableGameObjectWhenHidden = true;

    public int Count
    {
        get { return m_dots.Count; }
    }

    /// <summary>
    /// Redraws the line along points; dots are spacing * scale apart at height dotY (maxDots 0 : no limit)
    /// </summary>
    public void EnableAndReset(Vector3[] points, string dotPrefabPath, string collisionDotPrefabPath, float dotY, float scale, bool isRespectLoadScale, Transform container,
                               float spacing, float startOffset = 0f, uint maxDots = 0u, bool isAutoDisable = false, bool isDisableGameObjectWhenHidden = true, params Color[] colors)
    {
        _Draw(points, dotPrefabPath, collisionDotPrefabPath, dotY, scale, isRespectLoadScale, container, spacing, startOffset, maxDots, isAutoDisable, isDisableGameObjectWhenHidden, false, colors);
    }

    public void SetEnabled(bool value)
    {
        for (int i = 0; i < m_dots.Count; i++)
        {
            GameObject dot = m_dots[i];
            if (dot == null)
                continue;
            if (m_isDisableGameObjectWhenHidden)
                dot.SetActive(value);
            else
            {
                Renderer renderer = dot.GetComponentInChildren<Renderer>();
                if (renderer != null)
                    renderer.enabled = value;
            }
        }
    }

    public void Clear(bool shouldKeepDots)
    {
        if (shouldKeepDots)
        {
            SetEnabled(false);
            return;
        }
        for (int i = 0; i < m_dots.Count; i++)
        {
            if (m_dots[i] != null)
                Object.Destroy(m_dots[i]);
        }
        m_dots.Clear();
    }

    /// <summary>
    /// Places the dots; returns the index of the last path point reached (the first one on land when shouldStopOnLand)
    /// </summary>
    protected int _Draw(Vector3[] points, string dotPrefabPath, string collisionDotPrefabPath, float dotY, float scale, bool isRespectLoadScale, Transform container,
                        float spacing, float startOffset, uint maxDots, bool isAutoDisable, bool isDisableGameObjectWhenHidden, bool shouldStopOnLand, Color[] colors)
    {
        Clear(false);
        m_isDisableGameObjectWhenHidden = isDisableGameObjectWhenHidden;
        int count = points != null ? points.Length : 0;
        if (count < 2 || spacing <= 0f)
        {
            if (isAutoDisable)
                SetEnabled(false);
            return count - 1;
        }

        GameObject dotPrefab = Resources.Load(dotPrefabPath) as GameObject;
        GameObject collisionDotPrefab = Resources.Load(collisionDotPrefabPath) as GameObject;
        GameObject gridGO = GameObject.FindGameObjectWithTag("MapDisplay");
        MapDisplayGrid grid = gridGO != null ? gridGO.GetComponent<MapDisplayGrid>() : null;

        float step = spacing * scale;
        float toNextDot = step * FirstIterationPCSkip + startOffset;
        for (int i = 1; i < count; i++)
        {
            Vector3 from = points[i - 1];
            Vector3 segment = points[i] - from;
            float length = segment.magnitude;
            float done = 0f;
            while (length - done >= toNextDot)
            {
                done += toNextDot;
                toNextDot = step;
                Vector3 position = from + segment * (done / length);
                position.y = dotY;

                bool isOnLand = grid != null && grid.GetHeight(position) > 0f;
                GameObject prefab = isOnLand && collisionDotPrefab != null ? collisionDotPrefab : dotPrefab;
                if (prefab == null)
                    return i;
                GameObject dot = Object.Instantiate(prefab, container);
                dot.transform.position = position;
                if (!isRespectLoadScale)
                    dot.transform.localScale = Vector3.one * scale;
                if (colors != null && colors.Length > 0)
                {
                    SpriteRenderer sprite = dot.GetComponentInChildren<SpriteRenderer>();
                    if (sprite != null)
                        sprite.color = colors[m_dots.Count % colors.Length];
                }
                dot.SetActive(true);
                m_dots.Add(dot);

                if ((isOnLand && shouldStopOnLand) || (maxDots > 0 && m_dots.Count >= maxDots))
                    return i;
            }
            toNextDot -= length - done;
        }
        return count - 1;
    }
}
