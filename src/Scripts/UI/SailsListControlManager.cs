/*
 * Drives a row of sail buttons that pick the boat's sail. Each button click goes to one handler,
 * which either sets the sail on the control manager or, for an unowned sail, opens a popup to buy
 * the option that unlocks it. While enabled, the component listens to the control manager's
 * updates and keeps each button's enabled, speed and selected state current. A purchase runs
 * through BuyOption to the GameSparks manager; on success the best sail is reselected and the new
 * balance and option flags are written into the race state and the player. The optionType field
 * carries the chosen option from the click through to these purchase callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

public class SailsListControlManager : Singleton<SailsListControlManager>
{
	// Singleton
	[SerializeField] private List<ButtonSail> m_buttons;
	/// <summary>
	/// Indexed with the same n as m_buttons, so it needs at least as many entries as m_buttons, or
	/// OnEnable throws.
	/// </summary>
	[SerializeField] private List<GameObject> m_hoverLighting;
	[SerializeField] private SailControlManager m_controlManager;
	[SerializeField] private OverlayPopupSails m_popupSails;
	[SerializeField] private bool m_shouldCloseAutomatically;
    /// <summary>
    /// When m_shouldCloseAutomatically is true, the sails popup's Close is scheduled this many
    /// seconds after a sail is chosen.
    /// </summary>
    [SerializeField] [Range(0f, 10f)] private float m_closeTimeAfterSailSelectionSecs = 1f;

    /// <summary>
    /// Set by an unavailable-sail click and read later by BuyOption and OnOptionBought. A sail id
    /// outside the mapped ones leaves the previous value in place.
    /// </summary>
    private BoatOptionType optionType;

	/// <summary>
	/// Listeners are registered once, for the component's whole life, and null entries in the list
	/// are skipped.
	/// </summary>
	protected override void OnAwake()
	{
		int size = m_buttons.Count;
		ButtonSail sail;
		for(int n=0;n<size;++n)
		{
			sail = m_buttons[n];
			if(null == sail)
				continue;

            sail.AddClickListener(_OnBtnSailClicked);
        }
    }

	private void OnEnable()
	{
		m_controlManager.AddUpdateListener(_OnUpdate);

		int size = m_buttons.Count;
		ButtonSail sail;
		for(int n=0;n<size;++n)
		{
			// Clears every highlight so that at most the one picked below is lit.
			m_hoverLighting[n].SetActive(false);
		}

		Game game = Game.Instance;
		PlayersManager playersManager = game != null ? game.PlayersManager : null;
		PlayerMe me = game != null ? playersManager.Me : null;
		// With no local player, every button is disabled, but the update listener added above
		// stays registered.
		if(null == me)
		{
			for(int n=0;n<size;++n)
			{
				sail = m_buttons[n];
				if(null == sail)
					continue;

				sail.IsEnabled = false;
			}
			return;
		}

		List<Constants.SailsId> ownedSailsList = me.OwnedSails;
		VPPDataManager vpp = game != null ? game.VPPDataManager : null;
		float twsKmh = me.WindSpeedKmh;
		float twa = me.Twa;
		PlayerPreferences preferences = game.Preferences;
		// Missing preferences stop the refresh here, so the buttons keep their earlier state.
		if ( preferences == null )
			return;

		bool useMetricSystem = preferences.IsUsingMetric;
		Localizator localizer = game != null ? game.Localizator : null;

		// Refresh buttons
		float maxKnownSpeedKnt = 0;
		int maxKnownSpeedButtonIndex = 0;
		float knownSpeedKnt;
		for(int n=0;n<size;++n)
		{
			sail = m_buttons[n];
			if(null == sail)
				continue;

			sail.IsEnabled = ownedSailsList.Contains(sail.SailsId);
			knownSpeedKnt = sail.RefreshSailSpeedDisplay(localizer, vpp, twsKmh, twa, useMetricSystem);
			if (knownSpeedKnt > maxKnownSpeedKnt && sail.IsEnabled)
			{
				maxKnownSpeedKnt = knownSpeedKnt;
				maxKnownSpeedButtonIndex = n;
			}
		}

		m_hoverLighting[maxKnownSpeedButtonIndex].SetActive(true);

		// Applies the current selection to the refreshed buttons.
		_OnUpdate();
	}

	private void OnDisable()
	{
		if(null != m_controlManager)
			m_controlManager.RemoveUpdateListener(_OnUpdate);

		// Turns off the recommended-sail popup while the list is hidden.
		if (Singleton<CoroutineManagerPopupRecommandedSail>.Instance)
			Singleton<CoroutineManagerPopupRecommandedSail>.Instance.InvokePopupRecommandSail(false);
	}

	public void Refresh()
	{
		_OnUpdate();
	}
    
	private void _OnBtnSailClicked(Constants.SailsId sailId, bool isAvailable)
	{
		// Drops any close scheduled by an earlier click, so a new choice restarts the delay.
		m_popupSails.CancelInvoke("Close");

		if(!isAvailable)
		{
            // Maps the locked sail to the option that sells it: light sails to light, heavy sail
            // and staysail to heavy, Code0 to reach.
            if (sailId == Constants.SailsId.LightGnk || sailId == Constants.SailsId.LightJib)
            {
                optionType = BoatOptionType.light;
            }
            if (sailId == Constants.SailsId.HeavyGnk || sailId == Constants.SailsId.Staysail)
            {
                optionType = BoatOptionType.heavy;
            }
            if (sailId == Constants.SailsId.Code0)
            {
                optionType = BoatOptionType.reach;
            }

            StateInGame state = Game.Instance.FSM.CurrState as StateInGame;
            if (state != null)
            {
                LegInfos InfosDuLeg = state.EnterRaceData.LegInfos;
                Services.GameSparks.ResponseGetBoatState playerInfos = state.EnterRaceData.CurrentBoatState;

                int optionPrice = InfosDuLeg.options.GetOptionPrice(optionType);
                // Credit is judged against the total balance, and the popup gets both the price
                // and this flag, along with the buy and credits callbacks.
                bool enoughCredit = playerInfos.balance.Total >= optionPrice;
                Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupBuyOption", new OptionBuyStruct(false, optionType, BuyOption, CreditsCallback, optionPrice, enoughCredit, false));
            }

            return;
        }
        // With auto sail on, the sail changes only after the player confirms in the warning popup.
        // Cancelling changes nothing.
        if (m_controlManager.IsAutoSailActivated)
		{
			Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(
				PopupInfoOptionButtons.OKAndCancel,
				"vro.app.general.Warning",
				"Caution",
				"vro.app.options.SailWarningStopAutoSail",
				"By selecting a specific sail, the auto sail option will be deactivated",
				true,
				"vro.app.options.SailWarningStopAutoSailMore",
				"<b>Would you like to continue?</b>",
			(bool yes) => {
				if(yes)
				{
					m_controlManager.SailId = sailId;
					if(m_shouldCloseAutomatically)
					{
						m_popupSails.Invoke("Close", m_closeTimeAfterSailSelectionSecs);
					}
				}
			}));
		}
		else
		{
			if (Singleton<CoroutineManagerPopupRecommandedSail>.Instance)
				Singleton<CoroutineManagerPopupRecommandedSail>.Instance.InvokePopupRecommandSail(false);

			m_controlManager.SailId = sailId;
			if(m_shouldCloseAutomatically)
			{
				m_popupSails.Invoke("Close", m_closeTimeAfterSailSelectionSecs);
			}
		}
    }

	private void _OnUpdate()
	{
		_OnUpdate(null);
	}
	/// <summary>
	/// Selection uses SailIdNoAuto. The first pass refreshes every button, and the second sets
	/// IsSelected only on enabled ones, so disabled buttons keep their earlier IsSelected value.
	/// </summary>
	private void _OnUpdate(BoatAction boatAction)
	{
		Constants.SailsId selectedSailId = m_controlManager.SailIdNoAuto;
		int size = m_buttons.Count;
		ButtonSail sail;
		Game game = Game.Instance;
		PlayersManager playersManager = game != null ? game.PlayersManager : null;
		PlayerMe me = game != null ? playersManager.Me : null;
		if(null == me)
			return;
		VPPDataManager vpp = game != null ? game.VPPDataManager : null;
		float twsKmh = me.WindSpeedKmh;
		float twa = me.Twa;
		PlayerPreferences userprefs = game.Preferences;
		// Missing preferences fall back to non-metric display here, whereas OnEnable returns
		// instead.
		bool useMetricSystem = userprefs != null && userprefs.IsUsingMetric;
		Localizator localizer = game != null ? game.Localizator : null;
		List<Constants.SailsId> ownedSailsList = me.OwnedSails;
		
		for(int n=0;n<size;++n)
		{
			sail = m_buttons[n];
			if(null == sail)
				continue;

			sail.IsEnabled = ownedSailsList.Contains(sail.SailsId);
			sail.RefreshSailSpeedDisplay(localizer, vpp, twsKmh, twa, useMetricSystem);
		}

		for(int n=0;n<size;++n)
		{
			sail = m_buttons[n];
			if(null == sail || !sail.IsEnabled)
				continue;

			sail.IsSelected = (sail.SailsId == selectedSailId);
		}
	}

	private void BuyOption()
	{
		StateInGame state = Game.Instance.FSM.CurrState as StateInGame;
		if (state != null)
		{
			RaceLegInfos raceInfos = state.EnterRaceData.RaceInfos;
			Debug.LogFormat("Buying option {0}".ColorTo("7a92ffff"), optionType.ToString().ColorTo("ffce00ff"));

			// The blocker is hidden again in both the success and the failure callbacks.
			Game.Instance.SetGlobalBlockerVisible(true);
			// The same handler is passed for both failure callbacks.
			Game.Instance.GameSparksManager.BuyOption(OnOptionBought, raceInfos.raceId, raceInfos.legNum, optionType, OnOptionBuyFailed, OnOptionBuyFailed);
			Game.Instance.AnalyticsManager.InitPushNotifications(optionType == BoatOptionType.radio, true);
		}
	}

	private void OnOptionBought(Services.GameSparks.ResponseBuyOption response)
	{
		Game.Instance.SetGlobalBlockerVisible(false);

		Constants.SailsId bestSailMatchingOptions = SailControlManager.Instance.GetBestSail();
		// With auto sail on, the best sail's id is passed shifted by 10 with a false final
		// argument. Otherwise the id is set unchanged.
		if (SailControlManager.Instance.IsAutoSailActivated)
			SailControlManager.Instance.SetSail("SailsListControlManager.OnOptionBought(1)", (Constants.SailsId)((int)bestSailMatchingOptions + 10), false);
		else
			SailControlManager.Instance.SetSail("SailsListControlManager.OnOptionBought(2)", bestSailMatchingOptions);

		OnCreditsUpdated(response.newBalance, optionType);
	}

	private void OnOptionBuyFailed(Services.GameSparks.ResponseBuyOption response)
	{
		Game game = Game.Instance;
		if (game != null)
		{
			game.SetGlobalBlockerVisible(false);
		}

		string errorDetails = string.Empty;
		// GameSparks errors take precedence over an RC error when filling errorDetails.
		if (response.HasGSErrors)
		{
			errorDetails = response.GSErrors.JSON;
		}
		else if (response.HasRCError)
		{
			errorDetails = response.RCError.Message;
		}
	}

	private void OnCreditsUpdated(DataBalance newBalance, BoatOptionType newOptions, bool animate = true)
	{
		StateInGame state = Game.Instance.FSM.CurrState as StateInGame;
		if (state != null)
		{
			Services.GameSparks.ResponseGetBoatState boatState = state.EnterRaceData.CurrentBoatState;
			boatState.balance = newBalance;
			// OR-ing adds the new option flag without clearing options bought earlier.
			boatState.boatState.options |= newOptions;

			Game game = Game.Instance;
			PlayersManager playersManager = game != null ? game.PlayersManager : null;
			PlayerMe playerMe = playersManager != null ? playersManager.Me : null;
			if (playerMe != null)
			{
				playerMe.AddOptions(newOptions);
				playerMe.SetBalance(newBalance);
			}

			// Asks the global refresh manager to update the views that depend on the new balance
			// and options.
			if (RefreshManager.Instance != null)
				RefreshManager.Instance.Refresh();
		}
	}

	private void OnAddCredits(bool discount = false)
	{
		if(discount) {
			Debug.LogWarning("Add credits with discount popup");
		} else
			Debug.LogWarning("Add credits popup");

		// A true discount flag opens the full-pack popup, and false opens the credits shop.
		if(!discount)
			Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("CreditsShop");
		else
			Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupBuyFullpack");
	}

    /// <summary>
    /// Passes the buy popup's boolean on as the discount flag.
    /// </summary>
    private void CreditsCallback(bool val)
    {
        OnAddCredits(val);
    }
}
