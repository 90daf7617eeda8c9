/*
 * Shows the cards of an earned deck as a grid that flies into place. Setup takes a DataCardDeck
 * and hides every child CardDisplayer. It then picks a card scale that lets the grid fit inside
 * m_positionsBounds. It places one displayer per card at a random offset and gives each card four
 * tweens that pull it back to its grid slot. The _ShowCards coroutine steps those tweens every
 * frame and keeps the validation button disabled until they have all finished; Close stops that
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Services.GameSparks;

public class OverlayPopupEarnedRegPack : OverlayPopupBase
{
  [SerializeField]
  private ButtonScaleOnMouse validationButton;

  [SerializeField]
  private float startAnimationDelay = 0.5f;

  [SerializeField]
  private float m_animationPerCardTimeS = 0.5f;

  [SerializeField]
  private float m_cardAppearScale = 2f;

  [SerializeField]
  private Rect m_positionsBounds;

  [SerializeField]
  private Vector2 m_margins = new Vector2(20f, 20f);

  [SerializeField]
  private float m_maxCardScale = 1.7f;

  [SerializeField]
  private Vector2 m_cardAppearDistMinMax;

  /// <summary>
  /// Collected once in Awake, inactive children included. Setup needs at least as many displayers
  /// as the deck has cards, because card i uses entry i.
  /// </summary>
  private CardDisplayer[] cardDisplayers = null;
  /// <summary>
  /// These four arrays hold one tween per card, indexed like cardDisplayers. _ShowCards steps them
  /// by hand for the first m_numCards entries.
  /// </summary>
  private Tween[] m_tweensPosition = null;
  private Tween[] m_tweensRotation = null;
  private Tween[] m_tweensAlpha = null;
  private Tween[] m_tweensScale = null;
  private int m_numCards = 0;

  private DataCardDeck currentEarnedCards;

  #region UNITY

  private void Awake()
  {
    cardDisplayers = GetComponentsInChildren<CardDisplayer>(true);

    if(validationButton != null)
    {
      validationButton.AddClickListener(OnValidation);
    }
  }

  #endregion UNITY

  #region GUI EVENTS

  private void OnValidation()
  {
    Close();
  }

  public override void Close()
  {
    // StopCoroutine with a name string only stops a coroutine that was started by that name, which
    // is how setup starts _ShowCards.
    StopCoroutine("_ShowCards");
    base.Close();
  }

  #endregion GUI EVENTS

  #region BASE

  protected override IEnumerator _Setup(object data = null)
  {
    yield return base._Setup(data);

    foreach (CardDisplayer cardDisplayer in cardDisplayers)
    {
      // Every displayer is reset before layout, so displayers beyond this deck's card count stay
      // hidden.
      cardDisplayer.Alpha = 0f;
      cardDisplayer.gameObject.SetActive(false);
      cardDisplayer.gameObject.transform.localScale = Vector3.one;
    }

    // Any data that is not a DataCardDeck becomes null here, which logs an error and closes the
    // popup.
    var cards = data as DataCardDeck?;
    if(!cards.HasValue)
    {
      Debug.LogError("No proper DataCardDeck passed".ColorTo("ff4000ff"), this);
      Close();
      yield break;
    }
    currentEarnedCards = cards.Value;
    int cardSum = currentEarnedCards.Sum;
    if(cardSum <= 0)
    {
      Debug.LogError("No proper currentEarnedCards found".ColorTo("ff4000ff"), this);
      Close();
      yield break;
    }

    // The count of this list is the number of cards laid out, one displayer each.
    List<BoatCardType> splittedCards = currentEarnedCards.Splitted;

    Vector2 baseCardSize = cardDisplayers[0].GetComponent<RectTransform>().sizeDelta;
    Vector2 cardSize = baseCardSize;
    float currentCardScale = 1;
    float prevCardScale = 1;

    int numCards = splittedCards.Count;

    float boundsWidth = m_positionsBounds.width;
    float boundsHeight = m_positionsBounds.height;

    // These are the card counts that fit at scale 1, with each card taking its size plus margins.
    // Example: bounds 600x400, card 100x150 and margins 20x20 give 5 per row, 2 per column and 10
    // slots.
    int maxNumCardsPerRow = Mathf.FloorToInt(boundsWidth / (cardSize.x + m_margins.x));
    int maxNumCardsPerCol = Mathf.FloorToInt(boundsHeight / (cardSize.y + m_margins.y));
    int maxNumCards = maxNumCardsPerRow * maxNumCardsPerCol;
    // Grow the scale in 0.1 steps until the slots no longer exceed the card count, then step back
    // one. Continuing the example with 4 cards: scale 1.2 gives 4x2 = 8 slots and 1.3 gives 4x1 =
    // 4, so the loop stops and the scale returns to 1.2.
    if(numCards < maxNumCards)
    {
      while (numCards < maxNumCards)
      {
        prevCardScale = currentCardScale;
        currentCardScale += 0.1f;
        cardSize = baseCardSize * currentCardScale;
        maxNumCardsPerRow = Mathf.FloorToInt(boundsWidth / (cardSize.x + m_margins.x));
        maxNumCardsPerCol = Mathf.FloorToInt(boundsHeight / (cardSize.y + m_margins.y));
        maxNumCards = maxNumCardsPerRow * maxNumCardsPerCol;
      }
      currentCardScale = prevCardScale;
      cardSize = baseCardSize * currentCardScale;
      maxNumCardsPerRow = Mathf.FloorToInt(boundsWidth / (cardSize.x + m_margins.x));
      maxNumCardsPerCol = Mathf.FloorToInt(boundsHeight / (cardSize.y + m_margins.y));
      maxNumCards = maxNumCardsPerRow * maxNumCardsPerCol;
    }
    else if(numCards > maxNumCards)
    {
      // Shrink in 0.1 steps; the scale kept is the first at which every card has a slot.
      while (numCards > maxNumCards)
      {
        prevCardScale = currentCardScale;
        currentCardScale -= 0.1f;
        cardSize = baseCardSize * currentCardScale;
        maxNumCardsPerRow = Mathf.FloorToInt(boundsWidth / (cardSize.x + m_margins.x));
        maxNumCardsPerCol = Mathf.FloorToInt(boundsHeight / (cardSize.y + m_margins.y));
        maxNumCards = maxNumCardsPerRow * maxNumCardsPerCol;
      }
    }
    // Cap the scale at m_maxCardScale and redo the per-row count at the capped size, because the
    // row layout below depends on it.
    if(currentCardScale > m_maxCardScale)
    {
      currentCardScale = m_maxCardScale;
      cardSize = baseCardSize * currentCardScale;
      maxNumCardsPerRow = Mathf.FloorToInt(boundsWidth / (cardSize.x + m_margins.x));
      maxNumCardsPerCol = Mathf.FloorToInt(boundsHeight / (cardSize.y + m_margins.y));
    }
    // From here on, cardSize is the distance between card centres, margins included.
    cardSize.x += m_margins.x;
    cardSize.y += m_margins.y;

    Debug.LogFormat("Scale set to {0}".ColorTo("7a92ffff"), currentCardScale.ToString().ColorTo("ffce00ff"));

    m_numCards = numCards;
    m_tweensPosition = new Tween[numCards];
    m_tweensRotation = new Tween[numCards];
    m_tweensAlpha = new Tween[numCards];
    m_tweensScale = new Tween[numCards];

    // Two rows are split evenly rather than filling the first: 5 cards at 4 per row become 3 and 2
    // instead of 4 and 1. Other counts fill full rows and leave the remainder in the last row.
    int numRows = Mathf.CeilToInt((float)numCards / maxNumCardsPerRow);
    int numColsInRow = maxNumCardsPerRow;
    int numColsInLastRow = numCards - (maxNumCardsPerRow * (numRows - 1));
    if(numRows == 2)
    {
      numColsInRow = Mathf.CeilToInt(numCards / 2f);
      numColsInLastRow = numCards - numColsInRow;
    }
    float rowWidth = numColsInRow * cardSize.x;
    float lastRowWidth = numColsInLastRow * cardSize.x;
    float totalHalfHeight = numRows * cardSize.y * 0.5f;

    // Rotation starts a quarter of the way into the card's time and runs for the rest, so it ends
    // together with the position tween.
    float rotAnimTimeS = m_animationPerCardTimeS * 0.75f;
    float rotStartAnimTimeS = m_animationPerCardTimeS - rotAnimTimeS;

    float alphaAnimTimeS = m_animationPerCardTimeS * 0.6f;

    int cardNum = 0;
    for(int row = 0; row < numRows; row++)
    {
      // Each row is centred on x = 0, with the last row using its own width.
      float halfWidth = row == (numRows - 1) ? lastRowWidth  * 0.5f : rowWidth  * 0.5f;

      int numCols = row == (numRows - 1) ? numColsInLastRow : numColsInRow;
      for (int col = 0; col < numCols; col++)
      {
        var cardDisp = cardDisplayers[cardNum];
        var cardDispGo = cardDisp.gameObject;
        cardDispGo.SetActive(true);

        // Slot centres have their origin at the grid centre, with row 0 at the top. Example: three
        // cards 140 apart give halfWidth 210 and x values of -140, 0 and 140.
        float x = (col + 0.5f) * cardSize.x - halfWidth;
        float y = (numRows - row - 1 + 0.5f) * cardSize.y - totalHalfHeight;

        // Each card starts pushed out from its slot along a random angle, by a random distance
        // within m_cardAppearDistMinMax, and turned by that same angle; the tweens bring it back.
        float angleDeg = UnityEngine.Random.Range(0.0f, 360.0f);
        float angleRad = angleDeg * Mathf.Deg2Rad;
        float dist = UnityEngine.Random.Range(m_cardAppearDistMinMax.x, m_cardAppearDistMinMax.y);
        var cardDispRectTransform = cardDispGo.GetComponent<RectTransform>();
        cardDispRectTransform.anchoredPosition = new Vector2(x + Mathf.Cos(angleRad) * dist, y + Mathf.Sin(angleRad) * dist);
        cardDispRectTransform.localEulerAngles = new Vector3(0, 0, angleDeg);

        m_tweensPosition[cardNum] = new Tween(cardDispGo);
        // Every tween of card n waits startAnimationDelay plus n times 0.1 s, so the cards arrive
        // one after another.
        m_tweensPosition[cardNum].TweenPos(new Vector3(x, y), Transitions.Type.easeOutCubic, m_animationPerCardTimeS, startAnimationDelay + cardNum * 0.1f, true);

        m_tweensRotation[cardNum] = new Tween(cardDispGo);
        m_tweensRotation[cardNum].TweenRotation(Vector3.zero, Transitions.Type.easeOutCubic, rotAnimTimeS, startAnimationDelay  + cardNum * 0.1f + rotStartAnimTimeS, true);

        m_tweensAlpha[cardNum] = new Tween(cardDispGo);
        m_tweensAlpha[cardNum].TweenFunctionFloat(cardDisp.SetAlpha, 0f, 1f, Transitions.Type.easeOut, alphaAnimTimeS, startAnimationDelay  + cardNum * 0.1f);

        m_tweensScale[cardNum] = new Tween(cardDispGo);
        // The card shrinks from m_cardAppearScale times the fitted scale down to the fitted scale
        // over 40% of its time.
        m_tweensScale[cardNum].TweenScale(new Vector3(m_cardAppearScale * currentCardScale, m_cardAppearScale * currentCardScale, 1f), Vector3.one * currentCardScale, Transitions.Type.easeInOut, m_animationPerCardTimeS * 0.4f, startAnimationDelay  + cardNum * 0.1f, true);

        cardDisp.Initialize(splittedCards[cardNum], 1);
        // The handler reads currentEarnedCards when it is invoked, not when it is assigned.
        cardDisp.OnCardInfoRequested = (BoatCardType cardType) => { _OnCardInfoRequested(cardType, currentEarnedCards); };

        cardNum++;
      }
    }
    // Stopping before starting means a repeated setup does not leave two copies stepping the same
    // tweens.
    StopCoroutine("_ShowCards");
    StartCoroutine("_ShowCards");
  }

  #endregion BASE

  private IEnumerator _ShowCards()
  {
	if(validationButton != null)
	{
	  validationButton.IsEnabled = false;
	}

    bool isAnimFinished = false;
    // A true result from Update is treated as still running. The loop ends on the first frame on
    // which all four tweens of every card report done.
    while(!isAnimFinished)
    {
      isAnimFinished = true;
      for(int i = 0; i < m_numCards; ++i)
      {
        if (m_tweensPosition[i].Update())
        {
          isAnimFinished = false;
        }
        if (m_tweensRotation[i].Update())
        {
          isAnimFinished = false;
        }
        if (m_tweensAlpha[i].Update())
        {
          isAnimFinished = false;
        }
        if (m_tweensScale[i].Update())
        {
          isAnimFinished = false;
        }
      }
      yield return new WaitForEndOfFrame();
    }

	// The button is re-enabled only after the whole animation, so it cannot close the popup while
	// cards are still moving.
	if(validationButton != null)
	{
	  validationButton.IsEnabled = true;
	}
  }

  private void _OnCardInfoRequested(BoatCardType cardType, DataCardDeck raceCards)
  {
    try
    {
      // Opens the details popup with the tapped card type and the whole earned deck. A failure to
      // open is only logged as a warning.
      Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupCardDetails", new KeyValuePair<BoatCardType, DataCardDeck>(cardType, raceCards));
    }
    catch(System.Exception e)
    {
      Debug.LogWarningFormat("Can't find card details popup : {0}".ColorTo("ffce00ff"), e.Message);
    }
  }
}
