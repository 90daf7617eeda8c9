/*
 * Holds a segment between two Vector2 points and computes its orthodromic length lazily, caching
 * it in fields that use NaN to mean not yet computed.
 */
using UnityEngine;

public struct CoordSegment
{
    public Vector2 From;
    public Vector2 To;

    private float m_distanceOrthoRad;
    private float m_distanceOrthoMiles;

    public CoordSegment(Vector2 from, Vector2 to)
    {
        From = from;
        To = to;
        m_distanceOrthoRad = float.NaN;
        m_distanceOrthoMiles = float.NaN;
    }

    public float DistanceOrthoRad
    {
        get
        {
            if (float.IsNaN(m_distanceOrthoRad))
            {
                // Radians come from the cached miles value, so the first call fills both caches.
                // Because this is a struct, the cache is kept only on the variable the getter runs
                // on, and a copy recomputes it.
                float distMiles = DistanceOrthoMiles;
                m_distanceOrthoRad = SailUtils.MilesToRad(distMiles);
            }

            return m_distanceOrthoRad;
        }
    }

    public float DistanceOrthoMiles
    {
        get
        {
            if (float.IsNaN(m_distanceOrthoMiles))
            {
                m_distanceOrthoMiles = SphericalTrigo.GetDistOrthoMiles(From, To);
            }

            return m_distanceOrthoMiles;
        }
    }

    public bool IsPoint
    {
        get { return From.x == To.x && From.y == To.y; }
    }

    public float DirectionDegrees
    {
        get { return SailUtils.GetDirectionDegrees(From, To); }
    }

}
