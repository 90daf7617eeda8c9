/*
 * Spends and grants boat action cards for the current race. PurchaseAction checks the local stock
 * against a cost taken from server settings, then asks the server through the GameSparks manager
 * to use the option. When the reply arrives, OnPurchaseActionResponse puts the server's deck in
 * place and reports success to the stored callback. The alreadyRunning flag allows one pending
 * purchase at a time; it is cleared when the affordability check fails and when the reply arrives.
 * AddCards merges a granted deck into the local one, and FormatCardCostText builds cost and stock
 * text from the same cost and stock helpers.
 */
using System;
using System.Collections.Generic;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.UI;

public class CardsManager : Singleton<CardsManager> {
	/// <summary>
	/// Callback of the pending purchase, kept in a field because the server reply comes later in
	/// OnPurchaseActionResponse, which invokes it.
	/// </summary>
	System.Action<bool> callback;

	/// <summary>
	/// True while a purchase request is in flight; any PurchaseAction made during that time is
	/// refused at once with false.
	/// </summary>
	bool alreadyRunning;

	[SerializeField]
	private bool freeAction;

	void Start () {
		alreadyRunning = false;
	}

	/// <summary>
	/// index is sent to the server and, for actions whose cost definition is "N", it is also the
	/// cost, so the default of -1 makes such an action cost 0 after clamping. Passing
	/// shouldCheckIfCanAfford as false skips the local stock check and the shop popup.
	/// </summary>
	public void PurchaseAction(Action<bool> _callback, BoatCardType action, int index = -1, bool shouldCheckIfCanAfford = true) {

		if (!alreadyRunning) {
			alreadyRunning = true;

			callback = _callback;

			var currentState = Game.Instance.FSM.CurrState;

			//Check if player can afford and show out of stock popup if cant
			if (!shouldCheckIfCanAfford || CheckIfCanAfford(action, index, true)) {
				int instanceId = currentState.RaceInfos.raceId;
				int legNum = currentState.RaceInfos.legNum;

				// Cost and stock are read inside the reply lambda, before OnPurchaseActionResponse
				// replaces the deck, so analytics gets the stock as it was before the card was
				// used.
				Game.Instance.GameSparksManager.PurchaseOption((response) => {

					OnPurchaseActionResponse(response, action, GetActionCost(action, index), GetAmoutOfCardForAction(action));

				}, instanceId, legNum, action.ToString(), index);
			} else {
				alreadyRunning = false;

				// The flag is cleared before the callback runs, so the callback may start another
				// purchase.
				callback(false);
			}
		}
		else {
			// Calls the argument rather than the field, so the callback of the purchase still
			// pending is not overwritten.
			_callback(false);
		}
	}

	/// <summary>
	/// Opens the credits shop popup with parameter 1 when the player lacks cards, unless
	/// canOpenShopIfNot is false.
	/// </summary>
	public bool CheckIfCanAfford(BoatCardType action, int index = 0, bool canOpenShopIfNot = true) {
		var result = CanAffordAction(action, index);

		if (!result && canOpenShopIfNot) {
			Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("CreditsShop", 1);
		}

		return result;
	}
    /// <summary>
    /// The cost comes from the server's cardsDef entry for the action. A number string is parsed,
    /// "N" means the cost equals index, and a missing table or entry costs 1; any other non-numeric
    /// entry makes int.Parse throw. Example: entry "N" with index 3 costs 3, and entry "2" costs 2
    /// for any index. Negative results are clamped to 0, and a race with unlimited cards makes
    /// every action free.
    /// </summary>
    public int GetActionCost ( BoatCardType action, int index = 0 ) {
        if ( Game.Instance.FSM.CurrState is StateInGame stateInGame && stateInGame.hasUnlimitedCards ) {
            return 0;
        }

        string defLine = "1";
        if ( Game.ServerSettings.cardsDef != null && Game.ServerSettings.cardsDef.ContainsKey ( action ) ) {
            defLine = Game.ServerSettings.cardsDef[action];
        }

        int cost = 1;

        if ( defLine == "N" ) {
            cost = index;
        }
        else {
            cost = int.Parse ( defLine );
        }

        return Mathf.Max ( 0, cost );
    }
    /// <summary>
    /// Walks from game to FSM, in-game state, boat state and deck. It returns 0 at the first
    /// missing link or when the deck has no entry for the action, and it reports negative counts as
    /// 0.
    /// </summary>
    public int GetAmoutOfCardForAction(BoatCardType action) {

		Game gameInstance = Game.Instance;
		if (gameInstance == null) {
			return 0;
		}

		FSM fSM = gameInstance.FSM;
		if (fSM == null) {
			return 0;
		}

		StateInGame stateInGame = fSM.CurrState as StateInGame;
		if (stateInGame == null) {
			return 0;
		}

		ResponseGetBoatState boatState = stateInGame.EnterRaceData.CurrentBoatState;
		if (boatState == null) {
			return 0;
		}

		DataBoatState currentBoatState = boatState.boatState;
		if (currentBoatState == null) {
			return 0;
		}

		Dictionary<BoatCardType, int> cardDeck = currentBoatState.cardDeck.cards;
		if (cardDeck == null || !cardDeck.ContainsKey(action)) {
			return 0;
		}

		return Mathf.Max(0, cardDeck[action]);
	}

	/// <summary>
	/// Example: holding 2 cards against a cost of 3 gives false. With unlimited cards the cost is
	/// 0, so the result is always true.
	/// </summary>
	public bool CanAffordAction(BoatCardType action, int index = 0) {

		return GetAmoutOfCardForAction(action) >= GetActionCost(action, index);
	}

	/// <summary>
	/// nbUsed and nbBeforeUse are only passed on to analytics. On a null or error response the
	/// local deck is left untouched and the callback gets false.
	/// </summary>
	public void OnPurchaseActionResponse(ResponsePurchaseOption response, BoatCardType typePurchased, int nbUsed, int nbBeforeUse) {
		bool success = true;
		
		if (response == null || response.HasRCError || response.HasGSErrors) {
			Debug.LogError ("Error while trying to get OnPurchaseActionResponse");
			success = false;
		} else {
			StateInGame stateInGame = Game.Instance.FSM.CurrState as StateInGame;
			// The server deck replaces the local one only when the response marks it as set and
			// cards are limited, so unlimited races keep their local deck.
			if (stateInGame != null && response.deck.isSet && !stateInGame.hasUnlimitedCards) {
				((StateInGame)Game.Instance.FSM.CurrState).EnterRaceData.CurrentBoatState.boatState.cardDeck = response.deck;
			}

            Game.Instance.AnalyticsManager.UseCard ( typePurchased, nbUsed, nbBeforeUse );
			if (SoundsManager.Instance != null) {
				SoundsManager.Instance.TryPlaySound(SoundAction.friendlyConfirmButton);
			}
		}

		// Cleared before the callback, so the callback can start a new purchase.
		alreadyRunning = false;

		callback(success);
	}

	/// <summary>
	/// Adds the counts in deltaDeck to the current boat's deck. Negative deltas are clamped to 0,
	/// so counts can only rise or stay the same. Example: local {A:2} and delta {A:3, B:-1} give
	/// {A:5, B:0}. Nothing happens outside a race, with unlimited cards, or with an empty or unset
	/// delta.
	/// </summary>
	public void AddCards(DataCardDeck deltaDeck) {
		if (!deltaDeck.isSet || deltaDeck.cards == null || deltaDeck.cards.Count == 0) {
			return;
		}

		StateInGame stateInGame = Game.Instance.FSM.CurrState as StateInGame;
		ResponseGetBoatState boatState;
		DataBoatState currentBoatState;

		if (stateInGame == null || stateInGame.hasUnlimitedCards || (boatState = stateInGame.EnterRaceData.CurrentBoatState) == null || (currentBoatState = boatState.boatState) == null) {
			return;
		}

		DataCardDeck myCardDeck = currentBoatState.cardDeck;
		if (myCardDeck.cards == null) {
			myCardDeck.cards = new Dictionary<BoatCardType, int>();
		}
		foreach (KeyValuePair<BoatCardType, int> pair in deltaDeck.cards) {
			int amountToAdd = Mathf.Max(0, pair.Value);

			if (myCardDeck.cards.ContainsKey(pair.Key)) {
				myCardDeck.cards[pair.Key] += amountToAdd;
			} else {
				myCardDeck.cards[pair.Key] = amountToAdd;
			}
		}
		((StateInGame)Game.Instance.FSM.CurrState).EnterRaceData.CurrentBoatState.boatState.cardDeck = myCardDeck;

		// Every OptionStockDisplay in the scene is refreshed so the counts on screen match the new
		// deck.
		OptionStockDisplay[] displays = FindObjectsOfType<OptionStockDisplay>();
		for (int i = 0, count = displays != null ? displays.Length : 0; i < count; i++) {
			var display = displays[i];
			if (display != null) {
				display.Refresh();
			}
		}

		//Force reopening the pop-up to update the card stock
		var popup = Singleton<LobbyPopupManager>.Instance.FindPopupByTag("CreditsShop") as OverlayPopupCreditsShop;
		if (popup != null) {
			popup.TryReopenCardTab();
		}
	}

	/// <summary>
	/// All three UI references are required; if any is missing, it logs an error and changes
	/// nothing. Example: a cost of 3 with 1 card held sets "Cost : 3 / " and "1", shows the stock
	/// group and turns the red circle on. A free action shows the free label and hides the stock
	/// group.
	/// </summary>
	public void FormatCardCostText(Text cardCost, Text cardPossessed, GameObject redCirclePicto, BoatCardType action, int index = 0) {
		//Format text for cost :
		if (cardCost == null || cardPossessed == null || redCirclePicto == null) {
			Debug.LogError("Error : lacking reference to gameObject");
			return;
		}

		int cost = GetActionCost(action, index);
		int nbPossessed = GetAmoutOfCardForAction(action);

		if (cost == 0) {
			cardCost.text = Game.Instance.Localizator.GetLoc("vro.app.information.CardCost", "Cost : ") + Game.Instance.Localizator.GetLoc("vro.app.store.free", string.Empty);
		}
		else {
            cardCost.text = Game.Instance.Localizator.GetLoc("vro.app.information.CardCost", "Cost : ") + cost.ToString () + " / ";
        }

		//Handle player card stock count and associated red circle picto visibility
		if (cost == 0) {
			redCirclePicto.transform.parent.gameObject.SetActive(false);
			cardPossessed.text = string.Empty;
		} else {
			redCirclePicto.transform.parent.gameObject.SetActive(true);
			cardPossessed.text = nbPossessed.ToString();
		}

		cardPossessed.horizontalOverflow = HorizontalWrapMode.Overflow;
		// The red circle marks an action the player cannot afford. The stock text is centred while
		// the circle shows and right-aligned otherwise.
		redCirclePicto.SetActive(!CanAffordAction(action, index));

		if (redCirclePicto.activeSelf) {
			cardPossessed.alignment = TextAnchor.MiddleCenter;
		} else {
			cardPossessed.alignment = TextAnchor.MiddleRight;
		}
	}
}
