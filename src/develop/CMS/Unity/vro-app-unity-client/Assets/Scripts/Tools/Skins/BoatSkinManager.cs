/*
 * Lists the boat skins for the current race as tiles, previews the chosen one on the scene boat
 * and buys it. Init loads the skins once through the GameSparks manager, and OnRaceSkinsLoaded
 * builds the tiles and calls RefreshDisplay, which picks a tile through SelectSkin. BuyCurrentSkin
 * sends the purchase with a blocker shown, and OnOptionBought writes the result into the boat
 * state passed to Init. Each step reads race data from the state machine's current state cast to
 * StateInViewer.
 */
using UnityEngine;

using System.Collections.Generic;
using UnityEngine.UI;


public class BoatSkinManager : MonoBehaviour
{
	OverlayPopupPrepRace popup;
	Services.GameSparks.ResponseGetBoatState boatState;
	bool ForceRefreshSkins = false;

	[SerializeField]
	GameObject skinTileTemplate;
	[SerializeField]
	Text skinName;
	[SerializeField]
	GameObject buyContainer;
	[SerializeField]
	GameObject boughtContainer;
	[SerializeField]
	Text costLabel;
	[SerializeField]
	Text discountLabel;

	/// <summary>
	/// Holds one tile per skin in the response, in response order, so index 0 is the fallback
	/// choice in RefreshDisplay.
	/// </summary>
	List<SkinTileSelector> skins;
	SkinTileSelector currentSkinSelected;
	int discount;
	BoatSkin skinBought;

	public void Init(OverlayPopupPrepRace _popup, Services.GameSparks.ResponseGetBoatState _boatState)
	{
		// A null popup means no skins have loaded yet, so later calls only refresh the tiles
		// already built.
		if (popup == null)
		{
			popup = _popup;
			boatState = _boatState;
			currentSkinSelected = null;

			// hide UI
			skinTileTemplate.SetActive(false);
			buyContainer.SetActive(false);
			boughtContainer.SetActive(false);

			// clear texts
			skinName.text = string.Empty;
			discountLabel.text = string.Empty;

			StateInViewer state = Game.Instance.FSM.CurrState as StateInViewer;

			Game.Instance.GameSparksManager.GetGameSkins(new System.Action<Services.GameSparks.ResponseGetGameSkins>(OnRaceSkinsLoaded), state.EnterRaceData.RaceId, state.EnterRaceData.LegNum, new System.Action<Services.GameSparks.ResponseGetGameSkins>(OnRaceSkinsLoaded), new System.Action<Services.GameSparks.ResponseGetGameSkins>(OnRaceSkinsLoaded), ForceRefreshSkins);
		}

		else
		{
			RefreshDisplay();
		}
	}

	public void ResetSkin()
	{
		Transform boatTransform = Helper.SceneIndex.boat;
		StateInViewer stateInViewer = Game.Instance.FSM.CurrState as StateInViewer;

		BoatSkin skin = new BoatSkin();
		skin.FromDefault(stateInViewer.EnterRaceData.CurrentBoatState.boatState.boat.skin_id);
		boatTransform.GetComponentInChildren<TextureContainer>().ApplyTexture(skin.TextureHD, false, null);

		if (currentSkinSelected != null)
			currentSkinSelected.selector.SetActive(false);

		// Starting at -1 with a pre-increment visits indices 0 to Count-1, so with 3 skins it
		// checks 0, 1 and 2.
		for (int i = -1; ++i < skins.Count; )
		{
			if (skins[i].skin._id == stateInViewer.EnterRaceData.CurrentBoatState.boatState.boat.skin_id)
			{
				// we can't call SelectSkin because blocks the seelection of the new skin
				currentSkinSelected = skins[i];
			}
		}
	}

	void OnRaceSkinsLoaded(Services.GameSparks.ResponseGetGameSkins response)
	{
		ForceRefreshSkins = false;

		if (response != null && response.IsValid)
		{
			skins = new List<SkinTileSelector>();

			discount = response.discount;

			for (int i = -1; ++i < response.skins.Count; )
			{
				skins.Add((Instantiate<GameObject>(skinTileTemplate, skinTileTemplate.transform.parent).GetComponent<SkinTileSelector>()));
				skins[i].gameObject.SetActive(true);  // we need to set it active immediatly in case we need to acces any field in its startup
				skins[i].Init(response.skins[i], this);
			}

			RefreshDisplay();
		}
		else
		{
			// Clearing popup makes the next Init try the load again instead of refreshing tiles
			// that were never built.
			popup = null;
		}
	}

	void RefreshDisplay()
	{
		// If there is a discount active
		DisplayDiscountLabel();

		StateInViewer stateInViewer = Game.Instance.FSM.CurrState as StateInViewer;

		// Select skin by default if the player has not bought a new skin 
		if (currentSkinSelected == null)
		{
			// If several skins share the boat's id, each match is selected in turn and the last
			// one stays selected.
			for (int i = -1; ++i < skins.Count; )
			{
				if (skins[i].skin._id == stateInViewer.EnterRaceData.CurrentBoatState.boatState.boat.skin_id)
				{
					SelectSkin(skins[i]);
				}
			}

			// If it doesn't match any of the skins, select the first one
			if (currentSkinSelected == null)
			{
				SelectSkin(skins[0]);
			}
		}

		// Else, display skein currently selected
		else
		{
			// Calling it again on the kept tile updates the price, the buy state and the boat
			// texture after a purchase or a balance change.
			SelectSkin(currentSkinSelected);
		}
	}

	public void SelectSkin(SkinTileSelector boatSkin)
	{
		if (currentSkinSelected != null)
		{
			currentSkinSelected.selector.SetActive(false);
		}
		currentSkinSelected = boatSkin;
		currentSkinSelected.selector.SetActive(true);

		skinName.text = boatSkin.skin.name;
		StateInViewer stateInViewer = Game.Instance.FSM.CurrState as StateInViewer;

		// The boat's current skin shows the bought panel. Any other skin shows its discounted
		// price, coloured by whether the total balance covers it.
		if (currentSkinSelected.skin._id == stateInViewer.EnterRaceData.CurrentBoatState.boatState.boat.skin_id)
		{
			buyContainer.SetActive(false);
			boughtContainer.SetActive(true);
		}
		else
		{
			boughtContainer.SetActive(false);
			buyContainer.SetActive(true);

			costLabel.text = VRStringUtils.FormatInt(currentSkinSelected.skin.DiscountedPrice(discount));

			costLabel.color = (stateInViewer.EnterRaceData.CurrentBoatState.balance.Total >= currentSkinSelected.skin.DiscountedPrice(discount)) ?
				Constants.sufficientPrice : Constants.unsufficientPrice;
		}

		// setup skin on boat here
		Transform boatTransform = Helper.SceneIndex.boat;
		boatTransform.GetComponentInChildren<TextureContainer>().ApplyTexture(currentSkinSelected.skin.TextureHD, false, null);
	}

	public void BuyCurrentSkin()
	{
		StateInViewer stateInViewer = Game.Instance.FSM.CurrState as StateInViewer;

		skinBought = currentSkinSelected.skin;

		if (stateInViewer.EnterRaceData.CurrentBoatState.balance.Total >= skinBought.DiscountedPrice(discount))
		{
			// The blocker stays visible until OnOptionBought hides it, whether or not the purchase
			// succeeds.
			Game.Instance.SetGlobalBlockerVisible(true);

			Game.Instance.GameSparksManager.BuySkinOption(new System.Action<Services.GameSparks.ResponseBuyOption>(OnOptionBought), stateInViewer.EnterRaceData.RaceId, stateInViewer.EnterRaceData.LegNum, currentSkinSelected.skin._id, BoatOptionType.skin, null, null);
		}
		// not enough credits
		else
		{
			Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("CreditsShop");
		}
	}

	void OnOptionBought(Services.GameSparks.ResponseBuyOption response)
	{
		Game.Instance.SetGlobalBlockerVisible(false);

		if (response != null && response.IsValid)
		{
			// Only a valid response updates the boat state. The owned-options flag is OR-ed in, so
			// other option bits stay set.
			boatState.boatState.options |= BoatOptionType.skin;
			boatState.boatState.boat.skin_id = skinBought._id;
			boatState.boatState.boat.skinName = skinBought.name;
			boatState.balance = response.newBalance;

			// The discount rises to the bought skin's price when that is higher: with a discount
			// of 300 and a price of 800 it becomes 800, and later labels show 800.
			if (skinBought.price > discount)
			{
				discount = skinBought.price;
			}

			popup.OnCreditsUpdated(true);
		}
	}

	void DisplayDiscountLabel()
	{
		if (discount > 0)
		{
			// The localized text has its "{0}" replaced by the discount number. A discount of 0 or
			// less shows no label.
			discountLabel.text = Game.Instance.Localizator.GetLoc("vro.app.store.credits_discounted", string.Empty).Replace("{0}", discount.ToString());
		}
		else
		{
			discountLabel.text = string.Empty;
		}
	}

}
