/*
 * Shows how many cards of the configured type the player holds, refreshing when enabled or when an
 * owner calls Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Show the current amount of cards type
/// </summary>
public class OptionStockDisplay : MonoBehaviour {

    [SerializeField]
    private BoatCardType m_type;
    [SerializeField]
    private Text m_stockLabel;

    private void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        CardsManager cardsManager = CardsManager.Instance;

        // Without a CardsManager the label is simply cleared.
        if (cardsManager == null)
        {
            m_stockLabel.text = null;
            return;
        }

        // The localized text takes the card count as argument 0.
        m_stockLabel.text = string.Format(Game.Instance.Localizator.GetLoc("vro.app.information.CardStock", "Cards stock : {0}"), cardsManager.GetAmoutOfCardForAction(m_type).ToString());
    }
}
