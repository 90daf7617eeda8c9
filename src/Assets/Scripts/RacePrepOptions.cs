/*
 * Drives one boat option entry in the race preparation popup, in either a miniature or a big
 * layout. Init binds the option type and click handlers, then reads the price from the current leg
 * and the ownership and balance from the boat state to choose the labels shown. BuyOption sends
 * the purchase through GameSparksManager or opens the credits shop, and OnOptionBought patches the
 * cached boat state and asks the popup to redraw.
 */
using UnityEngine;
using UnityEngine.UI;
using VRO;
using VRO.AssetBundles;
using Services.GameSparks;

[System.Serializable]
public class RacePrepOption : MonoBehaviour
{
	[SerializeField] Text nameLabel;

	[Header("Miniature version")]
	[SerializeField] Text underNameLabel;
	[SerializeField] GameObject priceIcon;
	[SerializeField] ToggleScaleWithIcon openButton;
	[SerializeField] ButtonScaleOnMouse bgButton;
	[SerializeField] GameObject bg;
	[SerializeField] Image icon;

	[Header("Big version")]
	[SerializeField] Text descLabel;
	[SerializeField] Text priceLabel;
	[SerializeField] GameObject priceContainer;
	[SerializeField] GameObject equipedContainer;

	[SerializeField] ButtonScaleOnMouse BuyOptionButton;
	[SerializeField] Image bigIcon;

	BoatOptionType optionType;

	OverlayPopupPrepRace popup;
	ResponseGetBoatState boatState;

	/// <summary>
	/// Name, icon and listeners are rebound only on first use or when the option type changes,
	/// while price and bought state are refreshed on every call. Expects the FSM's current state to
	/// be a StateInViewer.
	/// </summary>
	public void Init(OverlayPopupPrepRace _popup, BoatOptionType _optionType, ResponseGetBoatState _boatState, bool miniature = false, bool displayBg = false)
	{
		if (popup == null || optionType != _optionType)
		{
			popup = _popup;
			optionType = _optionType;

			// Set name
			
			nameLabel.text = Game.Instance.Localizator.GetLoc("vro.app.store." + optionType.ToString() + "_title", string.Empty);

			if (miniature)
			{
				this.bg.SetActive(displayBg);
				this.icon.sprite = Resources.Load<Sprite>("Images/optionIcon/" + optionType.ToString());
				
				// Listeners are cleared first so that binding again does not stack click handlers.
				this.openButton.RemoveAllClickListeners();
				this.openButton.AddClickListener(() => popup.DisplaySingleOptionContainer(optionType));
				this.bgButton.RemoveAllClickListeners();
				this.bgButton.AddClickListener(() => popup.DisplaySingleOptionContainer(optionType));
			}
			else
			{
				bigIcon.sprite = Resources.Load<Sprite>("Images/optionBigIcon/" + optionType.ToString());
				BuyOptionButton.RemoveAllClickListeners();
				BuyOptionButton.AddClickListener(this.BuyOption);
			}
		}
		
		boatState = _boatState;

		StateInViewer stateInViewer = Game.Instance.FSM.CurrState as StateInViewer;
		LegInfos legInfos = stateInViewer.EnterRaceData.LegInfos;

		// canBuyOption is true when the balance total is at least the price, for example 100
		// credits against a price of 100.
		int price = legInfos.options.GetOptionPrice(optionType);

		bool isOptionBought = boatState.boatState.HasOption(optionType);
		bool canBuyOption = boatState.balance.Total >= price;

		if (miniature)
		{
			if (!isOptionBought)
			{
				underNameLabel.text = price.ToString();
				underNameLabel.color = canBuyOption ? Color.white : Constants.unsufficientPrice;

				priceIcon.SetActive(true);
				openButton.SetPhase(TogglePhase.Idle);
				openButton.transform.parent.GetComponent<Image>().enabled = true;
			}
			else
			{
				underNameLabel.text = Game.Instance.Localizator.GetLoc("vro.app.options.prepRaceEquiped", string.Empty);
				underNameLabel.color = Color.white;

				priceIcon.SetActive(false);
				openButton.SetPhase(TogglePhase.Phase1);
				openButton.transform.parent.GetComponent<Image>().enabled = false;
			}
		}
		else
		{
			// Suffix 2 picks the owned description and 1 the unowned one, for example
			// vro.app.store.radio_desc2 for a bought radio.
			descLabel.text = Game.Instance.Localizator.GetLoc(string.Format("vro.app.store.{0}_desc{1}", optionType.ToString(), isOptionBought ? "2" : "1"), string.Empty);
			
			if (!isOptionBought)
			{
				priceContainer.SetActive(true);
				equipedContainer.SetActive(false);

				priceLabel.text = price.ToString();
				priceLabel.color = canBuyOption ? Constants.sufficientPrice : Constants.unsufficientPrice;
			}
			else
			{
				priceContainer.SetActive(false);
				equipedContainer.SetActive(true);
			}
		}
	}

	public void BuyOption()
	{
		bool isRadio = false;

			isRadio = true;

		if (!GameSparksManager.IsPlayerRegistered && optionType == BoatOptionType.radio && !isRadio)
		{
			//launch warning popup;
			LobbyPopupManager lpm = Singleton<LobbyPopupManager>.Instance;
			lpm.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.Warning", "Warning", "vro.app.information.RadioWarningNotLogged", "The radio option is only possible to use with an identified account", false));
			return;
		}

		StateInViewer stateInViewer = Game.Instance.FSM.CurrState as StateInViewer;
		LegInfos legInfos = stateInViewer.EnterRaceData.LegInfos;

		int price = legInfos.options.GetOptionPrice(optionType);
		bool canBuyOption = boatState.balance.Total >= price;

		// The global blocker stays visible until OnOptionBought hides it.
		if (canBuyOption)
		{
			Game.Instance.GameSparksManager.BuyOption(OnOptionBought, stateInViewer.EnterRaceData.RaceId, stateInViewer.EnterRaceData.LegNum, optionType);
			Game.Instance.AnalyticsManager.InitPushNotifications(optionType == BoatOptionType.radio);
			Game.Instance.SetGlobalBlockerVisible(true);
		}
		else
		{
			// Without enough credits, the player is sent to the credits shop instead of buying.
			LobbyPopupManager lpm = Singleton<LobbyPopupManager>.Instance;
			lpm.OpenPopupByTag("CreditsShop");
		}
	}

	private void OnOptionBought(ResponseBuyOption response)
	{
		// The blocker is hidden whatever the response; null or invalid responses leave the cached
		// state unchanged.
		Game.Instance.SetGlobalBlockerVisible(false);

		if (response != null && response.IsValid)
		{
			// Update my values
			boatState.boatState.options |= optionType;
			boatState.balance = response.newBalance;

			// Update UI
			this.popup.OnCreditsUpdated();
			// Redisplays the popup's current option after the cached state has been updated.
			popup.DisplaySingleOptionContainer(popup.currentOptionDisplayed, true);
		}
	}
}
