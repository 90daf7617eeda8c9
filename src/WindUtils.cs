using UnityEngine;

using System;

/// <summary>
/// SpeedKmh and AngleDegree are derived from U and V. AngleDegree is NaN when only the speed was
/// computed.
/// </summary>
public struct WindData
{
    public float SpeedKmh;
    public float AngleDegree;
    public float U;
    public float V;
    /// <summary>
    /// Wind
    /// </summary>
    /// <param name="speed">Speed in Km/h</param>
    /// <param name="angle">angle in degrees</param>
    /// <param name="u">? in m/h</param>
    /// <param name="v">? in m/h</param>
    public WindData(float speed, float angle, float u, float v)
    {
        SpeedKmh = speed;
        AngleDegree = angle;
        U = u;
        V = v;
    }

    public WindData(float u, float v)
    {
        SpeedKmh = 0f;
        AngleDegree = 0f;
        U = u;
        V = v;
    }

    public override string ToString()
    {
        // Divides by 1.852 to show knots.
        return "speed (nds) : " + SpeedKmh / 1.852f + ", angle : " + AngleDegree;
    }
};
public class WindUtils
{
    /// <summary>
    /// Interpolate wind speed and direction between 4 winsd
    /// Warning : 45* / 270* issues
    /// </summary>
    /// <param name="lon"> Requested position longitude</param>
    /// <param name="lat"> Requested position latitude</param>
    /// <param name="pt1"> First corner of the quad</param>
    /// <param name="pt2"> Second corner of the quad</param>
    /// <param name="windsNullable"> The 4 nullable winds data of the quad</param>
    /// <param name="minSpeedKmh"> Minimum wind speed</param>
    public static WindData? InterpolateWind(float lon, float lat, Vector2 pt1, Vector2 pt2, WindData?[] windsNullable, float minSpeedKmh = 0)
    {
        // Convert nullable into normal data as arrays can't be null
        WindData[] winds = new WindData[4];
        // Returns null if any corner is missing. The given speeds and angles are ignored; both are
        // rebuilt from each corner's U and V.
        for (int i = 0; i < 4; i++)
        {
            if (!windsNullable[i].HasValue)
            {
                return null;
            }
            else
            {
                winds[i] = windsNullable[i].Value;
            }
        }

        // Declare wind components of 4 points
        float[] uGlob = new float[4];
        float[] vGlob = new float[4];

        Vector2 posObj = new Vector2(lon, lat);

        for (int i = 0; i < 4; ++i)
        {
            var wind = winds[i];
            // wind is a copy taken before this overwrite, so uGlob and vGlob still read the given
            // components. The ×1000 scale is undone by the 0.001 at the end.
            winds[i] = MetersPerHourUV2SpeedAndDirection(wind.U, wind.V);
            uGlob[i] = wind.U * 1000f;
            vGlob[i] = wind.V * 1000f;
        }

        // Moves the quad corners to the same side of the antimeridian as lon. Example: with lon
        // -179.5, a corner at 179 becomes -181.
        if (lon >= 0f)
        {
            pt1.x = pt1.x < 0 ? pt1.x + 360f : pt1.x;
            pt2.x = pt2.x < 0 ? pt2.x + 360f : pt2.x;
        }
        else
        {
            pt1.x = pt1.x > 0 ? pt1.x - 360f : pt1.x;
            pt2.x = pt2.x > 0 ? pt2.x - 360f : pt2.x;
        }


        // BiLerp both axis separatedly
        float uGlobAvg = MathsUtils.BiLerp(pt1, pt2, uGlob[0], uGlob[1], uGlob[2], uGlob[3], posObj);
        float vGlobAvg = MathsUtils.BiLerp(pt1, pt2, vGlob[0], vGlob[1], vGlob[2], vGlob[3], posObj);

        // Compute final wind speed and angle
        WindData finalWind = MetersPerHourUV2SpeedAndDirection(uGlobAvg, vGlobAvg);

        // BiLerp the speed
        float speedKmh = 1000f * MathsUtils.BiLerp(pt1, pt2, winds[0].SpeedKmh, winds[1].SpeedKmh, winds[2].SpeedKmh, winds[3].SpeedKmh, posObj);

        // Find the corner ratio [0, 1]
        // Find the angle difference between each point of the square
        float[] pcts = new float[4];
        // _FactD turns each difference into |sin|: 0 for equal or opposite directions, 1 for
        // directions 90 degrees apart.
        pcts[0] = winds[0].AngleDegree - winds[1].AngleDegree;
        pcts[1] = winds[2].AngleDegree - winds[3].AngleDegree;
        pcts[2] = winds[0].AngleDegree - winds[2].AngleDegree;
        pcts[3] = winds[1].AngleDegree - winds[3].AngleDegree;


        // Compute the ratio of normalized wind speed vs corner average
        float uGlobSum = uGlob[0] + uGlob[1] + uGlob[2] + uGlob[3];
        float vGlobSum = vGlob[0] + vGlob[1] + vGlob[2] + vGlob[3];
        float avgGlobSpeed = MetersPerHourUV2SpeedAndDirection(uGlobSum / 4f, vGlobSum / 4f, true).SpeedKmh;
        float avgSpeedKmh = 1000f * (winds[0].SpeedKmh + winds[1].SpeedKmh + winds[2].SpeedKmh + winds[3].SpeedKmh) / 4f;
        // Length of the mean vector over the mean speed, at most 1. It drops as corner directions
        // disagree, and a calm quad keeps 1.
        float ratio = avgSpeedKmh > 0 ? avgGlobSpeed / avgSpeedKmh : 1f;

        // Precise wind speed with angle difference between neighbours points of the cornes of the quad (convenience matrix)
        float[,] neighboursRatios = new float[3, 3];
        // 3x3 grid over the quad. Corners are 1, edge midpoints hold the direction spread of that
        // edge, and the centre holds the overall ratio.
        neighboursRatios[0, 0] = 1;
        neighboursRatios[0, 1] = _FactD(pcts[2]);
        neighboursRatios[0, 2] = 1;
        neighboursRatios[1, 0] = _FactD(pcts[0]);
        neighboursRatios[1, 1] = ratio;
        neighboursRatios[1, 2] = _FactD(pcts[1]);
        neighboursRatios[2, 0] = 1;
        neighboursRatios[2, 1] = _FactD(pcts[3]);
        neighboursRatios[2, 2] = 1;
        // choice of 4 neighbour points (of 9) depends on our position in the quad
        float centerX = (pt1.x + pt2.x) / 2;
        float centerY = (pt1.y + pt2.y) / 2;
        // Picks the quarter of the quad that holds the point and blends its four grid values.
        int x0 = (lon < centerX) ? 0 : 1;
        int y0 = (lat > centerY) ? 0 : 1;
        int x1 = x0 + 1;
        int y1 = y0 + 1;
        float ratio2 = MathsUtils.BiLerp(
            new Vector2(x0 > 0 ? centerX : pt1.x, y0 > 0 ? centerY : pt1.y),
            new Vector2(x0 > 0 ? pt2.x : centerX, y0 > 0 ? pt2.y : centerY),
            neighboursRatios[y0, x0], neighboursRatios[y1, x0], neighboursRatios[y0, x1], neighboursRatios[y1, x1],
            posObj);
        // The exponent is 1 - ratio2^0.7. ratio2 = 1 keeps the blended corner speed, and ratio2 =
        // 0 gives the speed of the blended vector.
        float factor = speedKmh > 0 ? Mathf.Pow(finalWind.SpeedKmh / speedKmh, 1f - Mathf.Pow(ratio2, 0.7f)) : 1f;
        speedKmh *= factor;

        // Floors at minSpeedKmh after undoing the ×1000.
        finalWind.SpeedKmh = Mathf.Max(speedKmh * 0.001f, minSpeedKmh);
        return finalWind;
    }

    public static void DirAndSpeedToUV(float dirDegrees, float speedKmh, out float U, out float V)
    {
        // Adds 180 so (U, V) points where the wind goes: direction 0 gives U = 0, V = -speed.
        // MetersPerHourUV2SpeedAndDirection reverses this.
        float tetaRad = (dirDegrees + 180f) * Mathf.Deg2Rad;
        U = speedKmh * Mathf.Sin(tetaRad);
        V = speedKmh * Mathf.Cos(tetaRad);
    }

    public static WindData MetersPerHourUV2SpeedAndDirection(float u, float v, bool shouldComputeSpeedOnly = false)
    {
        // A zero vector gives speed 0 and angle 0. With shouldComputeSpeedOnly the angle stays
        // NaN.
        float speedKmh = u == 0 && v == 0 ? 0 : Mathf.Sqrt(u * u + v * v);
        float directionDegrees = float.NaN;
        if (!shouldComputeSpeedOnly)
        {
            directionDegrees = speedKmh == 0 ? 0 : (Mathf.Atan2(u, v) * 180f / Mathf.PI) - 180f;
            directionDegrees = MathsUtils.ClampAngle360(directionDegrees);
        }
        return new WindData(speedKmh, directionDegrees, u, v);
    }

    private static float _FactD(float deg)
    {
        return Mathf.Abs(Mathf.Sin(deg * Mathf.PI / 180f));
    }
}
