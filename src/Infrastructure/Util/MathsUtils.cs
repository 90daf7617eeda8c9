using UnityEngine;

/// <summary>
/// Angle and interpolation helpers
/// </summary>
public static class MathsUtils
{
  /// <summary>
  /// Angle in [0, 360[
  /// </summary>
  public static float ClampAngle360(float angleDegrees)
  {
    float angle = angleDegrees % 360f;
    return angle < 0f ? angle + 360f : angle;
  }

  /// <summary>
  /// Angle in ]-180, 180]
  /// </summary>
  public static float ClampAngle180(float angleDegrees)
  {
    float angle = ClampAngle360(angleDegrees);
    return angle > 180f ? angle - 360f : angle;
  }

  /// <summary>
  /// Move a displayed amount toward its target (faster when far), reaching it exactly at the end
  /// </summary>
  public static void AnimateAmount(ref double amount, double target, float deltaTime, float speed)
  {
    double step = (target - amount) * Mathf.Clamp01(speed * deltaTime);
    amount += step;
    if (System.Math.Abs(target - amount) < 0.5d) amount = target;
  }

  /// <summary>
  /// Bilinear interpolation in the rectangle from corner pt1 to corner pt2 of the values at
  /// (pt1.x, pt1.y), (pt1.x, pt2.y), (pt2.x, pt1.y) and (pt2.x, pt2.y)
  /// </summary>
  public static float BiLerp(Vector2 pt1, Vector2 pt2, float value11, float value12, float value21, float value22, Vector2 position)
  {
    float tx = pt2.x != pt1.x ? (position.x - pt1.x) / (pt2.x - pt1.x) : 0f;
    float ty = pt2.y != pt1.y ? (position.y - pt1.y) / (pt2.y - pt1.y) : 0f;

    float atY1 = value11 + (value21 - value11) * tx;
    float atY2 = value12 + (value22 - value12) * tx;
    return atY1 + (atY2 - atY1) * ty;
  }
}
