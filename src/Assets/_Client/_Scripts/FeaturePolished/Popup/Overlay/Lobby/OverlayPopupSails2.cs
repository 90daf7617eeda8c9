/*
 * Keeps the sail toggle's look in step with the popup. It is set to Phase1 while shown and Idle
 * once hidden, each time before the base show or hide runs.
 */
using UnityEngine;

public class OverlayPopupSails2 : OverlayPopupBase
{
    [SerializeField]
    private ToggleScaleWithIcon m_sailButton = null;

    public override void Show(System.Action callback, object data)
    {
        m_sailButton.SetPhase(TogglePhase.Phase1);
        base.Show(callback, data);
    }

    public override void Hide(bool shouldForce)
    {
        m_sailButton.SetPhase(TogglePhase.Idle);
        base.Hide(shouldForce);
    }
}
