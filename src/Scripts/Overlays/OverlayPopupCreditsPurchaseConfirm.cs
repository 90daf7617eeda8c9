/*
 * Shows a congratulation message with the number of credits added, which is parsed as a double
 * from the setup data, and can count the shown number up to it. _Reset zeroes both amounts and
 * restarts the delay. While the popup is shown, Update then waits out m_animDelayS and moves the
 * shown amount toward the target each frame. The format text comes from localization, with an
 * English fallback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

//*****************************************************************************

public class OverlayPopupCreditsPurchaseConfirm : OverlayPopupBase
{
    //*************************************************************************

    private const string defaultFormatTextEN = "Congratulations\n{0} credits added!";

    //*************************************************************************

    [SerializeField]
    private Text m_mainLabel;
    [SerializeField]
    private float m_amountAnimSpeed = 10f;
    [SerializeField]
    private float m_animDelayS = 0.5f;
    [SerializeField]
    private bool m_shouldAnimateAmount = false;

    private string m_formatText = defaultFormatTextEN;

    private double m_targetAmount = 0;
    private double m_displayedAmount = 0;
    float m_remainingDelayTimeS = 0f;

    //*************************************************************************

    protected override IEnumerator _Setup(object data)
    {
        yield return base._Setup(data);

        if (data != null)
        {
            // Non-numeric data leaves the target at 0, because TryParse writes 0 on failure; null
            // data keeps the value left by _Reset.
            double.TryParse(data.ToString(), out m_targetAmount);
        }

        Game game = Game.Instance; 
        Localizator localizator = game != null ? game.Localizator : null;
        m_formatText = localizator != null ?
                       localizator.GetLoc("vro.app.store.BuyCreditOk", defaultFormatTextEN) :
                       defaultFormatTextEN;

        // Without animation the final amount shows at once; with animation the label starts from
        // the shown amount, normally 0 after _Reset.
        if (m_shouldAnimateAmount == false)
        {
            m_displayedAmount = m_targetAmount;
        }

        m_mainLabel.text = string.Format(m_formatText, m_displayedAmount);
    }

    //*************************************************************************

    void Update()
    {
        if (IsShown == false || m_shouldAnimateAmount == false)
            return;

        // Counts the delay down by frame time, and the frame that crosses zero starts animating at
        // once. For example, a 0.5 s delay at 60 fps lasts about 30 frames.
        if ( m_remainingDelayTimeS > 0f )
        {
            m_remainingDelayTimeS -= Time.deltaTime;

            if ( m_remainingDelayTimeS > 0f )
            {
                return;
            }
        }

        MathsUtils.AnimateAmount(ref m_displayedAmount, m_targetAmount, Time.deltaTime, m_amountAnimSpeed);
        // Unlike setup, which formats the raw double, each animated frame formats through
        // DoubleToString.
        m_mainLabel.text = string.Format(m_formatText, VRStringUtils.DoubleToString(m_displayedAmount));
    }

    //*************************************************************************

    protected override void _Reset()
    {
        base._Reset();

        m_targetAmount = 0;
        m_displayedAmount = 0;
        m_remainingDelayTimeS = m_animDelayS;
    }
    //*************************************************************************
}
