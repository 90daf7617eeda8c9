using UnityEngine;

/// <summary>
/// Angle clamping, bilinear interpolation and animated counters
/// </summary>
public static class MathsUtils
{
    // Angle in [0, 360)
    public static float ClampAngle360(float angle)
    {
        angle %= 360f;
        return angle < 0f ? angle + 360f : angle;
    }

    // Angle in (-180, 180]
    public static float ClampAngle180(float angle)
    {
        angle = ClampAngle360(angle);
        return angle > 180f ? angle - 360f : angle;
    }

    /// <summary>
    /// Bilinear interpolation at pos in the quad whose opposite corners are pt1 and pt2;
    /// values at (pt1.x, pt1.y), (pt1.x, pt2.y), (pt2.x, pt1.y), (pt2.x, pt2.y)
    /// </summary>
    public static float BiLerp(Vector2 pt1, Vector2 pt2, float v11, float v12, float v21, float v22, Vector2 pos)
    {
        float tx = pt2.x != pt1.x ? (pos.x - pt1.x) / (pt2.x - pt1.x) : 0f;
        float ty = pt2.y != pt1.y ? (pos.y - pt1.y) / (pt2.y - pt1.y) : 0f;
        float at1 = v11 + (v21 - v11) * tx;
        float at2 = v12 + (v22 - v12) * tx;
        return at1 + (at2 - at1) * ty;
    }

    /// <summary>
    /// Moves a displayed amount towards its target, faster when far (speed per second); lands on it when within 0.01
    /// </summary>
    public static void AnimateAmount(ref double amount, double target, float deltaTime, float speed)
    {
        double difference = target - amount;
        if (System.Math.Abs(difference) <= 0.01)
        {
            amount = target;
            return;
        }
        amount += difference * Mathf.Clamp01(deltaTime * speed);
    }
}
