using UnityEngine;

public class SphericalTrigo
{
    // radians to arc minutes (nautical miles)
    private const float RAD_TO_MINUTES = 3437.7468f;

    /// <summary>
    /// Coord to Cartesian
    /// http://fr.wikipedia.org/wiki/Coordonn%C3%A9es_sph%C3%A9riques#.C3.89quivalence_en_coordonn.C3.A9es_cart.C3.A9siennes
    /// </summary>
    /// <param name="coord">longitude latitude</param>
    /// <returns>3D vector</returns>
    public static Vector3 GetGeocentricVectorFromCoord(Vector2 coord)
    {
        float latRad = coord.y * Mathf.Deg2Rad;
        float lonRad = coord.x * Mathf.Deg2Rad;
        // Unit vector with x toward (0°, 0°) and z toward the north pole. For example, (0, 0)
        // gives (1, 0, 0) and latitude 90 gives (0, 0, 1).
        return new Vector3(Mathf.Cos(latRad) * Mathf.Cos(lonRad), Mathf.Cos(latRad) * Mathf.Sin(lonRad), Mathf.Sin(latRad));
    }

    public static Vector2 GetCoordFromGeocentricVector(Vector3 vector)
    {
        // The input need not be unit length. Longitude comes out in [-180, 180] and latitude in
        // [-90, 90]. On the polar axis x = y = 0, so the longitude comes out as 0.
        return new Vector2(Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg, Mathf.Atan2(vector.z, Mathf.Sqrt(vector.y * vector.y+ vector.x * vector.x))*Mathf.Rad2Deg);
    }

    public static float GetAngle(Vector3 vec1, Vector3 vec2)
    {
        // atan2 of the cross length and the dot product gives the angle in [0, π] and stays
        // precise near 0 and π, where acos loses precision. Both vectors may have any length,
        // since both terms scale alike. For example, two orthogonal unit vectors give atan2(1, 0)
        // = π/2.
        return Mathf.Atan2(GetLength(GetCrossProduct(vec1, vec2)), GetDotProduct(vec1, vec2));
    }

    public static float GetLength(Vector3 vector)
    {
        return Mathf.Sqrt(vector.x * vector.x + vector.y * vector.y + vector.z * vector.z);
    }

    public static Vector3 GetCrossProduct(Vector3 vector1, Vector3 vector2)
    {
        return new Vector3(vector1.y * vector2.z - vector1.z * vector2.y, vector1.z * vector2.x - vector1.x * vector2.z, vector1.x * vector2.y - vector1.y * vector2.x);
    }
    public static float GetDotProduct(Vector3 vector1, Vector3 vector2)
    {
        return vector1.x * vector2.x + vector1.y * vector2.y + vector1.z * vector2.z;
    }

    public static Vector2 GetClosestPointOnRhumbSegment(Vector2 coordOrig, CoordSegment coordSegment, ref float distanceOrthoMiles)
    {
        // get coord angles in rad
        float distA1Miles = SphericalTrigo.GetDistOrthoMiles(coordOrig, coordSegment.From);
        float angleA1Rad = SailUtils.MilesToRad(distA1Miles);
        float distA2Miles = SphericalTrigo.GetDistOrthoMiles(coordOrig, coordSegment.To);
        float angleA2Rad = SailUtils.MilesToRad(distA2Miles);

        // get useful elements form segment
        float angleABRad = coordSegment.DistanceOrthoRad;

        float cosA1 = Mathf.Cos(angleA1Rad);
        float cosA2 = Mathf.Cos(angleA2Rad);
        float cosAB = Mathf.Cos(angleABRad);

        // if A2 make segment contraction
        if (cosA2 < cosAB * cosA1)
        {
            distanceOrthoMiles = distA1Miles;
            return coordSegment.From;
        }
        // if A1 make segment contraction
        else if (cosA1 < cosAB * cosA2)
        {
            distanceOrthoMiles = distA2Miles;
            return coordSegment.To;
        }

        // get useful elements from segment
        float distToFromMiles = SailUtils.GetDistLoxoMiles(coordSegment.From, coordSegment.To);
        // get dist units for spherical trigo : nauticals miles for distance and 360.0 for azimuts°
        distA1Miles = SailUtils.GetDistLoxoMiles(coordOrig, coordSegment.From);
        distA2Miles = SailUtils.GetDistLoxoMiles(coordOrig, coordSegment.To);
        // get dist from segment start to the projected point in miles
        float distBToCrossMiles = (distA1Miles * distA1Miles + distToFromMiles * distToFromMiles - distA2Miles * distA2Miles) / (2f * distToFromMiles);
        // then get point from dist azimuth from N
        Vector2 result = SailUtils.GetNextCoordFromMiles(coordSegment.From, coordSegment.DirectionDegrees, distBToCrossMiles, false);
        // and finaly get result in miles
        distanceOrthoMiles = SphericalTrigo.GetDistOrthoMiles(coordOrig, result);
        return result;
    }

    public static Vector2 GetClosestPointOnGreatCircleSegment(Vector2 coordOrig, CoordSegment coordSegment, ref float distanceOrthoMiles)
    {
        // Projection onto the great circle is used only when the point faces the segment.
        // Otherwise the nearer endpoint wins.
        if (IsBetween(coordOrig, coordSegment.From, coordSegment.To))
        {
            Vector3 pointOrig = GetGeocentricVectorFromCoord(coordOrig);
            Vector3 point1 = GetGeocentricVectorFromCoord(coordSegment.From);
            Vector3 point2 = GetGeocentricVectorFromCoord(coordSegment.To);

            Vector3 n1n2 = GetCrossProduct(point1, point2);
            Vector3 oN1 = GetCrossProduct(pointOrig, n1n2);
            // n × (o × n) = o(n·n) − n(n·o), the projection of the point onto the great-circle
            // plane scaled by |n|². The length does not matter to the coord conversion.
            Vector3 closestPointOnSegment = GetCrossProduct(n1n2, oN1);

            Vector2 crossPointCoord = GetCoordFromGeocentricVector(closestPointOnSegment);
            // Latitude is passed first, then longitude.
            SailUtils.ClampCoord(ref crossPointCoord.y, ref crossPointCoord.x);
            distanceOrthoMiles = GetDistOrthoMiles(coordOrig, crossPointCoord);
            return crossPointCoord;
        }

        // if not between, then get closest point 
        float miles1 = GetDistOrthoMiles(coordOrig, coordSegment.From);
        float miles2 = GetDistOrthoMiles(coordOrig, coordSegment.To);
        if (miles1 < miles2)
        {
            distanceOrthoMiles = miles1;
            return coordSegment.From;
        }
        else
        {
            distanceOrthoMiles = miles2;
            return coordSegment.To;
        }
    }
    /// <summary>
    /// Chord test in 3D: the point's projection onto chord P1P2 must fall within the chord, both
    /// ends included.
    /// </summary>
    public static bool IsBetween(Vector2 pos, Vector2 point1, Vector2 point2)
    {
        Vector3 pointPos = GetGeocentricVectorFromCoord(pos);
        Vector3 p1 = GetGeocentricVectorFromCoord(point1);
        Vector3 p2 = GetGeocentricVectorFromCoord(point2);

        Vector3 n1PPos = pointPos - p1;
        Vector3 n1N2 = p2 - p1;
        Vector3 nPPosP2 = pointPos - p2;
        Vector3 nP1P2 = p1 - p2;

        float n1PPos_n1N2 = GetDotProduct(n1PPos, n1N2);
        float nPPosP2_nP1P2 = GetDotProduct(nPPosP2, nP1P2);

        return n1PPos_n1N2 >= 0 && nPPosP2_nP1P2 >= 0;
    }
    public static bool DoIntersect(CoordSegment segmentA, CoordSegment segmentB, out float distanceToIntersectionMiles, out Vector2? intersectCoords)
    {
        return DoIntersect(segmentA.From, segmentA.To, segmentB.From, segmentB.To, out distanceToIntersectionMiles, out intersectCoords);
    }
    /// <summary>
    /// Intersection of 2 great circle segments.
    /// The normals of both great circles give, by their cross product, one of the 2 opposite intersection points.
    /// The sign of each segment end relative to that point tells whether the point lies on both segments,
    /// or whether the opposite point must be used.
    /// </summary>
    /// <param name="coordA1"></param>
    /// <param name="coordA2"></param>
    /// <param name="coordB1"></param>
    /// <param name="coordB2"></param>
    /// <param name="distanceToIntersectionMiles"></param>
    /// <param name="intersectCoords"></param>
    /// <returns> intersection of 2 segments, basically trigogeocentric to get </returns>
    public static bool DoIntersect(Vector2 coordA1, Vector2 coordA2, Vector2 coordB1, Vector2 coordB2, out float distanceToIntersectionMiles, out Vector2? intersectCoords)
    {
        Vector3 p1 = GetGeocentricVectorFromCoord(coordA1);
        Vector3 p2 = GetGeocentricVectorFromCoord(coordA2);
        Vector3 p3 = GetGeocentricVectorFromCoord(coordB1);
        Vector3 p4 = GetGeocentricVectorFromCoord(coordB2);

        Vector3 n1 = GetCrossProduct(p1, p2);
        Vector3 n2 = GetCrossProduct(p3, p4);

        Vector3 intersectingPoint = GetCrossProduct(n1, n2);
        // n1 × n2 lies on both great-circle planes. It and its opposite are the two candidate
        // crossings.
        intersectingPoint /= GetLength(intersectingPoint);
        // this Code would give us 2 vectors that are in opposite direction

        //Now we have to tell if the intersection points are within the segments
        float c1 = GetDotProduct(GetCrossProduct(p1, n1), intersectingPoint);
        float c2 = GetDotProduct(GetCrossProduct(p2, n1), intersectingPoint);
        float c3 = GetDotProduct(GetCrossProduct(p3, n2), intersectingPoint);
        float c4 = GetDotProduct(GetCrossProduct(p4, n2), intersectingPoint);

        // sign of each element
        float cAlpha1 = Mathf.Sign(c1);
        float cAlpha2 = Mathf.Sign(c2);
        float cAlpha3 = Mathf.Sign(c3);
        float cAlpha4 = Mathf.Sign(c4);

        if (((-cAlpha1) == cAlpha2) && (cAlpha2 == cAlpha4) && (cAlpha4 == (-cAlpha3)))
        {
            // otherwise the opposite intersection point is the one we are looking for
            if (cAlpha2 < 0)
            {
                intersectingPoint = -intersectingPoint;
            }
            intersectCoords = GetCoordFromGeocentricVector(intersectingPoint);
            // The distance is measured from the start of segment A.
            distanceToIntersectionMiles = GetDistOrthoMiles(coordA1, intersectCoords.Value);
            return true;
        }

        intersectCoords = null;
        distanceToIntersectionMiles = float.NaN;
        return false;
    }

    /// <summary>
    /// Get dist to the grand Circle passing coord1 and coord2 mesured from the origCoord
    /// </summary>
    /// <param name="coord1"></param>
    /// <param name="coord2"></param>
    /// <param name="origCoord"></param>
    /// <returns></returns>
    public static float GetCrossDistanceFromCoords(Vector2 coord1, Vector2 coord2, Vector2 origCoord)
    {
        Vector3 geo0 = GetGeocentricVectorFromCoord(origCoord);
        Vector3 cross = GetCrossProduct(GetGeocentricVectorFromCoord(coord1), GetGeocentricVectorFromCoord(coord2));
        // The angle to the circle's normal minus 90° is the signed offset from the circle. A point
        // on the circle gives 0, and a point on the side away from the normal gives a positive
        // value.
        float arad = SphericalTrigo.GetAngle(cross, geo0) - Mathf.PI * 0.5f;
        return arad * RAD_TO_MINUTES;
    }
    
    public static float GetDistOrthoMiles(Vector2 from, Vector2 to)
    {
        Vector3 fromV = GetGeocentricVectorFromCoord(from);
        Vector3 toV = GetGeocentricVectorFromCoord(to);
        return SphericalTrigo.GetAngle(fromV, toV) * RAD_TO_MINUTES;
    }

    /// <summary>
    /// http://www.sunearthtools.com/fr/tools/distance.php#calcul
    /// Intersection entre deux plans représentants des rhumbLines
    /// Peut intersecter sur un point non position de l'autre, verifier les bornes (using line points)
    /// </summary>
    /// <param name="coordA1"></param>
    /// <param name="coordA2"></param>
    /// <param name="coordB1"></param>
    /// <param name="coordB2"></param>
    /// <param name="shouldClamp"></param>
    /// <returns></returns>
    public static Vector2? RhumblineIntersection(Vector2 coordA1, Vector2 coordA2, Vector2 coordB1, Vector2 coordB2, bool shouldClamp = false)
    {
        // shortcuts to compute cross result in the correct Mercator context
        // here B is before A
        if (coordB1.x > 90f && coordB2.x < -90f)
        {
            coordB2.x += 360.0f;
        }
        // here B is after A
        else if (coordB1.x < -90f && coordB2.x > 90f)
        {
            coordB2.x -= 360.0f;
        }

        // line A before 180 and line B beyond 180 (french eusko sud et golfe nantais)
        if (coordA2.x > 90f && coordA1.x < -90f)
        {
            coordA1.x += 360f;
        }
        // here line A is on the left and line B on the right
        else if (coordA2.x < -90f &&  coordA1.x > 90f)
        {
            coordA1.x -= 360f;
        }
        // here line A is on the right of -180 and line B on the left
        if ((coordA2.x > 90f || coordA1.x > 90f) && coordB1.x < -90f)
        {
            coordA2.x -= 360f;
            coordA1.x -= 360f;
        }
        // here line A is on the left of -180 and line B on the right
        else if ((coordA2.x < -90f || coordA1.x < -90f) && coordB1.x > 90f)
        {
            coordA2.x += 360f;
            coordA1.x += 360f;
        }
        CoordSegment rhumbSegment = new CoordSegment(SailUtils.CoordToMercator(coordA1), SailUtils.CoordToMercator(coordA2));
        CoordSegment closestRhumbSegment = new CoordSegment(SailUtils.CoordToMercator(coordB1), SailUtils.CoordToMercator(coordB2));
        Vector2? cross = Geometry.PlaneIntersection(rhumbSegment, closestRhumbSegment);
        if (cross != null)
        {
            // should we clamp intersection coords or not ?
            if (shouldClamp)
            {
                float lon = cross.Value.x;
                SailUtils.ClampLon(ref lon);
                return new Vector2(lon, cross.Value.y);
            }
            return cross.Value;
        }
        return null;
    }
    
}
