using System;
using UnityEngine;
using UnityEngine.UI;

// One card type on screen: its name, how many, and a tap to see its details
[RequireComponent(typeof(CanvasGroup))]
public class CardDisplayer : MonoBehaviour
{
    public BoatCardType cardType;       // the type shown (NONE: a random card)

    [SerializeField] private Text m_labelTitle;
    [SerializeField] private Text m_labelCount;
    [SerializeField] private ButtonScaleOnMouse m_btnInfo;

    private CanvasGroup m_canvasGroup;

    // Tap on the card
    public Action<BoatCardType> OnCardInfoRequested;

    public float Alpha
    {
        get { return _CanvasGroup.alpha; }
        set { _CanvasGroup.alpha = value; }
    }

    private CanvasGroup _CanvasGroup
    {
        get
        {
            if (m_canvasGroup == null)
            {
                m_canvasGroup = GetComponent<CanvasGroup>();
            }
            return m_canvasGroup;
        }
    }

    private void Awake()
    {
        if (m_btnInfo != null)
        {
            m_btnInfo.AddClickListener(_OnInfoClicked);
        }
    }

    public void SetAlpha(float alpha)
    {
        Alpha = alpha;
    }

    // Shows the cards of a deck: of the given type, or of this displayer's own type when NONE
    public void Initialize(DataCardDeck deck, BoatCardType type = BoatCardType.NONE)
    {
        if (type != BoatCardType.NONE)
        {
            cardType = type;
        }
        _Refresh(deck.Count(cardType));
    }

    // Shows a number of cards of a type
    public void Initialize(BoatCardType type, int count)
    {
        cardType = type;
        _Refresh(count);
    }

    private void _Refresh(int count)
    {
        Localizator loc = Game.Instance != null ? Game.Instance.Localizator : null;
        string typeName = cardType.ToString();

        if (m_labelTitle != null)
        {
            m_labelTitle.text = loc != null ? loc.GetLoc("vro.app.store.Card" + typeName, typeName) : typeName;
        }

        if (m_labelCount != null)
        {
            m_labelCount.text = "x" + count;
        }
    }

    private void _OnInfoClicked()
    {
        if (OnCardInfoRequested != null)
        {
            OnCardInfoRequested(cardType);
        }
    }
}
