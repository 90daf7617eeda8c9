using System;
using UnityEngine;
using UnityEngine.UI;

// A card pack offer of the shop's cards tab: name, number of cards, price, buy button;
// the solo card offer shows the time until it changes, then asks for a refresh
[RequireComponent(typeof(TimeCounter))]
public class CardPackDisplayer : MonoBehaviour
{
    [SerializeField] private Text m_labelTitle;
    [SerializeField] private Text m_labelNbCards;
    [SerializeField] private Text m_labelPrice;
    [SerializeField] private Text m_labelTimer;
    [SerializeField] private ButtonScaleOnMouse m_btnBuy;

    private DataCardPack m_pack;
    private TimeCounter m_timeCounter;

    public Action<DataCardPack> OnCardPackWanted;   // buy button
    public Action OnCardPackRefresh;                // solo card offer ended

    private void Awake()
    {
        m_timeCounter = GetComponent<TimeCounter>();
        m_timeCounter.OnCounterEnd += _OnCounterEnd;

        if (m_btnBuy != null)
        {
            m_btnBuy.AddClickListener(_OnBuyClicked);
        }
    }

    // Shows the pack (hidden when empty), with the solo card's timer if any
    public void Initialize(DataCardPack pack, Timer soloCardTimer = null)
    {
        m_pack = pack;
        m_timeCounter.Stop();

        if (pack.nb <= 0)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        Localizator loc = Game.Instance != null ? Game.Instance.Localizator : null;
        string typeName = (pack.code == BoatCardType.NONE ? pack.soloCardType : pack.code).ToString();

        if (m_labelTitle != null)
        {
            m_labelTitle.text = loc != null ? loc.GetLoc("vro.app.store.Card" + typeName, typeName) : typeName;
        }

        if (m_labelNbCards != null)
        {
            m_labelNbCards.text = "x" + pack.nb;
        }

        if (m_labelPrice != null)
        {
            m_labelPrice.text = VRStringUtils.FormatInt(pack.credits);
        }

        if (m_labelTimer != null)
        {
            m_labelTimer.text = string.Empty;
        }

        if (soloCardTimer != null && !soloCardTimer.IsFinished)
        {
            soloCardTimer.targetText = m_labelTimer;
            m_timeCounter.Go(soloCardTimer);
        }
    }

    private void _OnBuyClicked()
    {
        if (OnCardPackWanted != null)
        {
            OnCardPackWanted(m_pack);
        }
    }

    private void _OnCounterEnd()
    {
        if (OnCardPackRefresh != null)
        {
            OnCardPackRefresh();
        }
    }
}
