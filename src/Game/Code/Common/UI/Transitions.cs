using UnityEngine;

/// <summary>
/// Easing curves: map a linear progress (0 to 1) to an eased one
/// </summary>
public static class Transitions
{
  public enum Type
  {
    linear,
    easeIn,
    easeOut,
    easeInOut,
    easeOutIn,
    easeInBack,
    easeInOutBack,
    easeInBounce,
    easeOutCubic
  }

  const float BackOvershoot = 1.70158f;

  public static float getTransition(Type type, float t)
  {
    t = Mathf.Clamp01(t);
    switch (type)
    {
      case Type.easeIn:
        return t * t;
      case Type.easeOut:
        return 1f - (1f - t) * (1f - t);
      case Type.easeInOut:
        return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
      case Type.easeOutIn:
        return t < 0.5f ? 0.5f * getTransition(Type.easeOut, 2f * t) : 0.5f + 0.5f * getTransition(Type.easeIn, 2f * t - 1f);
      case Type.easeInBack:
        return (BackOvershoot + 1f) * t * t * t - BackOvershoot * t * t;
      case Type.easeInOutBack:
      {
        float c = BackOvershoot * 1.525f;
        return t < 0.5f
          ? (4f * t * t * ((c + 1f) * 2f * t - c)) / 2f
          : ((2f * t - 2f) * (2f * t - 2f) * ((c + 1f) * (2f * t - 2f) + c) + 2f) / 2f;
      }
      case Type.easeInBounce:
        return 1f - _BounceOut(1f - t);
      case Type.easeOutCubic:
        return 1f - (1f - t) * (1f - t) * (1f - t);
      default:
        return t;
    }
  }

  private static float _BounceOut(float t)
  {
    const float n = 7.5625f;
    const float d = 2.75f;
    if (t < 1f / d) return n * t * t;
    if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
    if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
    t -= 2.625f / d;
    return n * t * t + 0.984375f;
  }
}
