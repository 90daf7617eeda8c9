/*
 * Lists free cards. Each CardDisplayer under displayersRoot, or under this object when
 * displayersRoot is unset, is hidden during setup and shown again only if the given deck holds
 * that card type. Asking for info on a shown card opens the card details popup with the type and
 * deck. Closing this popup opens a generic warning popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverlayPopupFreeCards : OverlayPopupBase {

    [Header("Player's cards"), SerializeField]
    private RectTransform displayersRoot;

    private CardDisplayer[] cardDiplayers;

    private DataCardDeck freeDeck;

    private void Awake() {
        // Collected once, inactive displayers included, because setup switches their visibility.
        cardDiplayers = (displayersRoot != null ? displayersRoot : transform).GetComponentsInChildren<CardDisplayer>(true);
    }

    protected override IEnumerator _Setup( object data = null ) {
		// Hiding every displayer and clearing its callback first stops displayers from an earlier
		// setup staying visible or calling back with an old deck.
		foreach ( var cardDisplayer in cardDiplayers ) {
			cardDisplayer.gameObject.SetActive(false);
			cardDisplayer.OnCardInfoRequested = null;
        }
        
        if ( data is DataCardDeck) {
            freeDeck = (DataCardDeck)data;
        }
        else {
            yield return null;
        }

        foreach ( var cardDisplayer in cardDiplayers ) {
            // Example: a deck with 2 cards of one type and 0 of another shows only the first
            // type's displayer.
            if ( freeDeck.Count( cardDisplayer.cardType ) > 0 ) {
                cardDisplayer.gameObject.SetActive( true );
                cardDisplayer.OnCardInfoRequested = (cardType) => OnCardInfoRequested(cardType, freeDeck);
                cardDisplayer.Initialize(freeDeck, BoatCardType.NONE );
            }
        }
        
	}
	
	protected void OnCardInfoRequested ( BoatCardType cardType, DataCardDeck raceCards ) {
        Singleton<LobbyPopupManager> .Instance.TryOpenPopupByTag ( "PopupCardDetails", new KeyValuePair<BoatCardType, DataCardDeck> (cardType, raceCards));
	}

    public override void Close() {
        base.Close();

        // Each close opens the warning popup after the base close.
        Singleton<LobbyPopupManager>.Instance.TryOpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.Custom, "vro.app.general.Warning", string.Empty, "vro.app.information.warningGamePrecision"));
    }
}
