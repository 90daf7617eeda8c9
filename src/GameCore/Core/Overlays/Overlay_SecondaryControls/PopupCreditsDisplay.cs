/*
 * Shows a credit count that moves smoothly toward a target value. Update steps the current amount
 * toward the target with AnimateAmount, scaled by frame time and the speed field, and rewrites the
 * label only while the two differ.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupCreditsDisplay : MonoBehaviour
{
    [SerializeField]
    private Text m_creditsLabel = null;

    private double m_currentNumCredits = 0;
    private double m_targetNumCredits = 0;

    [SerializeField]
    private float m_creditsAnimSpeed = 5.0f;

    private void OnEnable()
    {
        m_creditsLabel.text = VRStringUtils.DoubleToString(m_currentNumCredits, 0, 0, false);
        Refresh();
    }

    private void OnDisable()
    {
    }

    private void Update()
    {
        if (m_currentNumCredits != m_targetNumCredits)
        {
            MathsUtils.AnimateAmount(ref m_currentNumCredits, m_targetNumCredits, Time.deltaTime, m_creditsAnimSpeed);
            m_creditsLabel.text = VRStringUtils.DoubleToString(m_currentNumCredits, 0, 0, false);
        }
    }

    public void Refresh(System.Action<int> callback = null)
    {
        Game game = Game.Instance;

        // With no game or FSM, or outside the in-game, lobby and viewer states, the callback
        // receives the target truncated to int, so 12.9 gives 12.
        if (game == null || game.FSM == null || (!(game.FSM.CurrState is StateInGame) && !(game.FSM.CurrState is StateInLobby) && !(game.FSM.CurrState is StateInViewer)))
        {
            if (callback != null)
                callback.Invoke((int)m_targetNumCredits);

            return;
        }
    }
}
