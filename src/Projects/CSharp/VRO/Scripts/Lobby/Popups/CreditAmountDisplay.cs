using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Label showing an amount of credits: permanent (player's) or race-only (free) credits.
/// Permanent displays follow Game.PermanentCredits.
/// </summary>
public class CreditAmountDisplay : MonoBehaviour
{
  static readonly List<CreditAmountDisplay> s_permanentDisplays = new List<CreditAmountDisplay>();

  [SerializeField] private Text m_label = null;
  [SerializeField] private float m_animationTimeS = 0.5f;

  private long m_amount;
  private Tween m_tween;

  public long Amount
  {
    get { return m_amount; }
    set
    {
      m_amount = value;
      m_tween = null;
      _Display(m_amount);
    }
  }

  /// <summary>
  /// Show an amount; isPermanent: follow the permanent credits; shouldAnimate counts up/down to it
  /// </summary>
  public void Setup(long amount, bool isPermanent, bool shouldAnimate = false)
  {
    s_permanentDisplays.Remove(this);
    if (isPermanent) s_permanentDisplays.Add(this);

    long from = m_amount;
    m_amount = amount;
    if (!shouldAnimate || m_animationTimeS <= 0f || from == amount)
    {
      m_tween = null;
      _Display(amount);
      return;
    }

    m_tween = new Tween(gameObject);
    m_tween.TweenFunctionFloat(value => _Display((long)Mathf.Round(value)), from, amount, Transitions.Type.easeOut, m_animationTimeS);
  }

  /// <summary>
  /// Update every permanent credits display
  /// </summary>
  public static void SetPermanent(int credits)
  {
    foreach (CreditAmountDisplay display in s_permanentDisplays.ToArray())
    {
      if (display != null) display.Setup(credits, true, display.isActiveAndEnabled);
    }
  }

  void Update()
  {
    if (m_tween != null && !m_tween.Update()) m_tween = null;
  }

  void OnDestroy()
  {
    s_permanentDisplays.Remove(this);
  }

  private void _Display(long amount)
  {
    if (m_label != null) m_label.text = amount.ToString("N0");
  }
}
