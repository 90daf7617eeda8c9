/*
 * Static sailing-geometry helpers for coordinates held in a Vector2, with x as longitude and y as
 * latitude in degrees. Distances are in nautical miles, at 60 per degree of arc, unless a method
 * says km. The distance methods read the running race's leg from the game's state machine.
 * GetDistanceDiffBetweenTwoPlayersMiles calls GetRemainingDistanceToArrival for each boat, which
 * chains checkpoint groups through GetRemainingDistanceToCheckpoint and adds the rhumb-line run to
 * the leg end. The rest are standalone helpers: rhumb-line and great-circle projection, bearings
 * and distances, true-wind-angle conversions, antimeridian handling and wrapping of latitude and
 * longitude.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SailUtils
{
    public const float pi_div_4 = Mathf.PI / 4f;
    public const float pi_div_2 = Mathf.PI / 2f;
    public const float pi_mul_2 = Mathf.PI * 2f;
    /// <summary>
    /// Multiplied by an angle in radians it gives nautical miles; GetDistLoxoMiles uses it so that
    /// one degree of arc comes to about 60 miles.
    /// </summary>
    public const float earthRadius = 3.43774678F * 1000F; // En nautical miles

    #region DISTANCES

    /// <summary>
    /// Get the distance difference between 2 players
    /// - A value > 0 means player goes under opponent
    /// - A value < 0 means opponent goes under player
    /// </summary>
    public static float GetDistanceDiffBetweenTwoPlayersMiles(Vector2 coordPlayer, Vector2 coordOpponent)
    {
        // Returns NaN whenever the game is not in the in-game state, so callers must test with
        // float.IsNaN rather than compare the number.
        StateInGame StateIG = Game.Instance != null && Game.Instance.FSM != null ? Game.Instance.FSM.CurrState as StateInGame : null;
        if (StateIG == null)
        {
            return float.NaN;
        }

        // Get the next checkpoint group for the 2 players
        int nextCheckpointGroupPlayer = StateIG.GetNextCheckpointGroup(coordPlayer);
        // Each boat is measured from its own next group, so two boats that have rounded a
        // different number of marks are compared over the same remaining course.
        int nextCheckpointGroupOpponent = StateIG.GetNextCheckpointGroup(coordOpponent);

        // Compute the remaning distance to arrival for player
        float remDistPlayer = SailUtils.GetRemainingDistanceToArrival(coordPlayer, nextCheckpointGroupPlayer);
        if (float.IsNaN(remDistPlayer))
        {
            return float.NaN;
        }

        // Compute the remaning distance to arrival for opponent
        float remDistOpponent = SailUtils.GetRemainingDistanceToArrival(coordOpponent, nextCheckpointGroupOpponent);
        // Sign example: with 120 miles left for the player and 150 for the opponent the result is
        // 150 - 120 = 30, a positive lead for the player.
        if (float.IsNaN(remDistOpponent))
        {
            return float.NaN;
        }

        // Compute the distance difference between the 2 players
        // Gets the diff of the opponent and player rem distance (mark distances are symetric for the two players)
        return remDistOpponent - remDistPlayer;
    }

    /// <summary>
    /// Gets the remaining distance til end
    /// </summary>
    public static float GetRemainingDistanceToArrival(Vector2 from, int nextCheckpointGroup)
    {
        StateInGame StateIG = Game.Instance != null && Game.Instance.FSM != null ? Game.Instance.FSM.CurrState as StateInGame : null;
        // A null StateIG also leaves legInfos null, so past the check below StateIG is known to be
        // non-null, which the race-type test further down relies on.
        LegInfos legInfos = StateIG != null && StateIG.EnterRaceData != null ? StateIG.EnterRaceData.LegInfos : null;

        if (legInfos == null)
        {
            return float.NaN;
        }
        List<CheckpointInfos> checkpointsInfos = legInfos.checkpoints;
        int numCp = checkpointsInfos?.Count ?? 0;
        float dist = 0;

        int checkpointGroup = nextCheckpointGroup;
        Vector2 fromCp = from;
        if (numCp > 0)
        {
            float remDist = 0f;
            Vector2 to = Vector2.zero;

            // Chains the groups: each pass measures from the point reached on the previous group
            // to the nearest point of the current one, then starts the next pass from there. The
            // walk stops at the first group that yields NaN, either past the last checkpoint's
            // group or at a group number with no usable entry. For example, starting at group 2
            // with groups 2 and 3 present, it measures 2, then 3, then stops at 4.
            while (!float.IsNaN(remDist))
            {
                remDist = GetRemainingDistanceToCheckpoint(fromCp, checkpointGroup, ref to);
                if (!float.IsNaN(remDist))
                {
                    fromCp = to;
                    dist += remDist;
                }

                checkpointGroup++;
            }
        }

        // Record races add nothing past the last checkpoint. Other race types add the rhumb-line
        // distance to the leg end, measured from the last point reached, or from the start
        // position when there are no checkpoints.
        if (StateIG.RaceInfos.raceType != RaceType.record)
        {
            dist += SailUtils.GetDistLoxoMiles(fromCp, legInfos.end.Coords);
        }

        return dist;
    }

    /// <summary>
    /// Gets the remaining distance til the current checkpoint group
    /// </summary>
    public static float GetRemainingDistanceToCheckpoint(Vector2 from, int checkpointGroup, ref Vector2 to)
    {
        StateInGame StateIG = Game.Instance.FSM.CurrState as StateInGame;
        LegInfos legInfos = StateIG != null && StateIG.EnterRaceData != null ? StateIG.EnterRaceData.LegInfos : null;

        if (legInfos == null)
        {
            return float.NaN;
        }
        List<CheckpointInfos> checkpointsInfos = legInfos.checkpoints;
        int numCp = checkpointsInfos?.Count ?? 0;

        // Assumes the list is sorted by ascending group: the last entry's group is taken as the
        // highest, and the loop below returns as soon as it sees a larger group.
        if (numCp == 0 || checkpointsInfos[numCp - 1].group < checkpointGroup)
        {
            return float.NaN;
        }

        float localDist = float.NaN;
        float maxDist = float.NaN;
        Vector2 pos;
        CheckpointInfos infos;
        for (int i = 0; i < numCp; i++)
        {
            infos = checkpointsInfos[i];

            if (infos.group < checkpointGroup)
            {
                continue;
            }

            if (infos.group > checkpointGroup)
            {
                return maxDist;
            }

            // Among the segments of the requested group, keeps the one whose returned point is
            // nearest to from and writes that point into to. If no segment gives a distance, to is
            // left unchanged and NaN is returned.
            pos = SphericalTrigo.GetClosestPointOnRhumbSegment(from, infos.Segment, ref localDist);
            if (!float.IsNaN(localDist))
            {
                if (float.IsNaN(maxDist) || localDist < maxDist)
                {
                    maxDist = localDist;
                    to = pos;
                }
            }
        }

        return maxDist;
    }

    #endregion

    #region COORDS

    public static Vector2 CoordToMercator(Vector2 coord)
    {
        // Latitude is clamped to [-90, 90]. The projected y grows with log(tan(45° + lat/2)), so
        // it is 0 at the equator and rises steeply toward the poles, while x passes through
        // unchanged.
        float latitude = Mathf.Max(-90f, Mathf.Min(90f, coord.y));
        float latMerc = 51.05667f * Mathf.Log(Mathf.Tan(pi_div_4 + latitude * Mathf.Deg2Rad / 2));
        return new Vector2(coord.x, latMerc);
    }

    public static Vector2 GetNextCoordFromMilesApprox(Vector2 coord, float dirDegree, float distanceMiles, bool shouldNormalize = false)
    {
        // The local names are swapped relative to the vector: x0 and xf hold latitude (coord.y),
        // y0 and yf hold longitude (coord.x), and the result is rebuilt as (longitude, latitude).
        float x0 = coord.y; // Latitude origin
        float y0 = coord.x; // Longitude origin

        float xf = 0f; // Latitude final
        float yf = 0f; // Longitude final

        if (distanceMiles <= 0)
        {
            // If we don't move, return initial coord
            xf = x0;
            yf = y0;
        }
        else
        {
            // Flat-earth step: a degree of latitude is 60 miles, and the longitude step is widened
            // by 1/cos of the mid latitude. From (0, 0) heading 45 for 60 miles, latitude becomes
            // 60·cos45°/60 ≈ 0.707, the mid latitude ≈ 0.354, and longitude ≈
            // 60·sin45°/(60·cos0.354°) ≈ 0.707.
            float dirRad = dirDegree * Mathf.Deg2Rad;
            float xmid = 0f;
            // If EAST/WEST, there's no lattitude change
            if (dirDegree == 90 || dirDegree == 270)
                xf = xmid = x0;
            else
            {
                xf = x0 + distanceMiles * Mathf.Cos(dirRad) / 60; // dy = d.cos(theta)
                xmid = (x0 + xf) / 2f;
            }

            // If NORTH/SOUTH, there's no longitude change
            if (dirDegree == 0 || dirDegree == 180 || dirDegree == 360)
                yf = y0;
            else // dx = d.sin(theta) / cos(phi)
                yf = y0 + distanceMiles * Mathf.Sin(dirRad) / (60f * Mathf.Cos(xmid * Mathf.Deg2Rad));
        }

        if (shouldNormalize)
        {
            ClampLon(ref yf);
        }

        return new Vector2(yf, xf); // Final position
    }

    public static Vector2 GetNextCoordFromMiles(Vector2 coord, float dirDegree, float distanceMiles, bool shouldNormalize = false)
    {
        float x0 = coord.y; // Latitude origin
        float y0 = coord.x; // Longitude origin

        float xf = 0f; // Latitude final
        float yf = 0f; // Longitude final

        if (distanceMiles <= 0)
        {
            // If we don't move, return initial coord
            xf = x0;
            yf = y0;
        }
        // If EAST/WEST, there's no lattitude change
        else if (dirDegree == 90 || dirDegree == 270)
        {
            xf = x0;
            // Due east or west the rhumb line runs along the parallel, so longitude changes by
            // miles/60 widened by 1/cos of the start latitude; 60 miles at heading 90 from the
            // equator gives +1 degree.
            yf = y0 + distanceMiles * Mathf.Sin(dirDegree * Mathf.Deg2Rad) / (60f * Mathf.Cos(x0 * Mathf.Deg2Rad));
        }
        else
        {
            float dirRad = dirDegree * Mathf.Deg2Rad;
            xf = (distanceMiles * Mathf.Cos(dirRad) / 60f) + x0; // dy = d.cos(theta)
            // A latitude step past either pole makes the method return Vector2.zero instead of a
            // position.
            if (Mathf.Abs(xf) > 90)
            {
                return Vector2.zero;
            }

            // If NORTH/SOUTH, there's no longitude change
            if (dirDegree == 0 || dirDegree == 180 || dirDegree == 360)
                yf = y0;
            else
            {
                // General rhumb line: the longitude change equals the difference in Mercator
                // latitude, log tan(45° + lat/2), times tan of the heading, converted from radians
                // to degrees. At exactly 90 or 270 this would multiply a zero difference by an
                // unbounded tangent, so those headings take the branch above.
                float logA = Mathf.Log(Mathf.Tan((45f + x0 * 0.5f) * Mathf.Deg2Rad));
                float logB = Mathf.Log(Mathf.Tan((45f + xf * 0.5f) * Mathf.Deg2Rad));
                float logphi = logB - logA;
                yf = logphi * Mathf.Tan(dirRad) * Mathf.Rad2Deg + y0;
            }
        }

        // Only longitude is wrapped; latitude is never normalised here.
        if (shouldNormalize)
        {
            ClampLon(ref yf);
        }

        return new Vector2(yf, xf); // Final position
    }

    public static Vector2 GetNextCoordFromKm(Vector2 coord, float angleDegree, float distanceKm)
    {
        Vector2 newPosInRad = new Vector2(coord.x * Mathf.Deg2Rad, coord.y * Mathf.Deg2Rad);
        float R = 6371;
        float distRatio = (distanceKm) / R;
        float angleRad = angleDegree * Mathf.Deg2Rad;

        // Works in radians with R = 6371 km and applies no wrapping. Headings of exactly 90 or 270
        // return early, scaled by the cosine of the start latitude. Other headings step latitude
        // by distance / R and longitude by the Mercator latitude difference times tan of the
        // angle.
        if (angleDegree == 90 || angleDegree == 270)
        {
            return new Vector2(coord.x + (Mathf.Sin(angleRad) * (distanceKm / 60f) / Mathf.Abs(Mathf.Cos(newPosInRad.y)) / 1.852f), coord.y);
        }

        float lat2Rad = newPosInRad.y + distRatio * Mathf.Cos(angleRad);

        float Ofi = Mathf.Log((Mathf.Tan(pi_div_4 + lat2Rad / 2)) / (Mathf.Tan(pi_div_4 + newPosInRad.y / 2))) * Mathf.Tan(angleRad);
        float finalLon = Ofi + newPosInRad.x;
        lat2Rad /= Mathf.Deg2Rad;
        finalLon /= Mathf.Deg2Rad;

        return new Vector2(finalLon, lat2Rad);
    }

    public static Vector2 GetNextCoordOrthoFromMiles(Vector2 coord, float angleDegree, float distancesMiles, bool shouldNormalize = false)
    {
        float lat1Rad = coord.y * Mathf.Deg2Rad;
        float lon1Rad = coord.x * Mathf.Deg2Rad;

        float thetaRad = angleDegree * Mathf.Deg2Rad;
        float angularDistRad = SailUtils.MilesToRad(distancesMiles);

        // Great-circle destination on a sphere: the angular distance is miles/60 degrees in
        // radians, latitude comes from the spherical sine rule and longitude from atan2, both
        // turned back into degrees. Longitude may leave [-180, 180[ unless shouldNormalize is set.
        float lat2Rad = Mathf.Asin(Mathf.Sin(lat1Rad) * Mathf.Cos(angularDistRad) + Mathf.Cos(lat1Rad) * Mathf.Sin(angularDistRad) * Mathf.Cos(thetaRad));
        float lon2Rad = 0f;
        if (lat2Rad == 0)
            lon2Rad = lon1Rad;
        else
            lon2Rad = lon1Rad + Mathf.Atan2(Mathf.Sin(thetaRad) * Mathf.Sin(angularDistRad) * Mathf.Cos(lat1Rad), Mathf.Cos(angularDistRad) - Mathf.Sin(lat1Rad) * Mathf.Sin(lat2Rad));
        lat2Rad *= Mathf.Rad2Deg;
        lon2Rad *= Mathf.Rad2Deg;

        if (shouldNormalize)
        {
            ClampLon(ref lon2Rad);
        }

        return new Vector2(lon2Rad, lat2Rad);
    }

    public static Vector2 GetNextCoordOrthoFromKm(Vector2 coord, float angleDegree, float distanceKm, bool shouldClamp = true)
    {
        float R = 6371;
        float angleRad = angleDegree * Mathf.Deg2Rad;
        float lat1Rad = coord.y * Mathf.Deg2Rad;
        float lon1Rad = coord.x * Mathf.Deg2Rad;

        // Same great-circle formula, with the angular distance taken as km / 6371.
        float lat2Rad = Mathf.Asin(Mathf.Sin(lat1Rad) * Mathf.Cos(distanceKm / R) + Mathf.Cos(lat1Rad) * Mathf.Sin(distanceKm / R) * Mathf.Cos(angleRad));
        float lon2Rad = lon1Rad + Mathf.Atan2(Mathf.Sin(angleRad) * Mathf.Sin(distanceKm / R) * Mathf.Cos(lat1Rad), Mathf.Cos(distanceKm / R) - Mathf.Sin(lat1Rad) * Mathf.Sin(lat2Rad));
        lat2Rad /= Mathf.Deg2Rad;
        lon2Rad /= Mathf.Deg2Rad;
        // The result is always wrapped through ClampCoord, latitude by 180-degree steps and
        // longitude into [-180, 180[.
        ClampCoord(ref lat2Rad, ref lon2Rad);

        return new Vector2(lon2Rad, lat2Rad);
    }

    #endregion

    #region TWA

    /// <summary>
    /// Gets the true wind angle [0, 360]
    /// - Receives windAngle in [0, 360]
    /// - Required heading in [0, 360]
    /// </summary>
    public static float GetTWA360(float windAngle, float heading)
    {
        // TWA is the wind direction minus the heading; wind 10 with heading 350 gives -340 before
        // ClampAngle360 is applied.
        return MathsUtils.ClampAngle360(windAngle - heading);
    }

    /// <summary>
    /// Gets the true wind angle [-180, 180]
    /// - Receives windAngle in [0, 360]
    /// - Required heading in [0, 360]
    /// </summary>
    public static float GetTWA180(float windAngle, float heading)
    {
        return MathsUtils.ClampAngle180(windAngle - heading);
    }

    public static float GetHeading(float twaDegrees, float windAngleDegrees)
    {
        // Solves the TWA relation for the heading: since TWA = wind - heading, heading = wind -
        // TWA, then ClampAngle360 is applied.
        return MathsUtils.ClampAngle360(windAngleDegrees - twaDegrees);
    }

    public static float GetTWARounded(float windAngle, float heading)
    {
        return Mathf.Round(GetTWA360(windAngle, heading));
    }

    public static float GetTWA180Rounded(float windAngle, float heading)
    {
        return Mathf.Round(GetTWA180(windAngle, heading));
    }

    public static int GetTWA180AsPositiveInt(float windAngle, float heading)
    {
        float twa = SailUtils.GetTWA180Rounded(windAngle, heading);
        // Drops the sign, so rounded TWAs of -40 and 40 both give 40 and the side is lost.
        return (int)Mathf.Abs(twa);
    }
    #endregion

    #region MISC
    public static float GetDirectionDegrees(Vector2 from, Vector2 to)
    {
        float result = 0;
        // Flat bearing in the lat/lon plane, 0 toward increasing latitude and turning clockwise.
        // If the longitudes are more than 180 apart, to is moved by 360 so the short way across
        // the antimeridian is used; from 170 to -170 becomes 170 to 190.
        if (Math.Abs(to.x - from.x) > 180)
        {
            to.x += to.x < from.x ? 360 : -360;
        }

        double adjacentLength = Math.Abs(to.x - from.x);
        double oppositeLength = Math.Abs(to.y - from.y);
        // The angle is measured from the latitude axis. A zero latitude difference gives 90, so
        // due east returns 90, due west 270, and identical points 90.
        double angle = oppositeLength == 0 ? 90 : Math.Atan(adjacentLength / oppositeLength) * Mathf.Rad2Deg;
        // Quadrants from the origin: (1, 1) gives atan(1/1) = 45, (1, -1) gives 180 - 45 = 135,
        // (-1, -1) gives 225 and (-1, 1) gives 315.
        if (to.y >= from.y && to.x >= from.x)
        {
            result = (float)angle;
        }
        else if (to.y < from.y && to.x >= from.x)
        {
            result = (float)(180 - angle);
        }
        else if (to.y < from.y && to.x < from.x)
        {
            result = (float)(180 + angle);
        }
        else if (to.y >= from.y && to.x < from.x)
        {
            result = (float)(360 - angle);
        }
        return result;
    }

    public static List<Vector2> GetOrthoLineCoords(Vector2 from, Vector2 to, float segmentsDistanceMiles = 5)
    {
        // Shifts to's longitude by multiples of 360 to lie within 180 of from, so the points below
        // follow the short way round.
        to = GetProperlyOffsetCoord(to.y, to.x, from.x);
        List<Vector2> result = new List<Vector2>();
        result.Add(from);
        result.Add(to);
        Vector2 nextCoord;
        float angle;
        Vector2 prevPrevPoint, prevPoint;
        float dist = SphericalTrigo.GetDistOrthoMiles(from, to);

        float margin = segmentsDistanceMiles;
        bool isToSup = from.x < to.x;
        // The list starts as [from, to] and each pass inserts one point just before to, so the
        // last entry is always to and the one before it is the newest point. For a 22-mile route
        // with 5-mile segments, index takes 0, 5, 10 and 15, giving 4 inserted points.
        for (float index = 0; index < dist - margin; index += segmentsDistanceMiles)
        {
            prevPrevPoint = result[result.Count - 2];
            prevPoint = result[result.Count-1];
            // Takes the great-circle bearing from the newest point toward to and moves one segment
            // along a rhumb line in that direction, so the path follows the great circle piece by
            // piece.
            angle = SailUtils.GetAngleOrthoDegrees(prevPrevPoint, prevPoint);
            nextCoord = SailUtils.GetNextCoordFromMiles(prevPrevPoint, angle, segmentsDistanceMiles);

            // Wraps the new longitude by 360 into the span between from and to, keeping the
            // polyline continuous when the route crosses the antimeridian.
            if (isToSup)
            {
                while (nextCoord.x < from.x)
                {
                    nextCoord.x += 360;
                }
                while (nextCoord.x > to.x)
                {
                    nextCoord.x -= 360;
                }
            }
            else
            {
                while (nextCoord.x < to.x)
                {
                    nextCoord.x += 360;
                }
                while (nextCoord.x > from.x)
                {
                    nextCoord.x -= 360;
                }
            }
            result.Insert(result.Count-1, nextCoord);
        }
        result = CleanCoords(result);
        return result;
    }

    public static List<Vector2> CleanCoords(List<Vector2> coords)
    {
        int i = 1;

        while (i < coords.Count-1)
        {
            Vector2 p0 = coords[i-1];
            Vector2 p1 = coords[i];
            Vector2 p2 = coords[i+1];
            // Removes an interior point when the direction into it and the direction out of it
            // differ by under 0.1 degrees. i does not advance after a removal, so the new
            // neighbour is tested against the same predecessor. The first and last points are
            // never removed, and lists shorter than 3 come back unchanged.
            if (Vector2.Angle(p1 - p0, p2 - p1) < 0.1f)
            {
                coords.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
        // The input list is changed in place and is the same object returned.
        return coords;
    }

    public static float GetAngleLoxoRad(Vector2 from, Vector2 to)
    {
        Vector2 fromRad = from * Mathf.Deg2Rad;
        Vector2 toRad = to * Mathf.Deg2Rad;
        // Rhumb-line bearing in radians in [0, 2π). DiffAnglePi gives from - to, the reverse sign,
        // and subtracting the atan2 from 2π restores a clockwise bearing. Due east gives
        // atan2(-Δλ, 0) = -π/2, then (2π + π/2) mod 2π = π/2.
        float deltaPhiMerc = Mathf.Log(Mathf.Tan(pi_div_4 + (toRad.y / 2f)) / Mathf.Tan(pi_div_4 + (fromRad.y / 2f)));
        return (pi_mul_2 - Mathf.Atan2(DiffAnglePi(fromRad.x, toRad.x), deltaPhiMerc)) % pi_mul_2;
    }

    public static float GetAngleOrthoDegrees(Vector2 from, Vector2 to)
    {
        float startLat = from.y * Mathf.Deg2Rad;
        float endLat = to.y * Mathf.Deg2Rad;
        float diffLon = (to.x - from.x) * Mathf.Deg2Rad;

        float y = Mathf.Sin(diffLon) * Mathf.Cos(endLat);
        float x = Mathf.Cos(startLat) * Mathf.Sin(endLat) - Mathf.Sin(startLat) * Mathf.Cos(endLat) * Mathf.Cos(diffLon);
        // Initial great-circle bearing; from (0, 0) to (90, 0) gives y = 1 and x = 0, so 90
        // degrees. It is the starting direction only, since the bearing changes along a great
        // circle.
        float initBearing = Mathf.Atan2(y, x);
        initBearing /= Mathf.Deg2Rad;
        return MathsUtils.ClampAngle360(initBearing);
    }

    public static float GetDistLoxoMiles(Vector2 posOrigin, Vector2 posDestination)
    {
        float A = posOrigin.y * Mathf.Deg2Rad;
        float B = posDestination.y * Mathf.Deg2Rad;
        float deltaPhi = B - A; // Difference in latitude
        float deltaLon = Mathf.Abs(posDestination.x - posOrigin.x) * Mathf.Deg2Rad;
        // Abs makes deltaLon non-negative, so a gap over π becomes its negative complement; 350
        // degrees becomes -10. The sign does not matter because it is squared below.
        if (Mathf.Abs(deltaLon) > Math.PI)
        {
            deltaLon = deltaLon > 0 ? -(Mathf.PI * 2 - deltaLon) : Mathf.PI * 2 + deltaLon;
        }

        float deltaPhiMerc = Mathf.Log(Mathf.Tan((B / 2) + pi_div_4) / Mathf.Tan((A / 2) + pi_div_4));
        // q scales the longitude difference to true distance at these latitudes. On an east-west
        // course the Mercator difference is about zero and the ratio would be 0/0, so the cosine
        // of the start latitude is used instead.
        float q = (Mathf.Abs(deltaPhiMerc) > 0.00000000001) ? deltaPhi / deltaPhiMerc : Mathf.Cos(A);

        // One degree along the equator gives Δφ = 0, q = cos 0 = 1, and 0.017453 × 3437.75 ≈ 60
        // miles.
        return (Mathf.Sqrt(deltaPhi * deltaPhi + q * q * deltaLon * deltaLon) * earthRadius);
    }

    public static float DistanceBetweenUsers(PlayerBase userA, PlayerBase userB)
    {
        if (userA == null || userB == null)
        {
            // A null player counts as zero distance rather than throwing.
            return 0f;
        }

        return GetDistLoxoMiles(userA.Coords, userB.Coords);
    }

    public static float DistanceBetweenUsers(PlayerBase userA, Vector2 userB)
    {
        if (userA == null)
        {
            return 0f;
        }

        return GetDistLoxoMiles(userA.Coords, userB);
    }

    public static float GetDistOrthoMiles(Vector2 from, Vector2 to)
    {
        float diffLon = (to.x - from.x) * Mathf.Deg2Rad;
        float lat1 = from.y * Mathf.Deg2Rad;
        float lat2 = to.y * Mathf.Deg2Rad;
        // Spherical law of cosines in degrees, times 60 miles per degree; (0, 0) to (1, 0) gives
        // acos(cos 1°) = 1°, so 60 miles. If rounding pushes the cosine past 1, Acos yields NaN
        // and NaN is returned.
        float distance = 60f * Mathf.Acos(Mathf.Cos(lat1) * Mathf.Cos(lat2) * Mathf.Cos(diffLon) + Mathf.Sin(lat1) * Mathf.Sin(lat2)) * Mathf.Rad2Deg;
        if (!float.IsNaN(distance))
        {
            return distance;
        }
        return float.NaN;
    }

    public static float DiffAnglePi(float a, float b)
    {
        // Returns a - b wrapped into [-π, π]; a = 3 and b = -3 give 6, which is over π, so 6 - 2π
        // ≈ -0.283.
        if (Mathf.Abs(a - b) > Mathf.PI)
        {
            if (a > b)
            {
                return a - b - Mathf.PI * 2;
            }
            else
            { 
                return a - b + pi_mul_2;
            }
        }
        else
        {
            return a - b;
        }
    }

    public static float GetLoxoAngleFromOrthAngle(float orthoAngleDegrees, float latitude)
    {
        float orthoAngle = orthoAngleDegrees * Mathf.Deg2Rad;
        // Scales the east component of the angle by 1/cos(latitude), as on a Mercator chart. At
        // latitude 60, 45 becomes atan2(0.707/0.5, 0.707) = atan 2 ≈ 63.4. The result lies in
        // (-180, 180] and is not wrapped into [0, 360].
        float loxoAngle = Mathf.Atan2(Mathf.Sin(orthoAngle) / Mathf.Cos(latitude * Mathf.Deg2Rad), Mathf.Cos(orthoAngle)) / Mathf.Deg2Rad;
        return loxoAngle;
    }

    public static string TWAToString(float baseTwa)
    {
        // Ensure twa is in [-180, 180[
        float twa = baseTwa;
        // 200 becomes -160 and gets the BabordAbbrev text; 180 also becomes -180, and 0 counts as
        // tribord.
        while (twa >= 180)
        {
            twa -= 360;
        }
        while (twa < -180)
        {
            twa += 360;
        }

        bool shouldDisplayBabord = twa < 0;
        return VRStringUtils.FloatToString(twa, 0, 1) + "° " +
            (shouldDisplayBabord
            ? Game.Instance.Localizator.GetLoc("vro.app.general.BabordAbbrev")
            : Game.Instance.Localizator.GetLoc("vro.app.general.TribordAbbrev"));
    }

    public static Vector2 GetProperlyOffsetCoord(float lat, float lon, float prevLon)
    {
        // Moves lon by 360-degree steps until it is as close to prevLon as it can be. With lat 10,
        // lon 170 and prevLon -170, the relative 340 steps once to -20, giving (-190, 10). The
        // output is (longitude, latitude) although the arguments come in as (lat, lon).
        lon -= prevLon;
        float offset = lon < 0f ? 360f : -360f;
        while (Mathf.Abs(lon) > Mathf.Abs(lon + offset))
        {
            lon += offset;
        }

        return new Vector2(lon + prevLon, lat);
    }

    /// <summary>
    /// NaN values are left as they are. Latitude is shifted by 180 until it is in [-90, 90], so 100
    /// becomes -80. Longitude is shifted by 360 until it is in [-180, 180[, so 190 becomes -170.
    /// </summary>
    public static void ClampCoord(ref float lat, ref float lon)
    {
        // Lat
        if (!float.IsNaN(lat))
        {
            // Clamp lat in [-90, 90]
            while (lat > 90)
            {
                lat -= 180;
            }
            while (lat < -90)
            {
                lat += 180;
            }
        }

        // Lon
        if (!float.IsNaN(lon))
        {
            // Clamp lon in [-180, 180[ (no 180 here because 180 is equivalent to -180)
            while (lon >= 180)
            {
                lon -= 360;
            }
            while (lon < -180)
            {
                lon += 360;
            }
        }
    }
    public static void ClampLat(ref float lat)
    {
        // Lat
        if (!float.IsNaN(lat))
        {
            // Clamp lat in [-90, 90]
            while (lat > 90)
            {
                lat -= 180;
            }
            while (lat < -90)
            {
                lat += 180;
            }
        }
    }
    public static void ClampLon(ref int lon)
    {
        // Lon
        if (!float.IsNaN(lon))
        {
            // Clamp lon in [-180, 180[ (no 180 here because 180 is equivalent to -180)
            while (lon >= 180)
            {
                lon -= 360;
            }
            while (lon < -180)
            {
                lon += 360;
            }
        }
    }
    public static void ClampLat(ref int lat)
    {
        // Lat
        if (!float.IsNaN(lat))
        {
            // Clamp lat in [-90, 90]
            while (lat > 90)
            {
                lat -= 180;
            }
            while (lat < -90)
            {
                lat += 180;
            }
        }
    }

    public static void ClampLon(ref float lon)
    {
        // Lon
        if (!float.IsNaN(lon))
        {
            // Clamp lon in [-180, 180[ (no 180 here because 180 is equivalent to -180)
            while (lon >= 180)
            {
                lon -= 360;
            }
            while (lon < -180)
            {
                lon += 360;
            }
        }
    }

    /// <summary>
    /// Integer form of the same wrapping, applied to both values without a NaN check.
    /// </summary>
    public static void ClampCoord(ref int lat, ref int lon)
    {
        // Clamp lat in [-90, 90]
        while (lat > 90)
        {
            lat -= 180;
        }
        while (lat < -90)
        {
            lat += 180;
        }

        // Clamp lon in [-180, 180[ (no 180 here because 180 is equivalent to -180)
        while (lon >= 180)
        {
            lon -= 360;
        }
        while (lon < -180)
        {
            lon += 360;
        }
    }

    public static float MilesToRad(float dist)
    {
        // 60 miles per degree of arc, so 60 miles is 1 degree, about 0.01745 radians.
        return Mathf.Deg2Rad * (dist / 60f);
    }

    public static bool isJib(Constants.SailsId sailId)
    {
        // True for the six jib and staysail ids, plain and auto, and false for any other sail.
        bool isJib = false;
        switch (sailId)
        {
            case Constants.SailsId.Jib:
            case Constants.SailsId.Staysail:
            case Constants.SailsId.LightJib:
            case Constants.SailsId.AutoJib:
            case Constants.SailsId.AutoStaysail:
            case Constants.SailsId.AutoLightJib:
                isJib = true;
                break;
            default:
                isJib = false;
                break;
        }
        return isJib;
    }

    #endregion
    public static Vector2 LerpCoords(Vector2 coords1, Vector2 coords2, float t, bool shouldClamp = true)
    {
        // When one longitude is at or below -90 and the other at or above 90, the negative one
        // gets +360 so the interpolation crosses the antimeridian. 170 and -170 at t = 0.5 become
        // 170 and 190, interpolate to 180, and clamping turns that into -180.
        if (coords1.x <= -90 && coords2.x >= 90)
        {
            coords1.x += 360;
        }
        else if (coords2.x <= -90 && coords1.x >= 90)
        {
            coords2.x += 360;
        }

        Vector2 result = Vector2.Lerp(coords1, coords2, t);
        if (shouldClamp)
        {
            // ClampCoord takes (lat, lon), hence y before x.
            ClampCoord(ref result.y, ref result.x);
        }

        return result;
    }
}
