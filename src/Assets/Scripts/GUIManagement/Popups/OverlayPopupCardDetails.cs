/*
 * Shows one card's details. After the base setup, it finds a CardDisplayer, searching inactive
 * children too when none is assigned. It then initializes the displayer from data given as a pair
 * of card type and deck; any other data leaves the displayer as it was.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class OverlayPopupCardDetails: OverlayPopupBase {

    [SerializeField]
    private CardDisplayer cardDisplayer;

    protected override IEnumerator _Setup(object data = null) {
        yield return base._Setup(data);

        cardDisplayer = cardDisplayer ?? GetComponentInChildren<CardDisplayer>(true);
        if (cardDisplayer != null) {
            if (data is KeyValuePair<BoatCardType, DataCardDeck>) {
                var typeDeckPair = (KeyValuePair<BoatCardType, DataCardDeck>)data;
                cardDisplayer.Initialize(typeDeckPair.Value, typeDeckPair.Key);
            }
        }

    }

}
