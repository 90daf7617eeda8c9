using System;

/// <summary>
/// Fades the element out from its current alpha, then deactivates it
/// </summary>
public class FadeOutToDeactivate : FadeUI
{
  public bool IsDeactivating
  {
    get { return IsPlaying; }
  }

  /// <summary>
  /// Fade out and hide; onDeactivated is called once hidden
  /// </summary>
  public void Deactivate(Action onDeactivated = null)
  {
    if (!gameObject.activeInHierarchy)
    {
      if (onDeactivated != null) onDeactivated();
      return;
    }
    m_alphas = new UnityEngine.Vector2(CurrentAlpha, 0f);
    _Play(true, onDeactivated);
  }
}
